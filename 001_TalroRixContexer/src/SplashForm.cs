/*
 * A borderless, centred splash window with no taskbar entry. A static backgroundImage set before
 * construction replaces the resource image and resizes the client area to fit it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	internal class SplashForm : Form
	{
		internal static Image backgroundImage;
		private System.ComponentModel.IContainer components;

		public SplashForm()
		{
			InitializeComponent();
			if (backgroundImage != null)
			{
				this.BackgroundImage = backgroundImage;
				ClientSize = backgroundImage.Size;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashForm));
			SuspendLayout();
			AutoScaleMode = AutoScaleMode.None;
			BackColor = Color.White;
			BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
			BackgroundImageLayout = ImageLayout.Zoom;
			ClientSize = new System.Drawing.Size(1030, 603);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.None;
			Margin = new Padding(4);
			Name = "SplashForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "スマラー";
			TransparencyKey = Color.Red;
			ResumeLayout(false);
		}
	}
}
