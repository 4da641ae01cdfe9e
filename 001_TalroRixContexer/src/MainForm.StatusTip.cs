namespace TalroRix.Contexer
{
	public partial class MainForm
	{
		/// <summary>
		/// データソースの表示項目
		/// </summary>
		private readonly StatusTip tip_DataSource = new StatusTip("DataSource");

		/// <summary>
		/// データソースの表示項目の見出し(管理者向け)
		/// </summary>
		private readonly StatusTip tip_DataSource_CaptionAdmin = new StatusTip("DataSource_CaptionAdmin");

		/// <summary>
		/// 名前と表示する値を持つ状態表示の項目です。
		/// </summary>
		private class StatusTip
		{
			internal StatusTip(string name)
			{
				Name = name;
			}

			/// <summary>
			/// 項目の名前
			/// </summary>
			internal string Name { get; }

			/// <summary>
			/// 表示する値
			/// </summary>
			internal string Value { get; set; }
		}
	}
}
