/*
 * Runs a two-step wizard that attaches a detail panel context to the home context passed to the
 * constructor. Load fills the pickers from the home context's properties and from the project's
 * other non-Connect contexts, then shows only step 1. Next checks the home key, and the existing
 * target context and key property unless their "new" boxes are checked, then swaps in step 2.
 * Register adds any new context or properties and a Selection relation keyed on the two key
 * properties. It can also add a counter property and, for aggregation, a Transcription relation
 * with a registered command that calls it. The fields targetContext, homeProperty and
 * targetProperty carry step 1's choices to that final click.
 */
#pragma warning disable 1591

namespace TalroRix.Contexer
{
	public class WzParentForm
		: System.Windows.Forms.Form
	{
		/// <summary>
		/// Home side of the wizard, fixed at construction; every list and relation is built around
		/// it.
		/// </summary>
		private Context contextHome;
		/// <summary>
		/// Set when a target is picked or checked in Next, cleared while "new target" is checked,
		/// and created in Register if still null.
		/// </summary>
		private Context targetContext;
		private Context.Property homeProperty;
		/// <summary>
		/// Looked up in Next when an existing item is chosen, otherwise created in Register from
		/// TargetTextBox1.
		/// </summary>
		private Context.Property targetProperty;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage Step1TabPage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TabPage Step2TabPage;
		private System.Windows.Forms.ComboBox HomePropertyComboBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox NewTargetCheckBox;
		private System.Windows.Forms.ComboBox TargetComboBox;
		private System.Windows.Forms.CheckBox NewPropertyCheckBox;
		private System.Windows.Forms.ComboBox TargetComboBox1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button NextButton;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// HomeComboBox is filled from the target context's properties, while TargetComboBox2 is
		/// filled from the home context's.
		/// </summary>
		private System.Windows.Forms.ComboBox HomeComboBox;
		private System.Windows.Forms.ComboBox TargetComboBox2;
		private System.Windows.Forms.Button PrevButton;
		private System.Windows.Forms.Button RegisterButton;
		private System.Windows.Forms.CheckBox SameSheetCheckBox;
		private System.Windows.Forms.CheckBox AggregateCheckBox;
		private System.Windows.Forms.GroupBox AggregateGroupBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox CounterCheckBox;
		private System.Windows.Forms.CheckBox NewAway2CheckBox;
		private System.Windows.Forms.CheckBox NewHome2CheckBox;
		private System.Windows.Forms.TextBox TargetTextBox1;
		private System.Windows.Forms.TextBox TargetTextBox;
		private System.Windows.Forms.TextBox HomeTextBox;
		private System.Windows.Forms.TextBox TargetTextBox2;

		public WzParentForm(Context context)
		{
			this.contextHome = context;
			this.InitializeComponent();
		}

		/// <summary>
		/// Removing every page and re-adding one, instead of selecting a tab, keeps the user from
		/// clicking ahead to the other step; the page objects stay in their fields so they can be
		/// added back.
		/// </summary>
		private void Init_step1()
		{
			this.tabControl1.SuspendLayout();
			this.tabControl1.TabPages.Clear();
			this.tabControl1.TabPages.Add(this.Step1TabPage);
			this.tabControl1.ResumeLayout();
		}

		private void Init_step2()
		{
			this.tabControl1.SuspendLayout();
			this.tabControl1.TabPages.Clear();
			this.tabControl1.TabPages.Add(this.Step2TabPage);
			this.tabControl1.ResumeLayout();
		}

		private void WzParentForm_Load(
			object sender,
			System.EventArgs e)
		{
			// ホーム項目
			this.HomePropertyComboBox.BeginUpdate();
			this.HomePropertyComboBox.Items.Clear();
			foreach (Context.Property property
				in this.contextHome.PropertyList)
			{
				this.HomePropertyComboBox.Items.Add(property.Id);
			}
			this.HomePropertyComboBox.EndUpdate();
			// Selecting index 0 raises HomePropertyComboBox_SelectedIndexChanged, which sets
			// homeProperty and pre-fills TargetTextBox1.
			if (this.HomePropertyComboBox.Items.Count > 0)
				this.HomePropertyComboBox.SelectedIndex = 0;
			// ターゲットコンテキスト
			this.TargetComboBox.BeginUpdate();
			this.TargetComboBox.Items.Clear();
			foreach (Context context in this.contextHome.Project.ContextClassList)
			{
				// The home context itself and Connect contexts are never offered as detail
				// targets.
				if (context != this.contextHome
					&& context.ContextType != Context.UseType.Connect)
				{
					this.TargetComboBox.Items.Add(context.Id);
				}
			}
			// With no candidates the next statement checks "new target", which fires its handler
			// and swaps the combo for the text box; with candidates the box stays unchecked and no
			// event fires.
			this.TargetComboBox.EndUpdate();
			// 新規ターゲットコンテキスト
			this.NewTargetCheckBox.Checked
				= (this.TargetComboBox.Items.Count == 0);
			// 画面２のターゲット項目
			this.TargetComboBox2.BeginUpdate();
			this.TargetComboBox2.Items.Clear();
			foreach (Context.Property property
				in this.contextHome.PropertyList)
			{
				this.TargetComboBox2.Items.Add(property.Id);
			}
			this.TargetComboBox2.EndUpdate();
			// 集計項目
			this.TargetTextBox2.Text = "合計";
			this.HomeTextBox.Text = "数値";
			// Default new target name is the home Id plus a suffix, e.g. home "Order" gives
			// "Order_明細".
			this.TargetTextBox.Text = this.contextHome.Id + "_明細";
			// Text boxes are shown and combos hidden to match NewHome2CheckBox and
			// NewAway2CheckBox, which start checked in the designer.
			this.TargetTextBox2.Visible = true;
			this.HomeTextBox.Visible = true;
			this.TargetComboBox2.Visible = false;
			this.HomeComboBox.Visible = false;
			// 同じシート
			if (this.contextHome.ContextType != Context.UseType.Panel)
			{
				// Sharing a sheet is only offered for a Panel home context; elsewhere it is forced
				// off, so Register calls EnsureFrame instead.
				this.SameSheetCheckBox.Visible = false;
				this.SameSheetCheckBox.Checked = false;
			}
			// ステップ１
			this.Init_step1();
		}

		private void TargetComboBox_TextChanged(
			object sender,
			System.EventArgs e)
		{
			// Wired to SelectedIndexChanged, so it runs on picking a list entry, not on free
			// typing; both property lists are then rebuilt from the chosen context.
			this.TargetComboBox.Text = this.TargetComboBox.Text.Trim();
			this.targetContext
				= this.contextHome.Project.GetContext(this.TargetComboBox.Text);
			this.TargetComboBox1.BeginUpdate();
			this.TargetComboBox1.Items.Clear();
			foreach (Context.Property property
				in this.targetContext.PropertyList)
			{
				this.TargetComboBox1.Items.Add(property.Id);
			}
			this.TargetComboBox1.EndUpdate();
			// A target with no properties forces "new property", since there is nothing to pick.
			this.NewPropertyCheckBox.Checked
				= (this.TargetComboBox1.Items.Count == 0);
			this.HomeComboBox.BeginUpdate();
			this.HomeComboBox.Items.Clear();
			foreach (Context.Property property
				in this.targetContext.PropertyList)
			{
				this.HomeComboBox.Items.Add(property.Id);
			}
			this.HomeComboBox.EndUpdate();
		}

		private void NewTargetCheckBox_CheckedChanged(
			object sender,
			System.EventArgs e)
		{
			this.TargetComboBox.Visible = !this.NewTargetCheckBox.Checked;
			this.TargetTextBox.Visible = this.NewTargetCheckBox.Checked;
			// A new context has no properties, so "new property" and "new detail aggregate item"
			// are forced on and targetContext is dropped.
			if (this.NewTargetCheckBox.Checked)
			{
				if (this.TargetComboBox.Text.Length > 0)
					this.TargetTextBox.Text = this.TargetComboBox.Text;
				this.NewPropertyCheckBox.Checked = true;
				this.NewAway2CheckBox.Checked = true;
				// Copying widths keeps the combo and text box, which share a location, the same
				// size when they swap.
				this.TargetTextBox.Width = this.TargetComboBox.Width;
				this.targetContext = null;
			}
			else
			{
				// Going back to the combo re-resolves the context only when the typed text matches
				// a list entry; NewAway2CheckBox is then shown only if a context is known.
				this.TargetComboBox.Text = this.TargetTextBox.Text;
				if (this.TargetComboBox.SelectedItem != null)
				{
					this.targetContext
						= this.contextHome.Project.GetContext(
							this.TargetComboBox.Text);
				}
				this.NewAway2CheckBox.Visible = (this.targetContext != null);
				this.TargetComboBox.Width = this.TargetTextBox.Width;
			}
		}

		private void NewPropertyCheckBox_CheckedChanged(
			object sender,
			System.EventArgs e)
		{
			this.TargetComboBox1.Visible = !this.NewPropertyCheckBox.Checked;
			this.TargetTextBox1.Visible = this.NewPropertyCheckBox.Checked;
			if (this.NewPropertyCheckBox.Checked)
			{
				// Text typed or chosen so far carries over when switching between picking and
				// naming a property.
				if (this.TargetComboBox1.Text.Length > 0)
					this.TargetTextBox1.Text = this.TargetComboBox1.Text;
				this.TargetTextBox1.Width = this.TargetComboBox1.Width;
			}
			else
			{
				this.TargetComboBox1.Text = this.TargetTextBox1.Text;
				this.TargetComboBox1.Width = this.TargetTextBox1.Width;
			}
		}

		private void NextButton_Click(
			object sender,
			System.EventArgs e)
		{
			this.HomePropertyComboBox.Text
				= this.HomePropertyComboBox.Text.Trim();
			// Checks run in order: home key, then target context, then target key; each failure
			// warns and stays on step 1.
			this.homeProperty
				= this.contextHome.GetProperty(this.HomePropertyComboBox.Text);
			if (this.homeProperty == null)
			{
				Startup.ShowWarning("対象コンテキストの連携キーを指定してください。");
				return;
			}
			// With "new target" checked, targetContext stays null from the checkbox handler and is
			// created in Register.
			if (!this.NewTargetCheckBox.Checked)
			{
				this.TargetComboBox.Text = this.TargetComboBox.Text.Trim();
				if (this.TargetComboBox.Text.Length == 0)
				{
					Startup.ShowWarning("明細画面となるコンテキストを指定してください。");
					return;
				}
				this.targetContext
					= this.contextHome.Project.GetContext(
						this.TargetComboBox.Text);
				if (this.targetContext == null)
				{
					Startup.ShowWarning("明細画面となるコンテキストを指定してください。");
					return;
				}
			}
			// With "new property" checked, no lookup happens here; the property is created in
			// Register.
			if (!this.NewPropertyCheckBox.Checked)
			{
				this.TargetComboBox1.Text = this.TargetComboBox1.Text.Trim();
				if (this.TargetComboBox1.Text.Length == 0)
				{
					Startup.ShowWarning("連携キーに対応する項目を指定してください。");
					return;
				}
				// An existing item is only looked up in an existing context.
				this.targetProperty
					= (this.targetContext != null)
					? this.targetContext.GetProperty(
						this.TargetComboBox1.Text)
					: null;
				if (this.targetProperty == null)
				{
					Startup.ShowWarning("連携キーに対応する項目を指定してください。");
					return;
				}
			}
			this.Init_step2();
		}

		private void AggregateCheckBox_CheckedChanged(
			object sender,
			System.EventArgs e)
		{
			if (this.AggregateCheckBox.Checked)
			{
				// The group box gates every aggregate input at once.
				this.AggregateGroupBox.Enabled = true;
			}
			else
			{
				this.AggregateGroupBox.Enabled = false;
			}
		}

		private void PrevButton_Click(
			object sender,
			System.EventArgs e)
		{
			this.Init_step1();
		}

		private void NewHome2CheckBox_CheckedChanged(
			object sender,
			System.EventArgs e)
		{
			// Switches between picking an existing home property and naming a new one, carrying
			// the trimmed text across.
			if (this.NewHome2CheckBox.Checked)
			{
				this.TargetTextBox2.Text
					= this.TargetComboBox2.Text.Trim();
				this.TargetComboBox2.Visible = false;
				this.TargetTextBox2.Visible = true;
			}
			else
			{
				this.TargetComboBox2.Text
					= this.TargetTextBox2.Text.Trim();
				this.TargetComboBox2.Visible = true;
				this.TargetTextBox2.Visible = false;
			}
		}

		private void NewAway2CheckBox_CheckedChanged(
			object sender,
			System.EventArgs e)
		{
			if (this.NewAway2CheckBox.Checked)
			{
				this.HomeTextBox.Text
					= this.HomeComboBox.Text.Trim();
				this.HomeComboBox.Visible = false;
				this.HomeTextBox.Visible = true;
			}
			else
			{
				this.HomeComboBox.Text
					= this.HomeTextBox.Text.Trim();
				this.HomeComboBox.Visible = true;
				this.HomeTextBox.Visible = false;
			}
		}

		/// <summary>
		/// RegisterButton carries DialogResult.OK, so the dialog closes after this handler unless a
		/// validation failure resets DialogResult to None.
		/// </summary>
		private void RegisterButton_Click(
			object sender,
			System.EventArgs e)
		{
			Context.Property propertyContext2 = null;
			Context.Property propertyTarget2 = null;
			if (this.AggregateCheckBox.Checked)
			{
				// Both aggregate lookups happen before any model change, so an early return leaves
				// the project untouched.
				if (!this.NewHome2CheckBox.Checked) // 親の集計項目
				{
					this.TargetComboBox2.Text
						= this.TargetComboBox2.Text.Trim();
					if (this.TargetComboBox2.Text.Length == 0)
					{
						Startup.ShowWarning("集計用の対象パネル項目を指定してください。");
						this.DialogResult
							= System.Windows.Forms.DialogResult.None;
						return;
					}
					propertyContext2
						= this.contextHome.GetProperty(
							this.TargetComboBox2.Text);
				}
				// A newly created target has no properties yet, so propertyTarget2 stays null and
				// is created further down.
				if (this.targetContext != null)
				{
					if (!this.NewAway2CheckBox.Checked) // 明細側の集計項目
					{
						this.HomeComboBox.Text
							= this.HomeComboBox.Text.Trim();
						if (this.HomeComboBox.Text.Length == 0)
						{
							Startup.ShowWarning("集計用の明細パネル項目を指定してください。");
							this.DialogResult
								= System.Windows.Forms.DialogResult.None;
							return;
						}
						propertyTarget2
							= this.targetContext.GetProperty(
								this.HomeComboBox.Text.Trim());
					}
				}
			}
			Project targetProject = this.contextHome.Project;
			// 明細ターゲットコンテキスト、追加
			if (this.NewTargetCheckBox.Checked)
			{
				string name = (this.TargetTextBox.TextLength > 0)
					? this.TargetTextBox.Text.Trim()
					: this.contextHome.Id + "_明細";
				// MakeUniqueContextId guards against a clash with an existing context of the same
				// name.
				this.targetContext = targetProject.AddContext(targetProject.MakeUniqueContextId(name), Context.UseType.Panel);
				this.targetContext.MakeContextClass();
			}
			// パネルページの共用化
			if (this.SameSheetCheckBox.Checked)
			{
				new FrameHelper();
				Frame frameExplorer = this.contextHome.Frame;
				// Moves the target into the home context's frame, detaching it from any other
				// frame first, and marks the project dirty only when a move happened.
				if (this.targetContext.Frame != frameExplorer)
				{
					Frame frameExplorer2 = this.targetContext.Frame;
					if (frameExplorer2 != null)
						frameExplorer2.Remove(this.targetContext);
					frameExplorer.Add(this.targetContext);
					targetProject.MarkDirty();
				}
			}
			else
			{
				this.targetContext.EnsureFrame();
			}
			// 明細ターゲット項目、追加
			if (this.NewPropertyCheckBox.Checked)
			{
				string name = (this.TargetTextBox1.TextLength > 0)
					? this.TargetTextBox1.Text.Trim()
					: this.homeProperty.Id;
				// The new key property copies the home key's data type so the two sides of the
				// correspondence match; its name defaults to the home key's Id.
				this.targetProperty = this.targetContext.AddProperty(name, this.homeProperty.DataType);
				this.targetProperty.EnsureMapping();
			}
			// 明細用のリレーションを作成、親子コンテキストの関連付け
			string id = targetProject.MakeUniqueRelationName2("明細");
			// The detail relation runs from the target context to the home context, pairing
			// targetProperty with homeProperty as its key.
			Context.Relation relation
				= Context.Relation.Create(
					this.targetContext,
					this.contextHome,
					id,
					Context.Relation.RelationTypes.Selection);
			relation.MakeFirst = true;
			Context.Relation.Correspondence nc
				= new Context.Relation.Correspondence();
			nc.Home = this.targetProperty; // ターゲット項目
			nc.Away = this.homeProperty; // ホーム項目
			relation.KeyCorrespondences.Add(nc);
			targetProject.AddContextRelation(relation);
			// カウンタプロパティを作成
			if (this.CounterCheckBox.Checked)
			{
				// The counter property is an Integer marked IsCounter.
				Context.Property counterProperty
					= this.targetContext.AddProperty(
						"追番",
						Model.DataTypes.Integer);
				counterProperty.EnsureMapping();
				counterProperty.IsCounter = true;
			}
			// 集計処理
			if (this.AggregateCheckBox.Checked)
			{
				// Missing aggregate items are created as Decimal properties; blank names fall back
				// to the defaults also set in Load.
				if (propertyContext2 == null)
				{
					string name = this.TargetTextBox2.Text.Trim();
					if (string.IsNullOrEmpty(name))
						name = "合計";
					propertyContext2
						= this.contextHome.AddProperty(name,
						Model.DataTypes.Decimal);
					propertyContext2.EnsureMapping();
				}
				if (propertyTarget2 == null)
				{
					string name = this.HomeTextBox.Text.Trim();
					if (string.IsNullOrEmpty(name))
						name = "数値";
					propertyTarget2
						= this.targetContext.AddProperty(name,
						Model.DataTypes.Decimal);
					propertyTarget2.EnsureMapping();
				}
				// 集計用のリレーションを作成；再計算は「明細」の残り処理（手続き）
				// 対象コンテキスト→明細コンテキスト
				id = targetProject.MakeUniqueRelationName2("集計");
				// The aggregate relation reverses direction, home to target, with a key pairing
				// mirroring the detail relation and one value pairing from the detail item into
				// the home item.
				relation
					= Context.Relation.Create(
						this.contextHome,
						this.targetContext,
						id,
						Context.Relation.RelationTypes.Transcription);
				relation.MakeLast = true;
				relation.RunPreUpdating = true;
				relation.IsRelease = true;
				targetProject.AddContextRelation(relation);
				nc = new Context.Relation.Correspondence();
				nc.Home = this.homeProperty; // 連携項目
				nc.Away = this.targetProperty; // ターゲット項目
				relation.KeyCorrespondences.Add(nc);
				nc = new Context.Relation.Correspondence();
				nc.Home = propertyContext2; // 対象項目
				nc.Away = propertyTarget2; // 明細項目
				relation.ValueCorrespondences.Add(nc);
				// A Registered command on the target context and its frame holds a single
				// CallTranscription action that names the aggregate relation by Id; its own Id is
				// made unique from the home Id plus a suffix.
				UserCommand command = new UserCommand(targetProject, null);
				command.Id = targetProject.MakeUniqueCommandId(
					this.contextHome.Id + "_集計");
				command.TargetContext = this.targetContext;
				command.TargetSheet = this.targetContext.Frame;
				command.Trigger = UserCommand.TriggerType.Registered;
				UserAction action
					= UserAction.Create(
						command, UserAction.ActionTypes.CallTranscription);
				action.Modifier = relation.Id;
				command.ActionList.Add(action);
				targetProject.RegisterCommand(command);
			}
			// Contexts are refreshed once, after all additions above.
			targetProject.RefreshContexts();
		}

		/// <summary>
		///		ターゲットキー項目を決定する。</summary>
		private void HomePropertyComboBox_SelectedIndexChanged(
			object sender,
			System.EventArgs e)
		{
			// Also pre-fills the new target key name with the chosen home property's Id, or clears
			// it when the text matches no property.
			this.homeProperty
				= this.contextHome.GetProperty(this.HomePropertyComboBox.Text);
			if (this.homeProperty != null)
				this.TargetTextBox1.Text = this.homeProperty.Id;
			else
				this.TargetTextBox1.Text = null;
		}

		private void WzParentForm_HelpButtonClicked(
			object sender,
			System.ComponentModel.CancelEventArgs e)
		{
			Startup.OpenManualPage("WzParentForm");
			// Cancelling stops the form's default help handling after the manual page opens.
			e.Cancel = true;
		}

		protected override void Dispose(bool disposing)
		{
			// The designer container is disposed only on explicit disposal, not from a finalizer.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both tab pages are added here, but Load replaces them with step 1 alone; each combo and
		/// its text box share a location so they can swap in place.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.Step1TabPage = new System.Windows.Forms.TabPage();
			this.NextButton = new System.Windows.Forms.Button();
			this.NewPropertyCheckBox = new System.Windows.Forms.CheckBox();
			this.TargetComboBox1 = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.HomePropertyComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.NewTargetCheckBox = new System.Windows.Forms.CheckBox();
			this.TargetComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.TargetTextBox = new System.Windows.Forms.TextBox();
			this.TargetTextBox1 = new System.Windows.Forms.TextBox();
			this.Step2TabPage = new System.Windows.Forms.TabPage();
			this.CounterCheckBox = new System.Windows.Forms.CheckBox();
			this.AggregateCheckBox = new System.Windows.Forms.CheckBox();
			this.AggregateGroupBox = new System.Windows.Forms.GroupBox();
			this.NewAway2CheckBox = new System.Windows.Forms.CheckBox();
			this.NewHome2CheckBox = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.HomeComboBox = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.TargetComboBox2 = new System.Windows.Forms.ComboBox();
			this.TargetTextBox2 = new System.Windows.Forms.TextBox();
			this.HomeTextBox = new System.Windows.Forms.TextBox();
			this.PrevButton = new System.Windows.Forms.Button();
			this.RegisterButton = new System.Windows.Forms.Button();
			this.SameSheetCheckBox = new System.Windows.Forms.CheckBox();
			this.tabControl1.SuspendLayout();
			this.Step1TabPage.SuspendLayout();
			this.Step2TabPage.SuspendLayout();
			this.AggregateGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.Step1TabPage);
			this.tabControl1.Controls.Add(this.Step2TabPage);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(314, 221);
			this.tabControl1.TabIndex = 0;
			// 
			// Step1TabPage
			// 
			this.Step1TabPage.Controls.Add(this.NextButton);
			this.Step1TabPage.Controls.Add(this.NewPropertyCheckBox);
			this.Step1TabPage.Controls.Add(this.TargetComboBox1);
			this.Step1TabPage.Controls.Add(this.label3);
			this.Step1TabPage.Controls.Add(this.HomePropertyComboBox);
			this.Step1TabPage.Controls.Add(this.label2);
			this.Step1TabPage.Controls.Add(this.NewTargetCheckBox);
			this.Step1TabPage.Controls.Add(this.TargetComboBox);
			this.Step1TabPage.Controls.Add(this.label1);
			this.Step1TabPage.Controls.Add(this.TargetTextBox);
			this.Step1TabPage.Controls.Add(this.TargetTextBox1);
			this.Step1TabPage.Location = new System.Drawing.Point(4, 22);
			this.Step1TabPage.Name = "Step1TabPage";
			this.Step1TabPage.Padding = new System.Windows.Forms.Padding(3);
			this.Step1TabPage.Size = new System.Drawing.Size(306, 195);
			this.Step1TabPage.TabIndex = 0;
			this.Step1TabPage.Text = "ステップ１";
			this.Step1TabPage.UseVisualStyleBackColor = true;
			// 
			// NextButton
			// 
			this.NextButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.NextButton.Location = new System.Drawing.Point(223, 164);
			this.NextButton.Name = "NextButton";
			this.NextButton.Size = new System.Drawing.Size(75, 23);
			this.NextButton.TabIndex = 9;
			this.NextButton.Text = "次へ";
			this.NextButton.UseVisualStyleBackColor = true;
			this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
			// 
			// NewPropertyCheckBox
			// 
			this.NewPropertyCheckBox.AutoSize = true;
			this.NewPropertyCheckBox.Location = new System.Drawing.Point(169, 138);
			this.NewPropertyCheckBox.Name = "NewPropertyCheckBox";
			this.NewPropertyCheckBox.Size = new System.Drawing.Size(72, 16);
			this.NewPropertyCheckBox.TabIndex = 8;
			this.NewPropertyCheckBox.Text = "新規作成";
			this.NewPropertyCheckBox.UseVisualStyleBackColor = true;
			this.NewPropertyCheckBox.CheckedChanged += new System.EventHandler(this.NewPropertyCheckBox_CheckedChanged);
			// 
			// TargetComboBox1
			// 
			this.TargetComboBox1.FormattingEnabled = true;
			this.TargetComboBox1.Location = new System.Drawing.Point(12, 136);
			this.TargetComboBox1.Name = "AwayPropertyComboBox";
			this.TargetComboBox1.Size = new System.Drawing.Size(151, 20);
			this.TargetComboBox1.TabIndex = 7;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 115);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(217, 12);
			this.label3.TabIndex = 5;
			this.label3.Text = "連携キーに対応する項目を指定してください。";
			// 
			// HomePropertyComboBox
			// 
			this.HomePropertyComboBox.FormattingEnabled = true;
			this.HomePropertyComboBox.Location = new System.Drawing.Point(13, 33);
			this.HomePropertyComboBox.Name = "HomePropertyComboBox";
			this.HomePropertyComboBox.Size = new System.Drawing.Size(150, 20);
			this.HomePropertyComboBox.TabIndex = 1;
			this.HomePropertyComboBox.SelectedIndexChanged += new System.EventHandler(this.HomePropertyComboBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 14);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(246, 12);
			this.label2.TabIndex = 0;
			this.label2.Text = "対象コンテキストにある連携キーを指定してください。";
			// 
			// NewTargetCheckBox
			// 
			this.NewTargetCheckBox.AutoSize = true;
			this.NewTargetCheckBox.Location = new System.Drawing.Point(169, 81);
			this.NewTargetCheckBox.Name = "NewTargetCheckBox";
			this.NewTargetCheckBox.Size = new System.Drawing.Size(72, 16);
			this.NewTargetCheckBox.TabIndex = 4;
			this.NewTargetCheckBox.Text = "新規作成";
			this.NewTargetCheckBox.UseVisualStyleBackColor = true;
			this.NewTargetCheckBox.CheckedChanged += new System.EventHandler(this.NewTargetCheckBox_CheckedChanged);
			// 
			// TargetComboBox
			// 
			this.TargetComboBox.FormattingEnabled = true;
			this.TargetComboBox.Location = new System.Drawing.Point(13, 79);
			this.TargetComboBox.Name = "TargetComboBox";
			this.TargetComboBox.Size = new System.Drawing.Size(150, 20);
			this.TargetComboBox.TabIndex = 3;
			this.TargetComboBox.SelectedIndexChanged += new System.EventHandler(this.TargetComboBox_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 60);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(231, 12);
			this.label1.TabIndex = 2;
			this.label1.Text = "明細パネルとなるコンテキストを指定してください。";
			// 
			// TargetTextBox
			// 
			this.TargetTextBox.Location = new System.Drawing.Point(13, 79);
			this.TargetTextBox.Name = "TargetTextBox";
			this.TargetTextBox.Size = new System.Drawing.Size(121, 19);
			this.TargetTextBox.TabIndex = 9;
			// 
			// TargetTextBox1
			// 
			this.TargetTextBox1.Location = new System.Drawing.Point(12, 137);
			this.TargetTextBox1.Name = "AwayPropertyTextBox";
			this.TargetTextBox1.Size = new System.Drawing.Size(121, 19);
			this.TargetTextBox1.TabIndex = 10;
			// 
			// Step2TabPage
			// 
			this.Step2TabPage.Controls.Add(this.CounterCheckBox);
			this.Step2TabPage.Controls.Add(this.AggregateCheckBox);
			this.Step2TabPage.Controls.Add(this.AggregateGroupBox);
			this.Step2TabPage.Controls.Add(this.PrevButton);
			this.Step2TabPage.Controls.Add(this.RegisterButton);
			this.Step2TabPage.Controls.Add(this.SameSheetCheckBox);
			this.Step2TabPage.Location = new System.Drawing.Point(4, 22);
			this.Step2TabPage.Name = "Step2TabPage";
			this.Step2TabPage.Padding = new System.Windows.Forms.Padding(3);
			this.Step2TabPage.Size = new System.Drawing.Size(306, 195);
			this.Step2TabPage.TabIndex = 1;
			this.Step2TabPage.Text = "ステップ２";
			this.Step2TabPage.UseVisualStyleBackColor = true;
			// 
			// CounterCheckBox
			// 
			this.CounterCheckBox.AutoSize = true;
			this.CounterCheckBox.Location = new System.Drawing.Point(14, 117);
			this.CounterCheckBox.Name = "CounterCheckBox";
			this.CounterCheckBox.Size = new System.Drawing.Size(136, 16);
			this.CounterCheckBox.TabIndex = 2;
			this.CounterCheckBox.Text = "追番項目を作成する";
			this.CounterCheckBox.UseVisualStyleBackColor = true;
			// 
			// AggregateCheckBox
			// 
			this.AggregateCheckBox.AutoSize = true;
			this.AggregateCheckBox.Location = new System.Drawing.Point(14, 15);
			this.AggregateCheckBox.Name = "AggregateCheckBox";
			this.AggregateCheckBox.Size = new System.Drawing.Size(76, 16);
			this.AggregateCheckBox.TabIndex = 0;
			this.AggregateCheckBox.Text = "値を集計する";
			this.AggregateCheckBox.UseVisualStyleBackColor = true;
			this.AggregateCheckBox.CheckedChanged += new System.EventHandler(this.AggregateCheckBox_CheckedChanged);
			// 
			// AggregateGroupBox
			// 
			this.AggregateGroupBox.Controls.Add(this.NewAway2CheckBox);
			this.AggregateGroupBox.Controls.Add(this.NewHome2CheckBox);
			this.AggregateGroupBox.Controls.Add(this.label4);
			this.AggregateGroupBox.Controls.Add(this.HomeComboBox);
			this.AggregateGroupBox.Controls.Add(this.label5);
			this.AggregateGroupBox.Controls.Add(this.TargetComboBox2);
			this.AggregateGroupBox.Controls.Add(this.TargetTextBox2);
			this.AggregateGroupBox.Controls.Add(this.HomeTextBox);
			this.AggregateGroupBox.Enabled = false;
			this.AggregateGroupBox.Location = new System.Drawing.Point(13, 30);
			this.AggregateGroupBox.Name = "AggregateGroupBox";
			this.AggregateGroupBox.Size = new System.Drawing.Size(278, 77);
			this.AggregateGroupBox.TabIndex = 1;
			this.AggregateGroupBox.TabStop = false;
			// 
			// NewAway2CheckBox
			// 
			this.NewAway2CheckBox.AutoSize = true;
			this.NewAway2CheckBox.Checked = true;
			this.NewAway2CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.NewAway2CheckBox.Location = new System.Drawing.Point(107, 45);
			this.NewAway2CheckBox.Name = "NewAway2CheckBox";
			this.NewAway2CheckBox.Size = new System.Drawing.Size(48, 16);
			this.NewAway2CheckBox.TabIndex = 4;
			this.NewAway2CheckBox.Text = "新規";
			this.NewAway2CheckBox.UseVisualStyleBackColor = true;
			this.NewAway2CheckBox.CheckedChanged += new System.EventHandler(this.NewAway2CheckBox_CheckedChanged);
			// 
			// NewHome2CheckBox
			// 
			this.NewHome2CheckBox.AutoSize = true;
			this.NewHome2CheckBox.Checked = true;
			this.NewHome2CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.NewHome2CheckBox.Location = new System.Drawing.Point(107, 20);
			this.NewHome2CheckBox.Name = "NewHome2CheckBox";
			this.NewHome2CheckBox.Size = new System.Drawing.Size(48, 16);
			this.NewHome2CheckBox.TabIndex = 1;
			this.NewHome2CheckBox.Text = "新規";
			this.NewHome2CheckBox.UseVisualStyleBackColor = true;
			this.NewHome2CheckBox.CheckedChanged += new System.EventHandler(this.NewHome2CheckBox_CheckedChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 21);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(93, 12);
			this.label4.TabIndex = 0;
			this.label4.Text = "対象パネルの項目";
			// 
			// HomeComboBox
			// 
			this.HomeComboBox.FormattingEnabled = true;
			this.HomeComboBox.Location = new System.Drawing.Point(161, 43);
			this.HomeComboBox.Name = "AggAwayComboBox";
			this.HomeComboBox.Size = new System.Drawing.Size(110, 20);
			this.HomeComboBox.TabIndex = 5;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 47);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(93, 12);
			this.label5.TabIndex = 3;
			this.label5.Text = "明細パネルの項目";
			// 
			// TargetComboBox2
			// 
			this.TargetComboBox2.FormattingEnabled = true;
			this.TargetComboBox2.Location = new System.Drawing.Point(161, 17);
			this.TargetComboBox2.Name = "AggHomeComboBox";
			this.TargetComboBox2.Size = new System.Drawing.Size(110, 20);
			this.TargetComboBox2.TabIndex = 2;
			// 
			// TargetTextBox2
			// 
			this.TargetTextBox2.Location = new System.Drawing.Point(161, 18);
			this.TargetTextBox2.Name = "AggHomeTextBox";
			this.TargetTextBox2.Size = new System.Drawing.Size(110, 19);
			this.TargetTextBox2.TabIndex = 3;
			// 
			// HomeTextBox
			// 
			this.HomeTextBox.Location = new System.Drawing.Point(161, 44);
			this.HomeTextBox.Name = "AggAwayTextBox";
			this.HomeTextBox.Size = new System.Drawing.Size(110, 19);
			this.HomeTextBox.TabIndex = 7;
			// 
			// PrevButton
			// 
			this.PrevButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.PrevButton.Location = new System.Drawing.Point(142, 164);
			this.PrevButton.Name = "PrevButton";
			this.PrevButton.Size = new System.Drawing.Size(75, 23);
			this.PrevButton.TabIndex = 5;
			this.PrevButton.Text = "戻る";
			this.PrevButton.UseVisualStyleBackColor = true;
			this.PrevButton.Click += new System.EventHandler(this.PrevButton_Click);
			// 
			// RegisterButton
			// 
			this.RegisterButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.RegisterButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.RegisterButton.Location = new System.Drawing.Point(223, 164);
			this.RegisterButton.Name = "RegisterButton";
			this.RegisterButton.Size = new System.Drawing.Size(75, 23);
			this.RegisterButton.TabIndex = 4;
			this.RegisterButton.Text = "完了";
			this.RegisterButton.UseVisualStyleBackColor = true;
			this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
			// 
			// SameSheetCheckBox
			// 
			this.SameSheetCheckBox.AutoSize = true;
			this.SameSheetCheckBox.Checked = true;
			this.SameSheetCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.SameSheetCheckBox.Location = new System.Drawing.Point(14, 144);
			this.SameSheetCheckBox.Name = "SameSheetCheckBox";
			this.SameSheetCheckBox.Size = new System.Drawing.Size(121, 16);
			this.SameSheetCheckBox.TabIndex = 3;
			this.SameSheetCheckBox.Text = "同一シートにまとめる";
			this.SameSheetCheckBox.UseVisualStyleBackColor = true;
			// 
			// WzParentForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(314, 221);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WzParentForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "明細パネルの作成";
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.WzParentForm_HelpButtonClicked);
			this.Load += new System.EventHandler(this.WzParentForm_Load);
			this.tabControl1.ResumeLayout(false);
			this.Step1TabPage.ResumeLayout(false);
			this.Step1TabPage.PerformLayout();
			this.Step2TabPage.ResumeLayout(false);
			this.Step2TabPage.PerformLayout();
			this.AggregateGroupBox.ResumeLayout(false);
			this.AggregateGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}

#pragma warning restore 1591
