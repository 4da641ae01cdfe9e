/*
 * Collects the settings for one new property of a Context in a modal dialog and leaves them in
 * internal fields for the caller. The caller opens it through ShowDialog(Context), which stores
 * the context and decides whether the primary-key options show before the form loads. The Load
 * handler then reads that context to enable the sibling option. OkButton_Click checks the name
 * against the context, works out the data type, default expression and key format, and sets
 * DialogResult to OK only when the name is accepted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;


namespace TalroRix.Contexer
{
	/// <summary>
	///     項目の追加ダイアログです。
	/// </summary>
	internal class AddPropertyForm2 : Form
	{
		/// <summary>
		/// Static, so all instances share it: Load copies it into the checkbox, and it is written
		/// back only when OK succeeds, so a cancelled dialog keeps the previous choice.
		/// </summary>
		internal static bool addToSiblings = true;
		private Context context;
		private IContainer components;
		/// <summary>
		/// Load shows this value in the name box; after OK it holds the trimmed or generated name.
		/// </summary>
		internal string propertyName;
		internal string defaultExpression;
		internal Model.DataTypes dataType;
		internal bool isPrimaryKey;
		internal string keyFormat;
		internal const int DefaultDigits = 4;
		internal const string DefaultPrefix = "1";
		private TextBox nameTextBox;
		private Label label1;
		private Label label2;
		private ComboBox dataTypeComboBox;
		private Button okButton;
		private Label label7;
		private TextBox defaultExprTextBox;
		private CheckBox primaryCheckBox;
		private GroupBox keyPropGroupBox;
		private TextBox numTextBox;
		private Label label3;
		private Label label4;
		private TextBox charTextBox;
		private Label label5;
		private CheckBox makeToBrotherCheckBox;
		private Button closeButton;

		/// <summary>
		///     <c>AddPropertyForm2</c>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public
			AddPropertyForm2()
		{
			InitializeComponent();
			dataTypeComboBox.BeginUpdate();
			dataTypeComboBox.Items.AddRange( Model.japaneseTypeNames );
			dataTypeComboBox.EndUpdate();
			// Selecting the first type raises SelectedIndexChanged, which enables the key-format
			// group by that type before ShowDialog(Context) adjusts it.
			dataTypeComboBox.SelectedIndex = 0;
			charTextBox.Text = DefaultPrefix;
			numTextBox.Text = DefaultDigits.ToString();
		}

		private void AddPropertyForm_Load(
			object sender,
			EventArgs e )
		{
			nameTextBox.Text = propertyName;
			nameTextBox.Select();
			// Adding to siblings is offered only when the entity class has more than one entry in
			// Contexts.
			makeToBrotherCheckBox.Enabled = context.EntityClass.Contexts.Count > 1;
			makeToBrotherCheckBox.Checked = addToSiblings;
		}

		/// <summary>
		/// 項目追加終了ボタンをクリックした時のイベント処理を行います。
		/// </summary>
		private void OkButton_Click( object sender, EventArgs e )
		{
			propertyName = nameTextBox.Text.Trim();
			// An empty name is replaced by a generated unique name. A name already in the context
			// shows a warning and returns without setting DialogResult, so the dialog stays open.
			if (string.IsNullOrEmpty( propertyName )) {
				// 項目名のデフォルトはアルファベット項目名
				propertyName = context.GetUniquePropertyAlphabetsId( "" );
			} else if (context.GetProperty( propertyName ) != null) {
				Startup.ShowWarning( "指定した項目名は、既にこのコンテキストで定義されています。" );
				nameTextBox.Select();
				return;
			}
			dataType = Model.GetDataTypeByName( (dataTypeComboBox.SelectedItem as string)! );
			if (string.IsNullOrEmpty( defaultExprTextBox.Text )) {
				defaultExpression = null;
			} else {
				defaultExpression = defaultExprTextBox.Text;
			}

			if (primaryCheckBox.Checked) {
				if (dataType == Model.DataTypes.DateTime) {
					// 日時の時はシステム日時
					if (string.IsNullOrEmpty( defaultExpression )) {
						defaultExpression = "0";
					}
				} else if (Model.IsNumericType( dataType ) || dataType == Model.DataTypes.String) {
					// 数値または文字列
					int num;
					// A digit count that does not parse leaves num at 0, so no zeros are appended.
					int.TryParse( numTextBox.Text, out num );

					// Examples with 4 digits: String with prefix A gives 'A'0000. A numeric type
					// with no default and prefix 1 gives 10000, and with prefix X gives 'X'0000. A
					// numeric type that has a default expression gives 0000.
					String val = "";
					if (dataType == Model.DataTypes.String) {
						if (charTextBox.TextLength > 0) {
							val = '\'' + charTextBox.Text + '\'';
						}
					} else {
						if (string.IsNullOrEmpty( defaultExpression )) {
							// 初期値がなければ、接頭辞を初期値にセット
							int iniVal;
							if (int.TryParse( charTextBox.Text, out iniVal )) {
								val = iniVal.ToString();
							} else {
								val = '\'' + charTextBox.Text + '\'';
							}
						}
					}
					if (num > 0) {
						val += new string( '0', num );
					}
					// With no prefix and zero digits, val stays empty and keyFormat keeps its
					// earlier value.
					if (!string.IsNullOrEmpty( val )) {
						keyFormat = val;
					}
				}
				// Types that are neither DateTime, numeric nor String still become the primary
				// key, with no key format.
				isPrimaryKey = true;
			}

			addToSiblings = makeToBrotherCheckBox.Checked;
			DialogResult = DialogResult.OK;
		}

		private void NameTextBox_KeyPress( object sender, KeyPressEventArgs e )
		{
			// Enter moves focus along name, type and OK; Handled stops the key from being
			// processed further.
			if (e.KeyChar == '\r') {
				dataTypeComboBox.Focus();
				e.Handled = true;
			}
		}

		private void CharTextBox_KeyPress( object sender, KeyPressEventArgs e )
		{
			if (e.KeyChar == '\r') {
				numTextBox.Focus();
				e.Handled = true;
			}
		}

		private void NumTextBox_KeyPress( object sender, KeyPressEventArgs e )
		{
			if (e.KeyChar == '\r') {
				okButton.Focus();
				e.Handled = true;
			}
		}

		private void DataTypeComboBox_KeyPress( object sender, KeyPressEventArgs e )
		{
			if (e.KeyChar == '\r') {
				okButton.Focus();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Enables the group only for String or numeric types, whatever the primary checkbox shows;
		/// whichever of this handler and PrimaryCheckBox_CheckedChanged runs last decides.
		/// </summary>
		private void DataTypeComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			Model.DataTypes dataType = Model.GetDataTypeByName( (dataTypeComboBox.SelectedItem as string)! );
			bool enabled = dataType == Model.DataTypes.String || Model.IsNumericType( dataType );
			keyPropGroupBox.Enabled = enabled;
		}

		/// <summary>
		/// 主キーチェックボックスの状態が変わった時のイベント処理を行います。
		/// </summary>
		private void PrimaryCheckBox_CheckedChanged( object sender, EventArgs e )
		{
			keyPropGroupBox.Enabled = primaryCheckBox.Checked;
		}

		internal DialogResult ShowDialog( Context context )
		{
			this.context = context;
			// Key options appear only when the context has no key property yet and is not a
			// parameter context. When they are hidden, the height is cut to the checkbox top plus
			// one button height and 16, and the bottom-anchored buttons move up with it.
			bool visible = context.GetKeyProperty() == null && !context.IsParameterContext;

			primaryCheckBox.Visible = visible;
			keyPropGroupBox.Visible = visible;
			if (!visible) {
				ClientSize = new(ClientSize.Width,
							primaryCheckBox.Top +
							okButton.Height + 16);
			}
			// Checking the box raises CheckedChanged, which enables the group; otherwise the group
			// follows the current check state.
			if (visible && context.PropertyList.Count == 0) {
				// 項目が空であれば主キー
				primaryCheckBox.Checked = true;
			} else {
				keyPropGroupBox.Enabled = primaryCheckBox.Checked;
			}
			return ShowDialog();
		}

		protected override bool ProcessDialogKey( Keys e )
		{
			// Returning true consumes the key after the dialog is cancelled.
			if (e == Keys.Escape) {
				DialogResult = DialogResult.Cancel;
				return true;
			}
			return base.ProcessDialogKey( e );
		}

		/// <summary>
		/// ヘルプボタンクリック時のイベント処理を行います。
		/// </summary>
		private void AddPropertyForm_HelpButtonClicked( object sender, CancelEventArgs e )
		{
			Startup.OpenManualPage( @"AddPropertyForm" );
			// Cancelling keeps the form out of help-cursor mode after the manual page opens.
			e.Cancel = true;
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		/// <param name="disposing">マネージドリソースが破棄される場合<c>True</c>、されない場合<c>False</c></param>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			nameTextBox = new TextBox();
			label1 = new Label();
			label2 = new Label();
			dataTypeComboBox = new ComboBox();
			okButton = new Button();
			label7 = new Label();
			defaultExprTextBox = new TextBox();
			primaryCheckBox = new CheckBox();
			keyPropGroupBox = new GroupBox();
			label5 = new Label();
			numTextBox = new TextBox();
			label3 = new Label();
			label4 = new Label();
			charTextBox = new TextBox();
			makeToBrotherCheckBox = new CheckBox();
			closeButton = new Button();
			keyPropGroupBox.SuspendLayout();
			SuspendLayout();
			// 
			// NameTextBox
			// 
			nameTextBox.Location = new(99, 20);
			nameTextBox.Margin = new(4);
			nameTextBox.Name = @"NameTextBox";
			nameTextBox.Size = new(169, 30);
			nameTextBox.TabIndex = 1;
			nameTextBox.KeyPress += new KeyPressEventHandler( NameTextBox_KeyPress );
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new(14, 24);
			label1.Margin = new(0, 0, 0, 4);
			label1.Name = @"label1";
			label1.Size = new(64, 23);
			label1.TabIndex = 0;
			label1.Text = @"項目名";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new(14, 68);
			label2.Margin = new(0, 0, 0, 4);
			label2.Name = @"label2";
			label2.Size = new(70, 23);
			label2.TabIndex = 2;
			label2.Text = @"データ型";
			// 
			// DataTypeComboBox
			// 
			dataTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			dataTypeComboBox.FormattingEnabled = true;
			dataTypeComboBox.Location = new(99, 63);
			dataTypeComboBox.Margin = new(4);
			dataTypeComboBox.Name = @"DataTypeComboBox";
			dataTypeComboBox.Size = new(169, 31);
			dataTypeComboBox.TabIndex = 3;
			dataTypeComboBox.SelectedIndexChanged += new EventHandler( DataTypeComboBox_SelectedIndexChanged );
			dataTypeComboBox.KeyPress += new KeyPressEventHandler( DataTypeComboBox_KeyPress );
			// 
			// OkButton
			// 
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.Location = new(166, 317);
			okButton.Margin = new(4);
			okButton.Name = @"OkButton";
			okButton.Size = new(112, 34);
			okButton.TabIndex = 9;
			okButton.Text = @"追加";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += new EventHandler( OkButton_Click );
			// 
			// label7
			// 
			label7.AutoSize = true;
			label7.Location = new(14, 111);
			label7.Margin = new(0, 0, 0, 4);
			label7.Name = @"label7";
			label7.Size = new(64, 23);
			label7.TabIndex = 4;
			label7.Text = @"初期値";
			// 
			// DefaultExprTextBox
			// 
			defaultExprTextBox.Location = new(99,
				106);
			defaultExprTextBox.Margin = new(4);
			defaultExprTextBox.Name = @"DefaultExprTextBox";
			defaultExprTextBox.Size = new(169, 30);
			defaultExprTextBox.TabIndex = 5;
			defaultExprTextBox.TabStop = false;
			// 
			// PrimaryCheckBox
			// 
			primaryCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			primaryCheckBox.AutoSize = true;
			primaryCheckBox.Location = new(18,
				190);
			primaryCheckBox.Margin = new(4);
			primaryCheckBox.Name = @"PrimaryCheckBox";
			primaryCheckBox.Size = new(124, 27);
			primaryCheckBox.TabIndex = 7;
			primaryCheckBox.Text = @"主キーとする";
			primaryCheckBox.UseVisualStyleBackColor = true;
			primaryCheckBox.CheckedChanged += new EventHandler(PrimaryCheckBox_CheckedChanged);
			// 
			// KeyPropGroupBox
			// 
			keyPropGroupBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			keyPropGroupBox.Controls.Add( label5 );
			keyPropGroupBox.Controls.Add( numTextBox );
			keyPropGroupBox.Controls.Add( label3 );
			keyPropGroupBox.Controls.Add( label4 );
			keyPropGroupBox.Controls.Add( charTextBox );
			keyPropGroupBox.Location = new(12, 227);
			keyPropGroupBox.Margin = new(4);
			keyPropGroupBox.Name = @"KeyPropGroupBox";
			keyPropGroupBox.Padding = new(4);
			keyPropGroupBox.Size = new(267, 70);
			keyPropGroupBox.TabIndex = 8;
			keyPropGroupBox.TabStop = false;
			keyPropGroupBox.Text = @"主キー採番書式";
			// 
			// label5
			// 
			label5.AutoSize = true;
			label5.Location = new(231, 30);
			label5.Margin = new(0, 0, 0, 4);
			label5.Name = @"label5";
			label5.Size = new(28, 23);
			label5.TabIndex = 4;
			label5.Text = @"桁";
			// 
			// NumTextBox
			// 
			numTextBox.ImeMode = ImeMode.Disable;
			numTextBox.Location = new(190, 27);
			numTextBox.Margin = new(4);
			numTextBox.Name = @"NumTextBox";
			numTextBox.RightToLeft = RightToLeft.Yes;
			numTextBox.Size = new(37, 30);
			numTextBox.TabIndex = 3;
			numTextBox.Text = @"0";
			numTextBox.KeyPress += new KeyPressEventHandler( NumTextBox_KeyPress );
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new(140, 30);
			label3.Margin = new(0, 0, 0, 4);
			label3.Name = @"label3";
			label3.Size = new(46, 23);
			label3.TabIndex = 2;
			label3.Text = @"数字";
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new(14, 30);
			label4.Margin = new(0, 0, 0, 4);
			label4.Name = @"label4";
			label4.Size = new(64, 23);
			label4.TabIndex = 0;
			label4.Text = @"接頭辞";
			// 
			// CharTextBox
			// 
			charTextBox.ImeMode = ImeMode.Disable;
			charTextBox.Location = new(82, 27);
			charTextBox.Margin = new(4);
			charTextBox.Name = @"CharTextBox";
			charTextBox.Size = new(54, 30);
			charTextBox.TabIndex = 1;
			charTextBox.KeyPress += new KeyPressEventHandler( CharTextBox_KeyPress );
			// 
			// MakeToBrotherCheckBox
			// 
			makeToBrotherCheckBox.AutoSize = true;
			makeToBrotherCheckBox.Location = new(18,
				148);
			makeToBrotherCheckBox.Name = @"MakeToBrotherCheckBox";
			makeToBrotherCheckBox.Size = new(246, 27);
			makeToBrotherCheckBox.TabIndex = 6;
			makeToBrotherCheckBox.Text = @"兄弟コンテキストにも追加する";
			makeToBrotherCheckBox.UseVisualStyleBackColor = true;
			// 
			// CloseButton
			// 
			closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			closeButton.DialogResult = DialogResult.Cancel;
			closeButton.Location = new(46, 317);
			closeButton.Margin = new(4);
			closeButton.Name = @"CloseButton";
			closeButton.Size = new(112, 34);
			closeButton.TabIndex = 10;
			closeButton.Text = @"閉じる";
			closeButton.UseVisualStyleBackColor = true;
			// 
			// AddPropertyForm2
			// 
			AutoScaleDimensions = new(144F, 144F);
			AutoScaleMode = AutoScaleMode.Dpi;
			CancelButton = closeButton;
			ClientSize = new(291, 363);
			Controls.Add( closeButton );
			Controls.Add( makeToBrotherCheckBox );
			Controls.Add( label1 );
			Controls.Add( label7 );
			Controls.Add( keyPropGroupBox );
			Controls.Add( label2 );
			Controls.Add( defaultExprTextBox );
			Controls.Add( okButton );
			Controls.Add( nameTextBox );
			Controls.Add( primaryCheckBox );
			Controls.Add( dataTypeComboBox );
			Font = new(@"Meiryo UI", 9F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			HelpButton = true;
			Margin = new(4);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = @"AddPropertyForm";
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = @"項目の追加";
			HelpButtonClicked += new CancelEventHandler(AddPropertyForm_HelpButtonClicked);
			Load += new EventHandler(AddPropertyForm_Load);
			keyPropGroupBox.ResumeLayout( false );
			keyPropGroupBox.PerformLayout();
			ResumeLayout( false );
			PerformLayout();
		}
		#endregion
	}
}
