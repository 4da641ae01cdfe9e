/*
 * Dialog for browsing and editing the project's contexts: a tree on the left lists contexts
 * grouped by sheet, connector, description or entity, and a detail pane on the right edits the
 * selected one. Selecting a tree node goes through AfterSelect into SelectContext, which pushes
 * the context onto a navigation history and refreshes the button row and the pane. Alt+arrow keys
 * and the mouse side buttons step back and forth through that history. Before any action that
 * would leave the current context, ConfirmApply asks whether to register pending pane edits, and
 * Register or Apply rebuild the definition and adjust its sheet frame. The displayed type, the
 * show-all-sheets option and the last selected context are static, so they carry over to the next
 * opening, and the form also acts as the IImportEnumerator that lists and imports contexts for
 * ImportForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using TalroRix.Contexer.Properties;

namespace TalroRix.Contexer
{
	internal partial class ContextForm : ContexerDialog, IImportEnumerator
	{
		#region フィールド

		private MainForm mainForm;
		/// <summary>
		/// Obtained from the project's data hub in the constructor; it supplies the current sheet,
		/// the waiting state and frame display, and is the source of mainForm.
		/// </summary>
		private MainFormService manager;

		/// <summary>
		/// 選択中のコンテキスト
		/// </summary>
		private Context selectedContext;
		/// <summary>
		/// 検索文字列
		/// </summary>
		private string filter;
		/// <summary>
		/// 「すべて表示」（初期値はtrue）
		/// </summary>
		private static bool displayAll = true;
		/// <summary>
		/// 表示するコンテキストの種類
		/// </summary>
		private static Context.UseType useType = Context.UseType.Panel;
		/// <summary>
		/// 前回閉じた時に選択していたコンテキスト
		/// </summary>
		internal static Context lastContext = null;
		/// <summary>
		/// 「エンティティ別表示」（初期値はfalse）
		/// </summary>
		private bool editByEntity;
		/// <summary>
		/// エンティティ指定で開いたかどうか
		/// </summary>
		private bool entityMode;
		/// <summary>
		/// 対象エンティティ
		/// </summary>
		private Entity targetEntity;
		/// <summary>
		/// 編集できるかどうか
		/// </summary>
		private bool editable = true;
		/// <summary>
		/// ナビゲート クラス
		/// </summary>
		private HistoryStack<Context> navigate = new HistoryStack<Context>();
		/// <summary>
		/// コンテキストに対応するツリーノード
		/// </summary>
		private Dictionary<Context, TreeNode> contextNodeDic = new Dictionary<Context, TreeNode>();
		/// <summary>
		/// Base window title; SetContextClassBox appends it after the selected context's id, e.g.
		/// "Order - コンテキスト".
		/// </summary>
		internal const string contextText = "コンテキスト";

		#endregion

		#region プロパティ

		/// <summary>
		/// 表示するコンテキストの種類
		/// </summary>
		internal Context.UseType ContextUseType
		{
			// Reads and writes the static useType, so a value set here also applies to later
			// instances of the form.
			get { return useType; }
			set { useType = value; }
		}

		/// <summary>
		/// 選択中のコンテキスト
		/// </summary>
		internal Context CurrentContext
		{
			get { return selectedContext; }
			set { selectedContext = value; }
		}

		/// <summary>
		/// 対象エンティティ
		/// </summary>
		internal Entity CurrentEntity
		{
			get { return targetEntity; }
			set { targetEntity = value; }
		}

		/// <summary>
		/// 編集できるかどうか
		/// </summary>
		internal bool IsDefaultMode
		{
			// Mapped to editable: false strips the form down to the detail pane and button rows on
			// load, and makes SetTreeContext and ShowContext do nothing.
			get { return editable; }
			set { editable = value; }
		}

		#endregion

		#region コンストラクタ

		internal ContextForm(Project project) : base(project)
		{
			this.manager = project.DataHub.GetService<MainFormService>();
			this.mainForm = manager.mainForm;
			// The designer controls must exist before the saved window region and splitter
			// position can be applied to them, so InitializeComponent runs before the restore.
			InitializeComponent();

			// Holding Shift while the form opens skips the restore and keeps the designer layout.
			if (Control.ModifierKeys != Keys.Shift)
			{
				// 位置と分割位置を復元
				SettingManager.RestoreObject<Form>("ContextForm.Region", this);
				SettingManager.RestoreObject<SplitContainer>("ContextForm.Spliter", splitContainer1);
			}

			this.contextDetailPane.ShowAdvanced(this.mainForm);
		}

		#endregion

		#region イベント

		/// <summary>
		/// フォームの読み込みイベント
		/// </summary>
		private void ContextForm_Load(object sender, EventArgs e)
		{
			// The waiting state covers the whole load and is cleared once the detail pane shows
			// the selection.
			this.manager.SetWaiting(true);

			if (!this.editable)
			{
				// フォーム上の表示を必要なものに限定
				this.splitContainer1.Panel1.SuspendLayout();
				this.splitContainer1.Panel2.SuspendLayout();
				this.splitContainer1.SuspendLayout();
				this.SuspendLayout();

				// In non-editable mode every top-level control is removed, including the split
				// container with the tree and search box, and only the detail pane and the two
				// button rows are re-added directly to the form.
				this.Controls.Clear();
				this.Controls.Add(this.contextDetailPane);
				this.Controls.Add(this.flowLayoutPanel2);
				this.Controls.Add(this.flowLayoutPanel3);

				this.splitContainer1.Panel1.ResumeLayout(false);
				this.splitContainer1.Panel2.ResumeLayout(false);
				this.splitContainer1.ResumeLayout(false);
				this.ResumeLayout(false);
				this.PerformLayout();
			}
			// The rename button appears only in non-editable mode, where the tree and its label
			// editing are absent; the relation buttons appear only in editable mode.
			this.ChangeNameButton.Visible = !this.editable;
			this.SelectionButton.Visible = this.editable;
			this.AssistButton.Visible = this.editable;
			this.TranscriptionButton.Visible = this.editable;
			// エンティティ指定で開いた場合
			this.entityMode = targetEntity != null;
			// Opening for a specific entity hides the per-type radios and import, leaving only the
			// entity view.
			this.PanelRadioButton.Visible = !this.entityMode;
			this.ConnectRadioButton.Visible = !this.entityMode;
			this.IntermediaryRadioButton.Visible = !this.entityMode;
			this.ImportButton.Visible = !this.entityMode;

			// SetContextClass runs before useType is taken from the selection, so the type in
			// effect at that moment, the static value from the last opening, decides which context
			// is picked.
			this.SetContextClass();
			if (selectedContext != null)
			{
				// 表示する種類は、選択されたコンテキストの種類
				useType = selectedContext.ContextType;
			}

			// Setting the check box raises CheckedChanged, which stores the value back and
			// rebuilds the tree and pane; the guard avoids writing an unchanged value.
			if (this.showAllSheetsCheckBox.Checked != displayAll)
				this.showAllSheetsCheckBox.Checked = displayAll;

			// Checking a radio that was not already checked raises
			// UseTypeRadioButton_CheckedChanged, which selects a context of that type and builds
			// the tree.
			this.SetContextTypeRadio();

			// Shows the grey search placeholder when the box is empty.
			this.inputFilterText(this, EventArgs.Empty);

			// The modified flag is cleared before the selection is shown, so the form starts with
			// no pending edit.
			this.contextDetailPane.adjustable = false;
			this.contextDetailPane.ShowContext(selectedContext);
			this.manager.SetWaiting(false);

			if (this.selectedContext == null)
			{
				SelectContext(null, false);
			}

			// Centres on the owner; e.g. an owner at X=100 and 1200 wide with this form 1006 wide
			// gives X = 100 + (1200 − 1006) / 2 = 197, and Y is computed the same way.
			if (this.Owner != null)
				this.Location = new Point(this.Owner.Location.X + (this.Owner.Width - this.Width) / 2
					, this.Owner.Location.Y + (this.Owner.Height - this.Height) / 2);
		}
		/// <summary>
		/// フォームを閉じるイベント
		/// </summary>
		private void ContextForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// With no selection the form closes without prompting and without saving its layout or
			// lastContext.
			if (this.selectedContext == null)
				return;

			// Cancelling the register prompt, or a register that fails, keeps the form open.
			if (!ConfirmApply())
			{
				e.Cancel = true;
				return;
			}

			// 位置と分割位置を保存
			SettingManager.SaveObject<Form>("ContextForm.Region", this);
			SettingManager.SaveObject<SplitContainer>("ContextForm.Spliter", splitContainer1);

			this.contextDetailPane.EndEdit();
			// Remembered statically so SetContextClass can reselect it, by id, the next time the
			// form opens.
			lastContext = this.selectedContext;
		}

		/// <summary>
		/// キー操作を処理
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Alt+Left goes back and Alt+Right forward through the selection history, the same as
			// the mouse side buttons.
			switch (keyData)
			{
				case Keys.Alt | Keys.Left:
					NaviForwardInMemory(true);
					return true;
				case Keys.Alt | Keys.Right:
					NaviForwardInMemory(false);
					return true;
				default:
					return base.ProcessCmdKey(ref msg, keyData);
			}
		}

		/// <summary>
		/// ダイアログを閉じる
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape closes through Close, so FormClosing still offers to register pending edits.
			if (keyData == Keys.Escape)
			{
				Close();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// ヘルプボタン
		/// </summary>
		private void ContextForm_HelpButtonClicked(object sender, CancelEventArgs e)
		{
			// Without a selection the form's manual page opens; otherwise the detail pane shows
			// help for the current context.
			if (this.selectedContext == null)
				Startup.OpenManualPage("ContextForm");
			else
				this.contextDetailPane.ShowHelp();
			// Setting Cancel stops Windows Forms from entering its default help-cursor mode after
			// the click.
			e.Cancel = true;
		}

		#endregion

		#region コンテキスト操作

		/// <summary>
		/// 選択するコンテキストを決めます
		/// </summary>
		private void SetContextClass()
		{
			// An empty context list leaves selectedContext as it is.
			if (project.ContextClassList.Count == 0)
				return;

			// An existing selection wins; next comes the context closed last time, looked up by id
			// in this project and kept only if its type matches the type being shown.
			if (selectedContext == null && lastContext != null)
			{
				Context context = project.GetContext( lastContext.Id );
				if (context != null && context.ContextType == ContextUseType)
					selectedContext = context;
			}
			if (selectedContext == null)
			{
				// Otherwise each context of the shown type is assigned in turn, and the loop stops
				// at one on the currently open sheet's frame; if none is on that sheet, the last
				// context of the type remains selected.
				foreach (Context context in project.ContextClassList)
				{
					if (context.ContextType == useType)
					{
						selectedContext = context;
						FrameEditor frameEditor = manager.Sheet;
						if (frameEditor != null && frameEditor.Frame == selectedContext.Frame)
							break;
					}
				}
			}
		}

		/// <summary>
		/// コンテクスト名変更
		/// </summary>
		private void RenameContext(string name)
		{
			InputDialog names = new InputDialog("コンテキスト名の入力");
			Context.ConnectionClass connection = selectedContext.Connection;
			if (selectedContext.ContextType == Context.UseType.Connect && connection != null && !string.IsNullOrEmpty(connection.Name))
			{
				string rel = connection.Name;
				int fini = rel.LastIndexOf('.');
				if (fini > 0)
					rel = rel.Substring(0, fini);
				rel = rel + "_" + connection.Persistence.Extension;
				name = project.MakeUniqueContextId(rel);
				names.InputText = name;
			}
		}

		/// <summary>
		/// 定義再構成
		/// </summary>
		private bool RebuildContext()
		{
			// Pending pane edits are committed first; if the pane rejects them nothing is rebuilt
			// and the caller sees false.
			if (!this.contextDetailPane.AcceptEditContext())
				return false;

			// A filtered context has its attributes synced before the definition is rebuilt.
			if (selectedContext.IsFiltered)
				selectedContext.SyncAttributes();
			// Rebuild, timestamp and project-wide refresh share one try block, so any failure
			// reports CTG-61X and returns false before the state update, dirty flag and flag reset
			// below run.
			try
			{
				selectedContext.MakeContextClass();
				selectedContext.Touch();
				project.RefreshContexts();
			}
			catch (Exception x)
			{
				Startup.ShowError("CTG-61X", "定義内容の整理", x);
				return false;
			}

			project.UpdateContextStates();
			// After a successful rebuild the selected record is cleared and the modified flag
			// reset, so ConfirmApply no longer prompts.
			selectedContext.SelectedRecord = null;
			project.MarkDirty();
			this.contextDetailPane.adjustable = false;
			return true;
		}

		/// <summary>
		/// データ型を変更してデフォルト設定を行います
		/// </summary>
		internal static bool ChangeAttributeDataType(Context.Property contextItem, Model.DataTypes dt)
		{
			// An item without an entity attribute changes type alone, with no prompt and no
			// conversion of existing data.
			if (contextItem.Attribute == null)
			{	// 属性が無いのでダイアログ無し
				contextItem.DataType = dt;
				contextItem.SetDefaultStyle();
				return true;
			}
			// No change is made when the attribute already has this type.
			if (dt == contextItem.Attribute.DataType)
			{	// 変化が無い
				return true;
			}
			// Because the attribute is shared, the user is asked once if any other context uses
			// the same entity: Yes continues, No aborts with false; with no other context no
			// question is asked.
			foreach (Context contextClass in contextItem.Context.EntityClass.Contexts)
			{
				if (contextClass != contextItem.Context)
				{
					if (Startup.AskYesNo((LocalizedMessage)("「" + contextItem.Id + "」のエンティティ属性に対応する他のコンテキスト項目のデータ型も変更されます。\nよろしいですか?"), contextItem.Context.DisplayName, "変更"))
						break;
					return false;
				}
			}
			contextItem.SetDataType(dt);
			contextItem.SetDefaultStyle();

			// Each stored row is converted to the new type; a value TryCastObject cannot convert
			// is replaced by DBNull.
			foreach (ContextData data in contextItem.Context.DataList)
			{
				object value;
				if (!Model.TryCastObject(dt, data[contextItem], out value))
					value = Convert.DBNull;
				data.SetPropertyValue(contextItem, value);
			}
			return true;
		}

		/// <summary>
		/// 選択中のコンテキストを表示
		/// </summary>
		private void SetContextClassBox()
		{
			// With nothing selected the pane is hidden, the action buttons are disabled and the
			// title falls back to the bare caption.
			this.contextDetailPane.Visible = this.selectedContext != null;
			bool contextMode = this.selectedContext != null;
			if (contextMode)
			{
				this.contextDetailPane.ShowContext( this.selectedContext );
			}
			this.RegisterButton.Enabled = contextMode;
			this.DuplicateButton.Enabled = contextMode;
			this.DeleteButton.Enabled = contextMode;
			this.ApplyButton.Enabled = contextMode;
			this.flowLayoutPanel2.Visible = contextMode;
			if (!contextMode)
			{
				this.Text = ContextForm.contextText;
				return;
			}
			// The period button is disabled for extended contexts.
			this.PeriodButton.Enabled = !this.selectedContext.IsExtended;
			// 関連の有無をボタンのフォントで表示
			bool isTranscribed = false;
			bool isAssisted = false;
			bool isSelected = false;
			// Relations whose home is this context set one flag per relation type; other relation
			// types are ignored.
			foreach (Context.Relation relation in this.selectedContext.GetHomeRelations())
			{
				switch (relation.RelationType)
				{
					case Context.Relation.RelationTypes.Selection:
						isSelected = true;
						break;
					case Context.Relation.RelationTypes.Assist:
						isAssisted = true;
						break;
					case Context.Relation.RelationTypes.Transcription:
						isTranscribed = true;
						break;
				}
			}
			// An expanded context also counts as transcribed when its content context has any
			// transcript relation; one match is enough, so the loop exits at once.
			if (this.selectedContext.ExtendInfo != null && !isTranscribed)
			{
				foreach (Context.TranscriptRelation r in this.selectedContext.ExtendInfo.ContentContext.GetHomeRelations<Context.TranscriptRelation>())
				{
					isTranscribed = true;
					break;
				}
			}
			// A new Font is created only when the button's bold state must change, otherwise the
			// current font is kept; each button appears bold when its relation type exists.
			Font oldFont = this.TranscriptionButton.Font;
			this.TranscriptionButton.Font = oldFont.Bold == isTranscribed
				? oldFont : new Font(oldFont, isTranscribed ? FontStyle.Bold : FontStyle.Regular);
			oldFont = this.AssistButton.Font;
			this.AssistButton.Font = oldFont.Bold == isAssisted
				? oldFont : new Font(oldFont, isAssisted ? FontStyle.Bold : FontStyle.Regular);
			oldFont = this.SelectionButton.Font;
			this.SelectionButton.Font = oldFont.Bold == isSelected
				? oldFont : new Font(oldFont, isSelected ? FontStyle.Bold : FontStyle.Regular);
			// Title example: id Order, expanded, entity Customer gives "Order(展開) {Customer} -
			// コンテキスト"; with no id, expansion or entity only the caption is shown.
			string newHeaderText = "";
			if (!string.IsNullOrEmpty(this.selectedContext.Id))
				newHeaderText = this.selectedContext.Id;
			if (this.selectedContext.ExtendInfo != null)
				newHeaderText += "(展開)";
			if (this.selectedContext.EntityClass != null)
				newHeaderText += " {" + this.selectedContext.EntityClass.Id + "}";
			if (newHeaderText.Length > 0)
				this.Text = newHeaderText + " - " + ContextForm.contextText;
			else
				this.Text = ContextForm.contextText;
		}

		/// <summary>
		/// コンテキストの種類のラジオボタン
		/// </summary>
		private void SetContextTypeRadio()
		{
			// Entity mode always shows the entity radio; otherwise the radio for useType is
			// checked, which may raise CheckedChanged and rebuild the tree.
			if (entityMode)
				this.EntityRadioButton.Checked = true;
			else
				switch (useType)
				{
					case Context.UseType.Panel:
						this.PanelRadioButton.Checked = true;
						break;
					case Context.UseType.Connect:
						this.ConnectRadioButton.Checked = true;
						break;
					case Context.UseType.Intermediary:
						this.IntermediaryRadioButton.Checked = true;
						break;
				}
		}

		/// <summary>
		/// 登録ボタン
		/// </summary>
		private void RegisterButton_Click(object sender, EventArgs e)
		{
			// DialogResult OK and closing follow only a successful register; with no selection
			// ApplyOrRegisterContext returns true, so the form then also closes with OK.
			if (ApplyOrRegisterContext())
			{
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// 適用ボタン
		/// </summary>
		private void ApplyButton_Click(object sender, EventArgs e)
		{
			if (ApplyOrRegisterContext())
			{
				// The pane decides whether the tree must be rebuilt; otherwise only the node's
				// text is updated from the possibly renamed id.
				if (this.contextDetailPane.NeedsTreeRefresh)
					SetTreeContext();
				else
					BackTreeName(this.selectedContext);

				Context.UseType type = this.selectedContext.ContextType;
				// Outside the entity view the radio follows the context's type after applying, so
				// the tree switches to that type's list if the type was changed.
				if (!this.EntityRadioButton.Checked)
				{
					if (type == Context.UseType.Panel)
						this.PanelRadioButton.Checked = true;
					else if (type == Context.UseType.Connect)
						this.ConnectRadioButton.Checked = true;
					else if (type == Context.UseType.Intermediary)
						this.IntermediaryRadioButton.Checked = true;
				}
				SetContextClassBox();
				RefreshDetailPane();
			}
		}

		/// <summary>
		/// コンテキストを登録または更新します
		/// </summary>
		private bool ApplyOrRegisterContext()
		{
			// Nothing selected counts as success, so Register can still close the form.
			if (this.selectedContext == null){
				return true;
			}

			// Both buttons stay disabled during the rebuild and are re-enabled afterwards on
			// success and failure alike.
			this.RegisterButton.Enabled = false;
			this.ApplyButton.Enabled = false;

			bool result = RebuildContext();
			if (result)
			{
				// A context without a frame gets one only if it is a panel; the panel context page
				// is refreshed either way.
				if (this.selectedContext.Frame == null)
				{
					if (this.selectedContext.ContextType == Context.UseType.Panel)
					{
						this.selectedContext.EnsureFrame();
					}
					mainForm.RefreshPanelContextPage();
				}
				else if (!this.selectedContext.Frame.IsDeleted && this.selectedContext.ContextType != Context.UseType.Panel)
				{
					// A non-panel context that still holds a live frame is detached from it; if a
					// cached source view exists, a frame is ensured again and the view's control
					// is fixed to that frame's sheet entry.
					this.selectedContext.SetFrame( null );
					AddinView dispatcher = this.selectedContext.GetCachedSource();
					if (dispatcher != null)
					{
						this.selectedContext.EnsureFrame();
						dispatcher.FixControl( mainForm.GetSheetEntry( this.selectedContext.Frame ) );
					}
				}
				// The current sheet is captured now and shown again through InvokeOnUi after the
				// context page operation, returning the user to the sheet they were on.
				FrameEditor sheet = manager.Sheet;
				if (sheet != null)		// 最後に表示していたシートへ戻る
					mainForm.InvokeOnUi( new MethodInvoker( delegate
					    {	mainForm.ExecuteContextPageOperation();
							manager.ShowFrame( sheet.Frame );
					    } ) );
			}
			this.RegisterButton.Enabled = true;
			this.ApplyButton.Enabled = true;
			return result;
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		private void CloseContextViewForm(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// コンテキスト名の変更をツリーノードに反映します
		/// </summary>
		/// <param name="context">コンテキスト</param>
		private void BackTreeName(Context context)
		{
			TreeNode node;
			// Only nodes built by ToContextTreeNode are in the map; a context without a node is
			// ignored.
			if (contextNodeDic.TryGetValue(context, out node))
			{
				node.Text = context.Id;
				node.Name = context.Id;
			}
		}

		/// <summary>
		/// 新規(New)のコンテクスト
		/// </summary>
		private void CreateNewContext(object sender, EventArgs e)
		{
			// Pending edits must be resolved before a new context replaces the selection.
			if (!ConfirmApply())
				return;

			// The entity view creates the context under an entity; otherwise it is created with
			// only a name.
			bool ret = (editByEntity) ? CreateContextInEntity() : CreateNewContextWithName();
			if (ret)
			{
				SetTreeContext();
				SetContextClassBox();
				RefreshDetailPane();
			}
		}
		/// <summary>
		/// 名前を指定してコンテキストを新規作成
		/// </summary>
		private bool CreateNewContextWithName()
		{
			InputDialog names = new InputDialog("新しいコンテキスト名の入力");
			names.ValidateName += new InputDialog.NameValidator(UseDialog_ValidatingContextClassName2);
			// Panels default to "パネル1" and other types to "コンテキスト1", made unique by the project
			// before the dialog shows it.
			string usableName = (useType == Context.UseType.Panel) ? "パネル1" : "コンテキスト1";
			usableName = project.MakeUniqueContextId(usableName);
			// Cancelling the dialog creates nothing; the name is checked by
			// UseDialog_ValidatingContextClassName2, which rejects any existing id.
			if (!names.ShowInput(ref usableName, this))
				return false;

			selectedContext = new Context(project, useType);
			selectedContext.Id = usableName;
			// A new connect context reuses the persistence of the connect context selected in the
			// tree; group nodes carry no Context tag and are skipped by the as cast.
			if (useType == Context.UseType.Connect && this.treeContext.SelectedNode != null)
			{	// 選択中の入出力コンテキストの接続先を引き継ぐ
				Context nodeContext = this.treeContext.SelectedNode.Tag as Context;
				if (nodeContext != null && nodeContext.Connection != null)
					selectedContext.Connection.Persistence = nodeContext.Connection.Persistence;
			}
			// The entity is ensured before the context is added to the project.
			selectedContext.EnsureEntityClass();
			project.AddContext(selectedContext);
			return true;
		}
		/// <summary>
		/// エンティティを指定してコンテキストを新規作成
		/// </summary>
		internal bool CreateContextInEntity()
		{
			// Entity source order: the entity the form was opened for, then the selected node's
			// parent when it is a context under an entity, or the node itself when it is an entity
			// node.
			Entity entity = this.targetEntity;
			TreeNode selectedNode = this.treeContext.SelectedNode;
			if (entity == null && selectedNode != null)
			{	// ツリーのエンティティノードが選択されているなら効く
				if (selectedNode.Parent != null)
					entity = selectedNode.Parent.Tag as Entity;
				else
					entity = selectedNode.Tag as Entity;
			}
			// With no entity found the context is created by name only.
			if (entity == null)
				return CreateNewContextWithName();

			InputDialog names = new InputDialog("新しいコンテキスト名の入力");
			names.ValidateName += new InputDialog.NameValidator( UseDialog_ValidatingContextClassName2);
			// The suggested name starts from the entity id, made unique by the project.
			string newName = project.MakeUniqueContextId(entity.Id);
			if (!names.ShowInput(ref newName, this))
				return false;

			selectedContext = new Context(project, useType);
			selectedContext.Id = newName;
			selectedContext.SetEntityClass(entity);
			project.AddContext(selectedContext);

			return true;
		}

		/// <summary>
		/// 複製(duplication)
		/// </summary>
		private void DuplicateContextClass(object sender, EventArgs e)
		{
			if (selectedContext == null)
				return;
			if (!ConfirmApply())
				return;

			// The suggested name is made unique from the source id; the copy takes the source's
			// type, deep-copies its content and then gets the new id.
			string newName = project.MakeUniqueContextId(selectedContext.Id);
			InputDialog names = new InputDialog("新しいコンテキスト名の入力");
			names.ValidateName +=	new InputDialog.NameValidator(UseDialog_ValidatingContextClassName2);
			if (!names.ShowInput(ref newName, this))
				return;

			Context newContext = new Context(project, selectedContext.ContextType);
			newContext.CopyDeep(selectedContext);
			newContext.Id = newName;
			// The title follows the new id only when the source's title equalled its id; a custom
			// title is copied as is.
			if (selectedContext.Id == selectedContext.Title)
				newContext.Title = newName;
			selectedContext = newContext;
			// The copy is detached from the source's sheet frame, then added straight to
			// ContextClassList and applied.
			selectedContext.Frame = null;
			project.ContextClassList.Add(selectedContext);
			selectedContext.Apply();
			SetTreeContext();
			SetContextClassBox();
			RefreshDetailPane();
		}

		/// <summary>
		/// コンテキスト名の検証（選択中のコンテキスト自身の名前は許可）
		/// </summary>
		private bool UseDialog_ValidatingContextClassName(string newName)
		{
			// Used for renaming: an existing context with the name is accepted only when it is the
			// selected context itself, so keeping the current name passes.
			if (string.IsNullOrEmpty(newName))
			{
				Startup.ShowWarning((LocalizedMessage)"コンテキスト名を入力してください。", this);
				return false;
			}
			if (!Model.IsStringClean(newName, false))
			{
				Startup.ShowWarning((LocalizedMessage)"コンテキスト名には指定できない名前です。", this);
				return false;
			}
			Context newContext = project.GetContext(newName);
			if (newContext != null && newContext != selectedContext)
			{
				Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}というコンテキストは、既に業務アプリで定義されています。", new object[] { newName }), this);
				return false;
			}
			return true;
		}

		/// <summary>
		/// コンテキスト名の検証（新規作成時）
		/// </summary>
		private bool UseDialog_ValidatingContextClassName2(string newName)
		{
			// Used when creating or duplicating: any existing context with the name is rejected.
			if (string.IsNullOrEmpty(newName))
			{
				Startup.ShowWarning((LocalizedMessage)"コンテキスト名を入力してください。", this);
				return false;
			}
			if (!Model.IsStringClean(newName, false))
			{
				Startup.ShowWarning((LocalizedMessage)"コンテキスト名には指定できない名前です。", this);
				return false;
			}
			if (project.GetContext(newName) != null)
			{
				Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}というコンテキストは、既に業務アプリで定義されています。", new object[] { newName }), this);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 削除(Delete)
		/// </summary>
		private void DeleteContext(object sender, EventArgs e)
		{
			if (selectedContext == null)
				return;

			// Removal stops at the first refusal: the context itself, the user's confirmation,
			// and, when it is the only context on its sheet, the sheet.
			if (!project.CanRemove(selectedContext, true))
				return;

			if (!ConfirmContextDelete(selectedContext, Text))
				return;

			if (selectedContext.Frame != null && selectedContext.Frame.ContextCount == 1)
				if (!project.CanRemove(selectedContext.Frame, true))
					return;

			bool eraseEntityClass = false;
			Entity entity = selectedContext.EntityClass;
			// When the context is its entity's only context and the entity may be removed, Yes
			// deletes the entity too, No keeps it and Cancel aborts the whole delete.
			if (entity != null && entity.Contexts.Count == 1 && project.CanRemove(entity, false))
			{
				DialogResult answer = Startup.AskYesNoCancel((LocalizedMessage)"次のエンティティは、このコンテキストに唯一対応しています。\nエンティティも削除しますか?", entity.Id, Text, "削除");
				if (answer == DialogResult.Cancel)
					return;
				eraseEntityClass = answer == DialogResult.Yes;
			}
			// With a sheet open the sheet performs the removal, otherwise the project does.
			if (manager.Sheet != null)
				manager.Sheet.RemoveContext(selectedContext, eraseEntityClass);
			else
				project.RemoveContext(selectedContext, eraseEntityClass);

			// The selection is cleared and SetContextClass picks another context of the shown type
			// before the tree, buttons and pane are rebuilt.
			selectedContext = null;
			project.MarkDirty();
			mainForm.RefreshWorksheetPage(project.SelectedFrame);
			SetContextClass();
			SetTreeContext();
			SetContextClassBox();
			RefreshDetailPane();
		}

		/// <summary>
		/// コンテキストとシートの削除を確認します
		/// </summary>
		internal static bool ConfirmContextDelete(Context context, string caption)
		{
			// A panel that is the only context on its sheet is listed together with that sheet in
			// the question; otherwise only the context id is listed.
			if (context.ContextType == Context.UseType.Panel && context.Frame != null && context.Frame.ContextCount == 1)
			{
				if (!Startup.AskConfirmOrCancel((LocalizedMessage)"次のコンテキストとシートを削除しますか?", context.Id + " コンテキスト\n" + context.Frame.Id + " シート", caption, true, "削除"))
					return false;
			}
			else if (!Startup.AskConfirmOrCancel((LocalizedMessage)"次のコンテキストを削除しますか?", context.Id, caption, true, "削除"))
			{
				return false;
			}
			return true;
		}

		#endregion

		#region TreeView関係

		#region データセット

		/// <summary>
		/// フォーム横のツリービューにデータをセットします
		/// </summary>
		private void SetTreeContext()
		{
			// Non-editable mode has no tree on the form, so nothing is built.
			if (!editable)
				return;

			//親ノードディクショナリ
			Dictionary<Frame, TreeNode> frameDic = new Dictionary<Frame, TreeNode>();
			// Holds group nodes keyed by connector name for connect contexts and by bracketed
			// description for intermediary contexts.
			Dictionary<string, TreeNode> top_20131206Dic = new Dictionary<string, TreeNode>();
			// The context-to-node map is rebuilt together with the tree.
			contextNodeDic.Clear();
			TreeNode selectedNode = null;

			// The tree is hidden and its updates suspended while all nodes are replaced.
			this.treeContext.Visible = false;
			this.treeContext.BeginUpdate();
			this.treeContext.Nodes.Clear();

			if (editByEntity)
			{	// エンティティをトップに置きます
				foreach (Entity ec in project.EntityList)
				{
					// In entity mode only the target entity is listed; otherwise every entity gets
					// a top node, even when none of its contexts pass the filter.
					if (!entityMode || ec == targetEntity)
					{
						TreeNode parentNode = MakeContextTreeNode(ec.Id, Color.Honeydew);
						parentNode.Tag = ec;
						foreach (Context ct in ec.Contexts)
						{
							// A node is created and registered in contextNodeDic for every context
							// before filtering; the filter then matches the id or the display
							// name, ignoring case.
							TreeNode t = ToContextTreeNode(ct);
							if (string.IsNullOrEmpty(filter) || ct.Id.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) != -1
								|| ct.DisplayName.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) != -1)
							{
								if (ct == selectedContext)
								{
									this.treeContext.SelectedNode = t;
									selectedNode = t;
								}
								parentNode.Nodes.Add(t);
							}
						}
						this.treeContext.Nodes.Add(parentNode);
						// In entity mode, when the selected context is not in the list, the first
						// child of the target entity is chosen.
						if (entityMode && selectedNode == null && parentNode.Nodes.Count > 0)
							selectedNode = parentNode.Nodes[0];
					}
				}
			}
			else
			{
				// Collects panel contexts without a frame and connect contexts without
				// persistence; it is added to the tree only if it ends up non-empty.
				TreeNode noUseContext = MakeContextTreeNode("[シート未割り当て]", Color.Azure);//無所属のコンテキスト
				foreach (Context context in project.ContextClassList)
				{
					if (editable || context == selectedContext)
					{
						// With show-all-sheets off, panel contexts on sheets other than the
						// selected frame are skipped.
						if (context.ContextType == Context.UseType.Panel && !displayAll && context.Frame != project.SelectedFrame)
							continue;

						// In this view the filter matches the id only, and only contexts of the
						// shown type are listed.
						if (string.IsNullOrEmpty(filter) || context.Id.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) != -1)
						{
							if (context.ContextType == useType)
							{
								TreeNode node = ToContextTreeNode(context);
								if (context == selectedContext)
								{
									this.treeContext.SelectedNode = node;
									selectedNode = node;
								}

								switch (context.ContextType)
								{
									// Panels are grouped by frame; the selected frame's group is
									// highlighted in sea green with white text.
									case Context.UseType.Panel:
										Frame frame = context.Frame;
										TreeNode useFrame;
										if (frame == null)
											useFrame = noUseContext;
										else if (!frameDic.TryGetValue(frame, out useFrame))
										 {
											useFrame = MakeContextTreeNode(frame.Id, Color.Azure);
											if (context.Project.SelectedFrame == frame)
											{
												useFrame.BackColor = Color.LightSeaGreen;
												useFrame.ForeColor = Color.White;
											}
											this.treeContext.Nodes.Add(useFrame);
											frameDic.Add(frame, useFrame);
										}
										useFrame.Nodes.Add(node);
										break;
									// Connect contexts are grouped by connector name, with the
									// connector's display name as the label.
									case Context.UseType.Connect:
										DataPersistence connector = context.Connection.Persistence;
										TreeNode useConnector;
										if (connector == null)
											useConnector = noUseContext;
										else if (!top_20131206Dic.TryGetValue(connector.Name, out useConnector))
										{
											useConnector = MakeContextTreeNode(connector.DisplayName, Color.Lavender);
											this.treeContext.Nodes.Add(useConnector);
											top_20131206Dic.Add(connector.Name, useConnector);
										}
										useConnector.Nodes.Add(node);
										break;
									// Intermediary contexts are grouped by their description in
									// brackets, e.g. a description Daily gives a group "[Daily]".
									case Context.UseType.Intermediary:
										string top20131112Name = "[" + context.DescriptionText + "]";
										TreeNode top20131112Node;
										if (!top_20131206Dic.TryGetValue(top20131112Name, out top20131112Node))
										{
											top20131112Node = MakeContextTreeNode(top20131112Name, Color.AntiqueWhite);
											this.treeContext.Nodes.Add(top20131112Node);
											top_20131206Dic.Add(top20131112Name, top20131112Node);
										}
										top20131112Node.Nodes.Add(node);
										break;
								}
							}
						}
					}
				}
				if (noUseContext.Nodes.Count > 0)
					this.treeContext.Nodes.Add(noUseContext);
			}
			// Nodes are expanded and sorted by text before redraw resumes, and the selection is
			// set again afterwards so the chosen node is selected after sorting.
			this.treeContext.ExpandAll();
			this.treeContext.Sort();
			this.treeContext.EndUpdate();
			this.treeContext.Visible = true;
			// Selecting the node raises AfterSelect; when its context is already selected,
			// SelectContext returns without a change.
			this.treeContext.SelectedNode = selectedNode;
		}

		/// <summary>
		/// コンテキスト用TreeNodeを生成
		/// </summary>
		private TreeNode ToContextTreeNode(Context context)
		{
			TreeNode node = new TreeNode(context.Id);
			node.Tag = context;
			node.Text = context.Id;
			node.Name = context.Id;
			// Contexts with a template are shown in magenta.
			if (context.Template != null)
				node.ForeColor = Color.Magenta;
			// Registers the node so BackTreeName can update its text after a rename.
			contextNodeDic[context] = node;
			return node;
		}

		/// <summary>
		/// 分類用TreeNodeを生成
		/// </summary>
		private static TreeNode MakeContextTreeNode(string text, Color color)
		{
			// Grouping nodes carry no Context tag, so label editing and opening ignore them.
			return new TreeNode(text) { BackColor = color, ForeColor = Color.Gray };
		}

		/// <summary>
		/// マウスアップイベント（ツリー）
		/// </summary>
		private void Tree_MouseUp(object sender, MouseEventArgs e)
		{
			HandleNavigationButtons(e);
		}

		/// <summary>
		/// マウスアップイベント（ツリー以外）
		/// </summary>
		private void Control_MouseUp(object sender, MouseEventArgs e)
		{
			HandleNavigationButtons(e);
		}

		/// <summary>
		/// マウスアップイベント（下部ボタン領域）
		/// </summary>
		private void MdDialog_Btn_MouseUp(object sender, MouseEventArgs e)
		{
			HandleNavigationButtons(e);
		}

		/// <summary>
		/// マウスの戻る・進むボタンで履歴を移動
		/// </summary>
		internal void HandleNavigationButtons(MouseEventArgs e)
		{
			// XButton1 steps back and XButton2 forward, matching Alt+Left and Alt+Right.
			if (e.Button == System.Windows.Forms.MouseButtons.XButton1)
			{
				NaviForwardInMemory(true);
			}
			else if (e.Button == System.Windows.Forms.MouseButtons.XButton2)
			{
				NaviForwardInMemory(false);
			}
		}

		/// <summary>
		/// 履歴の前進後退
		/// </summary>
		/// <param name="ctrl">後退？</param>
		private void NaviForwardInMemory(bool ctrl)
		{
			// Pending edits are resolved first; refusing leaves the selection where it is.
			if (!ConfirmApply())
				return;
			Context context = null;
			if (ctrl)
			{
				context = navigate.Back();
			}
			else
			{
				context = navigate.Forward();
			}

			// A null result from the history leaves the selection unchanged.
			if (context != null)
			{
				// stop=true keeps the revisited context from being pushed onto the history again.
				SelectContext(context, true);
				UserInteractionWithKeyboard();
			}
		}

		/// <summary>
		/// 選択中のコンテキストをツリー上で選択
		/// </summary>
		private void UserInteractionWithKeyboard()
		{
			if (selectedContext == null)
				return;
			// The type radio follows the selected context, which may rebuild the tree for that
			// type, and then each top node is searched for the context's node.
			useType = selectedContext.ContextType;
			SetContextTypeRadio();

			foreach (TreeNode node in treeContext.Nodes)
			{
				if (SelectContext(node))
					break;
			}
			// Focus goes to the tree so keyboard navigation continues from the selected node.
			this.treeContext.Focus();
		}
		/// <summary>
		/// 選択中のコンテキストのノードを探して選択
		/// </summary>
		private bool SelectContext(TreeNode rootNode)
		{
			// Depth-first search for a leaf whose tag is selectedContext; on a match the node is
			// selected and both it and its parent are scrolled into view.
			foreach (TreeNode node in rootNode.Nodes)
			{
				if (node.Nodes.Count > 0)
				{
					if (SelectContext(node))
						break;
				}
				else if (node.Tag == selectedContext)
				{
					this.treeContext.SelectedNode = node;
					rootNode.EnsureVisible();
					node.EnsureVisible();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ノードが選択されたイベント
		/// </summary>
		private void treeContext_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Group nodes have no Context tag, so selecting one clears the selection and hides the
			// pane.
			Context context = e.Node.Tag as Context;

			SelectContext(context, false);

		}

		/// <summary>
		/// コンテクスト選択
		/// </summary>
		private void SelectContext(Context context, bool stop)
		{
			// Reselecting the current context does nothing; otherwise the new context is pushed
			// onto the history unless stop is set or it is null, and then the buttons and pane are
			// refreshed.
			if (context == selectedContext)
				return;

			selectedContext = context;

			if (selectedContext != null && !stop)
				navigate.Push(selectedContext);

			SetContextClassBox();
			RefreshDetailPane();
		}

		/// <summary>
		/// ノード選択前イベント
		/// </summary>
		private void treeContext_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			// Leaving the current node is cancelled while unresolved edits remain, so the tree
			// selection and the pane stay in step.
			if (!ConfirmApply())
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// ラベル編集前イベント
		/// </summary>
		private void treeContext_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Only context nodes can be renamed in place; group nodes refuse editing.
			if (!(e.Node.Tag is Context))
				e.CancelEdit = true;
		}

		/// <summary>
		/// ラベル編集後イベント
		/// </summary>
		private void treeContext_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (e.Node == null)
				return;

			Context context = e.Node.Tag as Context;
			// An empty label, a group node or an unchanged name cancels the edit.
			if (string.IsNullOrEmpty(e.Label) || context == null || context.Id == e.Label)
			{
				e.CancelEdit = true;
				return;
			}
			string newName = e.Label.Trim();
			// The trimmed name must pass the rename validator and a confirmation; otherwise the
			// edit is cancelled and the node keeps its old text.
			if (UseDialog_ValidatingContextClassName(newName)
				&& Startup.AskConfirmOrCancel((LocalizedMessage)"次のコンテキスト名に変更しますか?", newName, this.Text, true, "変更"))
			{
				RenameContext(context, newName);
				SetContextClassBox();
			}
			else
			{
				e.CancelEdit = true;
			}
		}

		/// <summary>
		/// コンテキスト名の変更
		/// </summary>
		private void RenameContext(Context context, string newName)
		{
			// The title is compared with the old id before the project renames the context, so a
			// title that mirrored the id keeps mirroring it.
			if (context.Id == context.Title)
				context.Title = newName;
			project.RenameContext(context, newName);
		}

		/// <summary>
		/// 名前変更ボタン
		/// </summary>
		private void ChangeNameButton_Click(object sender, EventArgs e)
		{
			// Visible only in non-editable mode; it renames and then applies at once, so the
			// rename is registered without a separate step.
			string newName = selectedContext.Id;
			InputDialog names = new InputDialog("コンテキスト名の入力");
			names.ValidateName += new InputDialog.NameValidator(UseDialog_ValidatingContextClassName);
			if (!names.ShowInput(ref newName, this))
				return;

			RenameContext(selectedContext, newName);
			if (ApplyOrRegisterContext())
			{
				if (this.contextDetailPane.NeedsTreeRefresh)
					SetTreeContext();
				else
					BackTreeName(selectedContext);
				SetContextClassBox();
			}
		}

		/// <summary>
		/// 入力補助
		/// </summary>
		private void Cm_Rebuild_Click(object sender, EventArgs e)
		{
			if (selectedContext == null)
				return;

			// The assist dialog opens after AcceptDetail has tried to commit pending pane edits.
			if (!AcceptDetail())
				return;

			AssistDialog dialog = new AssistDialog(selectedContext);
			dialog.ShowDialog();
		}

		/// <summary>
		/// 限定
		/// </summary>
		private void Cm_Inspect_Click(object sender, EventArgs e)
		{
			if (selectedContext == null)
				return;

			// Same order for the selection dialog: commit pending edits, then open it on the
			// selected context.
			if (!AcceptDetail())
				return;

			SelectionDialog2 dialog = new SelectionDialog2(selectedContext);
			dialog.ShowDialog();
		}

		/// <summary>
		/// 転記
		/// </summary>
		private void Cm_Relation_Click(object sender, EventArgs e)
		{
			if (selectedContext == null)
				return;

			// Same order for the transcription linker dialog.
			if (!AcceptDetail())
				return;

			ContextLinker dialog = new ContextLinker(selectedContext);
			dialog.ShowDialog();
		}

		/// <summary>
		/// エンティティ
		/// </summary>
		private void EntityButton_Click(object sender, EventArgs e)
		{
			if (!AcceptDetail())
				return;

			// Opens the entity form in entity mode on the selected context's entity, then
			// refreshes the pane to show whatever was changed there.
			EntityForm dialog = new EntityForm(project);
			if (selectedContext != null)
				dialog.CurrentEntity = selectedContext.EntityClass;
			dialog.IsEntityMode = true;
			dialog.ShowDialog(this);
			RefreshDetailPane();
		}

		/// <summary>
		/// 関連ダイアログを開きます
		/// </summary>
		internal void OpenRelationDialog(Context.Relation relation)
		{
			// Opens the dialog for the relation's type on the relation's home context,
			// preselecting that relation; other relation types open nothing.
			switch (relation.RelationType)
			{
				case Context.Relation.RelationTypes.Selection:
					new SelectionDialog2(relation.HomeContext) { SelectRelation = relation as Context.SelectRelation }.ShowDialog();
					break;
				case Context.Relation.RelationTypes.Assist:
					new AssistDialog(relation.HomeContext) { AssistRelation = relation as Context.AssistRelation }.ShowDialog();
					break;
				case Context.Relation.RelationTypes.Transcription:
					new ContextLinker(relation.HomeContext) { TranscriptRelation = relation as Context.TranscriptRelation }.ShowDialog();
					break;
			}
		}

		/// <summary>
		/// インポートボタン
		/// </summary>
		private void Import_Click(object sender, EventArgs e)
		{
			if (!ConfirmApply())
				return;

			// A project that has app templates goes straight to the import dialog without a
			// preloaded project; otherwise a file is chosen and handled by its extension.
			DialogResult inputCsvOrNot = project.AppTemplateList.Count > 0 ? DialogResult.Yes : DialogResult.No;

			if (inputCsvOrNot == DialogResult.Yes)
			{
				ImportFiles(null);
			}
			else if (inputCsvOrNot == DialogResult.No)
			{
				string filename = ImportForm.ShowOpenFileDialog("", false);
				if(filename == null)
				{
					return;
				}
				// The extension is lowercased, so .CSV also counts; .ctp and .ctt are read as
				// template projects and any other extension imports nothing.
				string ext = System.IO.Path.GetExtension(filename).ToLower();
				if (!string.IsNullOrEmpty(ext))
				{
					if (ext == ".csv")
						ImportContextCsv(filename);
					else if (ext == ".ctp" || ext == ".ctt")
						ImportTemplate(filename);
				}
			}
			// Rebuild, page refresh and reselection run after either branch, even when the import
			// dialog was cancelled; only cancelling the file dialog returns earlier.
			project.RebuildContexts();
			mainForm.RefreshPanelContextPage();
			selectedContext = null;
			SetContextClass();
			project.MarkDirty();
			SetTreeContext();
			SetContextClassBox();
			RefreshDetailPane();
		}

		private void ImportTemplate(string filename)
		{
			ProjectImporter helper = project.DataHub.GetService<ProjectImporter>();
			// Wait cursor while reading; a file that yields no project ends the import silently.
			this.Cursor = Cursors.WaitCursor;
			Project template = helper.ReadProject(filename);
			this.Cursor = Cursors.Default;
			if (template == null)
			{
				return;
			}

			ImportFiles(template);
		}
		private bool ImportFiles(Project template)
		{
			using(ImportForm dialog = new ImportForm())
			{
				dialog.TargetName = "コンテキスト";
				dialog.SourceProject = project;
				// The form itself is the enumerator, so ImportForm calls back into Enumerate and
				// Import below.
				dialog.Enumerator = this;
				if (template != null)
				{
					dialog.LoadProject(template);
				}
				// The dialog is disposed by the using block when it closes, and the result is true
				// only for OK.
				return (dialog.ShowDialog() == DialogResult.OK);
			}
		}

		/// <summary>
		/// CSVファイルからコンテキストを読み込みます
		/// </summary>
		private void ImportContextCsv(string filename)
		{
			// Each row holds context id, item id, display name, data type name and a key flag;
			// rows with fewer than five fields or an empty context or item id are skipped.
			using(TextFieldParser parser = CsvReader.OpenCsvParser(filename))
			{
				Context lastClass = null;
				while (!parser.EndOfData)
				{
					string[] inputCsvLine;
					try
					{
						inputCsvLine = parser.ReadFields();
					}
					catch (Exception ex)
					{
						// A parse error reports CTG-39X and stops reading; rows already read stay
						// imported.
						Startup.ShowError("CTG-39X", "CSVファイルの読み込み", ex);
						return;
					}
					if (inputCsvLine.Length < 5)
					{
						continue; //スキップ
					}
					string contextId = inputCsvLine[0];
					string itemId = inputCsvLine[1];
					string displayName = inputCsvLine[2];
					string datatype = inputCsvLine[3];
					string x = inputCsvLine[4];
					if (string.IsNullOrEmpty(contextId) || string.IsNullOrEmpty(itemId))
						continue;

					// An unknown context id creates the context, and the context created before it
					// has its attributes synced at that point.
					Context currentClass = project.GetContext(contextId);
					if (currentClass == null)
					{
						currentClass = project.AddContext(contextId);
						if (lastClass != null)
							lastClass.SyncAttributes();
						lastClass = currentClass;
					}
					// An existing item keeps its place and only gets the new type, a missing one
					// is added with it, and the display name is set in both cases.
					Model.DataTypes type = Model.GetDataTypeByName(datatype);
					Context.Property newItem = currentClass.GetProperty(itemId);
					if (newItem == null)
						newItem = currentClass.AddProperty(itemId, type);
					else
						newItem.DataType = type;
					newItem.DisplayName = displayName;
					// The flag PK makes the item's entity attribute the primary key, adding the
					// attribute by item id if it does not exist; contexts without an entity ignore
					// the flag.
					if (x == "PK")
					{
						Entity entity = currentClass.EntityClass;
						if (entity != null)
						{
							Entity.Attribute attribute = entity.GetAttribute( newItem.Id );
							if (attribute == null)
								 attribute = entity.AddAttribute( newItem.Id );
						    entity.SetPrimaryKey( attribute );
						}
					}
				}
			}
		}

		#endregion

		#region インポート

		/// <summary>
		/// インポート対象のコンテキスト名を列挙します
		/// </summary>
		public List<string> Enumerate(Project importProject)
		{
			// Lists every context id of the source project, in its order, for the import dialog's
			// check list.
			List<string> names = new List<string>();
			foreach (Context context in importProject.ContextClassList)
			{
				names.Add(context.Id);
			}
			return names;
		}

		/// <summary>
		/// チェックされたコンテキストをインポートします
		/// </summary>
		public bool Import(ImportForm dialog, Project importProject)
		{
			// Templates of the source project are added first when it has a template source.
			if (importProject.TemplateSource != null)
			{
				project.AddTemplateFromProject(importProject);
			}
			CopyOptions options = new CopyOptions();
			string prefix = dialog.Prefix;
			options.prefix = prefix;
			options.overwrite = dialog.Overwrite;
			options.importDepends = dialog.ImportDepends;
			List<Context> importList = new List<Context>();
			// Existing names are checked with the prefix applied, e.g. prefix W_ and name Order
			// look for W_Order.
			foreach (string name in dialog.CheckedList)
			{
				Context existing = project.GetContext(prefix + name);
				if (existing != null)
				{
					DialogResult answer;
					// Overwrite skips the question; No maps the source context to the existing one
					// and skips it, and Cancel aborts the whole import.
					if (options.overwrite)
						answer = DialogResult.Yes;
					else
						answer = Startup.AskYesNoCancel((LocalizedMessage)"次の名前のコンテキストは、既に業務アプリで定義されています。上書きしますか?", name, this.Text, "スキップ");
					if (answer == DialogResult.No)
					{
						options.contextMap.Add(importProject.GetContext(name), existing);
						continue;
					}
					// Cancel returns before any context is imported, since importing happens only
					// in the loop below once every name is decided.
					if (answer == DialogResult.Cancel)
					{
						return false;
					}
				}
				importList.Add(importProject.GetContext(name));
			}
			foreach (Context context in importList)
			{
				project.ImportContext(context, options);
			}
			// The rest of the source project is imported with the same options, including the map
			// of skipped contexts.
			project.ImportProject(importProject, options);
			return true;
		}

		#endregion

		#region TreeViewコンテキストメニュー

		/// <summary>
		/// ノードをダブルクリックでエディタを開く
		/// </summary>
		private void treeContext_DoubleClick(object sender, EventArgs e)
		{
			if (treeContext.SelectedNode == null)
				return;

			// Double-click and the Open menu both open the node's context through EditNodeTree.
			EditNodeTree(treeContext.SelectedNode);
		}

		/// <summary>
		/// 開く(Open)
		/// </summary>
		private void Cm_Open_Click(object sender, EventArgs e)
		{
			if (treeContext.SelectedNode == null)
				return;

			EditNodeTree(treeContext.SelectedNode);
		}

		/// <summary>
		/// リネーム(Rename)
		/// <para>ノードのラベル編集を開始します</para>
		/// </summary>
		private void Cm_Rename_Click(object sender, EventArgs e)
		{
			if (treeContext.SelectedNode == null)
				return;

			// Starts in-place label editing, which treeContext_BeforeLabelEdit refuses for group
			// nodes.
			this.treeContext.SelectedNode.BeginEdit();
		}

		/// <summary>
		/// 見出しの変更
		/// </summary>
		private void Cm_EditCaption_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = this.treeContext.SelectedNode;
			if (selectedNode == null)
				return;
			Context context = selectedNode.Tag as Context;
			if (context == null)
				return;
			this.mainForm.SelectCaption( context );
		}

		/// <summary>
		/// ツリー更新
		/// </summary>
		private void Cm_Refresh_Click(object sender, EventArgs e)
		{
			SetTreeContext();
		}

		/// <summary>
		/// ノードを編集
		/// </summary>
		private void EditNodeTree(TreeNode node)
		{
			Context context = node.Tag as Context;
			if (context == null)
				return;
			// The context's frame is shown before the context is opened in it.
			manager.ShowFrame(context.Frame);
			manager.TryOpenContext(context);
		}

		#endregion

		#endregion

		#region 編集内容の適用

		/// <summary>
		/// 編集した内容を適用するか否か
		/// </summary>
		private bool ConfirmApply()
		{
			// Only a modified pane with a selection prompts: Yes registers through RebuildContext,
			// which clears the flag on success, No discards by clearing the flag, and Cancel
			// leaves it set.
			if (this.contextDetailPane.adjustable && selectedContext != null)
			{
				DialogResult apply = Startup.AskYesNoCancel((LocalizedMessage)"次の定義内容が修正されています。\n登録しますか?", this.selectedContext.Id, this.Text, "登録");
				if (apply == DialogResult.Yes)
					RebuildContext();
				else if (apply == DialogResult.No)
					this.contextDetailPane.adjustable = false;

				// A flag still set means Cancel or a failed register, so the caller must not
				// continue; e.g. Yes followed by a pane rejection returns false.
				if (this.contextDetailPane.adjustable)
					return false;
			}
			return true;
		}

		/// <summary>
		/// 編集した内容を適用
		/// </summary>
		/// <returns></returns>
		private bool AcceptDetail()
		{
			// The modified flag is cleared only when the pane accepts its edits; the method
			// returns true on every path.
			if (this.contextDetailPane.adjustable && selectedContext != null)
			{
				if (this.contextDetailPane.AcceptEditContext())
					this.contextDetailPane.adjustable = false;
			}
			return true;
		}

		/// <summary>
		/// 詳細ペインを更新
		/// </summary>
		internal void RefreshDetailPane()
		{
			this.contextDetailPane.RefreshView();
		}

		/// <summary>
		/// 詳細ペインの項目を選択
		/// </summary>
		internal void SelectDetailProperty(string name)
		{
			this.contextDetailPane.SelectProperty(name);
		}

		#endregion

		#region ポップ オプション

		/// <summary>
		/// 時系列
		/// </summary>
		private void PeriodButton_Click(object sender, EventArgs e)
		{
			// PeriodInfo is read again after SetupPeriodProperties, so on OK the dialog's settings
			// go into the info as it stands after setup; Abort clears it and any other result
			// changes nothing.
			Context.PeriodClass period = this.selectedContext.PeriodInfo;
			using (PeriodDialog dialog = new PeriodDialog())
			{
				if (period != null)
					dialog.SetPeriod( period );
				DialogResult result = dialog.ShowDialog();
				if (result == DialogResult.OK)
				{
					selectedContext.SetupPeriodProperties( dialog.IsPeriodic );
					dialog.GetPeriod( selectedContext.PeriodInfo );
				}
				else if (result == DialogResult.Abort)
				{
					selectedContext.ClearPeriodInfo();
				}
			}
		}

		#endregion

		#region 表示切替

		/// <summary>
		///	コンテキストの種類の切替
		/// </summary>
		private void UseTypeRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Raised both for the radio losing the check and for the one gaining it; the checks
			// below read the current state, so both calls reach the same result.
			this.AcceptDetail();

			if (PanelRadioButton.Checked)
			{
				ContextUseType = Context.UseType.Panel;
				PanelCheckPanel.Visible = true;
			}
			else if (ConnectRadioButton.Checked)
			{
				ContextUseType = Context.UseType.Connect;
				PanelCheckPanel.Visible = false;
			}
			else if (IntermediaryRadioButton.Checked)
			{
				ContextUseType = Context.UseType.Intermediary;
				PanelCheckPanel.Visible = false;
			}
			else if (EntityRadioButton.Checked)
			{
				// The entity view keeps useType unchanged; the sheet filter check box is shown
				// only for panels.
				PanelCheckPanel.Visible = false;
			}

			// editByEntity must be set before the tree is rebuilt, since SetTreeContext and
			// CreateNewContext branch on it.
			editByEntity = EntityRadioButton.Checked;

			SelectDialogContextType();
			SetTreeContext();
		}
		
		/// <summary>
		/// 表示する種類のコンテキストを選択します
		/// </summary>
		private void SelectDialogContextType()
		{
			if (project.ContextClassList.Count == 0)
				return;

			// A selection already of the shown type is kept; otherwise the first context of that
			// type is shown, or the selection is cleared when there is none.
			if (selectedContext != null && selectedContext.ContextType == useType)
				return;
			foreach (Context context in project.ContextClassList)
			{
				if (context.ContextType == useType)
				{
					ShowContext(context);
					return;
				}
			}

			selectedContext = null;
		}

		/// <summary>
		/// 指定したコンテキストを表示します
		/// </summary>
		internal bool ShowContext(Context context)
		{
			// Non-editable mode refuses to switch, shows a warning and returns false.
			if (!editable)
			{
				Startup.ShowWarning((LocalizedMessage)"別コンテキストに移動するには、コンテキスト定義画面で操作してください。");
				return false;
			}
			// Pushed onto the history before the selection, type radio, pane and tree node are
			// updated.
			navigate.Push(context);
			selectedContext = context;
			useType = selectedContext.ContextType;
			SetContextTypeRadio();
			SetContextClassBox();
			RefreshDetailPane();
			UserInteractionWithKeyboard();
			return true;
		}

		/// <summary>
		/// 検索文字列の変更
		/// </summary>
		private void filtering(object sender, EventArgs e)
		{
			// While the grey placeholder is shown, text changes come from the placeholder itself
			// and are ignored.
			if (this.SearchTextBox.ForeColor == SystemColors.GrayText)
				return;
			filter = this.SearchTextBox.Text.Trim();
			SetTreeContext();
		}

		/// <summary>
		/// 検索欄に入った時に案内文字列を消す
		/// </summary>
		private void clearingFilterText(object sender, EventArgs e)
		{
			if (this.SearchTextBox.ForeColor != SystemColors.GrayText)
				return;
			// Clear raises TextChanged while the colour is still grey, so filtering ignores it;
			// the colour is set afterwards.
			this.SearchTextBox.Clear();
			this.SearchTextBox.ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// 検索欄が空の時に案内文字列を表示
		/// </summary>
		private void inputFilterText(object sender, EventArgs e)
		{
			if (this.SearchTextBox.TextLength > 0)
				return;
			// The colour turns grey before the placeholder text is set, so the resulting
			// TextChanged is ignored and the filter stays unchanged.
			this.SearchTextBox.ForeColor = SystemColors.GrayText;
			this.SearchTextBox.Text = ContexerDialog.SearchIcon + "検索";
		}

		/// <summary>
		/// 表示オプション
		/// </summary>
		private void ShowListButton_CheckedChanged(object sender, EventArgs e)
		{
			// Stored statically so the choice applies next time too; the tree, button state and
			// pane are then rebuilt.
			ContextForm.displayAll = this.showAllSheetsCheckBox.Checked;
			SetTreeContext();
			SetContextClassBox();
			RefreshDetailPane();
		}

		#endregion
	}
}
