using System.Xml;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 型 T の設定シリアライザの基底クラスです。
	/// </summary>
	public abstract class SettingBase<T> : ISettingSerializer<T>
	{
		/// <summary>
		/// ノードから状態を復元します。
		/// </summary>
		public abstract void Restore(XmlNode node, T obj);

		/// <summary>
		/// 状態をノードに保存します。
		/// </summary>
		public abstract void Save(XmlNode node, T obj);
	}
}
