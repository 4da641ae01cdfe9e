/*
 * Runs a two-step wizard that sets up input assistance for a home context, taking candidate values
 * from another context in the project. Only one tab page is shown at a time: step 1 picks the
 * source context and how it is shown, and step 2 picks which of its properties to carry over and
 * whether to add a key-based lookup. The shared awayContext field is set during selection and by
 * Next. RegisterButton_Click then does all the project changes in order: an optional copy of the
 * source, an assist relation with value pairs, an optional transcript relation, an optional frame
 * move, and finally MarkDirty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TalroRix;

namespace TalroRix.Contexer {
	internal class AssistWizardForm: ContexerDialog {
		/// <summary>
		/// Set once by the constructor; every relation built by this form uses it as the home side.
		/// </summary>
		private Context homeContext;
		/// <summary>
		/// Stays null until a name resolves to a context; while it is null, Register does nothing.
		/// </summary>
		private Context awayContext;

		private System.ComponentModel.IContainer components = null;
		private TabControl tabControl1;
		private TabPage tabPage1;
		private TabPage tabPage2;
		private ComboBox HomeKeyComboBox;
		private Label label2;
		private Button NextButton;
		private ComboBox AwayContextComboBox;
		private Label label1;
		private Label label4;
		private CheckedListBox AwayPropertyListBox;
		private GroupBox groupBox1;
		private CheckBox CanDragDropCheckBox;
		private Button PrevButton;
		private Button RegisterButton;
		private CheckBox DuplicateContextCheckBox;
		private CheckBox LookupCheckBox;
		private CheckBox UseDefaultCheckBox;
		private CheckBox CreateHomeKeyCheckBox;
		private FlowLayoutPanel flowLayoutPanel1;
		private Button CloseButton;
		private GroupBox groupBox2;
		private RadioButton AssistInsideRadioButton;
		private RadioButton ShowPopupRadioButton;

		public AssistWizardForm(Context contextF): base(contextF.Project) {
			homeContext = contextF;

			InitializeComponent();
			LookupCheckBox.Checked = false;
		}

		private void ShowStep1() {
			tabControl1.SuspendLayout();
			// Clearing and adding back a single page hides the other step's tab, so a step can't
			// be picked from the tab headers.
			tabControl1.TabPages.Clear();
			tabControl1.TabPages.Add(tabPage1);
			tabControl1.ResumeLayout();
			PrevButton.Enabled = false;

			NextButton.Visible = true;
			RegisterButton.Visible = false;
		}

		private void ShowStep2() {
			tabControl1.SuspendLayout();
			tabControl1.TabPages.Clear();
			tabControl1.TabPages.Add(tabPage2);
			tabControl1.ResumeLayout();
			PrevButton.Enabled = true;

			NextButton.Visible = false;
			RegisterButton.Visible = true;
		}

		private void AssistWizardForm_Load(object sender, EventArgs e) {
			ShowStep1();

			// 補助先の項目の候補を表示

			HomeKeyComboBox.BeginUpdate();
			HomeKeyComboBox.Items.Clear();

			foreach (Context.Property property in homeContext.PropertyList) {
				HomeKeyComboBox.Items.Add(property.Id);
			}
			HomeKeyComboBox.EndUpdate();

			// 入力補助画面となるコンテキストの候補を表示

			AwayContextComboBox.BeginUpdate();
			AwayContextComboBox.Items.Clear();

			foreach (Context context in project.ContextClassList) {
				// The list leaves out the home context itself and every context of the Connect use
				// type.
				if (context != homeContext && context.ContextType != Context.UseType.Connect) {
					AwayContextComboBox.Items.Add(context.Id);
				}
			}
			AwayContextComboBox.EndUpdate();
		}

		private void AwayContextComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			// Reloads the property list whenever a list entry is picked. Typed text is resolved
			// again by Next.
			awayContext = project.GetContext(AwayContextComboBox.Text);

			// 入力補助画面となるコンテキストの項目候補を表示

			AwayPropertyListBox.BeginUpdate();
			AwayPropertyListBox.Items.Clear();

			foreach (Context.Property property in awayContext.PropertyList) {
				AwayPropertyListBox.Items.Add(property.Id);
			}
			AwayPropertyListBox.EndUpdate();
		}

		private void NextButton_Click(object sender, EventArgs e) {
			// The trimmed name is written back, so a blank or unknown name shows a warning and the
			// wizard stays on step 1.
			AwayContextComboBox.Text = AwayContextComboBox.Text.Trim();

			if (AwayContextComboBox.Text.Length == 0) {
				Startup.ShowWarning((LocalizedMessage)"入力補助画面となるコンテキストを指定してください。", this);
				return;
			}

			awayContext = project.GetContext(AwayContextComboBox.Text);

			if (awayContext == null) {
				Startup.ShowWarning((LocalizedMessage)"入力補助画面となるコンテキストを指定してください。", this);
				return;
			}

			ShowStep2();

			// 入力補助画面となるコンテキストの項目候補を表示

			AwayPropertyListBox.BeginUpdate();
			// Rebuilding the list drops earlier checks. Going back to step 1 and then Next again
			// clears any properties already checked.
			AwayPropertyListBox.Items.Clear();

			foreach (Context.Property property in awayContext.PropertyList) {
				AwayPropertyListBox.Items.Add(property.Id);
			}
			AwayPropertyListBox.EndUpdate();
		}

		private void PrevButton_Click(object sender, EventArgs e) {
			ShowStep1();
		}

		private void RegisterButton_Click(object sender, EventArgs e) {
			if (awayContext == null) {
				return;
			}
			var target = awayContext;
			Context.Property homeKey = null;

			if (LookupCheckBox.Checked) {
				homeKey = homeContext.GetProperty(HomeKeyComboBox.Text);

				// With lookup on, a home key must be named unless "new" is checked. Setting
				// DialogResult to None keeps the dialog open, even though RegisterButton carries
				// DialogResult OK.
				if (homeKey == null && !CreateHomeKeyCheckBox.Checked) {
					Startup.ShowWarning((LocalizedMessage)"補助先の連携キー項目を指定してください。", this);
					DialogResult = DialogResult.None;
					return;
				}
			}

			if (DuplicateContextCheckBox.Checked) {
				// The copy gets a unique Id built from the source Id and becomes the target, so
				// every relation and frame change below points at the copy instead of the
				// original.
				Context context = project.AddContext(project.MakeUniqueContextId(awayContext.Id + "_補助"), Context.UseType.Intermediary, target.EntityClass);
				context.Remark = "[自動生成]入力補助ウィザード";
				context.Copy(awayContext);
				context.ReloadRecords();
				context.MakeContextClass();
				target = context;
			}

			string assistName = project.MakeUniqueRelationName2(target.Id + "から入力補助する");
			Context.AssistRelation assistRelation = new Context.AssistRelation(homeContext, target, assistName);
			assistRelation.Remark = "[自動生成]入力補助ウィザード";
			project.AddContextRelation(assistRelation);

			// The popup radio choice maps to IsDetail, and the frame move further down runs only
			// when it is not chosen.
			assistRelation.IsDetail = ShowPopupRadioButton.Checked;
			assistRelation.FlagA = CanDragDropCheckBox.Checked;

			assistRelation.FlagB = true;
			assistRelation.IsOptional = false;
			assistRelation.FlagE = UseDefaultCheckBox.Checked;
			assistRelation.ValueCorrespondences.Clear();

			foreach (string name in AwayPropertyListBox.CheckedItems) {
				Context.Property awayProperty = target.GetProperty(name);

				Context.Property homeProperty = homeContext.GetProperty(awayProperty.Id);

				// A home field is reused only when both its Id and data type match. If either
				// differs, a field with a unique Id based on the away Id is added.
				if (homeProperty == null || homeProperty.DataType != awayProperty.DataType) {
					homeProperty = homeContext.AddProperty(homeProperty == null ? awayProperty.Id : homeContext.GetUniquePropertyId(awayProperty.Id), awayProperty.DataType);
					homeProperty.SetDefaultStyle();
					homeProperty.Remark = "[自動生成]入力補助ウィザード";
				}

				assistRelation.AddValuePair(homeProperty, awayProperty);
			}

			if (LookupCheckBox.Checked) {
				string transcriptName = project.MakeUniqueRelationName2(target.Id + "から補完する");
				Context.TranscriptRelation transcriptRelation = new Context.TranscriptRelation(homeContext, target, transcriptName);
				transcriptRelation.FlagC = true;
				transcriptRelation.IsRequired = true;
				transcriptRelation.Remark = "[自動生成]入力補助ウィザード";
				project.AddContextRelation(transcriptRelation);

				var keyProperty = target.GetKeyProperty();

				// With no home key given, the key is taken from the assist pair whose away side is
				// the target's key property. For example, if the target's key "Code" was checked,
				// the home "Code" paired with it is reused. Otherwise a new home property with the
				// key's Id and type is added.
				if (homeKey == null) {
					foreach (Context.Relation.Correspondence correspondence in assistRelation.ValueCorrespondences) {
						if (correspondence.Away == keyProperty) {
							homeKey = correspondence.Home;
							break;
						}
					}

					if (homeKey == null) {
						homeKey = homeContext.AddProperty(keyProperty.Id, keyProperty.DataType);
						homeKey.Remark = "[自動生成]入力補助ウィザード";
					}
				}

				transcriptRelation.KeyCorrespondences.Clear();
				transcriptRelation.AddKeyPair(homeKey, keyProperty);

				transcriptRelation.ValueCorrespondences.Clear();

				// The pair for the key itself is left out, so the key is matched by the key pair
				// and is not also copied as a value.
				foreach (Context.Relation.Correspondence correspondence in assistRelation.ValueCorrespondences) {
					if (correspondence.Home != homeKey) {
						transcriptRelation.AddValuePair(correspondence.Home, correspondence.Away);
					}
				}
			}

			// Embedding detaches the target from its own frame layout and appends it to the home
			// frame at the next index, ContextCount. The home layout is then split vertically.
			// Nothing moves when the target has no frame or already shares the home frame.
			if (AssistInsideRadioButton.Checked && !ShowPopupRadioButton.Checked && target.Frame != null && homeContext.Frame != target.Frame) {
				Frame awayFrame = target.Frame;
				Frame homeFrame = homeContext.Frame;
				awayFrame.Layout.RemoveSlot(target.StoreState.FrameIndex);
				target.Frame = homeFrame;
				target.StoreState.FrameIndex = homeFrame.ContextCount;
				homeFrame.Layout.Split(LayoutTree.NodeKind.Vertical);
			}
			project.MarkDirty();
		}

		private void LookupCheckBox_CheckedChanged(object sender, EventArgs e) {
			label2.Enabled = LookupCheckBox.Checked;
			HomeKeyComboBox.Enabled = LookupCheckBox.Checked;
			CreateHomeKeyCheckBox.Enabled = LookupCheckBox.Checked;
		}

		private void CreateHomeKeyCheckBox_CheckedChanged(object sender, EventArgs e) {
			// With "new" checked, the key is found or created during Register, so no name is
			// needed here.
			HomeKeyComboBox.Enabled = !CreateHomeKeyCheckBox.Checked;
		}

		private void CloseButton_Click(object sender, EventArgs e) {
			// Reports OK whether or not Register was used.
			DialogResult = DialogResult.OK;
			Close();
		}

		protected override bool ProcessDialogKey(Keys keyData) {
			// Escape closes the form and leaves DialogResult as it is.
			if (keyData == Keys.Escape) {
				Close();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		private void AssistWizardForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e) {
			Startup.OpenManualPage("WzAssistForm");
			// Cancelling keeps the form out of the context-help cursor mode after the manual page
			// is opened.
			e.Cancel = true;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both tab pages are added here, but the Load handler cuts the tabs back to step 1.
		/// CreateHomeKeyCheckBox starts checked, HomeKeyComboBox starts disabled, RegisterButton
		/// starts hidden, and the popup option starts selected.
		/// </summary>
		private void InitializeComponent() {
			tabControl1 = new TabControl();
			tabPage1 = new TabPage();
			DuplicateContextCheckBox = new CheckBox();
			groupBox1 = new GroupBox();
			UseDefaultCheckBox = new CheckBox();
			CanDragDropCheckBox = new CheckBox();
			AwayContextComboBox = new ComboBox();
			label1 = new Label();
			tabPage2 = new TabPage();
			groupBox2 = new GroupBox();
			LookupCheckBox = new CheckBox();
			CreateHomeKeyCheckBox = new CheckBox();
			label2 = new Label();
			HomeKeyComboBox = new ComboBox();
			label4 = new Label();
			AwayPropertyListBox = new CheckedListBox();
			NextButton = new Button();
			PrevButton = new Button();
			RegisterButton = new Button();
			flowLayoutPanel1 = new FlowLayoutPanel();
			CloseButton = new Button();
			ShowPopupRadioButton = new RadioButton();
			AssistInsideRadioButton = new RadioButton();
			tabControl1.SuspendLayout();
			tabPage1.SuspendLayout();
			groupBox1.SuspendLayout();
			tabPage2.SuspendLayout();
			groupBox2.SuspendLayout();
			flowLayoutPanel1.SuspendLayout();
			SuspendLayout();
			tabControl1.Controls.Add(tabPage1);
			tabControl1.Controls.Add(tabPage2);
			tabControl1.Dock = DockStyle.Fill;
			tabControl1.Location = new Point(0, 0);
			tabControl1.Margin = new Padding(4);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new Size(456, 358);
			tabControl1.TabIndex = 0;
			tabPage1.Controls.Add(AssistInsideRadioButton);
			tabPage1.Controls.Add(DuplicateContextCheckBox);
			tabPage1.Controls.Add(ShowPopupRadioButton);
			tabPage1.Controls.Add(groupBox1);
			tabPage1.Controls.Add(AwayContextComboBox);
			tabPage1.Controls.Add(label1);
			tabPage1.Location = new Point(4, 32);
			tabPage1.Margin = new Padding(4);
			tabPage1.Name = "tabPage1";
			tabPage1.Padding = new Padding(4);
			tabPage1.Size = new Size(448, 322);
			tabPage1.TabIndex = 0;
			tabPage1.Text = "ステップ1";
			tabPage1.UseVisualStyleBackColor = true;
			DuplicateContextCheckBox.AutoSize = true;
			DuplicateContextCheckBox.Location = new Point(258, 57);
			DuplicateContextCheckBox.Margin = new Padding(4);
			DuplicateContextCheckBox.Name = "DuplicateContextCheckBox";
			DuplicateContextCheckBox.Size = new Size(155, 27);
			DuplicateContextCheckBox.TabIndex = 2;
			DuplicateContextCheckBox.Text = "コピーを生成する";
			DuplicateContextCheckBox.UseVisualStyleBackColor = true;
			groupBox1.Controls.Add(UseDefaultCheckBox);
			groupBox1.Controls.Add(CanDragDropCheckBox);
			groupBox1.Location = new Point(26, 176);
			groupBox1.Margin = new Padding(4);
			groupBox1.Name = "groupBox1";
			groupBox1.Padding = new Padding(4);
			groupBox1.Size = new Size(323, 112);
			groupBox1.TabIndex = 5;
			groupBox1.TabStop = false;
			groupBox1.Text = "詳細設定";
			UseDefaultCheckBox.AutoSize = true;
			UseDefaultCheckBox.Location = new Point(16, 73);
			UseDefaultCheckBox.Margin = new Padding(4);
			UseDefaultCheckBox.Name = "UseDefaultCheckBox";
			UseDefaultCheckBox.Size = new Size(232, 27);
			UseDefaultCheckBox.TabIndex = 1;
			UseDefaultCheckBox.Text = "既定値は選択行の値とする";
			UseDefaultCheckBox.UseVisualStyleBackColor = true;
			CanDragDropCheckBox.AutoSize = true;
			CanDragDropCheckBox.Location = new Point(16, 34);
			CanDragDropCheckBox.Margin = new Padding(4);
			CanDragDropCheckBox.Name = "CanDragDropCheckBox";
			CanDragDropCheckBox.Size = new Size(280, 27);
			CanDragDropCheckBox.TabIndex = 0;
			CanDragDropCheckBox.Text = "ドラッグ＆ドロップで追加可能とする";
			CanDragDropCheckBox.UseVisualStyleBackColor = true;
			AwayContextComboBox.FormattingEnabled = true;
			AwayContextComboBox.Location = new Point(24, 54);
			AwayContextComboBox.Margin = new Padding(4);
			AwayContextComboBox.Name = "AwayContextComboBox";
			AwayContextComboBox.Size = new Size(223, 31);
			AwayContextComboBox.TabIndex = 1;
			AwayContextComboBox.SelectedIndexChanged += AwayContextComboBox_SelectedIndexChanged;
			label1.AutoSize = true;
			label1.Location = new Point(21, 18);
			label1.Margin = new Padding(4, 0, 4, 0);
			label1.Name = "label1";
			label1.Size = new Size(328, 23);
			label1.TabIndex = 0;
			label1.Text = "入力補助の候補があるコンテキスト(補助元)";
			tabPage2.Controls.Add(groupBox2);
			tabPage2.Controls.Add(label4);
			tabPage2.Controls.Add(AwayPropertyListBox);
			tabPage2.Location = new Point(4, 32);
			tabPage2.Margin = new Padding(4);
			tabPage2.Name = "tabPage2";
			tabPage2.Padding = new Padding(4);
			tabPage2.Size = new Size(448, 322);
			tabPage2.TabIndex = 1;
			tabPage2.Text = "ステップ2";
			tabPage2.UseVisualStyleBackColor = true;
			groupBox2.Controls.Add(LookupCheckBox);
			groupBox2.Controls.Add(CreateHomeKeyCheckBox);
			groupBox2.Controls.Add(label2);
			groupBox2.Controls.Add(HomeKeyComboBox);
			groupBox2.Location = new Point(14, 183);
			groupBox2.Margin = new Padding(4);
			groupBox2.Name = "groupBox2";
			groupBox2.Padding = new Padding(4);
			groupBox2.Size = new Size(420, 122);
			groupBox2.TabIndex = 9;
			groupBox2.TabStop = false;
			groupBox2.Text = "自動補完";
			LookupCheckBox.AutoSize = true;
			LookupCheckBox.Location = new Point(14, 34);
			LookupCheckBox.Margin = new Padding(4);
			LookupCheckBox.Name = "LookupCheckBox";
			LookupCheckBox.Size = new Size(402, 27);
			LookupCheckBox.TabIndex = 2;
			LookupCheckBox.Text = "補助先の項目の確定時に、上記の項目を補完する";
			LookupCheckBox.UseVisualStyleBackColor = true;
			LookupCheckBox.CheckedChanged += LookupCheckBox_CheckedChanged;
			CreateHomeKeyCheckBox.AutoSize = true;
			CreateHomeKeyCheckBox.Checked = true;
			CreateHomeKeyCheckBox.CheckState = CheckState.Checked;
			CreateHomeKeyCheckBox.Location = new Point(338, 75);
			CreateHomeKeyCheckBox.Margin = new Padding(4);
			CreateHomeKeyCheckBox.Name = "CreateHomeKeyCheckBox";
			CreateHomeKeyCheckBox.Size = new Size(72, 27);
			CreateHomeKeyCheckBox.TabIndex = 4;
			CreateHomeKeyCheckBox.Text = "新規";
			CreateHomeKeyCheckBox.UseVisualStyleBackColor = true;
			CreateHomeKeyCheckBox.CheckedChanged += CreateHomeKeyCheckBox_CheckedChanged;
			label2.AutoSize = true;
			label2.Location = new Point(9, 76);
			label2.Margin = new Padding(4, 0, 4, 0);
			label2.Name = "label2";
			label2.Size = new Size(115, 23);
			label2.TabIndex = 3;
			label2.Text = "補助先の項目";
			HomeKeyComboBox.Enabled = false;
			HomeKeyComboBox.FormattingEnabled = true;
			HomeKeyComboBox.Location = new Point(134, 72);
			HomeKeyComboBox.Margin = new Padding(4);
			HomeKeyComboBox.Name = "HomeKeyComboBox";
			HomeKeyComboBox.Size = new Size(193, 31);
			HomeKeyComboBox.TabIndex = 5;
			label4.AutoSize = true;
			label4.Location = new Point(10, 14);
			label4.Margin = new Padding(4, 0, 4, 0);
			label4.Name = "label4";
			label4.Size = new Size(378, 23);
			label4.TabIndex = 0;
			label4.Text = "補助元から入力補助する項目をチェックしてください。";
			AwayPropertyListBox.CheckOnClick = true;
			AwayPropertyListBox.FormattingEnabled = true;
			AwayPropertyListBox.IntegralHeight = false;
			AwayPropertyListBox.Location = new Point(12, 45);
			AwayPropertyListBox.Margin = new Padding(4);
			AwayPropertyListBox.Name = "AwayPropertyListBox";
			AwayPropertyListBox.Size = new Size(418, 116);
			AwayPropertyListBox.TabIndex = 1;
			NextButton.Location = new Point(220, 4);
			NextButton.Margin = new Padding(4);
			NextButton.Name = "NextButton";
			NextButton.Size = new Size(112, 34);
			NextButton.TabIndex = 4;
			NextButton.Text = "次へ";
			NextButton.UseVisualStyleBackColor = true;
			NextButton.Click += NextButton_Click;
			PrevButton.Enabled = false;
			PrevButton.Location = new Point(100, 4);
			PrevButton.Margin = new Padding(4);
			PrevButton.Name = "PrevButton";
			PrevButton.Size = new Size(112, 34);
			PrevButton.TabIndex = 10;
			PrevButton.Text = "戻る";
			PrevButton.UseVisualStyleBackColor = true;
			PrevButton.Click += PrevButton_Click;
			RegisterButton.DialogResult = DialogResult.OK;
			RegisterButton.Location = new Point(340, 4);
			RegisterButton.Margin = new Padding(4);
			RegisterButton.Name = "RegisterButton";
			RegisterButton.Size = new Size(112, 34);
			RegisterButton.TabIndex = 9;
			RegisterButton.Text = "完了";
			RegisterButton.UseVisualStyleBackColor = true;
			RegisterButton.Visible = false;
			RegisterButton.Click += RegisterButton_Click;
			flowLayoutPanel1.Controls.Add(RegisterButton);
			flowLayoutPanel1.Controls.Add(NextButton);
			flowLayoutPanel1.Controls.Add(PrevButton);
			flowLayoutPanel1.Controls.Add(CloseButton);
			flowLayoutPanel1.Dock = DockStyle.Bottom;
			flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
			flowLayoutPanel1.Location = new Point(0, 358);
			flowLayoutPanel1.Margin = new Padding(4);
			flowLayoutPanel1.Name = "flowLayoutPanel1";
			flowLayoutPanel1.Size = new Size(456, 46);
			flowLayoutPanel1.TabIndex = 1;
			CloseButton.Location = new Point(340, 46);
			CloseButton.Margin = new Padding(4);
			CloseButton.Name = "CloseButton";
			CloseButton.Size = new Size(112, 34);
			CloseButton.TabIndex = 13;
			CloseButton.Text = "閉じる";
			CloseButton.UseVisualStyleBackColor = true;
			CloseButton.Click += CloseButton_Click;
			ShowPopupRadioButton.AutoSize = true;
			ShowPopupRadioButton.Checked = true;
			ShowPopupRadioButton.Location = new Point(43, 101);
			ShowPopupRadioButton.Name = "ShowPopupRadioButton";
			ShowPopupRadioButton.Size = new Size(242, 27);
			ShowPopupRadioButton.TabIndex = 3;
			ShowPopupRadioButton.TabStop = true;
			ShowPopupRadioButton.Text = "候補を別画面として表示する";
			ShowPopupRadioButton.UseVisualStyleBackColor = true;
			AssistInsideRadioButton.AutoSize = true;
			AssistInsideRadioButton.Location = new Point(42, 134);
			AssistInsideRadioButton.Name = "AssistInsideRadioButton";
			AssistInsideRadioButton.Size = new Size(176, 27);
			AssistInsideRadioButton.TabIndex = 4;
			AssistInsideRadioButton.Text = "シート内に埋め込む";
			AssistInsideRadioButton.UseVisualStyleBackColor = true;
			AutoScaleDimensions = new SizeF(144f, 144f);
			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new Size(456, 404);
			Controls.Add(tabControl1);
			Controls.Add(flowLayoutPanel1);
			Font = new Font("Meiryo UI", 9f, FontStyle.Regular, GraphicsUnit.Point, 128);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			HelpButton = true;
			Margin = new Padding(4);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "WzAssistForm";
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "入力補助パネルの作成";
			HelpButtonClicked += AssistWizardForm_HelpButtonClicked;
			Load += AssistWizardForm_Load;
			tabControl1.ResumeLayout(false);
			tabPage1.ResumeLayout(false);
			tabPage1.PerformLayout();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			tabPage2.ResumeLayout(false);
			tabPage2.PerformLayout();
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			flowLayoutPanel1.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
