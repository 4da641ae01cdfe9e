/*
 * A WinForms control for one editable condition row: a target-property combo, an operator combo, a
 * value-source combo (property, constant or expression), value boxes and buttons. It converts
 * between that UI state and either a FilterCondition (CreateFilterCondition, ApplyToFilter,
 * LoadFilterCondition) or a Context.Relation.Correspondence, in normal or reversed direction.
 * SetMode decides whether properties are looked up by display name or id, which value-source items
 * exist, and how LayoutControls sizes and wraps the row. Visibility is recorded in
 * controlVisibility and read back through IsControlVisible, and LayoutControls places only those
 * controls. The isUpdating flag keeps the combo handlers quiet while LoadConstraint pushes a
 * condition into the controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 条件指定に使う１行分のパネル
    /// </summary>
    internal partial class ConditionBar : UserControl
    {
        /// <summary>
        /// Single value, or the lower bound for Range/RangeET. Its Text feeds expressions and its
        /// Value feeds constant conditions.
        /// </summary>
        private PropertyValueBox ValueBox;

        /// <summary>
        /// Upper bound input. UpdateControlVisibility shows it only for Range and RangeET.
        /// </summary>
        private PropertyValueBox MaxValueBox;

        /// <summary>
        /// Opens an ExpressionForm on ValueBox's text. It is shown only when the value source is
        /// Expression and the operator is not a list operator.
        /// </summary>
        private Button FunctionButton;

        /// <summary>
        /// Opens an ExpressionForm on MaxValueBox's text. It is shown only for an Expression source
        /// combined with a range operator.
        /// </summary>
        private Button MaxFunctionButton;

        /// <summary>
        /// Its trimmed text is re-resolved into homeProperty by GetPropertyByName each time
        /// HomeProperty is read, so typed text counts as well as a picked item.
        /// </summary>
        private CustomComboBox HomePropertyComboBox;

        /// <summary>
        /// Filled once in the constructor from FilterCondition.ConditionTypeListLong. The Operator
        /// property parses its selected string back into a ConditionOper.
        /// </summary>
        private ComboBox OperComboBox;

        /// <summary>
        /// Container whose children LayoutControls positions left to right in collection order,
        /// skipping those marked hidden.
        /// </summary>
        private Panel panel1;

        /// <summary>
        /// Hidden together with HomePropertyComboBox in Emphasize and FilterList modes.
        /// </summary>
        private Label GaLabel;

        /// <summary>
        /// Raises ConditionChanged. SetMode and LoadFilterCondition decide whether it is shown.
        /// </summary>
        private Button RemoveBarButton;

        private ImageList imageList1;

        /// <summary>
        /// Holds the value-source strings from AllValueTypes or ConstValueTypes, chosen by SetMode.
        /// GetValueSourceKind reads its selected text, while the Correspondence methods read its
        /// index.
        /// </summary>
        private ComboBox AwayValueTypeComboBox;

        /// <summary>
        /// Lists the comparison properties of awayContext. It is shown only for a Property source
        /// with an operator that is neither Null/NotNull nor a range.
        /// </summary>
        private CustomComboBox AwayPropertyComboBox;

        private ToolTip ConditionToolTip;

        /// <summary>
        /// Opens the multiline input dialog that edits inValuesText for IN/NotIN operators.
        /// </summary>
        private Button InItemSelectButton;

        /// <summary>
        /// Holds the particle that ApplyOperator picks for the operator. It is hidden whenever that
        /// text is empty.
        /// </summary>
        private Label SuffixLabel;

        /// <summary>
        /// Only counts through IgnoreCase when the current operator supports ignoring case.
        /// </summary>
        private CheckBox IgnoreCaseCheckBox;


        //-- [公開プロパティ] --

        /// <summary>
        /// 対象プロパティを取得・設定する
        /// </summary>
        internal Context.Property HomeProperty

        {
            // Resolving on every read makes text typed into the combo take effect without a
            // selection change. The lookup result, including a failed one, also overwrites the
            // homeProperty field.
            get
            {
                string name = this.HomePropertyComboBox.Text.Trim();
                this.homeProperty = this.GetPropertyByName(this.homeContext, name);
                return this.homeProperty;
            }
            // Only stores the property and shows its text; a null value gives an empty combo.
            // Unlike SetHomeProperty, it does not rebind ValueBox or MaxValueBox.
            set
            {
                this.homeProperty = value;
                this.HomePropertyComboBox.Text = this.GetPropertyText(value);
            }
        }

        /// <summary>
        /// 指定値参照項目を取得する。
        /// 指定値が定数の場合は null を返す。
        /// </summary>
        internal Context.Property AwayProperty
        {
            get
            {
                // A Constant source yields null. Both Property and Expression sources resolve the
                // away combo's text against awayContext.
                if (this.GetValueSourceKind() != ConditionBar.ValueSourceKind.Constant)
                {
                    string name = this.AwayPropertyComboBox.Text.Trim();
                    this.awayProperty = this.GetPropertyByName(this.awayContext, name);
                    return this.awayProperty;
                }
                return null;
            }
            // Assigning null stores null but leaves the source kind and the combo as they are. A
            // non-null value switches the source to Property before selecting the property's text.
            set
            {
                this.awayProperty = value;
                if (value != null)
                {
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Property);
                    this.AwayPropertyComboBox.SelectedItem = this.GetPropertyText(value);
                }
            }
        }

        /// <summary>
        /// 指定値文字列を取得・設定する。
        /// 範囲指定の場合は下限値と上限値を改行で区切る。
        /// </summary>
        public string ValueText

        {
            get
            {
                // The result's shape depends on the operator. A range with min "10" and max "20"
                // gives "10\n20". IN/NotIN returns the stored candidate list, which stays null
                // until something sets it. Every other operator returns ValueBox's text.
                ConditionOper oper = this.Operator;
                if (oper != ConditionOper.Range && oper != ConditionOper.RangeET)
                {
                    if (oper != ConditionOper.IN && oper != ConditionOper.NotIN)
                    {
                        return this.ValueBox.Text;
                    }
                    return this.inValuesText;
                }
                return this.ValueBox.Text + '\n' + this.MaxValueBox.Text;
            }
            set
            {
                // The setter routes the text by the operator selected at the moment of assignment,
                // so the same string lands in different places depending on Operator.
                ConditionOper oper = this.Operator;
                if (oper != ConditionOper.Range && oper != ConditionOper.RangeET)
                {
                    if (oper != ConditionOper.IN && oper != ConditionOper.NotIN)
                    {
                        this.ValueBox.Text = value;
                        return;
                    }
                    this.inValuesText = value;
                    return;
                }
                // For a range, "5\n9" puts 5 in ValueBox and 9 in MaxValueBox. Text without a
                // newline leaves MaxValueBox unchanged, and parts after the second are dropped.
                // The value must be non-null on this path.
                string[] array = value.Split(new char[]
                {
                    '\n'
                });
                this.ValueBox.Text = array[0];
                if (array.Length > 1)
                {
                    this.MaxValueBox.Text = array[1];
                }
            }
        }

        /// <summary>
        /// 演算子を取得・設定する
        /// </summary>
        public ConditionOper Operator
        {
            get
            {
                // The selected item is the operator's display string from ConditionTypeListLong,
                // turned back into the enum here.
                return FilterCondition.ParseConditionOper((string)this.OperComboBox.SelectedItem);
            }
            set
            {
                // ApplyOperator is called directly because SelectedIndexChanged does not fire when
                // the selection is unchanged, and its handler returns early while isUpdating is
                // set.
                this.OperComboBox.SelectedItem = FilterCondition.GetConditionOperString(value);
                this.ApplyOperator(value);
            }
        }

        /// <summary>
        /// 条件行の順序を取得・設定する
        /// </summary>
        internal int RowIndex
        {
            get
            {
                return this.rowIndex;
            }
            set
            {
                this.rowIndex = value;
            }
        }

        /// <summary>
        /// 大文字小文字の区別を取得・設定する
        /// </summary>
        internal bool IgnoreCase
        {
            get
            {
                // With an operator that does not support ignoring case this reports false even
                // when the check box is ticked. ApplyToFilter and both Correspondence writers rely
                // on this.
                return FilterCondition.SupportsIgnoreCase(this.Operator) && this.IgnoreCaseCheckBox.Checked;
            }
            set
            {
                this.IgnoreCaseCheckBox.Checked = value;
            }
        }


        //-- [メソッド] --

        /// <summary>
        /// 現在の指定に応じて FilterItemを生成する
        /// </summary>
        /// <returns>
        /// 生成したインスタンス
        /// </returns>
        internal FilterCondition CreateFilterCondition()
        {
            // The runtime subtype that Create returns for the operator (range, IN or single value)
            // decides which branch ApplyToFilter takes to fill it.
            FilterCondition filterCondition = FilterCondition.Create(this.homeContext, this.Operator, FilterCondition.Occasion.ByUser);
            this.ApplyToFilter(filterCondition);
            return filterCondition;
        }

        /// <summary>
        /// 現在の指定から検索条件を作り直して CurrentCondition に保持する
        /// </summary>
        internal void RebuildCondition()
        {
            // Replaces CurrentCondition with a new instance built from the current control state;
            // the previous instance is not modified.
            this.CurrentCondition = this.CreateFilterCondition();
        }

        /// <summary>
        /// RebuildCondition で作った検索条件
        /// </summary>
        internal FilterCondition CurrentCondition { get; private set; }

        /// <summary>
        /// 2つ目の検索条件(SecondCondition)も適用するかどうか
        /// </summary>
        internal bool UseSecondCondition { get; set; }

        /// <summary>
        /// 1つ目と同じ優先順位で適用する2つ目の検索条件
        /// </summary>
        internal FilterCondition SecondCondition { get; set; }


        //-- [メンバ変数] --

        /// <summary>順序保持用</summary>
        private int rowIndex = -1;

        /// <summary>対象プロパティ</summary>
        private Context.Property homeProperty;

        /// <summary>比較項目プロパティ</summary>
        private Context.Property awayProperty;

        /// <summary>対象Context</summary>
        private Context homeContext;

        /// <summary>比較項目のContext</summary>
        private Context awayContext;

        /// <summary>コントローラーへの設定中はイベントを処理しない</summary>
        private bool isUpdating;

        /// <summary>候補値（改行区切り）</summary>
        private string inValuesText;

        /// <summary>文字列の計測用</summary>
        private Graphics graphics;

        /// <summary>条件パネルの状態</summary>
        private ConditionPanelMode panelMode;


        //-- [メンバ類] --

        /// <summary>ダイアログ表示外では DisplayNameからではなくプロパティ名から取得する</summary>
        private bool useDisplayName = true;

        /// <summary>項目ごとの表示設定の大元</summary>
        private Dictionary<Control, bool> controlVisibility = new Dictionary<Control, bool>();

        /// <summary>文字列の表示サイズのキャッシュ</summary>
        private Dictionary<string, SizeF> textSizeCache = new Dictionary<string, SizeF>();

        /// <summary>
        /// The order matters: ApplyToCorrespondence switches on the selected index and reads 1 as
        /// constant, 2 as expression and anything else as property, which matches this list. Only
        /// Correspondence mode loads it.
        /// </summary>
        private static string[] AllValueTypes = new string[]
        {
            "項目",
            "定数",
            "式"
        };

        /// <summary>
        /// Loaded in every mode except Correspondence and Transcription, so "項目" (Property) cannot
        /// be selected there. SelectValueSource(Property) then finds no item and leaves the
        /// selection unchanged.
        /// </summary>
        private static string[] ConstValueTypes = new string[]
        {
            "定数",
            "式"
        };

        #region "Windows フォーム デザイナによって生成されたコード"

        //フォームは Windows フォーム デザイナで初期化するためここを使用して下さい。
        public ConditionBar()
        {
            //Windows フォーム デザイナで必要なメソッドです。
            this.InitializeComponent();

            //InitializeComponent() 呼び出しの後に初期化を追加して下さい
            this.OperComboBox.BeginUpdate();
            // BeginUpdate/EndUpdate keep the combo from redrawing once per added operator string.
            ComboBox.ObjectCollection items = this.OperComboBox.Items;
            object[] conditionTypeListLong = FilterCondition.ConditionTypeListLong;
            items.AddRange(conditionTypeListLong);
            this.OperComboBox.EndUpdate();
        }

        #endregion


        //-- [公開メソッド] --

        /// <summary>
        /// 構築
        /// </summary>
        internal ConditionBar(Context homeContext) : this()
        {
            //-- 前処理 --
            this.SetContext(homeContext);

            //-- イベントハンドラを定義 --
            this.HomePropertyComboBox.MouseWheel += new MouseEventHandler(this.SuppressMouseWheel);
            // All four combos mark wheel events handled, so scrolling over the row never changes a
            // selection by accident.
            this.AwayValueTypeComboBox.MouseWheel += new MouseEventHandler(this.SuppressMouseWheel);
            this.AwayPropertyComboBox.MouseWheel += new MouseEventHandler(this.SuppressMouseWheel);
            this.OperComboBox.MouseWheel += new MouseEventHandler(this.SuppressMouseWheel);
        }

        private void ConditionBar_Load(object sender, EventArgs e)
        {
            // Only a Normal-type context consults its cached AddinView to decide whether the row
            // starts visible.
            if (this.homeContext != null && this.homeContext.ContextType == Context.UseType.Normal)
            {
                AddinView cachedSource = this.homeContext.GetCachedSource();
                if (cachedSource != null)
                {
                    this.SetPanelVisible(cachedSource.ShowsConditionBar);
                }
            }
            // ResizeButtons runs before LayoutControls because layout places controls by their
            // current widths and heights.
            this.ResizeButtons();
            this.ValueBox.Focus();
            this.LayoutControls();
            // Scrolls the panel back to its left edge. LayoutControls starts placing controls from
            // the scroll position's X.
            this.panel1.AutoScrollPosition = Point.Empty;
            // Each property combo gets its own CategoryItemSelector as drop-down, created when the
            // control loads.
            this.HomePropertyComboBox.DropDownControl = new CategoryItemSelector();
            this.AwayPropertyComboBox.DropDownControl = new CategoryItemSelector();
        }

        /// <summary>
        /// 項目の候補を読み込み直して再配置する
        /// </summary>
        internal void Reload()
        {
            // Both combos are refilled, which also sets their widths, before LayoutControls
            // positions everything against those widths.
            this.ReloadHomeProperties();
            this.ReloadAwayProperties();
            this.LayoutControls();
        }

        /// <summary>
        /// Context を設定する
        /// </summary>
        /// <param name="context">Context</param>
        internal void SetContext(Context context)
        {
            // Only stores the context. Reload must run afterwards for the combo to list its
            // properties.
            this.homeContext = context;
        }

        /// <summary>
        /// サイズ等を再調整する
        /// </summary>
        internal void ResizeButtons()
        {
            // The square buttons take the combo's height, so a 21-pixel combo gives 21×21 buttons.
            // Controls marked hidden keep their size.
            int height = this.HomePropertyComboBox.Height;
            Size size = new Size(height, height);
            if (this.IsControlVisible(this.FunctionButton))
            {
                this.FunctionButton.Size = size;
            }
            if (this.IsControlVisible(this.MaxFunctionButton))
            {
                this.MaxFunctionButton.Size = size;
            }
            if (this.IsControlVisible(this.RemoveBarButton))
            {
                this.RemoveBarButton.Size = size;
            }
            if (this.IsControlVisible(this.InItemSelectButton))
            {
                this.InItemSelectButton.Height = height;
                // The width is the measured caption width, truncated, plus twice the horizontal
                // margin. A 40.6-pixel caption with 3+3 margins gives 40 + 12 = 52.
                this.InItemSelectButton.Width = (int)this.MeasureText(this.InItemSelectButton.Text).Width + this.InItemSelectButton.Margin.Horizontal * 2;
            }
        }

        /// <summary>
        /// 行の表示・非表示を設定する
        /// </summary>
        /// <param name="isVisible">Visibleにする時はTrue</param>
        internal void SetPanelVisible(bool isVisible)
        {
            // Without a home context the call does nothing and the row keeps its current
            // visibility.
            if (this.homeContext == null)
            {
                return;
            }
            this.Visible = isVisible;
        }

        /// <summary>
        /// すべての条件を解除する
        /// </summary>
        internal void Clear()
        {
            // The setter clears the combo text, and SetHomeProperty then unbinds both value boxes
            // as well. Operator, value source and case setting are left as they were.
            this.HomeProperty = null;
            this.SetHomeProperty(null);
            this.ValueBox.Text = "";
            this.MaxValueBox.Text = "";
            this.inValuesText = "";
        }

        /// <summary>
        /// In the code shown it is raised only by RemoveBarButton_Click, and the subscribing panel
        /// removes the row.
        /// </summary>
        internal event EventHandler ConditionChanged;

        /// <summary>
        /// 境界値を計算するためのプロパティを取得して設定する。
        /// 同時に上限値のプロパティも設定する。
        /// 計算不可能な場合はfalseを返す
        /// </summary>
        /// <returns></returns>
        private bool UpdateHomeProperty()
        {
            // Blank or unresolvable text returns false and leaves homeProperty and the value
            // boxes' binding untouched. Callers treat false as "no usable target".
            string name = this.HomePropertyComboBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            Context.Property property = this.GetPropertyByName(this.homeContext, name);
            if (property == null)
            {
                return false;
            }
            this.SetHomeProperty(property);
            return true;
        }

        /// <summary>
        /// 境界値・上限値にプロパティをセットする
        /// </summary>
        /// <param name="property"></param>
        internal void SetHomeProperty(Context.Property property)
        {
            // Keeps the field and both value boxes pointing at the same property, which
            // ApplyToFilter and the expression buttons read afterwards.
            this.homeProperty = property;
            this.ValueBox.SetProperty(property);
            this.MaxValueBox.SetProperty(property);
        }

        /// <summary>
        /// 指定条件に設定から FilterItem を生成する
        /// </summary>
        /// <param name="filterItem"></param>
        internal void ApplyToFilter(FilterCondition filterItem)
        {
            // Without a resolvable target the condition is emptied and the method returns before
            // IgnoreCase is copied.
            if (!this.UpdateHomeProperty())
            {
                //-- 境界値のプロパティが取得できない場合 --
                filterItem.TargetProperty = null;
                filterItem.ClearConstraints();
                return;
            }

            // The range type is tested first. Anything that is neither a range nor an IN condition
            // is handled as a ValueFilterCondition.
            if (filterItem is RangeFilterCondition)
            {
                //-- RangeItem --
                RangeFilterCondition rangeFilterCondition = filterItem as RangeFilterCondition;
                rangeFilterCondition.TargetProperty = this.homeProperty;
                // Expression texts are passed unconverted for both bounds.
                if (this.GetValueSourceKind() == ConditionBar.ValueSourceKind.Expression)
                {
                    //-- 式で指定の場合 --
                    rangeFilterCondition.ConstrainRangeExpr(this.ValueBox.Text, this.MaxValueBox.Text);
                }
                else
                {
                    // Each bound's text is converted to the property's type. The boolean result is
                    // not consulted, so the out values are passed on as TryCastObject left them.
                    object minValue;
                    Model.TryCastObject(this.homeProperty, this.ValueBox.Text, out minValue);
                    object maxValue;
                    Model.TryCastObject(this.homeProperty, this.MaxValueBox.Text, out maxValue);
                    rangeFilterCondition.ConstrainRange(minValue, maxValue);
                }
            }
            else if (filterItem is InFilterCondition)
            {
                //-- InItem --
                filterItem.TargetProperty = this.homeProperty;
                // The candidate list is newline-separated, as InItemSelectButton_Click stores it
                // after stripping carriage returns.
                filterItem.ConstraintString = this.inValuesText;
            }
            else
            {
                //-- ValueItem --
                ValueFilterCondition valueFilterCondition = filterItem as ValueFilterCondition;
                // Three cases follow: an expression, a DateTime/TimeSpan constant that keeps its
                // raw text, and a general constant that uses the box's typed value.
                if (this.GetValueSourceKind() == ConditionBar.ValueSourceKind.Expression)
                {
                    //-- 式 --
                    valueFilterCondition.ConstrainExpr(this.homeProperty, this.Operator, this.ValueBox.Text);
                }
                else if (this.homeProperty.DataType == Model.DataTypes.DateTime || this.homeProperty.DataType == Model.DataTypes.TimeSpan)
                {
                    // Text that parses as a double, such as "1.5", passes a null constraint value;
                    // any other text is passed as a string. Either way, the raw text is stored in
                    // ConstraintString afterwards.
                    double d;
                    if (double.TryParse(this.ValueBox.Text, out d))
                    {
                        valueFilterCondition.ConstrainProperty(this.homeProperty, this.Operator, null);
                    }
                    else
                    {
                        valueFilterCondition.ConstrainProperty(this.homeProperty, this.Operator, this.ValueBox.Text);
                    }
                    valueFilterCondition.ConstraintString = this.ValueBox.Text;
                }
                else
                {
                    //-- 定数 --
                    valueFilterCondition.ConstrainProperty(this.homeProperty, this.Operator, this.ValueBox.Value);
                    // The typed Value goes to the constraint, and the visible Text is also kept as
                    // ConstraintString.
                    valueFilterCondition.ConstraintString = this.ValueBox.Text;
                }
            }
            // The IgnoreCase getter is already false for operators that do not support it.
            filterItem.IgnoreCase = this.IgnoreCase;
        }

        private Context.Property GetPropertyByName(Context ctx, string name)
        {
            // useDisplayName is true until SetMode runs and then only in FilterList and Search.
            // The text must match whatever GetPropertyText produced for the same mode.
            if (this.useDisplayName)
            {
                return ctx.GetPropertyFromDisplayName(name);
            }
            // In Emphasize mode an extended context is searched in scope, so the extra properties
            // that GetProperties appends can be resolved. The context passed in must be non-null.
            if (this.panelMode == ConditionPanelMode.Emphasize && ctx.IsExtended)
            {
                return ctx.FindPropertyInScope(name);
            }
            return ctx.GetProperty(name);
        }

        private string GetPropertyText(Context.Property property)
        {
            if (property == null)
            {
                return "";
            }
            // This mirrors GetPropertyByName: the id is shown when display names are off and the
            // display name otherwise, so shown text resolves back to the same property.
            if (!this.useDisplayName)
            {
                return property.Id;
            }
            return property.DisplayName;
        }

        /// <summary>
        /// 対象項目コンボを初期化
        /// </summary>
        private void ReloadHomeProperties()
        {
            if (this.homeContext == null)
            {
                return;
            }
            // Only Search mode filters, which drops properties whose ShowColumn is false from the
            // home combo.
            bool filtered = this.panelMode == ConditionPanelMode.Search;
            this.FillPropertyComboBox(this.HomePropertyComboBox, this.GetProperties(this.homeContext), filtered);
        }

        private List<Context.Property> GetProperties(Context tempCtx)
        {
            // The context's own properties come first. In Emphasize mode an extended context's
            // content properties are refreshed and then appended after them.
            List<Context.Property> list = new List<Context.Property>();
            foreach (Context.Property prop in tempCtx.PropertyList)
            {
                list.Add(prop);
            }
            if (this.panelMode == ConditionPanelMode.Emphasize && tempCtx.IsExtended)
            {
                Context.ExtendClass extendClass = tempCtx.ExtendInfo;
                extendClass.RefreshContentProperties();
                foreach (Context.Property prop2 in extendClass.PropertyList2)
                {
                    list.Add(prop2);
                }
            }
            return list;
        }

        private void FillPropertyComboBox(CustomComboBox box, List<Context.Property> props, bool filterd)
        {
            // The width starts at the scaled 100 minimum. Each listed name's measured width plus a
            // scaled 20 padding can raise it. If Scale returns its argument unchanged, a longest
            // name of 95.3 pixels gives 115.3 and a width of 115.
            int num = this.homeContext.Project.Scale(100);
            int num2 = this.homeContext.Project.Scale(20);
            box.BeginUpdate();
            box.Items.Clear();
            foreach (Context.Property prop in props)
            {
                if (!filterd || prop.ShowColumn)
                {
                    string displayName = this.GetPropertyText(prop);
                    // Each item carries the owning context's id next to the text, for the category
                    // drop-down.
                    box.Items.Add(new CategoryComboBoxItem(prop.Context.Id, displayName));
                    SizeF sizeF = this.MeasureText(displayName);
                    sizeF.Width += num2;
                    if (num < sizeF.Width)
                    {
                        num = (int)sizeF.Width;
                    }
                }
            }
            // Items.Clear does not restore the text, so the current home property's text is
            // written back before the update ends.
            box.Text = this.GetPropertyText(this.homeProperty);
            box.EndUpdate();
            // The width is set after EndUpdate, once the widest name is known.
            box.Width = num;
        }

        /// <summary>
        /// FilterItem の内容をコントローラーに設定する
        /// </summary>
        /// <param name="filter"></param>
        private void LoadConstraint(FilterCondition filter)
        {
            // While isUpdating is set, the operator, home-property and value-source handlers
            // return early, so SelectValueSource below does not trigger visibility changes or
            // relayout halfway through loading.
            this.isUpdating = true;
            // With no target property both boxes are cleared, and the value source and candidate
            // list are left alone.
            if (this.homeProperty == null)
            {
                this.ValueBox.Text = "";
                this.MaxValueBox.Text = "";
            }
            else if (filter is RangeFilterCondition)
            {
                //-- RangeItem --
                RangeFilterCondition rangeFilterCondition = filter as RangeFilterCondition;
                // A null expression set means the range holds constants; otherwise the stored
                // min/max text is loaded as expressions.
                if (rangeFilterCondition.ConstraintExpressionSet == null)
                {
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Constant);
                    // Properties with EnabledComboBox receive typed values; the others receive the
                    // stored text forms.
                    if (this.homeProperty.EnabledComboBox)
                    {
                        this.ValueBox.Value = rangeFilterCondition.ConstraintMinValue;
                        this.MaxValueBox.Value = rangeFilterCondition.ConstraintMaxValue;
                    }
                    else
                    {
                        this.ValueBox.Value = rangeFilterCondition.ConstraintMinText;
                        this.MaxValueBox.Value = rangeFilterCondition.ConstraintMaxText;
                    }
                }
                else
                {
                    //-- 式 --
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Expression);
                    this.ValueBox.Value = rangeFilterCondition.ConstraintMinText;
                    this.MaxValueBox.Value = rangeFilterCondition.ConstraintMaxText;
                }
            }
            else if (filter is InFilterCondition)
            {
                //-- InItem --
                InFilterCondition inFilterCondition = filter as InFilterCondition;
                // For IN conditions only the candidate list is loaded; the value boxes and source
                // selection keep their state.
                this.inValuesText = inFilterCondition.ConstraintString;
            }
            else
            {
                //-- ValueItem --
                ValueFilterCondition valueFilterCondition = filter as ValueFilterCondition;
                // As for ranges, a null expression set means a constant, and EnabledComboBox again
                // chooses between the typed value and the text.
                if (valueFilterCondition.ConstraintExpressionSet == null)
                {
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Constant);
                    if (this.homeProperty.EnabledComboBox)
                    {
                        this.ValueBox.Value = valueFilterCondition.ConstraintValue;
                    }
                    else
                    {
                        this.ValueBox.Value = valueFilterCondition.ConstraintText;
                    }
                }
                else
                {
                    //-- 式 --
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Expression);
                    this.ValueBox.Value = valueFilterCondition.ConstraintText;
                }
            }
            this.isUpdating = false;
        }


        //-- [イベントハンドラ] --

        private void OperComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Suppressed while a condition is being loaded. Operator changes made through the
            // Operator property call ApplyOperator themselves.
            if (this.isUpdating)
            {
                return;
            }
            // ApplyOperator does not lay out, so LayoutControls follows to reposition the controls
            // it showed or hid.
            this.ApplyOperator(this.Operator);
            this.UpdateControlVisibility();
            this.LayoutControls();
        }

        private void HomePropertyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
            {
                return;
            }
            // A selection that does not resolve leaves the previous target property in place.
            this.UpdateHomeProperty();
        }

        private void AwayPropertyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when the text matches no item, for example after the combo was
            // cleared.
            if (this.AwayPropertyComboBox.SelectedIndex == -1)
            {
                return;
            }
            string name = this.AwayPropertyComboBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            // The lookup runs in awayContext. A null result is stored too, though the AwayProperty
            // getter resolves the text again on each read.
            Context.Property prop = this.GetPropertyByName(this.awayContext, name);
            //-- 比較項目プロパティを固定する --
            this.awayProperty = prop;
        }

        private void FunctionButton_Click(object sender, EventArgs e)
        {
            // The dialog needs the target's DataType, so nothing opens until the home property
            // resolves.
            if (!this.UpdateHomeProperty())
            {
                return;
            }
            // Correspondence and Transcription build the expression against the away context with
            // the target's type, Emphasize against the home context, and other modes against the
            // property itself.
            bool flag = this.panelMode == ConditionPanelMode.Correspondence || this.panelMode == ConditionPanelMode.Transcription;
            bool flag2 = this.panelMode == ConditionPanelMode.Emphasize;
            ExpressionForm editValueExpressionForm;
            if (flag)
            {
                editValueExpressionForm = new ExpressionForm(this.awayContext, this.homeProperty.DataType);
            }
            else if (flag2)
            {
                editValueExpressionForm = new ExpressionForm(this.homeContext, this.homeProperty.DataType);
            }
            else
            {
                editValueExpressionForm = new ExpressionForm(this.homeProperty);
            }
            // The current text seeds the dialog. Only OK writes the edited expression back; Cancel
            // leaves ValueBox untouched.
            string expr = this.ValueBox.Text;

            editValueExpressionForm.Expression = expr;
            if (editValueExpressionForm.ShowDialog() == DialogResult.OK)
            {
                //-- 下限値に編集する --
                this.ValueBox.Text = editValueExpressionForm.Expression;
                // Moves focus back into the edited box after the dialog closes.
                this.ValueBox.Select();
            }
        }

        private void MaxFunctionButton_Click(object sender, EventArgs e)
        {
            if (!this.UpdateHomeProperty())
            {
                return;
            }
            // Unlike FunctionButton_Click, the upper-bound editor always binds to the target
            // property, whatever the mode.
            ExpressionForm editValueExpressionForm = new ExpressionForm(this.homeProperty);
            string expr = this.MaxValueBox.Text;

            editValueExpressionForm.Expression = expr;
            if (editValueExpressionForm.ShowDialog() == DialogResult.OK)
            {
                //-- 上限値に編集する --
                this.MaxValueBox.Text = editValueExpressionForm.Expression;
                this.MaxValueBox.Select();
            }
        }

        /// <summary>
        /// 条件行の削除ボタン。行の片付けは ConditionChanged を受けたパネル側で行う。
        /// </summary>
        private void RemoveBarButton_Click(object sender, EventArgs e)
        {
            // The check avoids invoking the event when nobody has subscribed.
            if (this.ConditionChanged != null)
            {
                this.ConditionChanged(this, EventArgs.Empty);
            }
        }

        private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter in a value box jumps to the upper-bound box when it is shown, and is marked
            // handled in both cases so the key goes no further.
            if (e.KeyChar == '\r')
            {
                if (this.IsControlVisible(this.MaxValueBox))
                {
                    this.MaxValueBox.Focus();
                }
                e.Handled = true;
            }
        }

        private void AwayValueTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while a condition loads. Otherwise a new source kind changes which inputs
            // appear, so visibility and layout are redone.
            if (this.isUpdating)
            {
                return;
            }
            this.UpdateControlVisibility();
            this.LayoutControls();
        }

        private void SelectValueSource(ConditionBar.ValueSourceKind valueType)
        {
            // Maps each kind to its combo string. Unknown values do nothing.
            switch (valueType)
            {
                case ConditionBar.ValueSourceKind.Property:
                    this.SelectValueSource("項目");
                    return;
                case ConditionBar.ValueSourceKind.Constant:
                    this.SelectValueSource("定数");
                    return;
                case ConditionBar.ValueSourceKind.Expression:
                    this.SelectValueSource("式");
                    return;
                default:
                    return;
            }
        }

        private void SelectValueSource(string valueType)
        {
            ComboBox.ObjectCollection items = this.AwayValueTypeComboBox.Items;
            // A linear search over the current items. If the string is absent, as "項目" is outside
            // Correspondence mode, the selection stays as it was.
            for (int i = 0; i < items.Count; i++)
            {
                if ((string)items[i] == valueType)
                {
                    this.AwayValueTypeComboBox.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// 現在の有効な比較値コントローラの選択されている値の種別を返す
        /// </summary>
        /// <returns></returns>
        private ConditionBar.ValueSourceKind GetValueSourceKind()
        {
            // Transcription always compares against a property. Elsewhere the selected text
            // decides. With nothing selected, Correspondence falls back to Property and other
            // modes to Constant.
            if (this.panelMode != ConditionPanelMode.Transcription)
            {
                string text = (string)this.AwayValueTypeComboBox.SelectedItem;
                if (text == "項目")
                {
                    return ConditionBar.ValueSourceKind.Property;
                }
                if (text == "定数")
                {
                    return ConditionBar.ValueSourceKind.Constant;
                }
                if (text == "式")
                {
                    return ConditionBar.ValueSourceKind.Expression;
                }
                if (this.panelMode == ConditionPanelMode.Correspondence)
                {
                    return ConditionBar.ValueSourceKind.Property;
                }
                return ConditionBar.ValueSourceKind.Constant;
            }
            return ConditionBar.ValueSourceKind.Property;
        }

        private void ApplyOperator(ConditionOper oper)
        {
            // Null/NotNull need no comparison value, so the first source item is selected: "項目" in
            // Correspondence mode, "定数" in the other modes that fill the list.
            if (oper == ConditionOper.Null || oper == ConditionOper.NotNull)
            {
                this.AwayValueTypeComboBox.SelectedIndex = 0;
            }
            // The boxes are set for a range first, then UpdateControlVisibility recomputes both
            // from the operator and the source kind.
            bool isVisible = oper == ConditionOper.Range || oper == ConditionOper.RangeET;
            this.SetControlVisible(this.ValueBox, isVisible);
            this.SetControlVisible(this.MaxValueBox, isVisible);
            this.UpdateControlVisibility();
            // Picks the particle shown after the value. Operators without a case here, such as
            // ranges or Null, get an empty suffix.
            switch (oper)
            {
                case ConditionOper.EQ:
                case ConditionOper.NE:
                    this.SuffixLabel.Text = "と";
                    break;
                case ConditionOper.Like:
                case ConditionOper.NotLike:
                    this.SuffixLabel.Text = "に";
                    break;
                case ConditionOper.StartWith:
                case ConditionOper.EndWith:
                    this.SuffixLabel.Text = "で";
                    break;
                case ConditionOper.IN:
                case ConditionOper.NotIN:
                    this.SuffixLabel.Text = "の";
                    break;
                default:
                    this.SuffixLabel.Text = "";
                    break;
            }
            // An empty suffix is hidden, so LayoutControls leaves no gap for it.
            this.SetControlVisible(this.SuffixLabel, this.SuffixLabel.Text.Length != 0);
            // The operator may have made InItemSelectButton visible, and it needs to be sized
            // before layout.
            this.ResizeButtons();
        }

        /// <summary>
        /// 比較値の種別と演算子に応じて各コントローラーの表示を切り替える
        /// </summary>
        private void UpdateControlVisibility()
        {
            // All visibility decisions come from three inputs: the source kind, the operator and
            // the panel mode.
            ConditionBar.ValueSourceKind valueType = this.GetValueSourceKind();
            bool isProperty = valueType == ConditionBar.ValueSourceKind.Property;
            ConditionOper oper = this.Operator;
            bool isNull = oper == ConditionOper.Null || oper == ConditionOper.NotNull;
            bool isRange = oper == ConditionOper.Range || oper == ConditionOper.RangeET;
            bool canIgnoreCase = FilterCondition.SupportsIgnoreCase(oper);
            bool isInOper = FilterCondition.IsListOperator(oper);
            bool isEmbedded = this.panelMode == ConditionPanelMode.Emphasize || this.panelMode == ConditionPanelMode.FilterList;
            this.SetControlVisible(this.HomePropertyComboBox, !isEmbedded);
            this.SetControlVisible(this.GaLabel, !isEmbedded);
            // The away combo appears only when comparing against a property with a single-value
            // operator.
            this.SetControlVisible(this.AwayPropertyComboBox, isProperty && !isNull && !isRange);
            // A range always shows the value box, even for a Property source. Otherwise it shows
            // for constant or expression sources when the operator needs a value.
            bool showValue = (!isProperty && !isNull) | isRange;
            // The value-type combo is shown only in these modes. In Search mode it also depends on
            // MainForm.IsLicensed(ContextKind.Master). Transcription never shows it, and
            // GetValueSourceKind then always returns Property.
            this.SetControlVisible(this.AwayValueTypeComboBox, !isNull && (this.panelMode == ConditionPanelMode.Correspondence || this.panelMode == ConditionPanelMode.FilterList || this.panelMode == ConditionPanelMode.Emphasize || (this.panelMode == ConditionPanelMode.Search && MainForm.IsLicensed(ContextKind.Master))));
            // List operators hide ValueBox and take their values through InItemSelectButton
            // instead.
            this.SetControlVisible(this.ValueBox, showValue && !isInOper);
            this.SetControlVisible(this.MaxValueBox, isRange);
            // The function buttons follow the Expression source: the lower one unless a list
            // operator is used, the upper one only for ranges.
            this.SetControlVisible(this.FunctionButton, valueType == ConditionBar.ValueSourceKind.Expression && !isInOper);
            this.SetControlVisible(this.MaxFunctionButton, valueType == ConditionBar.ValueSourceKind.Expression & isRange);
            this.SetControlVisible(this.InItemSelectButton, isInOper && !isProperty);
            // The case option is hidden in the embedded Emphasize and FilterList modes even when
            // the operator supports it.
            this.SetControlVisible(this.IgnoreCaseCheckBox, canIgnoreCase && !isEmbedded);
            if (!isProperty)
            {
                // For constant and expression sources, the away combo's text is overwritten with
                // ValueBox's value in string form.
                this.AwayPropertyComboBox.Text = Model.CastString(this.ValueBox.Value);
            }
        }

        private bool IsControlVisible(Control cntl)
        {
            // A control never registered counts as visible. The dictionary is used because
            // Control.Visible reads false while any parent is hidden, which would hide everything
            // from layout before the row is shown.
            bool flag;
            return !this.controlVisibility.TryGetValue(cntl, out flag) || flag;
        }

        private void SetControlVisible(Control cntl, bool isVisible)
        {
            // Both the real flag and the recorded intent are set, so IsControlVisible keeps
            // working while the form is not yet displayed.
            cntl.Visible = isVisible;
            this.controlVisibility[cntl] = isVisible;
        }

        /// <summary>
        /// 初期化する。フォームレベルで対象Contextを保持しておく
        /// </summary>
        internal void SetAwayContext(Context context)
        {
            // A null context is stored too. The source kind switches to Property when a comparison
            // context exists and to Constant otherwise.
            this.awayContext = context;
            if (context != null)
            {
                this.SelectValueSource(ConditionBar.ValueSourceKind.Property);
                return;
            }
            this.SelectValueSource(ConditionBar.ValueSourceKind.Constant);
        }

        /// <summary>
        /// 比較項目選択コンボを初期化
        /// </summary>
        private void ReloadAwayProperties()
        {
            // Without an away context the combo keeps its items and width.
            if (this.awayContext == null)
            {
                return;
            }
            this.FillPropertyComboBox(this.AwayPropertyComboBox, this.GetProperties(this.awayContext), false);
        }

        /// <summary>
        /// 文字列の表示サイズを返す
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private SizeF MeasureText(string str)
        {
            // Sizes are cached per string, and one Graphics is created on first use and reused for
            // later measurements.
            SizeF item;
            if (this.textSizeCache.TryGetValue(str, out item))
            {
                return item;
            }
            if (this.graphics == null)
            {
                this.graphics = this.CreateGraphics();
            }
            item = this.graphics.MeasureString(str, this.Font);
            this.textSizeCache[str] = item;
            return item;
        }

        /// <summary>
        /// 条件パネルの状態を設定する
        /// </summary>
        internal void SetMode(ConditionPanelMode mode)
        {
            // The mode also chooses the lookup key: display names in FilterList and Search, ids in
            // every other mode.
            this.panelMode = mode;
            this.useDisplayName = (mode == ConditionPanelMode.FilterList || mode == ConditionPanelMode.Search);
            bool isVisible = mode == ConditionPanelMode.Correspondence || mode == ConditionPanelMode.Transcription || mode == ConditionPanelMode.Search;
            this.SetControlVisible(this.RemoveBarButton, isVisible);
            // Transcription leaves the source list untouched, because GetValueSourceKind ignores
            // the combo in that mode.
            if (mode != ConditionPanelMode.Transcription)
            {
                this.AwayValueTypeComboBox.Items.Clear();
                if (mode == ConditionPanelMode.Correspondence)
                {
                    ComboBox.ObjectCollection items = this.AwayValueTypeComboBox.Items;
                    object[] array = ConditionBar.AllValueTypes;
                    items.AddRange(array);
                }
                else
                {
                    ComboBox.ObjectCollection items2 = this.AwayValueTypeComboBox.Items;
                    object[] array = ConditionBar.ConstValueTypes;
                    items2.AddRange(array);
                }
                // Index 0 is "項目" in Correspondence and "定数" elsewhere. Selecting it raises
                // SelectedIndexChanged, which relayouts unless a load is in progress.
                this.AwayValueTypeComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// FilterItem の内容をコントローラーに設定する
        /// </summary>
        /// <param name="filterItem"></param>
        internal void LoadFilterCondition(FilterCondition filterItem)
        {
            // The target is set before LoadConstraint, which checks homeProperty and reads its
            // EnabledComboBox. The operator comes after, and its setter runs ApplyOperator on the
            // loaded state.
            this.HomeProperty = filterItem.TargetProperty;
            this.LoadConstraint(filterItem);
            this.Operator = filterItem.Operator;
            // The IgnoreCase setter only stores the check state. The getter also requires an
            // operator for which FilterCondition.SupportsIgnoreCase is true.
            this.IgnoreCase = filterItem.IgnoreCase;
            // The remove button shows only in the row modes (Correspondence, Transcription,
            // Search), and only for project-level or user-editable conditions.
            bool flag = filterItem.Occation == FilterCondition.Occasion.Project;
            bool flag2 = flag || filterItem.IsUserEditable;
            bool flag3 = this.panelMode == ConditionPanelMode.Correspondence || this.panelMode == ConditionPanelMode.Transcription || this.panelMode == ConditionPanelMode.Search;
            this.SetControlVisible(this.RemoveBarButton, flag3 && flag2);
        }

        /// <summary>
        /// Coresspondence の内容をコントローラーに設定する
        /// </summary>
        /// <param name="corrsp"></param>
        internal void LoadCorrespondence(Context.Relation.Correspondence corrsp)
        {
            // A null Home keeps whatever target the row already shows.
            if (corrsp.Home != null)
            {
                this.HomeProperty = corrsp.Home;
            }
            // Constant and expression correspondences load their text through ValueText. Property
            // and any other type select the Property source and load Away.
            switch (corrsp.AwayValueType)
            {
                case Context.Relation.ValueType.Const:
                    this.ValueText = corrsp.ValueExpr;
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Constant);
                    break;
                case Context.Relation.ValueType.Expression:
                    this.ValueText = corrsp.ValueExpr;
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Expression);
                    break;
                default:
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Property);
                    if (corrsp.Away != null)
                    {
                        this.AwayProperty = corrsp.Away;
                    }
                    break;
            }
            // Operator and case setting are applied after the value source has been chosen.
            this.Operator = corrsp.Operator;
            this.IgnoreCase = corrsp.IgnoreCase;
        }

        /// <summary>
        /// 反対方向で Correspondence の内容をコントローラーに設定する
        /// </summary>
        /// <param name="corrsp"></param>
        internal void LoadReversedCorrespondence(Context.Relation.Correspondence corrsp)
        {
            // The reversed view swaps sides: the correspondence's Home fills the away combo and
            // its Away fills the target combo. The turned operator is used instead of Operator.
            if (corrsp.Home != null)
            {
                this.AwayProperty = corrsp.Home;
            }
            switch (corrsp.AwayValueType)
            {
                case Context.Relation.ValueType.Const:
                    this.ValueText = corrsp.ValueExpr;
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Constant);
                    break;
                case Context.Relation.ValueType.Expression:
                    this.ValueText = corrsp.ValueExpr;
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Expression);
                    break;
                default:
                    this.SelectValueSource(ConditionBar.ValueSourceKind.Property);
                    if (corrsp.Away != null)
                    {
                        this.HomeProperty = corrsp.Away;
                    }
                    break;
            }
            this.Operator = corrsp.OperatorTurned;
        }

        /// <summary>
        /// 現在の表示状況を Correspondence に反映させる
        /// </summary>
        /// <param name="corrsp"></param>
        internal void ApplyToCorrespondence(Context.Relation.Correspondence corrsp)
        {
            // This resolves the typed target and rebinds the value boxes; the HomeProperty getter
            // then resolves it once more for Home.
            this.UpdateHomeProperty();
            corrsp.Home = this.HomeProperty;
            // The index follows AllValueTypes order: 1 is a constant, 2 an expression, and
            // anything else (0 or no selection) is a property comparison that clears the value
            // text.
            switch (this.AwayValueTypeComboBox.SelectedIndex)
            {
                case 1:
                    corrsp.AwayValueType = Context.Relation.ValueType.Const;
                    corrsp.Away = null;
                    corrsp.SetValueExpr(this.ValueText, this.awayContext);
                    break;
                case 2:
                    corrsp.AwayValueType = Context.Relation.ValueType.Expression;
                    corrsp.Away = null;
                    corrsp.SetValueExpr(this.ValueText, this.awayContext);
                    break;
                default:
                    corrsp.AwayValueType = Context.Relation.ValueType.Property;
                    corrsp.Away = this.AwayProperty;
                    corrsp.SetValueExpr(null, null);
                    break;
            }
            corrsp.Operator = this.Operator;
            corrsp.IgnoreCase = this.IgnoreCase;
        }

        /// <summary>
        /// 反対方向で Correspondence に反映させる
        /// </summary>
        /// <param name="corrsp"></param>
        internal void ApplyReversedCorrespondence(Context.Relation.Correspondence corrsp)
        {
            // The mirror of ApplyToCorrespondence. The away combo's property becomes Home and the
            // target becomes Away, and the current operator is written to OperatorTurned.
            corrsp.Home = this.AwayProperty;
            switch (this.AwayValueTypeComboBox.SelectedIndex)
            {
                case 1:
                    corrsp.AwayValueType = Context.Relation.ValueType.Const;
                    corrsp.Away = null;
                    corrsp.SetValueExpr(this.ValueText, this.awayContext);
                    break;
                case 2:
                    corrsp.AwayValueType = Context.Relation.ValueType.Expression;
                    corrsp.Away = null;
                    corrsp.SetValueExpr(this.ValueText, this.awayContext);
                    break;
                default:
                    corrsp.AwayValueType = Context.Relation.ValueType.Property;
                    corrsp.Away = this.HomeProperty;
                    corrsp.SetValueExpr(null, null);
                    break;
            }
            corrsp.OperatorTurned = this.Operator;
            corrsp.IgnoreCase = this.IgnoreCase;
        }

        private void InItemSelectButton_Click(object sender, EventArgs e)
        {
            // Stored candidates use bare "\n". They become "\r\n" for the multiline box and lose
            // "\r" on the way back, so "A\nB" makes the round trip unchanged.
            InputDialog commonInputTextForm = new InputDialog("値を一つずつ改行して入力してください");
            if (this.inValuesText != null)
            {
                commonInputTextForm.InputText = this.inValuesText.Replace("\n", "\r\n");
            }
            commonInputTextForm.Multiline = true;
            // Cancelling leaves the stored candidate list as it was.
            if (commonInputTextForm.ShowDialog(this.ParentForm) != DialogResult.OK)
            {
                return;
            }
            this.inValuesText = commonInputTextForm.InputText.Replace("\r", "");
        }

        /// <summary>
        /// 子要素を再配置する
        /// </summary>
        internal void LayoutControls()
        {
            // Controls flow left to right from the current scroll X. num is the tallest control
            // plus margins seen so far and num2 is the top of the current line.
            CustomPanel.BeginControlUpdate(this.panel1);
            Control.ControlCollection controls = this.panel1.Controls;
            Point point = new Point(this.panel1.AutoScrollPosition.X, 0);
            int num = 0;
            int num2 = 0;
            foreach (Control control in controls)
            {
                if (this.IsControlVisible(control))
                {
                    //-- 要素の余白調整 --
                    if (control is Label || control is CheckBox)
                    {
                        // Labels and check boxes are centred against the tallest control placed so
                        // far. With num at 25 and a 15-pixel label, the label gets 5 pixels above
                        // and below.
                        int num3 = (num - control.Height) / 2;
                        control.Margin = new Padding(0, num3, 0, num3);
                    }
                    point.X += control.Margin.Left;

                    //-- 要素の配置 --
                    int num4 = control.Width + control.Margin.Right;
                    // Wrapping happens only in ApplyFilter mode. When a control's right edge would
                    // pass the row's width, X returns to its left margin and the line moves down
                    // by num plus the control's vertical margin.
                    if (this.panelMode == ConditionPanelMode.ApplyFilter && this.Width < point.X + num4)
                    {
                        //-- 幅を超えたので次行に配置する --
                        point.X = control.Margin.Left;
                        num2 += num + control.Margin.Vertical;
                    }
                    control.Location = new Point(point.X, control.Margin.Top + num2);//縦は残しておく
                    point.X += num4;
                    // The tallest height is carried across wrapped lines too, so every line
                    // advances by the largest height seen so far.
                    if (num < control.Height + control.Margin.Vertical)
                    {
                        num = control.Height + control.Margin.Vertical;
                    }
                }
            }
            // The scroll extent is the final X and the top of the last line, which is 0 when
            // nothing wrapped. The embedded modes skip it.
            if (this.panelMode != ConditionPanelMode.Emphasize && this.panelMode != ConditionPanelMode.FilterList)
            {
                this.panel1.AutoScrollMinSize = new Size(point.X, num2);
            }
            // In the row modes the control shrinks or grows to its content: the final X plus a
            // scaled 17 pixels wide, and the tallest control plus 2 high.
            if (this.panelMode == ConditionPanelMode.Correspondence || this.panelMode == ConditionPanelMode.Transcription || this.panelMode == ConditionPanelMode.Search)
            {
                int width = point.X + MainForm.ScaleValue(17);
                base.Size = new Size(width, num + 2);
            }
            // Paired with BeginControlUpdate above, so the panel redraws once after all moves.
            CustomPanel.EndControlUpdate(this.panel1);
        }

        private void SuppressMouseWheel(object sender, MouseEventArgs e)
        {
            // Marking the wheel event handled stops the combo from stepping its selection. Event
            // arguments of other types are left alone.
            HandledMouseEventArgs handledMouseEventArgs = e as HandledMouseEventArgs;
            if (handledMouseEventArgs != null)
            {
                handledMouseEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// 比較値タイプ
        /// </summary>
        public enum ValueSourceKind : int
        {
            /// <summary>項目</summary>
            Property,
            /// <summary>定数</summary>
            Constant,
            /// <summary>式</summary>
            Expression,
        }
    }
}
