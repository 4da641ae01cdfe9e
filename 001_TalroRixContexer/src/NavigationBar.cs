/*
 * Shows a bar docked to the top of the main form. It holds one button per navigation frame in the
 * project, a row of step buttons for the selected navigation, and a title and description for the
 * active page. RebuildNaviButtons keeps the right-hand navigation buttons in step with the
 * project; a click on one of them leads to ShowWorkflow, then BuildWorkflow, then UpdateDisplay.
 * BuildWorkflow stores the chosen navigation in currentNavi. Button colors, step highlighting, the
 * title and the description are all worked out from currentNavi and frmMain.ActivePage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    /// <summary>
    /// ナビゲーションバーのユーザーコントロールを格納するクラスです。
    /// コンテキストメニューおよび各フレームからの通知処理を実装しています。
    /// </summary>
    internal class NavigationBar : UserControl
    {
        /// <summary>
        /// Owning form, which supplies Project, ActivePage, Designable, services and ShowWindow.
        /// </summary>
        private MainForm frmMain;
        /// <summary>
        /// Navigation whose workflow is shown; only BuildWorkflow assigns it, and null means no
        /// workflow is selected.
        /// </summary>
        private Navigation currentNavi;
        /// <summary>
        /// Height of one text line in the control's font, measured once; navigation and step
        /// buttons both derive their height from it.
        /// </summary>
        private float charHeight;

        internal const int DefaultBarHeight = 80;
        internal const int CollapsedHeight = 50;

        private IContainer components;
        private Label LabelDescription;
        private FlowLayoutPanel NaviPanel;
        private ToolTip toolTip1;
        private ContextMenuStrip ContextMenuStrip1;
        private ToolStripMenuItem ShowNaviDeclearMenuItem;
        private Panel WorkflowLayout;
        private FlowLayoutPanel WorkflowLayoutPanel;
        private Label TitleLabel;

        /// <summary>
        /// Caches one button per navigation so a rebuild reuses existing buttons; an entry is
        /// removed when its button is disposed.
        /// </summary>
        private Dictionary<Navigation, Button> naviButtons = new Dictionary<Navigation, Button>();

        /// <summary>
        /// Step buttons only, with arrow labels left out, so every Tag here can be cast to
        /// Navigation.Item.
        /// </summary>
        private List<Button> workflowButtons = new List<Button>();

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="frmMain">制御元のメインフォームオブジェクト</param>
        internal NavigationBar(MainForm frmMain)
        {
            this.frmMain = frmMain;
            InitializeComponent();
            // The bar starts hidden and docked to the top.
            this.Dock = DockStyle.Top;
            this.Visible = false;
            this.TabStop = false;

            LabelDescription.Font = new Font("Meiryo UI", 10);
            // This measures with this.Font, not the description font set just above, so button
            // height follows the control's own font.
            charHeight = this.CreateGraphics().MeasureString("あ", this.Font).Height;
        }

        /// <summary>
        /// ナビゲーションの設定変更時の再設定時に呼ばれます。
        /// </summary>
        /// <remarks>画面のナビゲーション切替より前に動きます。</remarks>
        internal void RebuildNaviButtons()
        {
            Project project = frmMain.Project;
            // Every button now on the panel starts marked false; the loop marks the ones still
            // matched to a navigation frame, and the rest are removed afterwards.
            Dictionary<Button, bool> visibleInfo = new Dictionary
                <Button, bool>();
            foreach (Button button in NaviPanel.Controls)
                visibleInfo[button] = false;

            NaviPanel.SuspendLayout();
            // 各ナビゲーションボタン
            int btnHeight = 0;
            foreach (Navigation navi in project.navigations)
            {
                // Non-frame navigations get no button; a button left over from an earlier build
                // stays marked false and is removed.
                if (!navi.IsNaviFrame())
                    continue;
                Button btn;
                if (!naviButtons.TryGetValue(navi, out btn))
                {
                    btn = new Button();
                    btn.Tag = navi;
                    btn.TabStop = false;
                    btn.FlatStyle = FlatStyle.Popup;
                    btn.Click += NaviButton_Click;
                    // 設計可能な状態なら、ナビゲーションボタンの編集メニューを表示
                    if (frmMain.Designable) btn.ContextMenuStrip = ContextMenuStrip1;
                    naviButtons[navi] = btn;
                }

                // ボタンの表示文字列は該当する画面フレームの表題
                string description = navi.Name;
                // Example: a charHeight of 15.9 truncates to 15, and the default button margin of
                // 3 top and 3 bottom gives Vertical 6, so 15 + 12 = 27.
                btnHeight = (int)charHeight + btn.Margin.Vertical * 2;
                btn.Text = description;
                btn.Size = new Size(navi.Width,
                    btnHeight);
                // ボタンの色を更新する
                UpdateButtonColor(btn);

                // ツールチップの説明文を取得する
                if (string.IsNullOrEmpty(description))
                    toolTip1.SetToolTip(btn, null);
                else
                    toolTip1.SetToolTip(btn, description);

                NaviPanel.Controls.Add(btn);
                visibleInfo[btn] = true;
            }

            // 不要なボタンを削除する
            foreach (KeyValuePair<Button, bool> kvp in visibleInfo)
            {
                if (kvp.Value)
                    continue;
                Button btn = kvp.Key;
                NaviPanel.Controls.Remove(btn);
                // The Tag holds the Navigation, so this drops the cache entry before the button is
                // disposed.
                naviButtons.Remove(btn.Tag as Navigation);
                btn.Dispose();
            }

            NaviPanel.ResumeLayout();
            NaviPanel.BringToFront();
            // btnHeight is the same for every button, so the last value is used; with no
            // navigation frames it stays 0 and the minimum is only the margins.
            NaviPanel.MinimumSize = new Size(0, btnHeight + NaviPanel.Margin
                .Vertical);
            NaviPanel.Height = btnHeight;
        }

        /// <summary>
        /// 選択したワークフローを表示する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NaviButton_Click(object sender, EventArgs e)
        {
            Navigation navi = (Navigation)((Button)sender).Tag;

            // 選択したワークフローを現行のワークフローとして登録する
            if (!(WorkflowLayout.Visible) || navi != currentNavi)
                ShowWorkflow(navi);
            else
            {
                WorkflowLayout.Hide();
                // Passing null clears currentNavi and both labels.
                BuildWorkflow(null);  // ボタンがもう一度押された場合は非表示にして、クリアを行う
                this.BackColor = SystemColors.ControlLight;
                // Shrinks the bar to the height of the navigation button row.
                this.Height = NaviPanel.MinimumSize.Height;
            }
        }
        /// <summary>
        /// フォームの中身を空にします。
        /// </summary>
        internal void ClearNavigation()
        {
            // Controls.Clear removes the buttons without disposing them, and naviButtons keeps
            // them, so a later rebuild reuses them for navigations still present.
            NaviPanel.Controls.Clear();
            toolTip1.RemoveAll();
            BuildWorkflow(null);
            if (WorkflowLayout != null) WorkflowLayout.Hide();
        }

        /// <summary>
        /// ワークフロー情報を登録します。
        /// </summary>
        /// <param name="navi">現在使用しているナビゲーション情報。</param>
        /// <remarks>画面のナビゲーション切替時に動く。</remarks>
        internal void ShowWorkflow(Navigation navi)
        {
            // A non-frame navigation leaves the current workflow untouched.
            if (!navi.IsNaviFrame())
                return;
            BuildWorkflow(navi);
            // ワークフロー画面が設定されているならば表示させる
            if (!WorkflowLayout.Visible) WorkflowLayout.Show();
            UpdateWorkflowHighlight();
            WorkflowLayout.BringToFront();
        }

        /// <summary>
        /// ボタン背景色を更新します。
        /// </summary>
        /// <param name="btn">該当するボタン情報</param>
        private void UpdateButtonColor(Button btn)
        {
            Project project = frmMain.Project;
            Color bkcolor;
            // Tag is compared by reference; only the selected navigation's button gets the window
            // color.
            if (btn.Tag == currentNavi)
            {
                bkcolor = SystemColors.Window;
            }
            else
            {
                // Every unselected button gets the selected navigation's panel color, not its own.
                if (currentNavi != null && currentNavi.ColorNo >= 0)
                {
                    bkcolor = project.GetPanelColor(currentNavi.ColorNo);
                }
                else
                {
                    bkcolor = SystemColors.Control;
                }
            }

            btn.BackColor = bkcolor;
        }

        /// <summary>
        /// ナビゲーションを表示します。
        /// </summary>
        internal void UpdateDisplay()
        {
            if (frmMain.ActivePage == null)
                return;
            Frame frame = frmMain.ActivePage;
            this.SuspendLayout();
            Navigation.Item naviNow = null;
            // naviNow is null when nothing is selected or the active page is not a step of the
            // selected workflow.
            if (currentNavi != null)
                naviNow = currentNavi.ItemFor(frame);

            Project project = frmMain.Project;
            // ナビゲーションのあるフォームの色を設定する
            Color bkColor;
            // The bar takes the navigation's color only when the active page belongs to its
            // workflow.
            if (naviNow != null && currentNavi != null && currentNavi.ColorNo >= 0)
                bkColor = project.GetPanelColor(currentNavi.ColorNo);
            else
                bkColor = SystemColors.ControlLight;
            this.BackColor = bkColor;

            // すべてのボタンを再描画する
            foreach (Button btn in NaviPanel.Controls)
                UpdateButtonColor(btn);

            // 説明文を取得する
            UpdateWorkflowHighlight();
            string description;
            if (naviNow != null)
            {
                description = naviNow.Description;
                // A step without its own description falls back to the frame's message.
                if (string.IsNullOrEmpty(description))
                    description = frame.NaviMessage;
            }
            else
            {
                if (frame != null)
                    description = frame.NaviMessage;
                else
                    description = "";
            }

            LabelDescription.Text = description;
            // Text color is picked for contrast against the bar color just set.
            LabelDescription.ForeColor = GridBase.GetContrastColor(this.BackColor, Color.White,
                Color.Black);
            TitleLabel.Text = (naviNow != null) ? naviNow.Name : "";
            LabelDescription.Visible = !string.IsNullOrEmpty(description);
            // Example: a 42-pixel title plus a 24-pixel description gives 66; with no description
            // the height is 42.
            this.Height = TitleLabel.Height + ((!string.IsNullOrEmpty(description)) ?
                LabelDescription.Height : 0);
            // Re-centers the workflow row after the title text and the height change.
            WorkflowLayout_Resize(this, EventArgs.Empty);
            this.ResumeLayout();
        }

        /// <summary>
        /// マウスポインタで選択したナビゲーションを編集する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditNavigation_Click(object sender, System.EventArgs e)
        {
            // コンテキストメニューを取得する
            if (ContextMenuStrip1.SourceControl is Button)
            {
                // ナビゲーション情報のインスタンスを取得する
                NavigationEditor.Edit(((Button)ContextMenuStrip1.SourceControl).Tag as
                    Navigation, frmMain);
            }
        }

        /// <summary>
        /// 指定したナビゲーションのワークフローを組み立てます。
        /// </summary>
        /// <param name="navi">表示するナビゲーション情報。nullの場合は、表示をクリアする。</param>
        internal void BuildWorkflow(Navigation navi)
        {
            // currentNavi is set before the null check, so null also clears the selection.
            currentNavi = navi;
            if (navi == null)
            {
                TitleLabel.Text = "";
                LabelDescription.Text = "";
                return;
            }

            bool needsArrow = false;
            // One font object is made per build and shared by every step button.
            Font font = new Font(navi.Project.TextFontName, 9f);
            IconService iconService = frmMain.GetService<IconService>();
            this.SuspendLayout();
            // The list is emptied together with the panel, so highlighting never touches disposed
            // buttons.
            workflowButtons.Clear();
            // The previous steps and arrows are disposed so their window handles are released.
            for (int i = WorkflowLayoutPanel.Controls.Count - 1; i >= 0; i--)
                WorkflowLayoutPanel.Controls[i].Dispose();
            WorkflowLayoutPanel.Controls.Clear();
            foreach (Navigation.Item item in navi.ItemList)
            {
                // Steps whose frame is missing or invalid get neither a button nor an arrow, so
                // arrows only ever sit between shown steps.
                if (item.Frame == null || !item.Frame.IsValid())
                    continue;

                // 2つ目以降のボタンの前には矢印を置く
                if (needsArrow)
                {
                    Label arrow = CreateArrowLabel();
                    WorkflowLayoutPanel.Controls.Add(arrow);
                }

                Button btn = new Button();
                int btnHeight = (int)charHeight + btn.Margin.Vertical * 2;
                // Every step uses the navigation's MenuWidth; the height formula is the same as
                // for navigation buttons.
                btn.Size = new Size(navi.MenuWidth, btnHeight);
                btn.FlatStyle = FlatStyle.Popup;
                btn.Text = item.Name;
                btn.Tag = item;
                btn.Font = font;
                btn.Click += WorkflowButton_Click;
                btn.ImageAlign = ContentAlignment.MiddleLeft;
                Image icon = iconService.GetImage(item.Icon);
                btn.Image = icon;
                workflowButtons.Add(btn);
                WorkflowLayoutPanel.Controls.Add(btn);
                needsArrow = true;
            }
            this.ResumeLayout();
            // Recolors the bar, highlights the active step and sets the labels for the new
            // workflow.
            UpdateDisplay();
        }

        /// <summary>
        /// ワークフローのボタンに対応する画面フレームを表示する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkflowButton_Click(object sender, EventArgs e)
        {
            Navigation.Item item = (Navigation.Item)((Button)sender).Tag;
            // The frame is shown first so that UpdateDisplay sees it as the active page and moves
            // the highlight.
            frmMain.ShowWindow(item.Frame, true);
            UpdateDisplay();
        }

        /// <summary>
        /// 表示中の画面フレームに対応するワークフローのボタンを強調表示します。
        /// </summary>
        internal void UpdateWorkflowHighlight()
        {
            if (workflowButtons.Count == 0)
                return;
            if (currentNavi == null)
                return;

            Frame frame = frmMain.ActivePage;
            // A negative ColorNo is passed to GetPanelColor unchecked here, unlike the bar-color
            // path in UpdateDisplay.
            Color activeColor = frmMain.Project.GetPanelColor(currentNavi.ColorNo);
            foreach (Button btn in workflowButtons)
            {
                // The frame is compared by reference; at most the steps pointing at the active
                // page get highlighted.
                if (((Navigation.Item)btn.Tag).Frame == frame)
                {
                    btn.BackColor = activeColor;
                    btn.ForeColor = GridBase.GetContrastColor(activeColor, Color.White, Color.Black);
                }
                else
                {
                    btn.BackColor = SystemColors.Control;
                    btn.ForeColor = SystemColors.ControlText;
                }
            }
        }

        /// <summary>
        /// ワークフローのボタン間に置く矢印のラベルを作成します。
        /// </summary>
        /// <returns>矢印のラベル</returns>
        private Label CreateArrowLabel()
        {
            // The 20-pixel left and right padding sets the gap between step buttons.
            return new Label()
            {
                Text = ">>",
                BackColor = Color.Transparent,
                BorderStyle = BorderStyle.None,
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleCenter,
                Padding = new Padding(20, 5, 20, 5)
            };
        }

        /// <summary>
        /// ワークフローの表示位置を調整します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkflowLayout_Resize(object sender, EventArgs e)
        {
            // The row sits inside WorkflowLayout, which starts after the title, so the title width
            // is taken away. Example: width 800, row 300 and title 125 give 125, that is 250 from
            // the bar's edge, which is centered.
            WorkflowLayoutPanel.Left = (this.Width - WorkflowLayoutPanel.Width) / 2 - TitleLabel.Width;
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true。</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip and the context menu.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking goes from the last added control to the first, so NaviPanel takes the right
        /// edge, then the description takes the bottom, then the title the left, and WorkflowLayout
        /// fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.NaviPanel = new FlowLayoutPanel();
            this.LabelDescription = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.ContextMenuStrip1 = new ContextMenuStrip(this.components);
            this.ShowNaviDeclearMenuItem = new ToolStripMenuItem();
            this.WorkflowLayout = new Panel();
            this.WorkflowLayoutPanel = new FlowLayoutPanel();
            this.TitleLabel = new Label();
            this.ContextMenuStrip1.SuspendLayout();
            this.WorkflowLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // NaviPanel
            // 
            this.NaviPanel.AutoSize = true;
            this.NaviPanel.Dock = DockStyle.Right;
            this.NaviPanel.FlowDirection = FlowDirection.RightToLeft;
            this.NaviPanel.Location = new Point(405, 0);
            this.NaviPanel.Name = "NaviPanel";
            this.NaviPanel.Padding = new Padding(0, 0, 3, 0);
            this.NaviPanel.Size = new Size(3, 82);
            this.NaviPanel.TabIndex = 1;
            // 
            // LabelDescription
            // 
            this.LabelDescription.AutoSize = true;
            this.LabelDescription.Dock = DockStyle.Bottom;
            this.LabelDescription.Location = new Point(0, 58);
            this.LabelDescription.Name = "DescriptionLabel";
            this.LabelDescription.Padding = new Padding(5, 6, 0, 0);
            this.LabelDescription.Size = new Size(49, 24);
            this.LabelDescription.TabIndex = 0;
            this.LabelDescription.Text = "説明";
            this.LabelDescription.UseMnemonic = false;
            // 
            // ContextMenuStrip1
            // 
            this.ContextMenuStrip1.ImageScalingSize = new Size(24, 24);
            this.ContextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.ShowNaviDeclearMenuItem });
            this.ContextMenuStrip1.Name = "contextMenuStrip1";
            this.ContextMenuStrip1.Size = new Size(234, 34);
            // 
            // ShowNaviDeclearMenuItem
            // 
            this.ShowNaviDeclearMenuItem.Name = "ShowNaviDeclearMenuItem";
            this.ShowNaviDeclearMenuItem.Size = new Size(233, 30);
            this.ShowNaviDeclearMenuItem.Text = "ナビゲーション定義(&D)";
            this.ShowNaviDeclearMenuItem.Click += new EventHandler(this.EditNavigation_Click);
            // 
            // WorkflowLayout
            // 
            this.WorkflowLayout.BackColor = Color.Transparent;
            this.WorkflowLayout.Controls.Add(this.WorkflowLayoutPanel);
            this.WorkflowLayout.Dock = DockStyle.Fill;
            this.WorkflowLayout.Location = new Point(125, 0);
            this.WorkflowLayout.Name = "WorkflowPanel";
            this.WorkflowLayout.Size = new Size(280, 58);
            this.WorkflowLayout.TabIndex = 2;
            // 
            // WorkflowLayoutPanel
            // 
            this.WorkflowLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            this.WorkflowLayoutPanel.AutoSize = true;
            this.WorkflowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.WorkflowLayoutPanel.BackColor = Color.Transparent;
            this.WorkflowLayoutPanel.Location = new Point(125, 5);
            this.WorkflowLayoutPanel.Margin = new Padding(4);
            this.WorkflowLayoutPanel.Name = "WorkflowLayoutPanel";
            this.WorkflowLayoutPanel.Padding = new Padding(15, 0, 15, 0);
            this.WorkflowLayoutPanel.Size = new Size(30, 0);
            this.WorkflowLayoutPanel.TabIndex = 12;
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Dock = DockStyle.Left;
            this.TitleLabel.Font = new Font("MS UI Gothic", 18F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.TitleLabel.Location = new Point(0, 0);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Padding = new Padding(5, 6, 0, 0);
            this.TitleLabel.Size = new Size(125, 42);
            this.TitleLabel.TabIndex = 3;
            this.TitleLabel.Text = "タイトル";
            this.TitleLabel.UseMnemonic = false;
            // 
            // NavigationBar
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.WorkflowLayout);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.LabelDescription);
            this.Controls.Add(this.NaviPanel);
            this.Name = "NavigationBar";
            this.Size = new Size(408, 82);
            this.Resize += new EventHandler(this.WorkflowLayout_Resize);
            this.ContextMenuStrip1.ResumeLayout(false);
            this.WorkflowLayout.ResumeLayout(false);
            this.WorkflowLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
