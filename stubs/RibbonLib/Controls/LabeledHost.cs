// Part of the RibbonLib stand-in (no counterpart in RibbonLib): a tool strip item that shows a
// command's label beside an edit control (combo box, spinner).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RibbonLib.Controls
{
	internal class LabeledHost : ToolStripControlHost
	{
		private readonly Label label;

		internal LabeledHost(Control inner)
			: base(new FlowLayoutPanel())
		{
			FlowLayoutPanel panel = (FlowLayoutPanel)this.Control;
			panel.AutoSize = true;
			panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			panel.WrapContents = false;
			panel.BackColor = Color.Transparent;
			panel.Margin = Padding.Empty;
			this.label = new Label();
			this.label.AutoSize = true;
			this.label.Anchor = AnchorStyles.Left;
			this.label.TextAlign = ContentAlignment.MiddleLeft;
			panel.Controls.Add(this.label);
			panel.Controls.Add(inner);
			this.Inner = inner;
		}

		internal Control Inner { get; private set; }

		/// <summary>
		/// Unlike ToolStripControlHost, whose Text is the hosted control's, Text is the label's,
		/// hidden when empty; set is ignored while label is null.
		/// </summary>
		public override string Text
		{
			get
			{
				return this.label == null ? base.Text : this.label.Text;
			}
			set
			{
				if (this.label != null)
				{
					this.label.Text = value;
					this.label.Visible = !string.IsNullOrEmpty(value);
				}
			}
		}

		/// <summary>代表文字列が収まる幅に編集コントロールを合わせます。</summary>
		internal void SetRepresentativeString(string text)
		{
			int width = TextRenderer.MeasureText(text ?? "", this.Inner.Font).Width + SystemInformation.VerticalScrollBarWidth + 8;
			this.Inner.Width = width;
		}
	}
}
