namespace TalroRix.Contexer
{
	/// <summary>
	/// SettingManager に登録される設定シリアライザを表すインターフェースです。
	/// 実際の保存・復元は <see cref="ISettingSerializer{T}"/> で行います。
	/// </summary>
	public interface ISetting
	{
	}
}
