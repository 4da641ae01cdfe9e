using System.Drawing;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ImageComboBox で画像付きで表示される項目
	/// </summary>
	public class ImageComboBoxItem
	{
		/// <param name="image">文字の左に描く画像</param>
		/// <param name="value">表示する値</param>
		public ImageComboBoxItem(Image image, object value)
		{
			this.Image = image;
			this.Value = value;
		}

		/// <summary>
		/// 文字の左に描く画像
		/// </summary>
		public Image Image { get; set; }

		/// <summary>
		/// 表示する値
		/// </summary>
		public object Value { get; set; }

		public override string ToString()
		{
			return this.Value == null ? "" : this.Value.ToString();
		}
	}
}
