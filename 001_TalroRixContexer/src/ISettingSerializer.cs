using System.Xml;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 型 T のオブジェクトの状態を設定ファイルの XML ノードに保存、復元します。
	/// </summary>
	public interface ISettingSerializer<T>
	{
		/// <summary>
		/// ノードから状態を復元します。
		/// </summary>
		void Restore(XmlNode node, T obj);

		/// <summary>
		/// 状態をノードに保存します。
		/// </summary>
		void Save(XmlNode node, T obj);
	}
}
