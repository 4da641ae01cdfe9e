/*
 * Modal dialog for editing formula text, with operator buttons, a function list filtered by
 * category buttons and a list of property ids to insert. Clicking Register checks non-empty text
 * with ExpressionSet and keeps the dialog open on a syntax error. ShowExpressionDialog and
 * ShowInitialDialog seed the shared expression field from a property's formula or initial-value
 * text and write it back after OK. They then resolve it and can copy it to the same attribute in
 * sibling contexts of the entity class. The splitter position is restored on construction and
 * saved on closing under one settings key.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    ///<summary>
    /// 数式エディタ
    /// </summary>
    internal class ExpressionForm : Form, FormBase
    {
        /// <summary>
        /// 計算式
        /// </summary>
        private string expression;

        /// <summary>
        /// プロジェクト
        /// </summary>
        private Project project;

        /// <summary>
        /// コンテキスト
        /// </summary>
        private Context context;

        /// <summary>
        /// 追加コンテキスト
        /// </summary>
        private Context additionalContext;

        /// <summary>
        /// 属性
        /// </summary>
        private Context.Property property;

        /// <summary>
        /// データ型
        /// </summary>
        private Model.DataTypes dataType;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox expTextBox;
        private System.Windows.Forms.ListBox functionListBox;
        private System.Windows.Forms.ListBox propertyListBox;
        private System.Windows.Forms.Button plusButton;
        private System.Windows.Forms.Button minusButton;
        private System.Windows.Forms.Button multiButton;
        private System.Windows.Forms.Button divButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton constButton;
        private System.Windows.Forms.RadioButton dateTimePeriodButton;
        private System.Windows.Forms.RadioButton operationsButton;
        private System.Windows.Forms.Button registerButton;
        private System.Windows.Forms.TextBox descriptionTextBox;
        private System.Windows.Forms.RadioButton noneButton;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.RadioButton stringFuncsButton;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;

        /// <summary>
        /// 計算式
        /// </summary>
        public string Expression
        {
            // Read by the Load handler to prefill the text box, and holding the accepted text
            // after the dialog closes with OK.
            get { return expression; }
            set { expression = value; }
        }

        /// <summary>
        /// 計算式の編集画面を表示します。
        /// </summary>
        /// <param name="project">プロジェクト</param>
        /// <param name="typedef">データタイプ</param>
        public ExpressionForm(Project project, Model.DataTypes typedef) : this()
        {
            // 引数を保存
            this.project = project;
            // No property is set here, so ShowExpressionDialog and ShowInitialDialog need the
            // constructor that takes a property.
            context = null;
            property = null;
            dataType = typedef;
        }

        /// <summary>
        /// 計算式の編集画面を表示します。
        /// </summary>
        /// <param name="prop">属性</param>
        public ExpressionForm(Context.Property prop) : this()
        {
            // 引数を保存
            context = prop.Context;
            project = context.Project;
            property = prop;
            // Only this constructor sets the property, which ShowExpressionDialog and
            // ShowInitialDialog read and which UpdatePropertyList leaves out of the list.
            dataType = property.DataType;
        }

        /// <summary>
        /// 計算式の編集画面を表示します。
        /// </summary>
        /// <param name="context">コンテキスト</param>
        public ExpressionForm(Context context, Model.DataTypes typedef) : this()
        {
            // 引数を保存
            project = context.Project;
            this.context = context;
            dataType = typedef;
        }

        /// <summary>
        /// 計算式の編集画面を表示します。
        /// </summary>
        /// <param name="context">コンテキスト</param>
        public ExpressionForm(Context context, Context addtionalcontext, Model.DataTypes typedef) : this()
        {
            // 引数を保存
            project = context.Project;
            this.context = context;
            // When given, this context supplies the property list on load, while validation and
            // descriptions still use the main context.
            additionalContext = addtionalcontext;
            dataType = typedef;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private ExpressionForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the restore writes into splitContainer1,
            // which is created there.
            SettingManager.RestoreObject<SplitContainer>("ExpressionForm.Spliter", splitContainer1);
        }

        /// <summary>
        /// ロードイベント処理
        /// </summary>
        private void ExpressionForm_Load(object sender, EventArgs e)
        {
            // A null Expression leaves the text box empty. The caret is put at the start so the
            // prefilled text is not selected.
            if (Expression != null)
            {
                expTextBox.Text = expression;
                expTextBox.SelectionStart = 0;
                expTextBox.SelectionLength = 0;
            }

            if (additionalContext != null)
            {
                UpdatePropertyList(additionalContext);
            }
            else
            {
                UpdatePropertyList(context);
            }

            // Checking this button raises CheckedChanged, which fills the function list with the
            // built-in names for the first display.
            constButton.Checked = true;
        }

        private void UpdatePropertyList(Context target)
        {
            if (target == null)
            {
                return;
            }
            // BeginUpdate and EndUpdate stop the list from repainting for every item while it is
            // rebuilt.
            propertyListBox.BeginUpdate();
            ListBox.ObjectCollection items = propertyListBox.Items;
            items.Clear();
            foreach (Context.Property prop in target.PropertyList)
            {
                // The property being edited is left out, so it cannot be inserted into its own
                // formula.
                if (prop != property)
                {
                    items.Add(prop.Id);
                }
            }
            Context owner = target.OwnerContext;
            // Properties of an extended owner are appended only when their id is not already
            // listed. For example, own ids A and B plus owner ids B and C give A, B, C.
            if (owner != null && owner.IsExtended)
            {
                foreach (Context.Property ownerProp in owner.PropertyList)
                {
                    if (!items.Contains(ownerProp.Id))
                    {
                        items.Add(ownerProp.Id);
                    }
                }
            }
            propertyListBox.EndUpdate();
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        private void RegisterButton_Click(object sender, EventArgs e)
        {
            // 数式保存
            expression = expTextBox.Text;
            // Empty text closes with OK without any syntax check, and the project is not marked
            // dirty here.
            if (expression.Length == 0)
            {
                DialogResult = DialogResult.OK;
                return;
            }

            // 計算式の文法定義チェック
            ExpressionSet es = new ExpressionSet(expression, project, context, dataType);
            // The check uses the main context, not the additional context, together with the data
            // type given to the constructor.
            if (!es.Resolve())
            {
                Startup.ShowWarning((LocalizedMessage)("計算式の文法に誤りがあります。\n" + es.ErrorMessage), this);
                // The button's designer DialogResult is OK. Resetting it to None keeps the modal
                // dialog open so the user can correct the text.
                DialogResult = DialogResult.None;
                return;
            }

            // プロジェクトへ変更通知
            project.MarkDirty();

            // ダイアログを閉じる
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// 項目を挿入します。
        /// </summary>
        private void InsertText(string text)
        {
            // Replaces the current selection with the given text and trims the neighbouring text,
            // so exactly one space separates each part. The caret ends just after the inserted
            // text.
            string formula = expTextBox.Text;    // 数式

            // 選択項目前の文字を取り出し
            string before = formula.Substring(0, expTextBox.SelectionStart).Trim();

            // 選択項目後の文字を取り出し
            string after = formula.Substring(expTextBox.SelectionStart + expTextBox.SelectionLength).Trim();

            if (before.Length > 0)
            {
                // Example: text "a+b" with the caret after "a" and "*" inserted gives before "a"
                // and after "+b". The cursor is 3, and the result is "a * +b".
                formula = before + " " + text;
            }
            else
            {
                formula = text;
            }
            int cursor = formula.Length;
            if (after.Length > 0)
            {
                formula = formula + " " + after;
            }

            // 再度、表示
            expTextBox.Text = formula;

            // カーソルを移動
            expTextBox.SelectionStart = cursor;

            // テキストエリアにフォーカスを移動
            expTextBox.Focus();
        }

        /// <summary>
        /// 項目を挿入します。
        /// </summary>
        private void PlusButton_Click(object sender, EventArgs e)
        {
            InsertText("+");
        }

        /// <summary>
        /// 項目を挿入します。
        /// </summary>
        private void MinusButton_Click(object sender, EventArgs e)
        {
            InsertText("-");
        }

        /// <summary>
        /// 項目を挿入します。
        /// </summary>
        private void MultiButton_Click(object sender, EventArgs e)
        {
            InsertText("*");
        }

        /// <summary>
        /// 項目を挿入します。
        /// </summary>
        private void DivButton_Click(object sender, EventArgs e)
        {
            InsertText("/");
        }

        /// <summary>
        /// プロパティ・関数リストボックスを更新します。
        /// </summary>
        private void FunctionTypeButton_CheckedChanged(object sender, EventArgs e)
        {
            functionListBox.Items.Clear();

            if (constButton.Checked)
            {
                functionListBox.Items.AddRange(BuiltinFunction.GetFunctionNames());
            }
            else if (dateTimePeriodButton.Checked)
            {
                functionListBox.Items.AddRange(FormulaFunction.GetNamesInCategory(FunctionCategory.DateTime));
            }
            else if (noneButton.Checked)
            {
                functionListBox.Items.AddRange(FormulaFunction.GetNamesInCategory(FunctionCategory.Others));
            }
            else if (operationsButton.Checked)
            {
                functionListBox.Items.AddRange(FormulaFunction.GetNamesInCategory(FunctionCategory.Calculation));
            }
            else if (stringFuncsButton.Checked)
            {
                functionListBox.Items.AddRange(FormulaFunction.GetNamesInCategory(FunctionCategory.Strings));
            }
        }

        /// <summary>
        /// 関数を挿入します。
        /// </summary>
        private void FunctionListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            InsertFunction();
        }

        private void FunctionListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (functionListBox.SelectedItem == null)
            {
                return;
            }
            if (e.KeyCode == Keys.Return)
            {
                InsertFunction();
            }
        }

        private void InsertFunction()
        {
            // With no selection the name is empty and is passed to GetArity and inserted as it
            // stands.
            string functionName = (functionListBox.SelectedItem != null) ? functionListBox.SelectedItem.ToString() : "";

            int commaCount = 0;
            int argCount = FormulaFunction.GetArity(functionName);    // 関数の引数の数を取得
            if (argCount > 0)
            {
                commaCount = argCount - 1;
            }

            // 選択文字列を取得
            string selected = expTextBox.SelectedText.Trim();

            // 選択文字列の前後文字を取得
            string text = expTextBox.Text;
            string before = text.Substring(0, expTextBox.SelectionStart).TrimEnd();
            if (before.Length > 0)
            {
                before += " ";
            }
            string after = text.Substring(expTextBox.SelectionStart + expTextBox.SelectionLength).TrimStart();
            if (after.Length > 0)
            {
                after = " " + after;
            }

            // 本文
            string body;
            int cursor;    // カーソル移動位置
            // Example for arity 2, selection "x" and before text "a": the body "a F( x" gives
            // cursor 6, and ", " is appended. The cursor moves to 7, after the comma, and the text
            // becomes "a F( x, )".
            if (argCount > 0)
            {
                body = before + functionName + "( " + selected;
                cursor = body.Length;
                for (int i = 0; i < commaCount; i++)
                {
                    body += ", ";
                }
                // With one argument and no selection the result is "F(  )", with the caret between
                // the two spaces.
                if (commaCount == 0)
                {
                    body += " ";
                }
                if (commaCount > 0 && selected.Length > 0)
                {
                    cursor++;
                }
                body = body + ")" + after;
            }
            else
            {
                body = before + functionName + after;
                cursor = body.Length;
            }

            // 数式設定
            expTextBox.Text = body;

            // カーソルを移動
            expTextBox.SelectionStart = cursor;

            // テキストエリアにフォーカスを移動
            expTextBox.Focus();
        }

        /// <summary>
        /// 関数説明を更新します。
        /// </summary>
        private void FunctionListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string functionName = (string)functionListBox.SelectedItem;

            string description;
            // A name known to FormulaFunction shows its display name. Other names fall back to the
            // BuiltinFunction description.
            if (!FormulaFunction.TryGetDisplayName(functionName, out description))
            {
                BuiltinFunction.TryGetDescription(functionName, out description);
            }

            // 説明を表示
            descriptionTextBox.Text = description;
        }

        /// <summary>
        /// 項目を挿入します。
        /// </summary>
        private void PropertyListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            string propertyId = (string)propertyListBox.SelectedItem;
            if (propertyId == null)
            {
                return;
            }
            InsertProperty(propertyId);
        }

        /// <summary>
        /// 項目を挿入します。
        /// </summary>
        private void PropertyListBox_KeyDown(object sender, KeyEventArgs e)
        {
            string propertyId = (string)propertyListBox.SelectedItem;
            if (propertyId == null)
            {
                return;
            }
            if (e.KeyCode == Keys.Return)
            {
                InsertProperty(propertyId);
            }
        }

        private void InsertProperty(string propertyId)
        {
            // Property ids are inserted wrapped in square brackets, so id A becomes "[A]".
            propertyId = "[" + propertyId + "]";
            InsertText(propertyId);
        }

        private void PropertyListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string propertyId = (string)propertyListBox.SelectedItem;
            if (propertyId == null || context == null)
            {
                return;
            }
            // The lookup uses only the main context. When it returns null, for example for an id
            // listed from the owner, the previous description stays shown.
            Context.Property prop = context.GetProperty(propertyId);
            if (prop != null)
            {
                descriptionTextBox.Text = "項目：" + prop.DisplayName;
            }
        }

        /// <summary>
        /// クリアボタンクリック処理
        /// </summary>
        private void ClearButton_Click(object sender, EventArgs e)
        {
            // Only the text box is emptied. The change takes effect only if Register is clicked
            // afterwards.
            expTextBox.Text = "";
        }
        
        /// <summary>
        /// 属性ダイアログの制御を開始する。
        /// </summary>
        internal bool ShowExpressionDialog()
        {
            // 計算式の初期値をセット（範囲チェック用）
            expression = property.FormulaText;

            // タイトルをセットする
            if (property != null)
            {
                this.Text = "「" + property.Id + "」の計算式 - 数式エディタ";
            }

            // 属性表示フォームを表示
            if (ShowDialog() == DialogResult.OK)
            {
                // OKボタンで閉じた場合

                // 変更を保存
                bool changed = property.FormulaText != expression;
                // The text is stored before Resolve, so it remains on the property even when this
                // method then reports a syntax error and returns false.
                property.FormulaText = expression;
                PropertyExpressionSet exps = property.Formula;

                if (exps != null)
                {
                    // 範囲チェック
                    if (!exps.Resolve())
                    {
                        Startup.ShowWarning((LocalizedMessage)("計算式の文法に誤りがあります。\n" + exps.ErrorMessage), this);
                        return false;
                    }

                    // 項目の値が変更を通知する。
                    if (changed && !IsFormulaSameAsSiblings(property) && Startup.AskYesNo((LocalizedMessage)"計算式が兄弟コンテキストの同一属性の項目の計算式と一致していません。\n兄弟項目の計算式も変更しますか?", this.Text, "変更"))
                    {
                        ApplyFormulaToSiblings(property);
                    }
                }
                // A changed formula rebuilds the context's dependency order and regenerates its
                // data before the project is marked dirty. Closing without OK returns true with
                // nothing changed.
                if (changed)
                {
                    // プロジェクトへ変更を伝える
                    context.RebuildDependencyOrder();
                    context.GenerateData();
                    context.Project.MarkDirty();
                }
            }

            // 完了
            return true;
        }

        /// <summary>
        /// 計算式が兄弟項目と同一になっているかどうか調べる
        /// </summary>
        private bool IsFormulaSameAsSiblings(Context.Property prop)
        {
            string formula = prop.FormulaText;
            bool same = true;
            Entity.Attribute attribute = prop.Attribute;

            // The property's own context is in this loop, but it always matches itself. A sibling
            // without the attribute is skipped. An empty formula counts as the same as everything.
            foreach (Context sibling in prop.Context.EntityClass.Contexts)
            {
                Context.Property siblingProp = sibling.GetProperty(attribute);
                if ((siblingProp != null) && !string.IsNullOrEmpty(formula) && (formula != siblingProp.FormulaText))
                {
                    same = false;
                    break;
                }
            }
            return same;
        }

        /// <summary>
        /// 兄弟項目の属性を同じ計算式にする。
        /// </summary>
        private void ApplyFormulaToSiblings(Context.Property prop)
        {
            string formula = prop.FormulaText;
            Entity.Attribute attribute = prop.Attribute;

            foreach (Context sibling in prop.Context.EntityClass.Contexts)
            {
                // The edited context is skipped. Each sibling whose text differs gets the new
                // formula and is resolved, and the result of Resolve is not checked.
                if (sibling != prop.Context)
                {
                    Context.Property siblingProp = sibling.GetProperty(attribute);
                    if (siblingProp != null && formula != siblingProp.FormulaText)
                    {
                        siblingProp.FormulaText = formula;
                        siblingProp.Formula.Resolve();
                    }
                }
            }
        }

        /// <summary>
        /// 属性ダイアログの制御を開始する。
        /// </summary>
        internal bool ShowInitialDialog()
        {
            // 計算式の初期値をセット（範囲チェック用）
            expression = property.ConditionText;

            // タイトルをセットする
            this.Text = "「" + property.Id + "」の初期式 - 数式エディタ";

            // 属性表示フォームを表示
            if (ShowDialog() == DialogResult.OK)
            {
                // OKボタンで閉じた場合

                // 変更を保存
                bool changed = property.ConditionText != expression;
                // Same flow as ShowExpressionDialog but for the initial-value text. On OK the
                // project is marked dirty even when the text is unchanged, and no data is
                // regenerated.
                property.ConditionText = expression;
                PropertyExpressionSet exps = property.Condition;

                if (exps != null)
                {
                    // 範囲チェック
                    if (!exps.Resolve())
                    {
                        Startup.ShowWarning(LocalizedMessage.CreateMessage("初期式の文法に文法誤りがあります。\n{0}", new object[] { exps.ErrorMessage }), this);
                        return false;
                    }

                    // 項目の値が変更を通知する。
                    if (changed && !IsConditionSameAsSiblings(property) && Startup.AskYesNo((LocalizedMessage)"初期式が、兄弟コンテキストの同一属性の項目の初期式と一致していません。\n兄弟項目の初期式も変更しますか?", this.Text, "変更"))
                    {
                        ApplyConditionToSiblings(property);
                    }
                }
                context.Project.MarkDirty();
            }

            // 完了
            return true;
        }

        /// <summary>
        /// 初期式が兄弟項目と同一になっているかどうか調べる
        /// </summary>
        private bool IsConditionSameAsSiblings(Context.Property prop)
        {
            string condition = prop.ConditionText;
            bool same = true;
            Entity.Attribute attribute = prop.Attribute;

            foreach (Context sibling in prop.Context.EntityClass.Contexts)
            {
                Context.Property siblingProp = sibling.GetProperty(attribute);
                // Mirrors IsFormulaSameAsSiblings for initial-value text: an empty text or a
                // sibling without the attribute never counts as a difference.
                if ((siblingProp != null) && !string.IsNullOrEmpty(condition) && (condition != siblingProp.ConditionText))
                {
                    same = false;
                    break;
                }
            }
            return same;
        }

        /// <summary>
        /// 兄弟項目の属性を同じ初期式にする。
        /// </summary>
        private bool ApplyConditionToSiblings(Context.Property prop)
        {
            string condition = prop.ConditionText;
            bool result = true;
            Entity.Attribute attribute = prop.Attribute;

            foreach (Context sibling in prop.Context.EntityClass.Contexts)
            {
                if (sibling != prop.Context)
                {
                    Context.Property siblingProp = sibling.GetProperty(attribute);
                    // Only siblings whose text differs are changed and resolved. The result of
                    // each Resolve is not checked.
                    if (siblingProp != null && condition != siblingProp.ConditionText)
                    {
                        siblingProp.ConditionText = condition;
                        siblingProp.Condition.Resolve();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// ダイアログの処理
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                // Closing a modal form this way leaves its result at Cancel, so ShowDialog does
                // not return OK and nothing is saved.
                this.Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        private void ExpressionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Uses the same key that the private constructor restores from, so the splitter
            // position carries over to the next dialog.
            SettingManager.SaveObject<SplitContainer>("ExpressionForm.Spliter", splitContainer1);
        }

        /// <summary>
        /// ウィンドウタイトルを取得する
        /// </summary>
        public string MessageTitle
        {
            get
            {
                // The title is set by ShowExpressionDialog or ShowInitialDialog before the dialog
                // is shown, and it is also used as the caption of the sibling prompt.
                return Text;
            }
        }
        private void ExpressionForm_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            Startup.OpenManualPage("ExpressionForm");
            // Cancelling the event stops the default help-cursor mode after the manual page is
            // opened.
            e.Cancel = true;
        }

        private void ExpTextBox_Leave(object sender, EventArgs e)
        {
            // Multi-line text gets both scroll bars with no wrapping, so line breaks stay visible.
            // Single-line text wraps and only needs a vertical bar.
            int i = expTextBox.Text.IndexOf('\n');
            if (i != -1)
            {
                expTextBox.ScrollBars = ScrollBars.Both;
            }
            else
            {
                expTextBox.ScrollBars = ScrollBars.Vertical;
            }
            expTextBox.WordWrap = (i == -1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// Builds the layout. The expression box sits above the splitter, with the property list
        /// and operator buttons on the left and the function list and description on the right.
        /// Register carries DialogResult OK, which RegisterButton_Click resets when validation
        /// fails.
        /// </summary>
        private void InitializeComponent()
        {
            expTextBox = new TextBox();
            functionListBox = new ListBox();
            propertyListBox = new ListBox();
            plusButton = new Button();
            minusButton = new Button();
            multiButton = new Button();
            divButton = new Button();
            groupBox1 = new GroupBox();
            constButton = new RadioButton();
            dateTimePeriodButton = new RadioButton();
            operationsButton = new RadioButton();
            registerButton = new Button();
            descriptionTextBox = new TextBox();
            noneButton = new RadioButton();
            clearButton = new Button();
            stringFuncsButton = new RadioButton();
            flowLayoutPanel1 = new FlowLayoutPanel();
            splitContainer1 = new SplitContainer();
            splitContainer2 = new SplitContainer();
            panel1 = new Panel();
            panel2 = new Panel();
            groupBox1.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((ISupportInitialize)splitContainer2).BeginInit();
            splitContainer2.Panel1.SuspendLayout();
            splitContainer2.Panel2.SuspendLayout();
            splitContainer2.SuspendLayout();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();
            //
            // expTextBox
            //
            expTextBox.AcceptsReturn = true;
            expTextBox.AcceptsTab = true;
            expTextBox.Dock = DockStyle.Fill;
            expTextBox.Font = new Font("ＭＳ ゴシック", 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            expTextBox.Location = new Point(0, 0);
            expTextBox.Margin = new System.Windows.Forms.Padding(4);
            expTextBox.Multiline = true;
            expTextBox.Name = "ExpTextBox";
            expTextBox.ScrollBars = ScrollBars.Vertical;
            expTextBox.Size = new Size(609, 102);
            expTextBox.TabIndex = 0;
            expTextBox.Leave += new EventHandler(ExpTextBox_Leave);
            //
            // functionListBox
            //
            functionListBox.Dock = DockStyle.Fill;
            functionListBox.FormattingEnabled = true;
            functionListBox.IntegralHeight = false;
            functionListBox.ItemHeight = 23;
            functionListBox.Location = new Point(0, 48);
            functionListBox.Margin = new System.Windows.Forms.Padding(4);
            functionListBox.Name = "FunctionListBox";
            functionListBox.Size = new Size(415, 125);
            functionListBox.Sorted = true;
            functionListBox.TabIndex = 1;
            functionListBox.TabStop = false;
            functionListBox.SelectedIndexChanged += new EventHandler(FunctionListBox_SelectedIndexChanged);
            functionListBox.KeyDown += new KeyEventHandler(FunctionListBox_KeyDown);
            functionListBox.MouseDoubleClick += new MouseEventHandler(FunctionListBox_MouseDoubleClick);
            //
            // propertyListBox
            //
            propertyListBox.Dock = DockStyle.Fill;
            propertyListBox.FormattingEnabled = true;
            propertyListBox.IntegralHeight = false;
            propertyListBox.ItemHeight = 23;
            propertyListBox.Location = new Point(6, 76);
            propertyListBox.Margin = new System.Windows.Forms.Padding(4);
            propertyListBox.Name = "PropertyListBox";
            propertyListBox.Size = new Size(182, 184);
            propertyListBox.TabIndex = 0;
            propertyListBox.TabStop = false;
            propertyListBox.SelectedIndexChanged += new EventHandler(PropertyListBox_SelectedIndexChanged);
            propertyListBox.KeyDown += new KeyEventHandler(PropertyListBox_KeyDown);
            propertyListBox.MouseDoubleClick += new MouseEventHandler(PropertyListBox_MouseDoubleClick);
            //
            // plusButton
            //
            plusButton.Location = new Point(6, 27);
            plusButton.Margin = new System.Windows.Forms.Padding(4);
            plusButton.Name = "PlusButton";
            plusButton.Size = new Size(40, 34);
            plusButton.TabIndex = 1;
            plusButton.TabStop = false;
            plusButton.Text = "+";
            plusButton.UseVisualStyleBackColor = true;
            plusButton.Click += new EventHandler(PlusButton_Click);
            //
            // minusButton
            //
            minusButton.Location = new Point(50, 27);
            minusButton.Margin = new System.Windows.Forms.Padding(4);
            minusButton.Name = "MinusButton";
            minusButton.Size = new Size(40, 34);
            minusButton.TabIndex = 3;
            minusButton.TabStop = false;
            minusButton.Text = "-";
            minusButton.UseVisualStyleBackColor = true;
            minusButton.Click += new EventHandler(MinusButton_Click);
            //
            // multiButton
            //
            multiButton.Location = new Point(93, 27);
            multiButton.Margin = new System.Windows.Forms.Padding(4);
            multiButton.Name = "MultiButton";
            multiButton.Size = new Size(40, 34);
            multiButton.TabIndex = 0;
            multiButton.TabStop = false;
            multiButton.Text = "*";
            multiButton.UseVisualStyleBackColor = true;
            multiButton.Click += new EventHandler(MultiButton_Click);
            //
            // divButton
            //
            divButton.Location = new Point(136, 27);
            divButton.Margin = new System.Windows.Forms.Padding(4);
            divButton.Name = "DivButton";
            divButton.Size = new Size(40, 34);
            divButton.TabIndex = 1;
            divButton.TabStop = false;
            divButton.Text = "/";
            divButton.UseVisualStyleBackColor = true;
            divButton.Click += new EventHandler(DivButton_Click);
            //
            // groupBox1
            //
            groupBox1.Controls.Add(divButton);
            groupBox1.Controls.Add(plusButton);
            groupBox1.Controls.Add(minusButton);
            groupBox1.Controls.Add(multiButton);
            groupBox1.Dock = DockStyle.Top;
            groupBox1.Location = new Point(6, 6);
            groupBox1.Margin = new System.Windows.Forms.Padding(4);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new System.Windows.Forms.Padding(4);
            groupBox1.Size = new Size(182, 70);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "四則演算";
            //
            // constButton
            //
            constButton.Appearance = Appearance.Button;
            constButton.Location = new Point(4, 4);
            constButton.Margin = new System.Windows.Forms.Padding(4);
            constButton.Name = "ConstButton";
            constButton.Size = new Size(66, 34);
            constButton.TabIndex = 0;
            constButton.Text = "定数";
            constButton.TextAlign = ContentAlignment.MiddleCenter;
            constButton.UseVisualStyleBackColor = true;
            constButton.CheckedChanged += new EventHandler(FunctionTypeButton_CheckedChanged);
            //
            // dateTimePeriodButton
            //
            dateTimePeriodButton.Appearance = Appearance.Button;
            dateTimePeriodButton.Location = new Point(152, 4);
            dateTimePeriodButton.Margin = new System.Windows.Forms.Padding(4);
            dateTimePeriodButton.Name = "DateTimePeriodButton";
            dateTimePeriodButton.Size = new Size(66, 34);
            dateTimePeriodButton.TabIndex = 2;
            dateTimePeriodButton.Text = "日時";
            dateTimePeriodButton.TextAlign = ContentAlignment.MiddleCenter;
            dateTimePeriodButton.UseVisualStyleBackColor = true;
            dateTimePeriodButton.CheckedChanged += new EventHandler(FunctionTypeButton_CheckedChanged);
            //
            // operationsButton
            //
            operationsButton.Appearance = Appearance.Button;
            operationsButton.Location = new Point(78, 4);
            operationsButton.Margin = new System.Windows.Forms.Padding(4);
            operationsButton.Name = "OperationsButton";
            operationsButton.Size = new Size(66, 34);
            operationsButton.TabIndex = 1;
            operationsButton.Text = "演算";
            operationsButton.TextAlign = ContentAlignment.MiddleCenter;
            operationsButton.UseVisualStyleBackColor = true;
            operationsButton.CheckedChanged += new EventHandler(FunctionTypeButton_CheckedChanged);
            //
            // registerButton
            //
            registerButton.DialogResult = DialogResult.OK;
            registerButton.Location = new Point(470, 4);
            registerButton.Margin = new System.Windows.Forms.Padding(4);
            registerButton.Name = "RegisterButton";
            registerButton.Size = new Size(135, 34);
            registerButton.TabIndex = 0;
            registerButton.Text = "登録";
            registerButton.UseVisualStyleBackColor = true;
            registerButton.Click += new EventHandler(RegisterButton_Click);
            //
            // descriptionTextBox
            //
            descriptionTextBox.BackColor = SystemColors.Info;
            descriptionTextBox.BorderStyle = BorderStyle.None;
            descriptionTextBox.Dock = DockStyle.Fill;
            descriptionTextBox.ForeColor = SystemColors.InfoText;
            descriptionTextBox.Location = new Point(0, 0);
            descriptionTextBox.Margin = new System.Windows.Forms.Padding(4);
            descriptionTextBox.Multiline = true;
            descriptionTextBox.Name = "DescriptionTextBox";
            descriptionTextBox.ReadOnly = true;
            descriptionTextBox.ScrollBars = ScrollBars.Vertical;
            descriptionTextBox.Size = new Size(415, 89);
            descriptionTextBox.TabIndex = 0;
            descriptionTextBox.TabStop = false;
            //
            // noneButton
            //
            noneButton.Appearance = Appearance.Button;
            noneButton.Location = new Point(300, 4);
            noneButton.Margin = new System.Windows.Forms.Padding(4);
            noneButton.Name = "NoneButton";
            noneButton.Size = new Size(94, 34);
            noneButton.TabIndex = 4;
            noneButton.Text = "その他";
            noneButton.TextAlign = ContentAlignment.MiddleCenter;
            noneButton.UseVisualStyleBackColor = true;
            noneButton.CheckedChanged += new EventHandler(FunctionTypeButton_CheckedChanged);
            //
            // clearButton
            //
            clearButton.Location = new Point(350, 4);
            clearButton.Margin = new System.Windows.Forms.Padding(4);
            clearButton.Name = "ClearButton";
            clearButton.Size = new Size(112, 34);
            clearButton.TabIndex = 1;
            clearButton.TabStop = false;
            clearButton.Text = "クリア";
            clearButton.UseVisualStyleBackColor = true;
            clearButton.Click += new EventHandler(ClearButton_Click);
            //
            // stringFuncsButton
            //
            stringFuncsButton.Appearance = Appearance.Button;
            stringFuncsButton.Location = new Point(226, 4);
            stringFuncsButton.Margin = new System.Windows.Forms.Padding(4);
            stringFuncsButton.Name = "StringFuncsButton";
            stringFuncsButton.Size = new Size(66, 34);
            stringFuncsButton.TabIndex = 3;
            stringFuncsButton.Text = "文字";
            stringFuncsButton.TextAlign = ContentAlignment.MiddleCenter;
            stringFuncsButton.UseVisualStyleBackColor = true;
            stringFuncsButton.CheckedChanged += new EventHandler(FunctionTypeButton_CheckedChanged);
            //
            // flowLayoutPanel1
            //
            flowLayoutPanel1.Controls.Add(registerButton);
            flowLayoutPanel1.Controls.Add(clearButton);
            flowLayoutPanel1.Dock = DockStyle.Bottom;
            flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            flowLayoutPanel1.Location = new Point(0, 372);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new Size(609, 46);
            flowLayoutPanel1.TabIndex = 1;
            //
            // splitContainer1
            //
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.FixedPanel = FixedPanel.Panel2;
            splitContainer1.Location = new Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = Orientation.Horizontal;
            //
            // splitContainer1.Panel1
            //
            splitContainer1.Panel1.Controls.Add(expTextBox);
            //
            // splitContainer1.Panel2
            //
            splitContainer1.Panel2.Controls.Add(splitContainer2);
            splitContainer1.Panel2.Controls.Add(panel2);
            splitContainer1.Size = new Size(609, 372);
            splitContainer1.SplitterDistance = 102;
            splitContainer1.TabIndex = 0;
            //
            // splitContainer2
            //
            splitContainer2.Dock = DockStyle.Fill;
            splitContainer2.FixedPanel = FixedPanel.Panel2;
            splitContainer2.Location = new Point(194, 0);
            splitContainer2.Name = "splitContainer2";
            splitContainer2.Orientation = Orientation.Horizontal;
            //
            // splitContainer2.Panel1
            //
            splitContainer2.Panel1.Controls.Add(functionListBox);
            splitContainer2.Panel1.Controls.Add(panel1);
            //
            // splitContainer2.Panel2
            //
            splitContainer2.Panel2.Controls.Add(descriptionTextBox);
            splitContainer2.Size = new Size(415, 266);
            splitContainer2.SplitterDistance = 173;
            splitContainer2.TabIndex = 7;
            //
            // panel1
            //
            panel1.Controls.Add(constButton);
            panel1.Controls.Add(noneButton);
            panel1.Controls.Add(stringFuncsButton);
            panel1.Controls.Add(dateTimePeriodButton);
            panel1.Controls.Add(operationsButton);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Margin = new System.Windows.Forms.Padding(4);
            panel1.Name = "panel1";
            panel1.Size = new Size(415, 48);
            panel1.TabIndex = 0;
            //
            // panel2
            //
            panel2.Controls.Add(propertyListBox);
            panel2.Controls.Add(groupBox1);
            panel2.Dock = DockStyle.Left;
            panel2.Location = new Point(0, 0);
            panel2.Margin = new System.Windows.Forms.Padding(4);
            panel2.Name = "panel2";
            panel2.Padding = new System.Windows.Forms.Padding(6);
            panel2.Size = new Size(194, 266);
            panel2.TabIndex = 0;
            //
            // ExpressionForm
            //
            AutoScaleDimensions = new SizeF(144F, 144F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(609, 418);
            Controls.Add(splitContainer1);
            Controls.Add(flowLayoutPanel1);
            Font = new Font("Meiryo UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            HelpButton = true;
            Margin = new System.Windows.Forms.Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(616, 431);
            Name = "ExpressionForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "数式エディタ";
            HelpButtonClicked += new CancelEventHandler(ExpressionForm_HelpButtonClicked);
            FormClosing += new FormClosingEventHandler(ExpressionForm_FormClosing);
            Load += new EventHandler(ExpressionForm_Load);
            groupBox1.ResumeLayout(false);
            flowLayoutPanel1.ResumeLayout(false);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            splitContainer2.Panel1.ResumeLayout(false);
            splitContainer2.Panel2.ResumeLayout(false);
            splitContainer2.Panel2.PerformLayout();
            ((ISupportInitialize)splitContainer2).EndInit();
            splitContainer2.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion
    }
}
