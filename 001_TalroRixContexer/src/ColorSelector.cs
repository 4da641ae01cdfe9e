/*
 * Drop-down palette of 17 color buttons that picks an index for a CustomComboBox and lets the user
 * edit the project's palette. The control is built from a Project and a flag choosing between
 * sheet colors and panel colors, and every color it shows comes from GetColor, which reads one of
 * those two project palettes. Load creates the buttons once, and each time the hosting popup's
 * visibility changes the buttons are recolored and the button for the combo's current index gets
 * focus. Clicking a button or the clear button writes that index (or -1) to the combo and closes
 * the drop-down. The color dialog and the hex-entry menu write into the project's custom color
 * array and raise ColorTableChanged.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using TalroRix.Contexer.Properties;

namespace TalroRix.Contexer
    {
    /// <summary>
    ///     選色コントロール。
    /// </summary>
    public class ColorSelector: UserControl
        {
        /// <summary>
        /// Source of every palette color and owner of the custom color arrays that SelectColor and
        /// SetColor overwrite.
        /// </summary>
        Project project;

        /// <summary>
        /// The 17 color buttons, created on the first Load; a button's position in the list equals
        /// its Tag and the combo index it selects.
        /// </summary>
        List<Button> buttonList;
        /// <summary>
        /// Combo that receives the chosen index; set by AttachComboBox or read from the popup host
        /// when the parent's visibility changes, and needed before any button click.
        /// </summary>
        CustomComboBox comboControl;
        // 強調/区分表示色選択の場合はtrue。
        bool isEmphColor;

        #region Windows フォーム デザイナで生成されたコード

        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Bottom strip holding the dialog button, which edits custom colors without choosing a
        /// slot.
        /// </summary>
        private FlowLayoutPanel EmphColorFlowLayoutPanel;
        private Button SelectColorButton;
        private Button ClearColorButton;
        /// <summary>
        /// Fill area holding the clear button followed by the 17 color buttons.
        /// </summary>
        private FlowLayoutPanel flowLayoutPanel1;
        /// <summary>
        /// Attached only to buttons 1 to 16, so slot 0, which has no array element under SetColor's
        /// index - 1 mapping, is never edited through this menu.
        /// </summary>
        private ContextMenuStrip ContextMenuStrip2;
        private ToolStripMenuItem Cm_SelectColorMenuItem;
        private ToolStripMenuItem Cm_EditColorMenuItem;

        #endregion
        
        /// <summary>
        ///     選色コントロールを初期化する。
        /// </summary>
        public ColorSelector(Project project, bool isEmphColor)
            {
            this.project = project;
            this.isEmphColor = isEmphColor;

            InitializeComponent();
            }

        void ColorSelector_Load(object sender, EventArgs e)
            {
            // The buttons must exist before OnParentVisibleChanged runs, since it indexes
            // buttonList directly.
            SetColorComponents();
            }

        protected override void OnParentVisibleChanged(EventArgs e)
            {
            base.OnParentVisibleChanged(e);

            // Expects the parent to be a CustomPopupDropDown; the combo that owns the popup is
            // read again on each show or hide.
            var dropPanel = Parent as CustomPopupDropDown;
            comboControl = (CustomComboBox) dropPanel.PopupControl.PopupControlHost;
            // 選択中のテキストボタンにフォーカスする
            int colorValue = comboControl.SelectedIndex;
            // Recolor on each visibility change so the buttons match the current palette, and
            // focus the button whose index matches the combo; e.g. SelectedIndex 4 selects the
            // button tagged 4.
            for (int index = 0; index < 17; index++)
                {
                buttonList[index].BackColor = GetColor(index);
                // 選択中の項目ボタンにフォーカスする
                if (colorValue == index)
                    buttonList[index].Select();
                }
            // 未選択時のボタンにフォーカスする
            if (colorValue == -1)
                ClearColorButton.Select();

            // The width fits nine slots, each the select button's height plus its horizontal
            // margin; with the designer's 34-pixel height and 4-pixel margins, before scaling,
            // that is (34 + 8) * 9 = 378.
            int minSize = (SelectColorButton.Height + SelectColorButton.Margin.Horizontal) * 9;
            Width = minSize;
            }

        /// <summary>
        ///     パネル用のボタンを初期化する。
        /// </summary>
        void SetColorComponents()
            {
            // Buttons are created only once; later calls only recolor them.
            if (buttonList == null)
                {
                // All buttons are made square at the dialog button's height, so the clear button
                // and color buttons line up.
                int size = SelectColorButton.Height;
                var buttonSize = new Size(size, size);
                ClearColorButton.Size = buttonSize;
                ClearColorButton.Margin = new Padding(3);

                buttonList = new List<Button>();
                for (int i = 0;i < 17;i++)
                    {
                    var button = new Button();

                    button.Name = "Color" + i;
                    button.Tag = i;
                    button.Size = buttonSize;
                    // Tab order continues after the select button: button i gets
                    // SelectColorButton.TabIndex + i + 1.
                    button.TabIndex = SelectColorButton.TabIndex + (i + 1);
                    button.Click += ColorButton_Click;
                    if(i>0)button.ContextMenuStrip = ContextMenuStrip2;
                    buttonList.Add(button);
                    flowLayoutPanel1.Controls.Add(button);
                    }
                }
            // Without a project the buttons keep their default colors, because GetColor reads from
            // the project.
            if (project != null)
                {
                for (int index = 0; index < 17; index++)
                    {
                    buttonList[index].BackColor = GetColor(index);
                    }
                }
            }

        Color GetColor(int index)
            {
            Color color;

            // The constructor flag chooses which project palette is read.
            if (isEmphColor)
                color = project.GetSheetColor(index);
            else
                color = project.GetPanelColor(index);

            return color;
            }

        /// <summary>
        ///     色ボタンをクリックした時の処理。
        /// </summary>
        void ColorButton_Click(object sender, EventArgs e)
            {
            // The Tag holds the slot index assigned in SetColorComponents.
            int Tag = (int) ((Button) sender).Tag;

            SetCurrentColor(Tag);
            }

        /// <summary>
        ///     色の変更ボタンをクリックした時の処理。
        /// </summary>
        void SelectColorButton_Click(object sender, EventArgs e)
            {
            // Index -1 writes no slot; only the dialog's custom colors are stored back to the
            // project.
            SelectColor(-1, true);
            }

        /// <summary>
        ///     色選択ダイアログを表示する。
        /// </summary>
        /// <returns>色を変更した時はtrue。</returns>
        bool SelectColor(int index, bool clear = false)
            {
            // A new dialog is created on each call and opens fully expanded, starting from the
            // color read for index, which is GetColor(-1) when called from the select button.
            var colorDialog = new ColorDialog();

            colorDialog.AllowFullOpen = true;
            colorDialog.FullOpen = true;
            colorDialog.Color = GetColor(index);
            colorDialog.ShowHelp = true;
            colorDialog.HelpRequest += ColorDialog_HelpRequest;
            // Seed the dialog's custom color boxes with the project's saved array when there is
            // one.
            if (this.isEmphColor)
                {
                if (project.sheetColors != null)
                    colorDialog.CustomColors = project.sheetColors;
                }
            else
                {
                if (project.panelColors != null)
                    colorDialog.CustomColors = project.panelColors;
                }


            if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                // All custom colors are stored back first, and SetColor then overwrites element
                // index - 1 of that same array; e.g. slot 5 writes element 4.
                if (this.isEmphColor)
                    project.sheetColors = colorDialog.CustomColors;
                else
                    project.panelColors = colorDialog.CustomColors;

                
                if (index != -1)
                    SetColor(index, colorDialog.Color);
                // Refresh the buttons first, then tell listeners that the palette changed.
                SetColorComponents();

                if (ColorTableChanged != null)
                {
                    ColorTableChanged();
                }
                
                // true lets SelectColorMenuItem_Click return focus to the edited button.
                return true;
                }
            else
                return false;
            }

        /// <summary>
        ///     パレットヘルプダイアログを表示する。
        /// </summary>
        void ColorDialog_HelpRequest(object sender, EventArgs e)
            {
            Startup.OpenManualPage("ContextItemsForm.EmphasizesTabPage");
            }

        void ClearColorButton_Click(object sender, EventArgs e)
            {
            SetCurrentColor(-1);
            }

        /// <summary>
        /// The background is set directly as well as through SelectedIndex, because the
        /// SelectedIndexChanged handler is attached only when AttachComboBox added the blank items.
        /// </summary>
        void SetCurrentColor(int index)
            {
            comboControl.BackColor = GetColor(index);
            comboControl.SelectedIndex = index;
            comboControl.CloseDropDown();
            }

        /// <summary>
        /// Registers this control as the combo's drop-down; an empty combo gets 17 blank items so
        /// indexes 0 to 16 are valid, and only then is the recoloring handler attached.
        /// </summary>
        internal void AttachComboBox(CustomComboBox comboBox)
            {
            comboControl = comboBox;
            comboControl.DropDownControl = this;
            // アイテムが登録されていない場合は、ダミーを作成する。
            if (comboControl.Items.Count == 0)
                {
                for (int i = 0; i < 17; i++)
                    comboControl.Items.Add("");
                comboControl.SelectedIndexChanged += ComboControl_SelectedIndexChanged;
                }
            }

        void ComboControl_SelectedIndexChanged(object sender, EventArgs e)
            {
            // Keeps the combo's background in line with its index whenever the selection changes,
            // including changes made outside this drop-down.
            int colorInt = comboControl.SelectedIndex;
            comboControl.BackColor = GetColor(colorInt);
            }


        /// <summary>パネル色に設定するコードを入力する。</summary>
        void EditNumberMenuItem_Click(object sender, EventArgs e)
            {
            // SourceControl is the color button the menu was opened on, always one of buttons 1 to
            // 16.
            var button = (Button) ContextMenuStrip2.SourceControl;

            var iDlg = new InputDialog("色番号の入力");
            Color color = button.BackColor;
            // The input is pre-filled with the button's current color as "#" followed by
            // Project.ColorToHex.
            string colorString = "#" + Project.ColorToHex(color);

            // 入力に成功したら登録する。
            if (iDlg.ShowInput(ref colorString))
                {
                // The edited text is parsed and stored in this slot, followed by the same refresh
                // and notification that SelectColor does.
                Color newColor = Project.HexToColor(colorString);
                int index = (int) button.Tag;
                SetColor(index, newColor);
                SetColorComponents();

                if (ColorTableChanged != null)
                {
                    ColorTableChanged();
                }
                }
            }

        void SelectColorMenuItem_Click(object sender, EventArgs e)
            {
            var button = (Button) ContextMenuStrip2.SourceControl;
            int index = (int) button.Tag;
            // SelectColor has already refreshed and notified; on success focus goes back to the
            // edited button.
            if(SelectColor(index, false))
                {
                button.Focus();
                SetColorComponents();
                }
            }

        void SetColor(int index, Color color)
            {
            // Slots 1 to 16 map to array elements 0 to 15 of the palette chosen by isEmphColor.
            if (this.isEmphColor)
                project.sheetColors[index - 1] = Project.ColorToInt(color);
            else
                project.panelColors[index - 1] = Project.ColorToInt(color);
            }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
            {
            if( disposing && (components != null) )
                    components.Dispose();
            base.Dispose( disposing );
            }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            this.EmphColorFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.SelectColorButton = new System.Windows.Forms.Button();
            this.ClearColorButton = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.ContextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Cm_SelectColorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Cm_EditColorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EmphColorFlowLayoutPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.ContextMenuStrip2.SuspendLayout();
            this.SuspendLayout();
            //
            // EmphColorFlowLayoutPanel
            //
            this.EmphColorFlowLayoutPanel.AutoSize = true;
            this.EmphColorFlowLayoutPanel.Controls.Add(this.SelectColorButton);
            this.EmphColorFlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.EmphColorFlowLayoutPanel.Location = new System.Drawing.Point(0, 78);
            this.EmphColorFlowLayoutPanel.Margin = new System.Windows.Forms.Padding(4);
            this.EmphColorFlowLayoutPanel.Name = "EmphColorFlowLayoutPanel";
            this.EmphColorFlowLayoutPanel.Size = new System.Drawing.Size(360, 42);
            this.EmphColorFlowLayoutPanel.TabIndex = 4;
            //
            // SelectColorButton
            //
            this.SelectColorButton.Location = new System.Drawing.Point(4, 4);
            this.SelectColorButton.Margin = new System.Windows.Forms.Padding(4);
            this.SelectColorButton.Name = "SelectColorButton";
            this.SelectColorButton.Size = new System.Drawing.Size(105, 34);
            this.SelectColorButton.TabIndex = 0;
            this.SelectColorButton.Text = "色の変更";
            this.SelectColorButton.UseVisualStyleBackColor = true;
            this.SelectColorButton.Click += new System.EventHandler(this.SelectColorButton_Click);
            //
            // ClearColorButton
            //
            this.ClearColorButton.Image = global::TalroRix.Contexer.Properties.Resources.Delete;
            this.ClearColorButton.Location = new System.Drawing.Point(4, 4);
            this.ClearColorButton.Margin = new System.Windows.Forms.Padding(4);
            this.ClearColorButton.Name = "ClearColorButton";
            this.ClearColorButton.Size = new System.Drawing.Size(34, 34);
            this.ClearColorButton.TabIndex = 1;
            this.ClearColorButton.UseVisualStyleBackColor = true;
            this.ClearColorButton.Click += new System.EventHandler(this.ClearColorButton_Click);
            //
            // flowLayoutPanel1
            //
            this.flowLayoutPanel1.Controls.Add(this.ClearColorButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(360, 78);
            this.flowLayoutPanel1.TabIndex = 5;
            //
            // ContextMenuStrip2
            //
            this.ContextMenuStrip2.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.ContextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Cm_SelectColorMenuItem,
            this.Cm_EditColorMenuItem});
            this.ContextMenuStrip2.Name = "contextMenuStrip2";
            this.ContextMenuStrip2.Size = new System.Drawing.Size(211, 64);
            //
            // Cm_SelectColorMenuItem
            //
            this.Cm_SelectColorMenuItem.Name = "Cm_SelectColorMenuItem";
            this.Cm_SelectColorMenuItem.Size = new System.Drawing.Size(210, 30);
            this.Cm_SelectColorMenuItem.Text = "色の変更(&S)";
            this.Cm_SelectColorMenuItem.Click += new System.EventHandler(this.SelectColorMenuItem_Click);
            //
            // Cm_EditColorMenuItem
            //
            this.Cm_EditColorMenuItem.Name = "Cm_EditColorMenuItem";
            this.Cm_EditColorMenuItem.Size = new System.Drawing.Size(210, 30);
            this.Cm_EditColorMenuItem.Text = "色番号の編集(&C)";
            this.Cm_EditColorMenuItem.Click += new System.EventHandler(this.EditNumberMenuItem_Click);
            //
            // ColorSelector
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.EmphColorFlowLayoutPanel);
            this.Name = "ColorSelector";
            this.Size = new System.Drawing.Size(360, 120);
            this.Load += new System.EventHandler(this.ColorSelector_Load);
            this.EmphColorFlowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ContextMenuStrip2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

            }
            #endregion

        #endregion

        /// <summary>
        /// Raised after the color dialog is confirmed or a hex value is entered, once the buttons
        /// have been refreshed.
        /// </summary>
        public event NoArgEventHandler ColorTableChanged;
        }

    }
