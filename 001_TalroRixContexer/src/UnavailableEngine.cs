/*
 * Stands in for a database engine that cannot be used. It keeps only the engine name; every data
 * member returns null or does nothing, so connections, commands, parameters, schema lookups and
 * quoted names all come back as null.
 */
using System;
using System.Collections.Generic;
using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 利用できない RDB エンジンの代わりに用いるエンジン
	/// </summary>
	class UnavailableEngine : DataBaseEngine
	{
		/// <summary>
		/// The name given to the constructor, returned unchanged by EngineName and used by
		/// DisplayName.
		/// </summary>
		private string engineName;

		/// <summary>
		/// この '_rdb_product' 配下にあるROBEngineを継承するクラスは internal で宣言してください。
		/// </summary>
		internal UnavailableEngine(string name)
		{
			this.engineName = name;
		}

		public override string[] GetPrimaryKey(string tableName)
		{
			return null;
		}

		public override object GetFieldValue(System.Data.Common.DbDataReader dreader, RdbDataTypes type, int ordinal)
		{
			return null;
		}

		public override void SetConnectionString(DataBase dataBase)
		{
		}

		protected override System.Data.Common.DbCommand NewCommand(String query)
		{
			return null;
		}

        protected override System.Data.Common.DbParameter CreateParameter(int i, object value)
		{
            return null;
        }

		public override List<string> GetTables(DataBase dataBase)
		{
			return null;
		}

		public override RdbFieldInfo[] GetFieldInfo(string tableName, DataBase db)
		{
			return null;
		}


		public override String QuoteTerm(String name)
		{
			return null;
		}

		public override System.Data.Common.DbConnection DbConnection
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// RDBエンジンの名称を取得します。
		/// </summary>
		public override string EngineName
		{
			get
			{
				return this.engineName;
			}
		}

		/// <summary>
		/// RDBエンジンの名称を取得します。
		/// </summary>
		public override string DisplayName
		{
			get
			{
				// For example, "MySql" is shown as "MySql (利用不可)".
				return this.engineName + " (利用不可)";
			}
		}

	}
}
