/*
 * A two-step wizard dialog that links a parent context to a child detail panel inside the project,
 * creating whatever contexts, properties, relations and commands are missing. Step 1's choices are
 * validated in NextButton_Click, which fills the shared homeProperty and awayContext fields before
 * ShowStep2 reveals the Finish button. Register then reads those fields together with the step 2
 * checkboxes. It adds the child context and key properties as needed and places the child in a
 * frame. It then adds a SelectRelation from child to parent and, when aggregating, a
 * TranscriptRelation plus two commands built by CreateCountCommand. Several checkbox and combo
 * handlers preset each other's text and checked state, so setting one control in code can cascade
 * into others.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 明細パネル作成ウィザード
	/// </summary>
	public class WzChildrenForm : ContexerDialog
	{
		/// <summary>
		/// The parent context passed to the constructor; it is never reassigned, and every handler
		/// reads it.
		/// </summary>
		private Context homeContext;
		/// <summary>
		/// The child context. It is set when an existing child is chosen in the combo, re-resolved
		/// in NextButton_Click, and finally replaced or created in Register.
		/// </summary>
		private Context awayContext;
		/// <summary>
		/// Null after step 1 when the parent key is to be created; Register treats null as the
		/// signal to build it.
		/// </summary>
		private Context.Property homeProperty;
		private Context.Property awayProperty;

		/// <summary>外部キーにコメントする文字列</summary>
		private const string AutoRemark = "[自動生成]" + "明細ウィザード";

		private IContainer components;

		#region ウィンドウ レイアウト

		private TabControl tabControl1;
		private TabPage Step1TabPage;
		private Label label1;
		private TabPage Step2TabPage;
		private ComboBox HomePropertyComboBox;
		private Label label2;
		private CheckBox CreateAwayContextCheckBox;
		private ComboBox AwayContextComboBox;
		private CheckBox CreateAwayPropCheckBox;
		private ComboBox AwayPropertyComboBox;
		private Label label3;
		private Button NextButton;
		private Label label4;
		private ComboBox AggrAwayComboBox;
		private ComboBox AggrHomeComboBox;
		private Button PrevButton;
		private Button RegisterButton;
		private CheckBox CombineSheetCheckBox;
		private CheckBox AggregateCheckBox;
		private GroupBox AggregateGroupBox;
		private Label label5;
		private CheckBox CounterCheckBox;
		private CheckBox CreateAggrAwayProp;
		private CheckBox CreateAggrHomePropCheckBox;
		private FlowLayoutPanel flowLayoutPanel1;
		private CheckBox CreateHomePropCheckBox;
		private Button CloseButton;
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public WzChildrenForm(Context context) : base(context.Project)
		{
			// Stored before InitializeComponent because the Load handler, which runs later, reads
			// it to fill the combos.
			this.homeContext = context;
		    this.InitializeComponent();
		}

		private void ShowStep1()
		{
			// ステップ1
			this.tabControl1.SuspendLayout();
			// Clearing all pages and re-adding one keeps a single tab header, so the only way to
			// reach step 2 is through NextButton_Click's validation.
			this.tabControl1.TabPages.Clear();
			this.tabControl1.TabPages.Add(this.Step1TabPage);
			this.tabControl1.ResumeLayout();

			this.PrevButton.Enabled = false;
			this.NextButton.Visible = true;
			this.RegisterButton.Visible = false;
		}

		private void ShowStep2()
		{
			// ステップ2
			this.tabControl1.SuspendLayout();
			this.tabControl1.TabPages.Clear();
			this.tabControl1.TabPages.Add(this.Step2TabPage);
			this.tabControl1.ResumeLayout();
			
			// Finish is only ever made visible here, after step 1 has passed validation.
			this.PrevButton.Enabled = true;
			this.NextButton.Visible = false;
			this.RegisterButton.Visible = true;
		}

		private void WzChildrenForm_Load(object sender, EventArgs e)
		{
			// 親の連携キー項目
			this.HomePropertyComboBox.BeginUpdate();
			this.HomePropertyComboBox.Items.Clear();
			foreach (Context.Property property in this.homeContext.PropertyList)
			{
                this.HomePropertyComboBox.Items.Add(property.Id);
			}
			this.HomePropertyComboBox.EndUpdate();

			// Setting SelectedIndex raises HomePropertyComboBox_SelectedIndexChanged, which
			// unchecks the create box. With no properties, checking the box instead runs
			// CreateHomePropCheckBox_CheckedChanged, which proposes a unique "ID" name.
			if (this.HomePropertyComboBox.Items.Count > 0)
			{
				this.HomePropertyComboBox.SelectedIndex = 0;
			}
			else
			{
                this.CreateHomePropCheckBox.Checked = true;
			}

			// 明細パネル候補
			this.AwayContextComboBox.BeginUpdate();
			this.AwayContextComboBox.Items.Clear();
			// The parent itself and Connect-type contexts are left out of the child candidates.
			foreach (Context context in this.project.ContextClassList)
			{
				// 自分自身は選ばないので追加しておかない
				// 接続は自動作成しない
				if (context != this.homeContext
					&& context.ContextType != Context.UseType.Connect)
				{
                    this.AwayContextComboBox.Items.Add(context.Id);
				}
			}
			// The create-new checkbox is checked next. Its handler checks and disables
			// CreateAwayPropCheckBox, whose own handler proposes a child key name. Because the
			// combo text is still empty, the handler also proposes the parent id plus "_明細".
			this.AwayContextComboBox.EndUpdate();

			// "新規作成"に応じて、明細パネルを編集可にする
            this.CreateAwayContextCheckBox.Checked = true;

			// 集計元項目
			this.AggrHomeComboBox.BeginUpdate();
			this.AggrHomeComboBox.Items.Clear();
			foreach (Context.Property property in this.homeContext.PropertyList)   // 項目
			{
				this.AggrHomeComboBox.Items.Add(property.Id);
			}
			this.AggrHomeComboBox.EndUpdate();

			// 合計値項目候補
			this.AggrHomeComboBox.Text = "合計";
			// These texts match the fallback names Register uses when the aggregation fields are
			// left blank.
			this.AggrAwayComboBox.Text = "数値";

			// ビヘイビア部品の入れ子は、完全なコンポジションであることを強制するため
			// 入れ子にするフレームの変更を不可とする
			if (this.homeContext.ContextType != Context.UseType.BusinessPanel)
			{
                // Hiding and unchecking the option means Register always takes the EnsureFrame
                // branch for non-BusinessPanel parents.
                this.CombineSheetCheckBox.Visible = false;
                this.CombineSheetCheckBox.Checked = false;
			}
            this.ShowStep1();
		}

		/// <summary>
		/// 集計対象となる子になるコンテキストを選択した時の処理
		/// </summary>
		private  void AwayContextComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// -1 occurs when the selection is cleared; awayContext and the lists are then left as
			// they were.
			if (this.AwayContextComboBox.SelectedIndex == -1)
			{
				return;
			}

            // Unchecking fires CreateAwayContextCheckBox_CheckedChanged, which re-enables
            // CreateAwayPropCheckBox for an existing child.
            this.CreateAwayContextCheckBox.Checked = false;  // 既存の子コンテキスト指定を前提

			// 選ばれたコンテキストを取得
			this.awayContext = this.project.GetContext(this.AwayContextComboBox.Text);

			// 明細と子
			this.AwayPropertyComboBox.BeginUpdate();
			this.AwayPropertyComboBox.Items.Clear();
			foreach (Context.Property property in this.awayContext.PropertyList)
			{
				this.AwayPropertyComboBox.Items.Add(property.Id);
			}
			this.AwayPropertyComboBox.EndUpdate();

			// A child with no properties cannot supply an existing key, so creating one is forced.
			// Checking the box also runs CreateAwayPropCheckBox_CheckedChanged to propose a name.
			if (this.AwayPropertyComboBox.Items.Count == 0)
			{
                this.CreateAwayPropCheckBox.Checked = true;
			}
			else
			{
                this.CreateAwayPropCheckBox.Checked = false;
			}

			// 集計項目(子)
			this.AggrAwayComboBox.BeginUpdate();
			// This list is filled only here, so child aggregation candidates exist only once an
			// existing child has been selected.
			this.AggrAwayComboBox.Items.Clear();
			foreach (Context.Property property in this.awayContext.PropertyList)   // 集計項目
			{
				this.AggrAwayComboBox.Items.Add(property.Id);
			}
			this.AggrAwayComboBox.EndUpdate();
		}

		private void NextButton_Click(object sender, EventArgs e)
		{
            this.HomePropertyComboBox.Text = this.HomePropertyComboBox.Text.Trim();

			// Reset so a value from an earlier pass, after going back with PrevButton, is not
			// reused.
			this.homeProperty = null;
			if (!this.CreateHomePropCheckBox.Checked)
			{
                this.homeProperty = this.homeContext.GetProperty(this.HomePropertyComboBox.Text);
				if (this.homeProperty == null)
				{
					Startup.ShowWarning("親パネルの連携キー項目を指定してください。", this);
					return;
				}
			}

			// Despite its name, this holds the trimmed child context id taken from
			// AwayContextComboBox.
			string homeContextClassId = this.AwayContextComboBox.Text.Trim();

            // 既存の子コンテキスト指定を前提
            if (!this.CreateAwayContextCheckBox.Checked)
			{
				// The trimmed id is written back because Register later reads this combo text
				// again to re-resolve the child context.
				this.AwayContextComboBox.Text = homeContextClassId;

				if (homeContextClassId.Length == 0)
				{
					Startup.ShowWarning("明細パネルとなる子コンテキストを指定してください。", this);
					return;
				}

				this.awayContext = this.project.GetContext(homeContextClassId);
				if (this.awayContext == null)
				{
					Startup.ShowWarning(homeContextClassId + "というコンテキストは定義されていません。", this);
					return;
				}
			}

            // For a new child context this branch is skipped, because its handler forced
            // CreateAwayPropCheckBox on and disabled it.
            if (!this.CreateAwayPropCheckBox.Checked)
			{
				string propertyId = this.AwayPropertyComboBox.Text.Trim();
				this.AwayPropertyComboBox.Text = propertyId;

				if (propertyId.Length == 0)
				{
					Startup.ShowWarning("子パネルの連携キー項目を指定してください。", this);
					return;
				}

				if (this.awayContext != null)
				{
                    this.awayProperty = this.awayContext.GetProperty(propertyId);
                    if (this.awayProperty == null)
					{
						Startup.ShowWarning(propertyId + "という項目は定義されていません。", this);
						return;
					}
				}
			}

            // Each failed check above shows a warning and returns, keeping the user on step 1.
            this.ShowStep2();
		}

		private void AggregateCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            // The aggregation fields are editable only while aggregation is requested.
            if (this.AggregateCheckBox.Checked)
			{
				this.AggregateGroupBox.Enabled = true;
			}
			else
			{
				this.AggregateGroupBox.Enabled = false;
			}
		}

		private void PrevButton_Click(object sender, EventArgs e)
		{
            this.ShowStep1();
		}

		private void RegisterButton_Click(object sender, EventArgs e)
		{
            // RegisterButton's DialogResult is OK, so the dialog would close after this handler.
            // Resetting it to None keeps the dialog open when Register reports failure.
            if (!this.Register())
			{
                this.DialogResult = DialogResult.None;  // 閉じない
			}
		}

		/// <summary>
		/// データ登録
		/// </summary>
		/// <remarks>
		/// ステップ1までで、リレーション等は登録されている
		/// </remarks>
		private bool Register()
		{
			// 集計関係
			Context.Property destinationProperty = null;  // 親
			Context.Property sourceProperty = null;  // 子
		    // Both aggregation warnings here return before anything is added to the project.
		    if (this.AggregateCheckBox.Checked)
			{
                if (!this.CreateAggrHomePropCheckBox.Checked)
				{
                    this.AggrHomeComboBox.Text = this.AggrHomeComboBox.Text.Trim();
					if (this.AggrHomeComboBox.Text.Length == 0)
					{
						Startup.ShowWarning("集計用の親パネル項目を指定してください。", this);
						return false;
					}
                    // A typed name that is not found leaves destinationProperty null, and the
                    // block near the end then creates it under that text.
                    destinationProperty = this.homeContext.GetProperty(this.AggrHomeComboBox.Text);  // 存在しない場合は後で作る
				}

                // awayContext is not used when the child context is still to be created.
                // sourceProperty then stays null and is created after the context exists.
                if (this.awayContext != null && !this.CreateAwayContextCheckBox.Checked)
				{
                    if (!this.CreateAggrAwayProp.Checked)
					{
                        this.AggrAwayComboBox.Text = this.AggrAwayComboBox.Text.Trim();
						if (this.AggrAwayComboBox.Text.Length == 0)
						{
							Startup.ShowWarning("集計用の子パネル項目を指定してください。", this);
							return false;
						}
                        sourceProperty = this.awayContext.GetProperty(this.AggrAwayComboBox.Text.Trim());  // 存在しない場合は後で作る
					}
				}
			}

			// 明細パネル(新規コンテキスト作成の場合)を作る
			// 子外部キー項目(新規作成の場合)を作る
			// 子外部キー項目のデフォルト表示を作る
			string childContextId = this.AwayContextComboBox.Text.Trim();  // 子コンテキスト名称
			string awayPropertyName, destinationPropertyId;
		    if (this.CreateAwayContextCheckBox.Checked)
			{
				// Example: with blank text and a parent id of "受注", the name becomes "受注_明細". It
				// is then passed through MakeUniqueContextId before being added.
				childContextId = (childContextId.Length > 0) ? childContextId : this.homeContext.Id + "_明細";
				
				// 明細パネルのコンテキスト クラス作成
				this.awayContext = this.project.AddContext(
					this.project.MakeUniqueContextId(childContextId),
					Context.UseType.Panel);  // パネル固定
				this.awayContext.MakeContextClass();
				this.awayContext.Remark = AutoRemark;

				// エンティティのプライマリキー
				Entity.Attribute keyAttribute = this.awayContext.EntityClass.PrimaryKey;
                // The new panel starts with the entity's primary key attribute as its first
                // property.
                this.awayContext.AddProperty(keyAttribute);
			}
			else
			{
                // The child is re-resolved from the combo text, replacing any awayContext set by
                // earlier selections.
                this.awayContext = this.project.GetContext(childContextId);
			}

            if (this.CombineSheetCheckBox.Checked)
			{
				Frame destinationFrame = this.homeContext.Frame;
				Frame sourceFrame = this.awayContext.Frame;
                // If the child is already in the parent's frame, nothing changes and the project
                // is not marked dirty.
                if (sourceFrame != destinationFrame)
				{
					if (sourceFrame != null)
					{
						sourceFrame.Remove(this.awayContext);
					}
					destinationFrame.Add(this.awayContext);
                    this.project.MarkDirty();
				}
			}
			else
			{
                this.awayContext.EnsureFrame();
			}

			// 親外部キー項目(新規作成の場合)を作る
		    if (this.CreateHomePropCheckBox.Checked && this.homeProperty == null)
			{
                // The combo text, for example the proposal from
                // CreateHomePropCheckBox_CheckedChanged, is made unique within the parent before
                // use.
                string propertyId = this.homeContext.GetUniquePropertyId(this.HomePropertyComboBox.Text.Trim());
                if (this.homeContext.GetKeyProperty() == null)
				{
                    // プライマリキー項目は作っていない
                    // エンティティのプライマリキーを項目に作る
                    this.homeProperty = this.homeContext.AddProperty(propertyId, this.homeContext.EntityClass.PrimaryKey);
				}
				else
				{
					// プライマリキー項目は作っている
					// 文字列型の項目として作る
                    this.homeProperty = this.homeContext.AddProperty(propertyId, Model.DataTypes.String);
				}
                
				// デフォルト表示を付加する
                this.homeProperty.SetDefaultStyle();
                this.homeProperty.Remark = AutoRemark;
			}

			// 外部キー項目は親外部キー項目を複製していることがあり
			// 属性からaddPropertyすると
			// DataTypeが文字列になる
			// 親が文字列でない場合にチェック整合性の違反になるため
            // 親からDataTypeを参照して作る

			// 分かりやすいように
			// 原子参照と外部キーへの操作は可能な限り子コンテキスト(明細パネル)に集める
			awayPropertyName = this.AwayPropertyComboBox.Text.Trim();  // 外部キー項目
			if (this.CreateAwayPropCheckBox.Checked)
			{
				// Example: with blank text and a parent key "顧客コード", the child key is also named
				// "顧客コード" and takes the parent key's DataType.
				awayPropertyName = (awayPropertyName.Length > 0) ? awayPropertyName : this.homeProperty.Id;
				this.awayProperty = this.awayContext.AddProperty(awayPropertyName, this.homeProperty.DataType);
                this.awayProperty.SetDefaultStyle();
			}
			else
			{
                // The name is looked up again here rather than reusing the awayProperty set in
                // NextButton_Click.
                this.awayProperty = this.awayContext.GetProperty(awayPropertyName);
                if (this.awayProperty == null)
				{
					Startup.ShowWarning(awayPropertyName + "という項目は定義されていません。", this);
					return false;
				}
			}

			// リレーションを作っておく
			// 子パネルが作成されたことで、シートないリレーション操作の選択肢が広がる
            destinationPropertyId = this.project.MakeUniqueRelationName2(this.homeContext.Id + "の明細だけに限定する");
            // The child is passed first and the parent second. The pair added below matches the
            // child key to the parent key.
            Context.SelectRelation selectionRelation = new Context.SelectRelation(
				this.awayContext,
                this.homeContext,
                destinationPropertyId);
			selectionRelation.SelectForSelection = true;  // デフォルト最適化では親外部キーとの組合せが効率的で高速
			selectionRelation.IsStructureEdit = true;  // パネルシートからコマンドで使う
			selectionRelation.Remark = AutoRemark;

			// 子コンテキストの外部キー項目と、親コンテキストのプライマリキー項目
            selectionRelation.AddKeyPair(this.awayProperty, this.homeProperty);
            // The relation is added after its flags and key pair are set.
            this.project.AddContextRelation(selectionRelation);
			
			// 編集したら、項目の値の連動がある
            this.homeContext.IsUserStructureEdit = true;

			// 明細パネル側でFromキーを更新できるようにする
            this.project.EnsureEntityRelation(this.awayProperty.Attribute, this.homeProperty.Attribute).AffectEdit = true;

			// 追番項目を作る
		    if (this.CounterCheckBox.Checked)
			{
				// The fixed name "追番" is not passed through GetUniquePropertyId. The property is
				// an Integer hidden from display.
				Context.Property counterProperty = this.awayContext.AddProperty("追番", Model.DataTypes.Integer);
				counterProperty.SetDefaultStyle();
				counterProperty.IsInvisible = true;
                counterProperty.Remark = AutoRemark;
			}

			// 集計項目へのリレーション作成
		    if (this.AggregateCheckBox.Checked)
			{
				// 集計項目を作る (必要な場合)
			    if (destinationProperty == null)
				{
                    // destinationProperty is null here when the create box was checked or the
                    // typed name was not found. A blank name falls back to "合計", typed Decimal.
                    string propertyName = this.AggrHomeComboBox.Text.Trim();
					if (string.IsNullOrEmpty(propertyName))
					{
						propertyName = "合計";
					}
                    destinationProperty = this.homeContext.AddProperty(propertyName, Model.DataTypes.Decimal);
                    destinationProperty.SetDefaultStyle();
                    destinationProperty.Remark = AutoRemark;
				}
			    // sourceProperty is null for a new child, when its create box is checked, or when
			    // the name was not found. It falls back to "数値".
			    if (sourceProperty == null)
				{
                    string propertyName = this.AggrAwayComboBox.Text.Trim();
					if (string.IsNullOrEmpty(propertyName))
					{
						propertyName = "数値";
					}

                    sourceProperty = this.awayContext.AddProperty(propertyName, Model.DataTypes.Decimal);
                    sourceProperty.SetDefaultStyle();
                    sourceProperty.Remark = AutoRemark;
				}

                // リレーション名称
                string aSumTranscriptionId = this.project.MakeUniqueRelationName2(this.awayContext.Id + "から集計する");
                // Unlike the SelectRelation, the parent comes first here, and the key pair below
                // is likewise parent then child.
                Context.TranscriptRelation aTranscriptionRelation = new Context.TranscriptRelation(
					this.homeContext, this.awayContext,
					aSumTranscriptionId);

                this.project.AddContextRelation(aTranscriptionRelation);

				// 「転記」は、集計を可能にするので、集計項目の属性を変えても困る操作の事
				// 集計項目と、転記は、アタッチしておきたいので
				// そのまま連動させる
				aTranscriptionRelation.IsCopied = true;
				aTranscriptionRelation.FlagD = true;
				aTranscriptionRelation.IsFiltered = true;

				// アタッチするので説明があるといい
				aTranscriptionRelation.Remark = AutoRemark;

				// 子コンテキストの外部キー項目と、親コンテキストのプライマリキー項目での対応、母体一括作成
                aTranscriptionRelation.AddKeyPair(this.homeProperty, this.awayProperty);
				// The parent total is paired with the child value. Two commands from
				// CreateCountCommand follow, one for the Registered trigger and one for
				// TouchedRecords, each named uniquely from the parent id.
				aTranscriptionRelation.AddValuePair(destinationProperty, sourceProperty);

				// 確定時の集計
				this.CreateCountCommand(this.project.MakeUniqueCommandId(this.homeContext.Id + "_確定時の集計"), aTranscriptionRelation, UserCommand.TriggerType.Registered).Remark = AutoRemark;

				// 行増減時の集計(新規行、削除行、追番の変更)
				this.CreateCountCommand(this.project.MakeUniqueCommandId(this.homeContext.Id + "_行増減時の集計"), aTranscriptionRelation, UserCommand.TriggerType.TouchedRecords).Remark = AutoRemark;
			}
			// Reached only on success; both warning returns above skip it.
			this.project.RefreshContexts();
			return true;
		}

		/// <summary>
		/// Builds a command that targets the child context and its current frame, with a single
		/// CallTranscription action naming the relation by Id. It registers the command and returns
		/// it so the caller can set Remark.
		/// </summary>
		private UserCommand CreateCountCommand(string commandId, Context.Relation countRelation, UserCommand.TriggerType eventTypeIfTrigger)
		{
			UserCommand aUserCommand = new UserCommand(this.project, commandId);
			aUserCommand.TargetContext = this.awayContext;            // 作成するコマンドを定義するシート
			// The frame is read at call time, so Register must finish frame placement before
			// calling this.
			aUserCommand.TargetSheet = this.awayContext.Frame;
			aUserCommand.Trigger = eventTypeIfTrigger;  // 起動時、新規行の生成、削除起動時、追番変更時
			
			UserAction aUserAction = UserAction.Create(aUserCommand, UserAction.ActionTypes.CallTranscription);
			aUserAction.Modifier = countRelation.Id;
			aUserCommand.ActionList.Add(aUserAction);
            this.project.RegisterCommand(aUserCommand);
			return aUserCommand;
		}

		/// <summary>
		/// 入力支援
		/// </summary>
		private void CreateHomePropCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            if (this.CreateHomePropCheckBox.Checked)
			{
                // Unchecking leaves the proposed text in place.
                this.HomePropertyComboBox.Text = this.homeContext.GetUniquePropertyId("ID");  // 重複しないIDを提示
			}
		}

		/// <summary>
		/// 入力支援
		/// </summary>
		private  void CreateAwayContextCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            // 既にコンテキストが選ばれているのに
            // 明細連動がチェックされるのは選択しすぎ
            if (this.CreateAwayContextCheckBox.Checked)
			{
                this.CreateAwayPropCheckBox.Checked = true;
			}
            // A default name is filled in only when none was typed. The property list is cleared
            // because a new context has no properties yet.
            if (this.CreateAwayContextCheckBox.Checked && this.AwayContextComboBox.Text.Length == 0)
			{
                this.AwayContextComboBox.Text = this.homeContext.Id + "_明細";
                this.AwayPropertyComboBox.Items.Clear();
			}

            // A new child context always needs a new key, so the choice is locked.
            this.CreateAwayPropCheckBox.Enabled = !this.CreateAwayContextCheckBox.Checked;
		}
		
		/// <summary>
		/// 入力支援
		/// </summary>
		private void HomePropertyComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
            // 既存項目を選んだら新規作成は解除
            if (this.HomePropertyComboBox.SelectedIndex != -1)
			{
                // Only a real list selection clears the flag; typing text leaves SelectedIndex
                // unchanged.
                this.CreateHomePropCheckBox.Checked = false;
			}
		}

		/// <summary>
		/// 入力支援
		/// </summary>
		private void AwayPropertyComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
            // 既存項目を選んだら新規作成は解除
            if (this.AwayPropertyComboBox.SelectedIndex != -1)
			{
                this.CreateAwayPropCheckBox.Checked = false;
			}
		}

		private void CreateAwayPropCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            // デフォルト外部キー名の提示
            if (this.CreateAwayPropCheckBox.Checked)
			{
                string id = this.HomePropertyComboBox.Text;
				// The comparison ignores case. Example: parent context "Order" with key text "ID"
				// yields "OrderID", and "Key" yields "OrderKey"; other names are copied unchanged.
				if (string.Compare(id, "id", true) == 0 || string.Compare(id, "key", true) == 0)
				{
					id = this.homeContext.Id + id;
				}
                this.AwayPropertyComboBox.Text = id;
			}
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
            // Returns OK without calling Register, so nothing is created.
            this.DialogResult = DialogResult.OK;
            this.Close();
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			switch (keyData)
			{
				// Escape closes the dialog directly, without calling Register.
				case Keys.Escape:
					this.Close();
					return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// ヘルプ ボタンのクリック処理
		/// </summary>
		private  void WzChildrenForm_HelpButtonClicked(object sender, CancelEventArgs e)
		{
            Startup.OpenManualPage("WzChildrenForm");

			// Cancelling prevents the standard help-cursor mode once the manual page has been
			// opened.
			e.Cancel = true;  // ヘルプをオンライン表示
        }

		#region dispose

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only components is disposed here; the base class handles the child controls.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region レイアウト

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.Step1TabPage = new System.Windows.Forms.TabPage();
			this.CreateHomePropCheckBox = new System.Windows.Forms.CheckBox();
			this.CreateAwayPropCheckBox = new System.Windows.Forms.CheckBox();
			this.AwayPropertyComboBox = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.HomePropertyComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.CreateAwayContextCheckBox = new System.Windows.Forms.CheckBox();
			this.AwayContextComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.Step2TabPage = new System.Windows.Forms.TabPage();
			this.CounterCheckBox = new System.Windows.Forms.CheckBox();
			this.AggregateCheckBox = new System.Windows.Forms.CheckBox();
			this.AggregateGroupBox = new System.Windows.Forms.GroupBox();
			this.CreateAggrAwayProp = new System.Windows.Forms.CheckBox();
			this.CreateAggrHomePropCheckBox = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.AggrAwayComboBox = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.AggrHomeComboBox = new System.Windows.Forms.ComboBox();
			this.CombineSheetCheckBox = new System.Windows.Forms.CheckBox();
			this.NextButton = new System.Windows.Forms.Button();
			this.PrevButton = new System.Windows.Forms.Button();
			this.RegisterButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.CloseButton = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.Step1TabPage.SuspendLayout();
			this.Step2TabPage.SuspendLayout();
			this.AggregateGroupBox.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.Step1TabPage);
			this.tabControl1.Controls.Add(this.Step2TabPage);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(4);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(456, 339);
			this.tabControl1.TabIndex = 0;
			// 
			// Step1TabPage
			// 
			this.Step1TabPage.Controls.Add(this.CreateHomePropCheckBox);
			this.Step1TabPage.Controls.Add(this.CreateAwayPropCheckBox);
			this.Step1TabPage.Controls.Add(this.AwayPropertyComboBox);
			this.Step1TabPage.Controls.Add(this.label3);
			this.Step1TabPage.Controls.Add(this.HomePropertyComboBox);
			this.Step1TabPage.Controls.Add(this.label2);
			this.Step1TabPage.Controls.Add(this.CreateAwayContextCheckBox);
			this.Step1TabPage.Controls.Add(this.AwayContextComboBox);
			this.Step1TabPage.Controls.Add(this.label1);
			this.Step1TabPage.Location = new System.Drawing.Point(4, 32);
			this.Step1TabPage.Margin = new System.Windows.Forms.Padding(4);
			this.Step1TabPage.Name = "Step1TabPage";
			this.Step1TabPage.Padding = new System.Windows.Forms.Padding(4);
			this.Step1TabPage.Size = new System.Drawing.Size(448, 303);
			this.Step1TabPage.TabIndex = 0;
			this.Step1TabPage.Text = "ステップ1";
			this.Step1TabPage.UseVisualStyleBackColor = true;
			// 
			// CreateHomePropCheckBox
			// 
			this.CreateHomePropCheckBox.AutoSize = true;
			this.CreateHomePropCheckBox.Location = new System.Drawing.Point(321, 52);
			this.CreateHomePropCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.CreateHomePropCheckBox.Name = "CreateHomePropCheckBox";
			this.CreateHomePropCheckBox.Size = new System.Drawing.Size(108, 27);
			this.CreateHomePropCheckBox.TabIndex = 2;
			this.CreateHomePropCheckBox.Text = "新規作成";
			this.CreateHomePropCheckBox.UseVisualStyleBackColor = true;
			this.CreateHomePropCheckBox.CheckedChanged += new System.EventHandler(this.CreateHomePropCheckBox_CheckedChanged);
			// 
			// CreateAwayPropCheckBox
			// 
			this.CreateAwayPropCheckBox.AutoSize = true;
			this.CreateAwayPropCheckBox.Location = new System.Drawing.Point(321, 220);
			this.CreateAwayPropCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.CreateAwayPropCheckBox.Name = "CreateAwayPropCheckBox";
			this.CreateAwayPropCheckBox.Size = new System.Drawing.Size(108, 27);
			this.CreateAwayPropCheckBox.TabIndex = 8;
			this.CreateAwayPropCheckBox.Text = "新規作成";
			this.CreateAwayPropCheckBox.UseVisualStyleBackColor = true;
			this.CreateAwayPropCheckBox.CheckedChanged += new System.EventHandler(this.CreateAwayPropCheckBox_CheckedChanged);
			// 
			// AwayPropertyComboBox
			// 
			this.AwayPropertyComboBox.FormattingEnabled = true;
			this.AwayPropertyComboBox.Location = new System.Drawing.Point(16, 218);
			this.AwayPropertyComboBox.Margin = new System.Windows.Forms.Padding(4);
			this.AwayPropertyComboBox.Name = "AwayPropertyComboBox";
			this.AwayPropertyComboBox.Size = new System.Drawing.Size(280, 31);
			this.AwayPropertyComboBox.TabIndex = 7;
			this.AwayPropertyComboBox.SelectedIndexChanged += new System.EventHandler(this.AwayPropertyComboBox_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(15, 186);
			this.label3.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(190, 23);
			this.label3.TabIndex = 6;
			this.label3.Text = "子パネルの連携キー項目";
			// 
			// HomePropertyComboBox
			// 
			this.HomePropertyComboBox.FormattingEnabled = true;
			this.HomePropertyComboBox.Location = new System.Drawing.Point(16, 52);
			this.HomePropertyComboBox.Margin = new System.Windows.Forms.Padding(4);
			this.HomePropertyComboBox.Name = "HomePropertyComboBox";
			this.HomePropertyComboBox.Size = new System.Drawing.Size(278, 31);
			this.HomePropertyComboBox.TabIndex = 1;
			this.HomePropertyComboBox.SelectedIndexChanged += new System.EventHandler(this.HomePropertyComboBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(15, 21);
			this.label2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(154, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "親パネルのキー項目";
			// 
			// CreateAwayContextCheckBox
			// 
			this.CreateAwayContextCheckBox.AutoSize = true;
			this.CreateAwayContextCheckBox.Location = new System.Drawing.Point(321, 132);
			this.CreateAwayContextCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.CreateAwayContextCheckBox.Name = "CreateAwayContextCheckBox";
			this.CreateAwayContextCheckBox.Size = new System.Drawing.Size(108, 27);
			this.CreateAwayContextCheckBox.TabIndex = 5;
			this.CreateAwayContextCheckBox.Text = "新規作成";
			this.CreateAwayContextCheckBox.UseVisualStyleBackColor = true;
			this.CreateAwayContextCheckBox.CheckedChanged += new System.EventHandler(this.CreateAwayContextCheckBox_CheckedChanged);
			// 
			// AwayContextComboBox
			// 
			this.AwayContextComboBox.FormattingEnabled = true;
			this.AwayContextComboBox.Location = new System.Drawing.Point(18, 129);
			this.AwayContextComboBox.Margin = new System.Windows.Forms.Padding(4);
			this.AwayContextComboBox.Name = "AwayContextComboBox";
			this.AwayContextComboBox.Size = new System.Drawing.Size(278, 31);
			this.AwayContextComboBox.TabIndex = 4;
			this.AwayContextComboBox.SelectedIndexChanged += new System.EventHandler(this.AwayContextComboBox_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 98);
			this.label1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(149, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "明細となる子パネル";
			// 
			// Step2TabPage
			// 
			this.Step2TabPage.Controls.Add(this.CounterCheckBox);
			this.Step2TabPage.Controls.Add(this.AggregateCheckBox);
			this.Step2TabPage.Controls.Add(this.AggregateGroupBox);
			this.Step2TabPage.Controls.Add(this.CombineSheetCheckBox);
			this.Step2TabPage.Location = new System.Drawing.Point(4, 32);
			this.Step2TabPage.Margin = new System.Windows.Forms.Padding(4);
			this.Step2TabPage.Name = "Step2TabPage";
			this.Step2TabPage.Padding = new System.Windows.Forms.Padding(4);
			this.Step2TabPage.Size = new System.Drawing.Size(448, 303);
			this.Step2TabPage.TabIndex = 1;
			this.Step2TabPage.Text = "ステップ2";
			this.Step2TabPage.UseVisualStyleBackColor = true;
			// 
			// CounterCheckBox
			// 
			this.CounterCheckBox.AutoSize = true;
			this.CounterCheckBox.Location = new System.Drawing.Point(18, 207);
			this.CounterCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.CounterCheckBox.Name = "CounterCheckBox";
			this.CounterCheckBox.Size = new System.Drawing.Size(187, 27);
			this.CounterCheckBox.TabIndex = 2;
			this.CounterCheckBox.Text = "追番項目を作成する";
			this.CounterCheckBox.UseVisualStyleBackColor = true;
			// 
			// AggregateCheckBox
			// 
			this.AggregateCheckBox.AutoSize = true;
			this.AggregateCheckBox.Location = new System.Drawing.Point(21, 22);
			this.AggregateCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.AggregateCheckBox.Name = "AggregateCheckBox";
			this.AggregateCheckBox.Size = new System.Drawing.Size(210, 27);
			this.AggregateCheckBox.TabIndex = 0;
			this.AggregateCheckBox.Text = "親パネルに値を集計する";
			this.AggregateCheckBox.UseVisualStyleBackColor = true;
			this.AggregateCheckBox.CheckedChanged += new System.EventHandler(this.AggregateCheckBox_CheckedChanged);
			// 
			// AggregateGroupBox
			// 
			this.AggregateGroupBox.Controls.Add(this.CreateAggrAwayProp);
			this.AggregateGroupBox.Controls.Add(this.CreateAggrHomePropCheckBox);
			this.AggregateGroupBox.Controls.Add(this.label4);
			this.AggregateGroupBox.Controls.Add(this.AggrAwayComboBox);
			this.AggregateGroupBox.Controls.Add(this.label5);
			this.AggregateGroupBox.Controls.Add(this.AggrHomeComboBox);
			this.AggregateGroupBox.Enabled = false;
			this.AggregateGroupBox.Location = new System.Drawing.Point(18, 60);
			this.AggregateGroupBox.Margin = new System.Windows.Forms.Padding(4);
			this.AggregateGroupBox.Name = "AggregateGroupBox";
			this.AggregateGroupBox.Padding = new System.Windows.Forms.Padding(4);
			this.AggregateGroupBox.Size = new System.Drawing.Size(417, 132);
			this.AggregateGroupBox.TabIndex = 1;
			this.AggregateGroupBox.TabStop = false;
			this.AggregateGroupBox.Text = "集計項目";
			// 
			// CreateAggrAwayProp
			// 
			this.CreateAggrAwayProp.AutoSize = true;
			this.CreateAggrAwayProp.Checked = true;
			this.CreateAggrAwayProp.CheckState = System.Windows.Forms.CheckState.Checked;
			this.CreateAggrAwayProp.Location = new System.Drawing.Point(330, 84);
			this.CreateAggrAwayProp.Margin = new System.Windows.Forms.Padding(4);
			this.CreateAggrAwayProp.Name = "CreateAggrAwayProp";
			this.CreateAggrAwayProp.Size = new System.Drawing.Size(72, 27);
			this.CreateAggrAwayProp.TabIndex = 5;
			this.CreateAggrAwayProp.Text = "新規";
			this.CreateAggrAwayProp.UseVisualStyleBackColor = true;
			// 
			// CreateAggrHomePropCheckBox
			// 
			this.CreateAggrHomePropCheckBox.AutoSize = true;
			this.CreateAggrHomePropCheckBox.Checked = true;
			this.CreateAggrHomePropCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.CreateAggrHomePropCheckBox.Location = new System.Drawing.Point(330, 36);
			this.CreateAggrHomePropCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.CreateAggrHomePropCheckBox.Name = "CreateAggrHomePropCheckBox";
			this.CreateAggrHomePropCheckBox.Size = new System.Drawing.Size(72, 27);
			this.CreateAggrHomePropCheckBox.TabIndex = 2;
			this.CreateAggrHomePropCheckBox.Text = "新規";
			this.CreateAggrHomePropCheckBox.UseVisualStyleBackColor = true;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(13, 37);
			this.label4.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(124, 23);
			this.label4.TabIndex = 0;
			this.label4.Text = "親パネルの項目";
			// 
			// AggrAwayComboBox
			// 
			this.AggrAwayComboBox.FormattingEnabled = true;
			this.AggrAwayComboBox.Location = new System.Drawing.Point(141, 82);
			this.AggrAwayComboBox.Margin = new System.Windows.Forms.Padding(4);
			this.AggrAwayComboBox.Name = "AggrAwayComboBox";
			this.AggrAwayComboBox.Size = new System.Drawing.Size(181, 31);
			this.AggrAwayComboBox.TabIndex = 4;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 85);
			this.label5.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(124, 23);
			this.label5.TabIndex = 3;
			this.label5.Text = "子パネルの項目";
			// 
			// AggrHomeComboBox
			// 
			this.AggrHomeComboBox.FormattingEnabled = true;
			this.AggrHomeComboBox.Location = new System.Drawing.Point(141, 34);
			this.AggrHomeComboBox.Margin = new System.Windows.Forms.Padding(4);
			this.AggrHomeComboBox.Name = "AggrHomeComboBox";
			this.AggrHomeComboBox.Size = new System.Drawing.Size(181, 31);
			this.AggrHomeComboBox.TabIndex = 1;
			// 
			// CombineSheetCheckBox
			// 
			this.CombineSheetCheckBox.AutoSize = true;
			this.CombineSheetCheckBox.Checked = true;
			this.CombineSheetCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.CombineSheetCheckBox.Location = new System.Drawing.Point(18, 248);
			this.CombineSheetCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.CombineSheetCheckBox.Name = "CombineSheetCheckBox";
			this.CombineSheetCheckBox.Size = new System.Drawing.Size(239, 27);
			this.CombineSheetCheckBox.TabIndex = 3;
			this.CombineSheetCheckBox.Text = "親と子を同じシートにまとめる";
			this.CombineSheetCheckBox.UseVisualStyleBackColor = true;
			// 
			// NextButton
			// 
			this.NextButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.NextButton.Location = new System.Drawing.Point(212, 8);
			this.NextButton.Margin = new System.Windows.Forms.Padding(4);
			this.NextButton.Name = "NextButton";
			this.NextButton.Size = new System.Drawing.Size(112, 34);
			this.NextButton.TabIndex = 1;
			this.NextButton.Text = "次へ";
			this.NextButton.UseVisualStyleBackColor = true;
			this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
			// 
			// PrevButton
			// 
			this.PrevButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.PrevButton.Enabled = false;
			this.PrevButton.Location = new System.Drawing.Point(92, 8);
			this.PrevButton.Margin = new System.Windows.Forms.Padding(4);
			this.PrevButton.Name = "PrevButton";
			this.PrevButton.Size = new System.Drawing.Size(112, 34);
			this.PrevButton.TabIndex = 0;
			this.PrevButton.Text = "戻る";
			this.PrevButton.UseVisualStyleBackColor = true;
			this.PrevButton.Click += new System.EventHandler(this.PrevButton_Click);
			// 
			// RegisterButton
			// 
			this.RegisterButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.RegisterButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.RegisterButton.Location = new System.Drawing.Point(332, 8);
			this.RegisterButton.Margin = new System.Windows.Forms.Padding(4);
			this.RegisterButton.Name = "RegisterButton";
			this.RegisterButton.Size = new System.Drawing.Size(112, 34);
			this.RegisterButton.TabIndex = 2;
			this.RegisterButton.Text = "完了";
			this.RegisterButton.UseVisualStyleBackColor = true;
			this.RegisterButton.Visible = false;
			this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.RegisterButton);
			this.flowLayoutPanel1.Controls.Add(this.NextButton);
			this.flowLayoutPanel1.Controls.Add(this.PrevButton);
			this.flowLayoutPanel1.Controls.Add(this.CloseButton);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 339);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(4);
			this.flowLayoutPanel1.Size = new System.Drawing.Size(456, 53);
			this.flowLayoutPanel1.TabIndex = 1;
			// 
			// CloseButton
			// 
			this.CloseButton.Location = new System.Drawing.Point(332, 50);
			this.CloseButton.Margin = new System.Windows.Forms.Padding(4);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(112, 34);
			this.CloseButton.TabIndex = 13;
			this.CloseButton.Text = "閉じる";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// WzChildrenForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(456, 392);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.HelpButton = true;
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WzChildrenForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "明細パネルの作成";
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.WzChildrenForm_HelpButtonClicked);
			this.Load += new System.EventHandler(this.WzChildrenForm_Load);
			this.tabControl1.ResumeLayout(false);
			this.Step1TabPage.ResumeLayout(false);
			this.Step1TabPage.PerformLayout();
			this.Step2TabPage.ResumeLayout(false);
			this.Step2TabPage.PerformLayout();
			this.AggregateGroupBox.ResumeLayout(false);
			this.AggregateGroupBox.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
