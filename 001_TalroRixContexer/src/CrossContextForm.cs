/*
 * Collects the settings for a cross expansion of one base context and applies them to the project.
 * The Load handler fills the axis list from the project's contexts, picking an axis refills the
 * title list from that axis's properties, and the register click resolves the axis, title, content
 * name and value type into a new extension on the base context. The selected axis context and
 * title property are held in fields between these events. The register button's dialog result
 * closes the form after its click handler runs.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Uses the constructor's base context as the expansion source and its project for all lookups.
	/// </summary>
	class CrossContextForm : Form
	{
		/// <summary>
		/// Taken from the base context so that the axis lookup and creation use the same project.
		/// </summary>
		private Project mProject;
		private Context mBaseContext;
		/// <summary>
		/// Stays null until an axis is picked from the list, so the register click falls back to
		/// the typed text.
		/// </summary>
		private Context mCrossContext;
		/// <summary>
		/// Is null when the title was typed or nothing was picked; the register click then ensures
		/// or defaults it.
		/// </summary>
		private Context.Property mTitleProperty;
		private System.ComponentModel.IContainer components = null;
		private CustomComboBox mCombAxisContext;
		private System.Windows.Forms.ComboBox mComboTitle;
		private System.Windows.Forms.Label mLabelAxisContext;
		private System.Windows.Forms.Label mLabelTitle;
		private System.Windows.Forms.Button mRegisterButton;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button mCloseButton;
		private System.Windows.Forms.Label mLabelValueType;
		private System.Windows.Forms.ComboBox mComboValueType;
		private System.Windows.Forms.Label mLabelMessage;
		private System.Windows.Forms.TextBox mTextBoxContentName;
		private System.Windows.Forms.Label mLabelContentName;
		public CrossContextForm(Context baseContext)
		{
			mBaseContext = baseContext;
			mProject = baseContext.Project;
			InitializeComponent();
		}
		private void CrossContextForm_Load(object sender, System.EventArgs e)
		{
			mCombAxisContext.BeginUpdate();
			foreach (Context context in mProject.ContextClassList)
			{
				// Excludes connect-type contexts and the base context itself, so a context cannot
				// be its own axis.
				if (context.ContextType != Context.UseType.Connect && context != mBaseContext)
				{
					mCombAxisContext.Items.Add(context.Id);
				}
			}
			mCombAxisContext.EndUpdate();

			ContextSelectControl selectControl = new ContextSelectControl(mProject);
			selectControl.OnlyListed = true;
			mCombAxisContext.DropDownControl = selectControl;

			mTextBoxContentName.Text = "内容";
			mComboValueType.Items.AddRange(Model.japaneseTypeNames);
			// Selects the third type name, which needs at least three entries in the list.
			mComboValueType.SelectedIndex = 2;
		}

		private void mCombAxisContext_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			mCrossContext = mProject.GetContext((string)mCombAxisContext.SelectedItem);
			// A selection that matches no context leaves the title list as it was.
			if (mCrossContext == null)
			{
				return;
			}
			// A title picked from the old axis list is dropped with its text; a typed title is kept.
			if (mTitleProperty != null)
			{
				mComboTitle.Text = "";
			}
			mComboTitle.Items.Clear();
			mTitleProperty = null;
			mComboTitle.BeginUpdate();
			foreach (Context.Property property in mCrossContext.PropertyList)
			{
				mComboTitle.Items.Add(property.Id);
			}
			mComboTitle.EndUpdate();
		}

		private void mComboTitle_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Looks up the title only in the current axis context's properties.
			mTitleProperty = mCrossContext.GetProperty((string)mComboTitle.SelectedItem);
		}
		private void mRegisterButton_Click(object sender, System.EventArgs e)
		{
			// The axis is taken from the selection first, then from an existing context with the
			// typed name, and otherwise a new panel context is created with a unique id, its
			// primary key property and a frame.
			if (mCrossContext == null)
			{
				if (mCombAxisContext.Text.Length == 0)
				{
					Startup.ShowWarning((LocalizedMessage)("展開軸コンテキスト名を入力してください。"));
					return;
				}
				mCrossContext = mProject.GetContext(mCombAxisContext.Text);
				if (mCrossContext == null)
				{
					string contextId = mProject.MakeUniqueContextId(mCombAxisContext.Text);
					mCrossContext = mProject.AddContext(contextId, Context.UseType.Panel);
					mCrossContext.AddProperty(mCrossContext.EntityClass.PrimaryKey);
					mCrossContext.EnsureFrame();
				}
			}
			// A typed title is ensured on the axis as a string property, and with no title at all
			// the axis key property is used.
			if (mTitleProperty == null)
			{
				if (mComboTitle.Text.Length > 0)
				{
					mTitleProperty = mCrossContext.EnsureProperty(mComboTitle.Text, Model.DataTypes.String);
				}
				else
				{
					mTitleProperty = mCrossContext.GetKeyProperty();
				}
			}
			Model.DataTypes type = Model.GetDataTypeByName((string)mComboValueType.SelectedItem);
			string contentName = mTextBoxContentName.Text;
			if (string.IsNullOrEmpty(contentName))
			{
				contentName = "内容";
			}
			// Gives the base context a unique string key first if it has none.
			if (mBaseContext.GetKeyProperty() == null)
			{
				Entity.Attribute keyAttr = mBaseContext.EntityClass.CreateUniqueStringKey();
				mBaseContext.AddProperty(keyAttr);
			}
			Context.ExtendClass extension = mBaseContext.CreateExtension(mCrossContext, null, false);
			extension.EnsureStyledProperty(contentName, type);
			extension.TimeKey = mTitleProperty;
			extension.IsVisibleInView = true;
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Escape)
			{
				Close();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		private void CrossContextForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Startup.OpenManualPage("CrossContextForm");
			// Cancelling keeps the form from entering help-cursor mode after the manual page
			// opens.
			e.Cancel = true;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) { if( components != null ){ components.Dispose(); } }
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			mCombAxisContext = new CustomComboBox();
			mComboTitle = new System.Windows.Forms.ComboBox();
			mLabelAxisContext = new System.Windows.Forms.Label();
			mLabelTitle = new System.Windows.Forms.Label();
			mRegisterButton = new System.Windows.Forms.Button();
			flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			mCloseButton = new System.Windows.Forms.Button();
			mLabelValueType = new System.Windows.Forms.Label();
			mComboValueType = new System.Windows.Forms.ComboBox();
			mLabelMessage = new System.Windows.Forms.Label();
			mTextBoxContentName = new System.Windows.Forms.TextBox();
			mLabelContentName = new System.Windows.Forms.Label();
			flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			mCombAxisContext.AllowResizeDropDown = true;
			mCombAxisContext.ControlSize = new System.Drawing.Size(1,1);
			mCombAxisContext.DropDownControl = null;
			mCombAxisContext.DropSize = new System.Drawing.Size(450,450);
			mCombAxisContext.FormattingEnabled = true;
			mCombAxisContext.Location = new System.Drawing.Point(151, 57);
			mCombAxisContext.Margin = new System.Windows.Forms.Padding(4);
			mCombAxisContext.Name = "AxisContextComboBox";
			mCombAxisContext.Size = new System.Drawing.Size(326, 31);
			mCombAxisContext.TabIndex = 1;
			mCombAxisContext.SelectedIndexChanged += new System.EventHandler(mCombAxisContext_SelectedIndexChanged);
			mComboTitle.FormattingEnabled = true;
			mComboTitle.Location = new System.Drawing.Point(151, 103);
			mComboTitle.Margin = new System.Windows.Forms.Padding(4);
			mComboTitle.Name = "TitleComboBox";
			mComboTitle.Size = new System.Drawing.Size(326, 31);
			mComboTitle.TabIndex = 3;
			mComboTitle.SelectedIndexChanged += new System.EventHandler(mComboTitle_SelectedIndexChanged);
			mLabelAxisContext.AutoSize = true;
			mLabelAxisContext.Location = new System.Drawing.Point(16, 60);
			mLabelAxisContext.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			mLabelAxisContext.Name = "label1";
			mLabelAxisContext.Size = new System.Drawing.Size(127, 23);
			mLabelAxisContext.TabIndex = 0;
			mLabelAxisContext.Text = "軸コンテキスト名";
			mLabelTitle.AutoSize = true;
			mLabelTitle.Location = new System.Drawing.Point(16, 106);
			mLabelTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			mLabelTitle.Name = "label2";
			mLabelTitle.Size = new System.Drawing.Size(100, 23);
			mLabelTitle.TabIndex = 2;
			mLabelTitle.Text = "軸表題項目";
			mRegisterButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			mRegisterButton.Location = new System.Drawing.Point(374, 8);
			mRegisterButton.Margin = new System.Windows.Forms.Padding(4);
			mRegisterButton.Name = "RegisterButton";
			mRegisterButton.Size = new System.Drawing.Size(112, 34);
			mRegisterButton.TabIndex = 0;
			mRegisterButton.Text = "登録";
			mRegisterButton.UseVisualStyleBackColor = true;
			mRegisterButton.Click += new System.EventHandler(mRegisterButton_Click);
			flowLayoutPanel1.Controls.Add(mRegisterButton);
			flowLayoutPanel1.Controls.Add(mCloseButton);
			flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			flowLayoutPanel1.Location = new System.Drawing.Point(0, 250);
			flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
			flowLayoutPanel1.Name = "flowLayoutPanel1";
			flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(4);
			flowLayoutPanel1.Size = new System.Drawing.Size(498, 51);
			flowLayoutPanel1.TabIndex = 6;
			mCloseButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			mCloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			mCloseButton.Location = new System.Drawing.Point(254, 8);
			mCloseButton.Margin = new System.Windows.Forms.Padding(4);
			mCloseButton.Name = "CloseButton";
			mCloseButton.Size = new System.Drawing.Size(112, 34);
			mCloseButton.TabIndex = 1;
			mCloseButton.Text = "閉じる";
			mCloseButton.UseVisualStyleBackColor = true;
			mLabelValueType.AutoSize = true;
			mLabelValueType.Location = new System.Drawing.Point(16, 198);
			mLabelValueType.Margin = new System.Windows.Forms.Padding(0,0,0,4);
			mLabelValueType.Name = "label3";
			mLabelValueType.Size = new System.Drawing.Size(121, 23);
			mLabelValueType.TabIndex = 4;
			mLabelValueType.Text = "内容のデータ型";
			mComboValueType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			mComboValueType.FormattingEnabled = true;
			mComboValueType.Location = new System.Drawing.Point(151, 195);
			mComboValueType.Margin = new System.Windows.Forms.Padding(4);
			mComboValueType.Name = "DataTypeComboBox";
			mComboValueType.Size = new System.Drawing.Size(185, 31);
			mComboValueType.TabIndex = 5;
			mLabelMessage.AutoSize = true;
			mLabelMessage.Location = new System.Drawing.Point(13, 13);
			mLabelMessage.Name = "label4";
			mLabelMessage.Size = new System.Drawing.Size(457, 23);
			mLabelMessage.TabIndex = 10;
			mLabelMessage.Text = "クロス展開で展開軸コンテキストと内容項目を設定してください。";
			mTextBoxContentName.Location = new System.Drawing.Point(151, 151);
			mTextBoxContentName.Name = "ContentNameTextBox";
			mTextBoxContentName.Size = new System.Drawing.Size(326, 30);
			mTextBoxContentName.TabIndex = 11;
			mLabelContentName.AutoSize = true;
			mLabelContentName.Location = new System.Drawing.Point(16, 154);
			mLabelContentName.Margin = new System.Windows.Forms.Padding(0,0,0,4);
			mLabelContentName.Name = "label5";
			mLabelContentName.Size = new System.Drawing.Size(115, 23);
			mLabelContentName.TabIndex = 12;
			mLabelContentName.Text = "内容の項目名";
			AcceptButton = mRegisterButton;
			AutoScaleDimensions = new System.Drawing.SizeF(144f,144f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			ClientSize = new System.Drawing.Size(498, 301);
			Controls.Add(mLabelContentName);
			Controls.Add(mTextBoxContentName);
			Controls.Add(mLabelMessage);
			Controls.Add(mLabelValueType);
			Controls.Add(mComboValueType);
			Controls.Add(flowLayoutPanel1);
			Controls.Add(mLabelTitle);
			Controls.Add(mLabelAxisContext);
			Controls.Add(mComboTitle);
			Controls.Add(mCombAxisContext);
			Font = new System.Drawing.Font("Meiryo UI",9F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,128);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			HelpButton = true;
			Margin = new System.Windows.Forms.Padding(4);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "CrossContextForm";
			ShowIcon = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "クロス展開設定";
			HelpButtonClicked += new System.ComponentModel.CancelEventHandler(CrossContextForm_HelpButtonClicked);
			Load += new System.EventHandler(CrossContextForm_Load);
			flowLayoutPanel1.ResumeLayout( false );
			this.ResumeLayout( false );
			this.PerformLayout();
		}
	}
}
