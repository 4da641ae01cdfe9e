/*
 * Lets the user edit a diagram context's toolbar and drawing settings in a dialog. The constructor
 * stores the diagram context and its project. Curry must then hand over the CanvasChart before the
 * form loads, because the Load handler reads the canvas shape lists. Load fills the controls from
 * the context's diagram_* parameters and from the canvas. The context, group and add controls let
 * the user build new custom shapes into the list. Register writes the settings back to the context
 * and the canvas and ends the dialog with OK.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;

namespace TalroRix.Contexer.Diagram
{
    public partial class CustomToolbarForm : Form
    {
        private Project project;

        private Context diagramContext;
        /// <summary>
        /// Stays null until Curry is called; every handler that uses it depends on that call having
        /// happened.
        /// </summary>
        private CanvasChart canvas;

        public CustomToolbarForm(Context context)
        {
            diagramContext = context;

            project = context.Project;

            // 他のコントロール初期化
            InitializeComponent();
        }

        #region フォーム関連
        private void CustomToolbarForm_Load(object sender, EventArgs e)
        {
            {
                // Lists every project context except the diagram's own context as a candidate for
                // diagram_class.
                CustomContextComboBox.BeginUpdate();
                CustomContextComboBox.Items.Clear();

                // 図形コンテキスト
                foreach (Context context in project.GetSortedContextList())
                {
                    if (context == diagramContext)
                        continue;

                    CustomContextComboBox.Items.Add(context.Id);
                }

                CustomContextComboBox.EndUpdate();
                // When the stored id matches an item, the selection change raises
                // CustomContextComboBox_SelectedIndexChanged, which fills the group combo for that
                // context.
                CustomContextComboBox.SelectedItem = diagramContext.GetParameter("diagram_class");
            }
            {
                listView1.BeginUpdate();
                listView1.Items.Clear();

                // ツールバー項目
                foreach (ShapeType shape in canvas.ShapeTypeList)
                {
                    // Custom shapes show their DisplayName, but the item's Name always keeps
                    // shape.Name so the stored toolbar lines below can find the item by key.
                    string text = shape.Name;

                    var customShape = shape as CustomShapeType;
                    if (customShape != null)
                        text = customShape.DisplayName;

                    ListViewItem item = new ListViewItem(text);
                    item.Name = shape.Name;
                    item.Checked = canvas.ToolbarShapeTypeList.ContainsKey(shape);
                    item.Tag = shape;
                    listView1.Items.Add(item);
                }

                listView1.EndUpdate();

                // diagram_toolbar holds one line per item, with tab-separated fields, as written
                // by RegisterButton_Click. A line overrides the check state of the item whose Name
                // equals its first field, and a line that matches no item is skipped. A flag that
                // fails to parse clears the check, because TryParse leaves b false.
                string s = diagramContext.GetParameter("diagram_toolbar");
                if (s != null)
                {
                    foreach (var text in s.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var items = text.Split('\t');

                        var item = listView1.Items[items[0]];
                        if (item == null)
                            continue;

                        if (items.Length > 1)
                        {
                            bool b;
                            bool.TryParse(items[1], out b);
                            item.Checked = b;
                        }
                    }
                }
            }

            // The overload is given true, so a context with no stored value starts with design
            // mode checked.
            DiagramDesignModeCheckBox.Checked = diagramContext.GetParameter("diagram_design_mode", true);

            // コンテキスト項目
            ShapeKeyPropertyComboBox.BeginUpdate();
            ShapeKeyPropertyComboBox.Items.Clear();
            // The empty first entry lets the user choose no key property.
            ShapeKeyPropertyComboBox.Items.Add("");

            foreach (Context.Property property in diagramContext.PropertyList)
            {
                ShapeKeyPropertyComboBox.Items.Add(property.Id);
            }

            ShapeKeyPropertyComboBox.EndUpdate();
            string prop = diagramContext.GetParameter("diagram_shapekeyprop");
            if (prop != null)
            {
                ShapeKeyPropertyComboBox.SelectedItem = prop;
            }

        }

        /// <summary>
        /// Must run before the form is shown. The V1 check box is the inverse of DiagramV2Mode.
        /// </summary>
        internal void Curry(CanvasChart canvas)
        {
            this.canvas = canvas;

            V1ModeCheckBox.Checked = !canvas.DiagramV2Mode;
        }

        private void RegisterButton_Click(object sender, EventArgs e)
        {
            diagramContext.SetParameter2("diagram_class", CustomContextComboBox.Text);
            canvas.DiagramV2Mode = !V1ModeCheckBox.Checked;

            // ツールバー項目の保存
            StringBuilder s = new StringBuilder();
            // Built-in shapes are always written as name, tab, True or False. Custom shapes are
            // written only when checked, as text, True and shape name, so unchecking a custom
            // shape drops it from the stored list. For example, an unchecked 円 gives "円\tFalse".
            foreach (ListViewItem item in listView1.Items)
            {
                var shape = item.Tag as ShapeType;

                string[] st;
                if (shape is CustomShapeType)
                {
                    if (item.Checked == false)
                        continue;

                    // カスタム図形の時
                    st = new string[] { item.Text, item.Checked.ToString(), shape.Name };
                }
                else
                {
                    st = new string[] { shape.Name, item.Checked.ToString() };
                }

                s.AppendLine(string.Join("\t", st));
            }

            diagramContext.SetParameter2("diagram_toolbar", s.ToString());
            diagramContext.SetParameter3("diagram_design_mode", DiagramDesignModeCheckBox.Checked);
            // With no selection, null is stored; choosing the empty first entry stores "".
            diagramContext.SetParameter2("diagram_shapekeyprop", ShapeKeyPropertyComboBox.SelectedIndex == -1 ? null : ShapeKeyPropertyComboBox.SelectedItem.ToString());

            // On a modal form, setting DialogResult closes the dialog.
            DialogResult = DialogResult.OK;
        }

        private void CustomContextComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var context = project.GetContext(CustomContextComboBox.Text);
            if (context == null)
                return;

            // Entity data is rebuilt before the group values are collected, and the group combo is
            // filled from those values.
            context.RebuildEntityData();

            // コンテキストに含まれるグループを列挙
            var prop = context.GetProperty("グループ");
            // The dictionary serves only as a set, so each distinct グループ value across
            // ViewRecordList appears once.
            var cache = new Dictionary<object, bool>();
            foreach (ContextData record in context.ViewRecordList)
            {
                var group = record[prop];

                if (cache.ContainsKey(group) == true)
                    continue;
                cache[group] = true;
            }

            // コンボをセット
            CustomGroupComboBox.BeginUpdate();
            CustomGroupComboBox.Items.Clear();

            foreach (var group in cache)
            {
                CustomGroupComboBox.Items.Add(Model.CastString(group.Key));
            }

            CustomGroupComboBox.EndUpdate();
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // diagram_class is stored before the editor context is requested, even if the method
            // then returns early.
            diagramContext.SetParameter2("diagram_class", CustomContextComboBox.Text);

            var text = CustomGroupComboBox.Text;
            // An empty group, a null editor context or a null shape returned by EditCustomShape
            // each end the method with nothing added.
            if (string.IsNullOrEmpty(text))
                return;

            // 図形の編集用コンテキストを作成
            Context context = canvas.GetShapeEditorContext();
            if (context == null)
                return;

            CustomShapeType shape = canvas.EditCustomShape(context, text);
            if (shape == null)
                return;

            // The new item has no Name set, and its text comes from the name box rather than from
            // the shape's DisplayName.
            ListViewItem item = new ListViewItem(ShapeNameTextBox.Text);
            item.Tag = shape;

            item.Checked = true;
            listView1.Items.Add(item);

            ShapeNameTextBox.Text = "";
        }

        private void CustomGroupComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Proposes the group name as the default name for the new shape.
            ShapeNameTextBox.Text = CustomGroupComboBox.Text;
        }
        #endregion

        #region 通常処理
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Escape closes the form and consumes the key without registering anything.
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }
        #endregion
    }
}
