/*
 * A dialog that lists image resources and lets the user pick one. The list holds picture-folder
 * files with known extensions, as relative paths, followed by the project's attached-resource
 * keys. SelectResource seeds selectedName, Load selects that name, and OK copies the list
 * selection back. Each selection change disposes the previous preview and loads a new one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 業務アプリで使う画像資源(画像フォルダのファイルと添付資源)を一覧し、選ぶダイアログです。
	/// </summary>
	internal class ResourceForm : Form
	{
		internal ResourceForm(Project project)
		{
			this.project = project;
			this.InitializeComponent();
		}

		/// <summary>
		/// 画像資源を選ばせます。
		/// </summary>
		/// <param name="current">今の資源名。一覧でこれを選んだ状態で開きます。</param>
		/// <returns>選ばれた資源名。キャンセルのときは current、current が空なら null。</returns>
		internal static string SelectResource(Project project, string current)
		{
			using (ResourceForm form = new ResourceForm(project))
			{
				form.selectedName = current;
				// Cancelling or closing with nothing selected returns current, with an empty
				// string normalized to null; for example, current "" plus Cancel gives null.
				if (form.ShowDialog() != DialogResult.OK || form.selectedName == null)
				{
					return string.IsNullOrEmpty(current) ? null : current;
				}
				return form.selectedName;
			}
		}

		private void ResourceForm_Load(object sender, EventArgs e)
		{
			this.resourceListBox.BeginUpdate();
			this.resourceListBox.Items.Clear();
			string folder = this.project.GetBaseFolder(ContextLayout.ControlKind.Picture);
			if (Directory.Exists(folder))
			{
				foreach (string path in Directory.GetFiles(folder))
				{
					// Extensions are lowercased before the match, so "A.PNG" is listed, and
					// Directory.GetFiles only covers the top folder.
					if (Array.IndexOf(ImageExtensions, Path.GetExtension(path).ToLowerInvariant()) >= 0)
					{
						this.resourceListBox.Items.Add(this.project.MakeRelativePath(path, ContextLayout.ControlKind.Picture));
					}
				}
			}
			// Attached-resource keys are appended without any check against the file names already
			// listed.
			foreach (string key in this.project.attachedResources.Keys)
			{
				this.resourceListBox.Items.Add(key);
			}
			this.resourceListBox.EndUpdate();
			if (!string.IsNullOrEmpty(this.selectedName))
			{
				int index = this.resourceListBox.Items.IndexOf(this.selectedName);
				if (index < 0)
				{
					// 一覧にない資源名(絶対パスなど)も選べるように加えておきます。
					index = this.resourceListBox.Items.Add(this.selectedName);
				}
				// Setting SelectedIndex raises SelectedIndexChanged, so the preview appears as
				// soon as the dialog opens.
				this.resourceListBox.SelectedIndex = index;
			}
		}

		private void ResourceListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.ShowPreview(this.resourceListBox.SelectedItem as string);
		}

		private void ResourceListBox_DoubleClick(object sender, EventArgs e)
		{
			if (this.resourceListBox.SelectedIndex != -1)
			{
				// PerformClick runs OKButton_Click, and the button's DialogResult of OK then
				// closes the dialog.
				this.okButton.PerformClick();
			}
		}

		/// <summary>
		/// 画像ファイルを選んで一覧に加えます。基準フォルダの中のファイルは相対パスで記録します。
		/// </summary>
		private void BrowseButton_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "画像ファイル|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.ico|" + ContexerDialog.AllFilesFilter;
				dialog.InitialDirectory = this.project.GetBaseFolder(ContextLayout.ControlKind.Picture);
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				// A file the user browses to is recorded through MakeRelativePath, and it is
				// reused if that name is already listed.
				string name = this.project.MakeRelativePath(dialog.FileName, ContextLayout.ControlKind.Picture);
				int index = this.resourceListBox.Items.IndexOf(name);
				if (index < 0)
				{
					index = this.resourceListBox.Items.Add(name);
				}
				this.resourceListBox.SelectedIndex = index;
			}
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			// SelectedItem is null when nothing is selected, and SelectResource treats that like a
			// cancel.
			this.selectedName = this.resourceListBox.SelectedItem as string;
		}

		/// <summary>
		/// 添付資源は記録内容から、それ以外はファイルから画像を読み込んで表示します。
		/// 読めないときは何も表示しません。
		/// </summary>
		private void ShowPreview(string name)
		{
			// The old image is detached before it is disposed, so the PictureBox never holds a
			// disposed image.
			Image old = this.previewPictureBox.Image;
			this.previewPictureBox.Image = null;
			if (old != null)
			{
				old.Dispose();
			}
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			try
			{
				AttachedResource resource;
				// An attached resource takes precedence over a file that resolves to the same
				// name.
				if (this.project.TryGetAttachedResource(name, out resource) && resource.Body != null)
				{
					using (MemoryStream stream = new MemoryStream(resource.Body))
					{
						this.previewPictureBox.Image = new Bitmap(stream);
					}
					return;
				}
				string path = this.project.ResolveResourcePath(name, ContextLayout.ControlKind.Picture);
				if (File.Exists(path))
				{
					using (Image image = Image.FromFile(path))
					{
						// The image is copied into a new Bitmap so the file is not kept locked
						// after Image.FromFile's image is disposed.
						this.previewPictureBox.Image = new Bitmap(image);
					}
				}
			}
			catch (ArgumentException)
			{
			}
			catch (IOException)
			{
			}
			catch (OutOfMemoryException)
			{
				// 画像として読めないファイル
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The preview bitmap was created by this form, so it is disposed here along with the
			// form.
			if (disposing && this.previewPictureBox.Image != null)
			{
				this.previewPictureBox.Image.Dispose();
				this.previewPictureBox.Image = null;
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.resourceListBox = new System.Windows.Forms.ListBox();
			this.previewPictureBox = new System.Windows.Forms.PictureBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).BeginInit();
			this.SuspendLayout();

			//
			// resourceListBox
			//
			this.resourceListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.resourceListBox.IntegralHeight = false;
			this.resourceListBox.Location = new System.Drawing.Point(12, 12);
			this.resourceListBox.Name = "resourceListBox";
			this.resourceListBox.Size = new System.Drawing.Size(220, 260);
			this.resourceListBox.TabIndex = 0;
			this.resourceListBox.SelectedIndexChanged += new System.EventHandler(this.ResourceListBox_SelectedIndexChanged);
			this.resourceListBox.DoubleClick += new System.EventHandler(this.ResourceListBox_DoubleClick);

			//
			// previewPictureBox
			//
			this.previewPictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.previewPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.previewPictureBox.Location = new System.Drawing.Point(240, 12);
			this.previewPictureBox.Name = "previewPictureBox";
			this.previewPictureBox.Size = new System.Drawing.Size(232, 260);
			this.previewPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.previewPictureBox.TabStop = false;

			//
			// browseButton
			//
			this.browseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.browseButton.Location = new System.Drawing.Point(12, 282);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 23);
			this.browseButton.TabIndex = 1;
			this.browseButton.Text = "参照...";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.BrowseButton_Click);

			//
			// okButton
			//
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(316, 282);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OKButton_Click);

			//
			// cancelButton
			//
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(397, 282);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// ResourceForm
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(484, 317);
			this.Controls.Add(this.resourceListBox);
			this.Controls.Add(this.previewPictureBox);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.MinimizeBox = false;
			this.Name = "ResourceForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "画像資源";
			this.Load += new System.EventHandler(this.ResourceForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// 一覧に載せる画像ファイルの拡張子
		/// </summary>
		private static readonly string[] ImageExtensions = new string[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".ico" };

		private Project project;
		private string selectedName;
		private ListBox resourceListBox;
		private PictureBox previewPictureBox;
		private Button browseButton;
		private Button okButton;
		private Button cancelButton;
	}
}
