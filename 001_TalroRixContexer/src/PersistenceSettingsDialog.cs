/*
 * Edits a Context.ConnectionClass in place. The constructor takes the persistence list from the
 * data manager, and Load fills the combo in the same order, so combo index i maps to
 * persistences[i]. Only the OK handler writes to the connection, so Cancel leaves it as it was.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 入出力コンテキストの接続先(入出力の形式・ファイル・タイムスタンプ)を設定する既定のダイアログです。
	/// 独自の設定画面を持たない入出力クラスが使います。
	/// </summary>
	internal class PersistenceSettingsDialog : Form
	{
		internal PersistenceSettingsDialog(Context.ConnectionClass connection, DataManager manager)
		{
			this.connection = connection;
			this.persistences = manager.GetAllPersistences();
			this.InitializeComponent();
		}

		private void PersistenceSettingsDialog_Load(object sender, EventArgs e)
		{
			foreach (DataPersistence persistence in this.persistences)
			{
				this.persistenceComboBox.Items.Add(persistence.DisplayName);
			}
			// If the connection's persistence is not in the list, IndexOf gives -1 and the combo
			// stays unselected.
			this.persistenceComboBox.SelectedIndex = Array.IndexOf(this.persistences, this.connection.Persistence);
			// With no file name, the box starts empty instead of showing FullPath.
			this.fileTextBox.Text = string.IsNullOrEmpty(this.connection.FileName) ? "" : this.connection.FullPath;
			this.readStampCheckBox.Checked = this.connection.HasReadTimeStampFileName;
			this.writeStampCheckBox.Checked = this.connection.HasWriteTimeStampFileName;
		}

		/// <summary>
		/// With nothing selected, this falls back to the connection's current persistence, which
		/// may itself be null.
		/// </summary>
		private DataPersistence SelectedPersistence
		{
			get
			{
				int index = this.persistenceComboBox.SelectedIndex;
				return index < 0 ? this.connection.Persistence : this.persistences[index];
			}
		}

		private void BrowseButton_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				DataPersistence persistence = this.SelectedPersistence;
				// With no persistence, the browse dialog offers every file type.
				dialog.Filter = persistence != null ? persistence.BuildFileFilter() : ContexerDialog.AllFilesFilter;
				// The user may name a file that does not exist yet.
				dialog.CheckFileExists = false;
				dialog.FileName = this.fileTextBox.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.fileTextBox.Text = dialog.FileName;
				}
			}
		}

		/// <summary>
		/// ファイルが変わったときは、その場所から保存場所の種類と名前を決め直します。
		/// </summary>
		private void OKButton_Click(object sender, EventArgs e)
		{
			string path = this.fileTextBox.Text.Trim();
			if (path.Length == 0)
			{
				Startup.ShowWarning((LocalizedMessage)"ファイルを指定してください。", this.Text);
				this.fileTextBox.Select();
				// The OK button's DialogResult would close the form, so it is reset to None to
				// keep the dialog open for correction.
				DialogResult = DialogResult.None;
				return;
			}
			this.connection.Persistence = this.SelectedPersistence;
			// SetFromFilePath runs only when the trimmed path differs from FullPath or no file
			// name is set, so an unchanged path keeps the existing settings.
			if (string.IsNullOrEmpty(this.connection.FileName) || path != this.connection.FullPath)
			{
				this.connection.SetFromFilePath(path);
			}
			this.connection.HasReadTimeStampFileName = this.readStampCheckBox.Checked;
			this.connection.HasWriteTimeStampFileName = this.writeStampCheckBox.Checked;
		}

		private void InitializeComponent()
		{
			this.persistenceLabel = new System.Windows.Forms.Label();
			this.persistenceComboBox = new System.Windows.Forms.ComboBox();
			this.fileLabel = new System.Windows.Forms.Label();
			this.fileTextBox = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.readStampCheckBox = new System.Windows.Forms.CheckBox();
			this.writeStampCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// persistenceLabel
			//
			this.persistenceLabel.AutoSize = true;
			this.persistenceLabel.Location = new System.Drawing.Point(12, 15);
			this.persistenceLabel.Name = "persistenceLabel";
			this.persistenceLabel.TabIndex = 0;
			this.persistenceLabel.Text = "形式";

			//
			// persistenceComboBox
			//
			this.persistenceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.persistenceComboBox.Location = new System.Drawing.Point(80, 12);
			this.persistenceComboBox.Name = "persistenceComboBox";
			this.persistenceComboBox.Size = new System.Drawing.Size(200, 20);
			this.persistenceComboBox.TabIndex = 1;

			//
			// fileLabel
			//
			this.fileLabel.AutoSize = true;
			this.fileLabel.Location = new System.Drawing.Point(12, 43);
			this.fileLabel.Name = "fileLabel";
			this.fileLabel.TabIndex = 2;
			this.fileLabel.Text = "ファイル";

			//
			// fileTextBox
			//
			this.fileTextBox.Location = new System.Drawing.Point(80, 40);
			this.fileTextBox.Name = "fileTextBox";
			this.fileTextBox.Size = new System.Drawing.Size(280, 19);
			this.fileTextBox.TabIndex = 3;

			//
			// browseButton
			//
			this.browseButton.Location = new System.Drawing.Point(366, 38);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(30, 23);
			this.browseButton.TabIndex = 4;
			this.browseButton.Text = "...";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.BrowseButton_Click);

			//
			// readStampCheckBox
			//
			this.readStampCheckBox.AutoSize = true;
			this.readStampCheckBox.Location = new System.Drawing.Point(80, 68);
			this.readStampCheckBox.Name = "readStampCheckBox";
			this.readStampCheckBox.TabIndex = 5;
			this.readStampCheckBox.Text = "読込ファイル名にタイムスタンプを付ける";
			this.readStampCheckBox.UseVisualStyleBackColor = true;

			//
			// writeStampCheckBox
			//
			this.writeStampCheckBox.AutoSize = true;
			this.writeStampCheckBox.Location = new System.Drawing.Point(80, 92);
			this.writeStampCheckBox.Name = "writeStampCheckBox";
			this.writeStampCheckBox.TabIndex = 6;
			this.writeStampCheckBox.Text = "書出ファイル名にタイムスタンプを付ける";
			this.writeStampCheckBox.UseVisualStyleBackColor = true;

			//
			// okButton
			//
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(240, 124);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 7;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OKButton_Click);

			//
			// cancelButton
			//
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(321, 124);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// PersistenceSettingsDialog
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(408, 159);
			this.Controls.Add(this.persistenceLabel);
			this.Controls.Add(this.persistenceComboBox);
			this.Controls.Add(this.fileLabel);
			this.Controls.Add(this.fileTextBox);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.readStampCheckBox);
			this.Controls.Add(this.writeStampCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PersistenceSettingsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "接続先の設定";
			this.Load += new System.EventHandler(this.PersistenceSettingsDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private Context.ConnectionClass connection;
		private DataPersistence[] persistences;
		private Label persistenceLabel;
		private ComboBox persistenceComboBox;
		private Label fileLabel;
		private TextBox fileTextBox;
		private Button browseButton;
		private CheckBox readStampCheckBox;
		private CheckBox writeStampCheckBox;
		private Button okButton;
		private Button cancelButton;
	}
}
