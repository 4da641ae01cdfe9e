using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// クラウドデータベースデータソースクラスです。
	/// </summary>
	public class CloudDbDataSource : DataSource
	{
		/// <summary>
		/// 存否状態
		/// </summary>
		internal ExistState existState;
		private string syncAutoNumberKeyEntity;

		/// <summary>
		/// クラウドデータベースデータソースクラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="name">データソース名称</param>
		internal CloudDbDataSource( string name ) : base( name )
		{
		}

		/// <summary>
		/// データとして保存されたデータソースのデータ名称を取得します。
		/// </summary>
		public override string Label => Name;
		/// <summary>
		/// データソースから採番されたID値をエンティティ値とする主キー名を取得または設定します。
		/// </summary>
		public string SyncAutoNumberKeyEntity { get => syncAutoNumberKeyEntity;
			set {
				syncAutoNumberKeyEntity = value;
			}
		}

		/// <summary>
		/// データソースの種別を表す識別名を取得します。
		/// </summary>
		internal override string ConnectionCaption => "awclouddb";
		/// <summary>
		/// データソース説明を取得します。
		/// </summary>
		internal override string ConnectionString {
			// The description is a fixed type tag, so the setter deliberately discards any
			// assigned value.
			get => "awclouddb";
			set {
			}
		}

		/// <summary>
		/// 指定インスタンスのメンバ値をこのインスタンスにクローンします。
		/// </summary>
		/// <param name="ds">複製元<see cref="DataSource"/>オブジェクトを指定します。</param>
		internal override void CopyFrom( DataSource ds )
		{
			base.CopyFrom( ds );
			// CopyFrom assumes the source is also a CloudDbDataSource; any other type makes _ds
			// null and the next line throws.
			CloudDbDataSource _ds = ds as CloudDbDataSource;
			syncAutoNumberKeyEntity = _ds.syncAutoNumberKeyEntity;
		}

		/// <summary>
		/// 指定のデータに保存されたデータの一覧を作成します。
		/// </summary>
		/// <param name="persistence">対象データの<see cref="DataPersistence"/>オブジェクトを指定します。</param>
		/// <returns>データ名称一覧を返します。</returns>
		internal override string[] GetStoredNames( DataPersistence persistence )
		{
			try {
				// Entity names are looked up by this data source's own name on the connector;
				// persistence must be a CloudDbConnector.
				List<string> namelist = (persistence as CloudDbConnector).GetEntityNames( name );
				if (namelist != null) {
					return namelist.ToArray();
				}
			} catch (Exception ex) {
				// Connection failures are reported to the user and swallowed, so callers see null
				// rather than an exception.
				Startup.ShowError( "CTG-40X", @"クラウドデータベースへの接続", ex );
			}
			// Null here means either a connector failure or a connector that returned no list;
			// callers cannot tell which.
			return null;
		}
	}
}
