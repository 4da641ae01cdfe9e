/*
 * Shows a top-docked bar for the current sheet with one button per user command that the project
 * returns and one button per relation of the sheet's frame. Buttons are cached per command and per
 * relation, so each rebuild reuses the same Button objects. RebuildButtons adds the buttons the
 * sheet needs, removes the rest from the panels and sets the bar height. RefreshContext later
 * enables or disables the command buttons that belong to a given context. A relation button shows
 * its target through the main form, and a command button runs its command either directly or
 * asynchronously. When the main form is designable, a shared context menu acts on whichever button
 * it was opened on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TalroRix.Contexer.Properties;

namespace TalroRix.Contexer
{
    /// <summary>
    /// シート上にあらかじめ設定されたボタン群を並べるパネル。
    /// </summary>
    internal class ButtonBar : UserControl
    {
        // メインフォームへの参照
        private MainForm mainWin;

        // ボタンテキストの高さ
        private int textHeight;

        // 関係性ボタン
        private Dictionary<Frame.Relation, Button> relButtonList = new Dictionary<Frame.Relation, Button>();

        // コマンドボタン
        private Dictionary<UserCommand, Button> cmdButtonList =
            new Dictionary<UserCommand, Button>();

        // 文字列から幅を取得するための Graphics
        private Graphics btnGraphics;
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel CommandButtonPanel;
        private Panel SwitchButtonPanel;
        /// <summary>
        /// One menu is shared by every button, and each handler finds its button through
        /// SourceControl, so the handlers work only while the menu was opened from a Button.
        /// </summary>
        private ContextMenuStrip cmenuToolStrip;
        private ToolStripMenuItem Cm_RenameMenuItem;
        private ToolStripMenuItem Cm_ButtonOrderMenuItem;
        private ToolStripMenuItem Cm_DeleteMenuItem;
        private ToolTip buttonTips;
        private ToolStripMenuItem Cm_ShowCommandDeclearMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem Cm_SwitchSheetToolStripMenuItem;
        private ToolStripMenuItem Cm_ShowSettingsMenuItem;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="mainWin">メインフォーム。</param>
        internal ButtonBar(MainForm mainWin)
        {
            this.mainWin = mainWin;
            InitializeComponent();

            Dock = DockStyle.Top;
            Visible = false;
            TabStop = false;

            // The Graphics object is kept for the bar's lifetime to measure label widths whenever
            // a relation or command has no stored width, and textHeight is measured once from a
            // single character in the bar's font and is the base height of every button.
            btnGraphics = CreateGraphics();
            textHeight = (int)btnGraphics.MeasureString("あ", Font).Height;

            // This runs after InitializeComponent, so it replaces the 24x24 image scaling set
            // there with 16x16.
            cmenuToolStrip.ImageScalingSize = new Size(16, 16);
        }

        /// <summary>
        /// ボタン群を表示する。
        /// </summary>
        /// <param name="project">プロジェクト</param>
        /// <param name="frameEditor">現在のシート。</param>
        internal void RebuildButtons(Project project, FrameEditor frameEditor)
        {
            // ユーザーコマンド用ボタンの高さを既定値として取得する
            int height = textHeight + 12;

            // Every button now on the command panel is marked false, and buttons acquired for the
            // current sheet are switched to true; any still false afterwards are removed from the
            // panel but stay in cmdButtonList for reuse.
            Dictionary<Button, bool> commandButtons = new Dictionary<Button, bool>();
            foreach (Button btn in CommandButtonPanel.Controls)
            {
                commandButtons[btn] = false;
            }

            CommandButtonPanel.SuspendLayout();
            // With no frame editor nothing is added, so every existing button is removed and the
            // height stays at the textHeight + 12 default.
            if (frameEditor != null)
            {
                List<UserCommand> commands = project.GetButtonCommands(frameEditor.Frame);
                for (int i = 0; i < commands.Count; ++i)
                {
                    Button button = AcquireCmdButton(commands[i]);
                    CommandButtonPanel.Controls.Add(button);
                    commandButtons[button] = true;
                    // The height is overwritten on each pass, so it ends as the height of the last
                    // command button, and the relation loop below can replace it again.
                    height = button.Height;
                }
            }

            foreach (KeyValuePair<Button, bool> pair in commandButtons)
            {
                if (pair.Value == false)
                {
                    Button target = pair.Key;
                    CommandButtonPanel.Controls.Remove(target);
                }
            }
            CommandButtonPanel.ResumeLayout();

            // 現在のシートに関係するボタンを作成する。
            int x = 0;
            // This uses the same mark-and-remove pass as the command panel, applied to the
            // relation buttons.
            Dictionary<Button, bool> forRemove = new Dictionary<Button, bool>();
            foreach (Button btn in SwitchButtonPanel.Controls)
            {
                forRemove[btn] = false;
            }
            SwitchButtonPanel.SuspendLayout();
            if (frameEditor != null)
            {
                foreach (Frame.Relation relation in frameEditor.Frame.Relations)
                {
                    Button button = AcquireRelButton(relation);
                    // Relation buttons are placed by hand from left to right at y = 4 with a 6 px
                    // gap; for example, widths 60 and 80 put them at x = 0 and x = 66, leaving x
                    // at 152.
                    button.Location = new Point(x, 4);
                    x += button.Width + 6;
                    height = button.Height;
                    SwitchButtonPanel.Controls.Add(button);
                    forRemove[button] = true;
                }
            }

            foreach(KeyValuePair<Button,bool> b in forRemove )
            {
                if(b.Value == false )
                {
                    Button remove = b.Key;
                    SwitchButtonPanel.Controls.Remove(remove);
                }
            }
            // After both panels are resumed, the bar height becomes the last button height plus
            // the command panel's vertical margin.
            SwitchButtonPanel.ResumeLayout();



            // パネルの高さをコントロールの高さに合わせる
            Height = height + CommandButtonPanel.Margin.Vertical;
        }

        /// <summary>
        /// 関係性用ボタンを作成する。
        /// </summary>
        /// <param name="relation">関係性。</param>
        /// <returns>生成されたボタン。</returns>
        private Button AcquireRelButton(Frame.Relation relation)
        {
            Button btn;
            // The handler and context menu are attached only when a button is first created, so
            // Designable is read once per button; buttons cached earlier keep their menu state
            // until ClearButtons empties the cache.
            if (!relButtonList.TryGetValue(relation, out btn))
            {
                // まだ作成していないボタンは新規作成する。
                btn = new Button();
                btn.TabStop = false;
                btn.Tag = relation;
                btn.Click += new EventHandler(btn_Click);
                if (mainWin.Designable)
                {
                    btn.ContextMenuStrip = cmenuToolStrip;
                }
                relButtonList[relation] = btn;
            }

            // ボタンの設定
            btn.Text = relation.Label;

            // ボタンの幅
            if (relation.Kind < 1)
            {
                // The measured label width is stored in relation.Kind and reused whenever Kind is
                // 1 or more, so a later label change keeps the stored width.
                relation.Kind = (int)btnGraphics.MeasureString(
                    relation.Label, Font).Width;
            }

            // ボタンのサイズ
            Padding margin = btn.Margin;
            // With the default Button margin of 3 on each side, a Kind of 40 gives a width of 40 +
            // 6 * 2 = 52 and a height of textHeight + 12, which matches the default height in
            // RebuildButtons.
            btn.Size = new Size(
                relation.Kind + margin.Horizontal * 2,
                textHeight + margin.Vertical * 2);


            // Target may be null; in that case, or when the message is empty, the tooltip is
            // cleared so that a reused button does not keep an old hint.
            string tip = relation.Target?.NaviMessage;
            if (string.IsNullOrEmpty(tip))
            {
                buttonTips.SetToolTip(btn, null);
            }
            else
            {
                buttonTips.SetToolTip(btn, tip);
            }
            return btn;
        }

        /// <summary>
        /// コマンドのボタン作成
        /// </summary>
        /// <param name="command">対象となるコマンド。</param>
        /// <returns>生成されたボタン。</returns>
        private Button AcquireCmdButton(UserCommand command)
        {
            Button btn;
            // Command buttons are cached and sized the same way as relation buttons, keyed by the
            // UserCommand instance.
            if (!cmdButtonList.TryGetValue(command, out btn))
            {
                btn = new Button();
                btn.Tag = command;
                btn.TabStop = false;
                btn.UseVisualStyleBackColor = true;
                btn.Click += new EventHandler(cmdButton_Click);
                if (mainWin.Designable)
                {
                    btn.ContextMenuStrip = cmenuToolStrip;
                }
                cmdButtonList[command] = btn;
            }

            // ボタンの設定
            btn.Text = command.ButtonText;

            // ボタンの幅
            if (command.ButtonWidth < 1)
            {
                // The first measured text width is stored in command.ButtonWidth, and any value of
                // 1 or more is used as it is.
                command.ButtonWidth = (int)btnGraphics.MeasureString(
                    command.ButtonText, Font).Width;
            }

            // ボタンのサイズ
            Padding margin = btn.Margin;
            btn.Size = new Size(
                command.ButtonWidth + margin.Horizontal * 2,
                textHeight + margin.Vertical * 2);

            // ヒント
            if (string.IsNullOrEmpty(command.Description))
            {
                buttonTips.SetToolTip(btn, null);
            }
            else
            {
                buttonTips.SetToolTip(btn, command.Description);
            }
            return btn;
        }

        /// <summary>
        /// ボタンの解放を行います。
        /// </summary>
        internal void ClearButtons()
        {
            // Emptying both caches as well as both panels makes the next RebuildButtons create new
            // buttons, which re-reads Designable and re-attaches handlers.
            CommandButtonPanel.Controls.Clear();
            SwitchButtonPanel.Controls.Clear();
            cmdButtonList.Clear();
            relButtonList.Clear();
            buttonTips.RemoveAll();
        }

        /// <summary>
        /// 関係性のボタンが押された際の処理。
        /// </summary>
        private void btn_Click(object sender, EventArgs e)
        {

            Button btn = (Button)sender;
            Frame.Relation relation = (Frame.Relation)btn.Tag;
            // The relation stored in Tag at creation leads to the sheet that is shown.
            mainWin.ShowWindow(relation.Target, true);
        }

        /// <summary>
        /// コマンドのボタンが押されたときの処理
        /// </summary>
        private void cmdButton_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            UserCommand cmd = btn.Tag as UserCommand;
            // Function buttons run synchronously through MainFormService; every other command goes
            // to UserCommandService asynchronously.
            if (cmd.PresetType == UserCommand.PresetButtonType.FuncButton)
            {
                mainWin.GetService<MainFormService>().ExecuteCommand(cmd);
            }
            else
            {
                mainWin.ResetStatusBar();

                // The local function captures this button, so the callback re-enables it whatever
                // bool result it receives.
                void OnExecuted(bool b) => btn.Enabled = true;

                // The button is disabled before the asynchronous call starts, which blocks a
                // second click until the callback runs.
                btn.Enabled = false;
                mainWin.GetService<UserCommandService>().ExecuteCommandAsync(cmd, OnExecuted);
            }
        }

        private void Cm_ShowCommandDeclear(object sender, EventArgs e)
        {
            // SourceControl is the control the menu was opened on; if it is missing or is not a
            // Button, the handler does nothing.
            Button btn = cmenuToolStrip.SourceControl as Button;
            if (btn == null)
            {
                return;
            }
            //コマンド設定ウィンドウを開き、コマンド登録
            if (btn.Tag is UserCommand)
            {
                CommandDialogs.ShowCommandDefinition(btn.Tag as UserCommand, null);
            }
        }

        private void Cm_ShowSettingButtonCommandDeclear(object sender, EventArgs e)
        {
            Button btn = cmenuToolStrip.SourceControl as Button;
            if (btn == null)
            {
                return;
            }
            //コマンド設定ウィンドウを開き、コマンド登録
            if (btn.Tag is UserCommand)
            {
                var dlg = new CommandEditorForm(btn.Tag as UserCommand);
                dlg.ShowDialog();
            }
        }

        private void Cm_DeleteClick(object sender, EventArgs e)
        {
            Button btn = cmenuToolStrip.SourceControl as Button;
            if (btn == null)
            {
                return;
            }
            UserCommand cmd = btn.Tag as UserCommand;
            // Opening hides this item for relation buttons, so Tag is taken to be a UserCommand
            // here.
            if (mainWin.Project.CanRemove(cmd, false, null))
            {
                if (Startup.AskYesNo((LocalizedMessage)$"コマンド「{cmd.Id}」を削除しますか?", "コマンドの削除", "削除")==false )
                {
                    return;
                }
                // If the project allows removing the command, it is deleted after confirmation;
                // otherwise the user is asked to hide its button instead.
                mainWin.Project.RemoveCommand(cmd);
            }
            else
            {
                if (Startup.AskYesNo((LocalizedMessage)$"コマンドボタン「{cmd.ButtonText}」を非表示にしますか?", "コマンドボタンの削除", "非表示に")==false)
                {
                    return;
                }
                // In the hide case the command stays in the project and only its trigger is set to
                // None before the screen refresh.
                cmd.Trigger = UserCommand.TriggerType.None;
            }
            mainWin.RefreshScreen();
        }

        private void Cm_RenameClick(object sender, EventArgs e)
        {
            Button btn = cmenuToolStrip.SourceControl as Button;
            if (btn == null)
            {
                return;
            }
            object target = btn.Tag;
            if (target is UserCommand)
            {
                UserCommand cmd = target as UserCommand;


                // Renaming updates both the model and the visible button text right away, without
                // rebuilding the bar.
                InputDialog box = new InputDialog("ボタン名の入力");
                box.InputText = cmd.ButtonText;
                if (box.ShowDialog() == DialogResult.OK)
                {
                    string inputResult = box.InputText;
                    cmd.ButtonText = inputResult;
                    btn.Text = inputResult;
                }
            }
            else if (target is Frame.Relation)
            {
                Frame.Relation relation = target as Frame.Relation;

                InputDialog box = new InputDialog("ボタン名の入力");
                box.InputText = relation.Label;
                if (box.ShowDialog() == DialogResult.OK)
                {
                    string inputResult = box.InputText;
                    relation.Label = inputResult;
                    btn.Text = inputResult;
                }
            }
        }

        private void Cm_ButtonOrderMenuItem_Click(object sender, EventArgs e)
        {
            // The order dialog works on the current session's frame, and the screen is refreshed
            // only when the dialog returns true.
            if (CommandDialogs.ShowCommandDeclearDialogByDescripteOrder(
                mainWin.CurrentSession2.Frame))
            {
                mainWin.RefreshScreen();
            }
        }

        private void Cm_SwitchSheetMapClick(object sender, EventArgs e)
        {
            Button btn = cmenuToolStrip.SourceControl as Button;
            if (btn == null)
            {
                return;
            }
            if (btn.Tag is Frame.Relation)
            {
                // The settings dialog opens for the sheet the relation points to and is owned by
                // this bar.
                FrameSettingsForm dlg = new FrameSettingsForm((btn.Tag as Frame.Relation).Target);
                dlg.ShowDialog(this);
            }
        }


        // コンテキストメニューが開く時に呼ばれる。
        // メニュー項目の表示非表示を切り替える。
        private void cmenuToolStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Button btn = cmenuToolStrip.SourceControl as Button;
            if (btn == null)
            {
                return;
            }
            object target = btn.Tag;
            // Relation buttons hide the command-definition and delete items and show the
            // switch-settings item; rename and reorder are never hidden here.
            if (target is Frame.Relation)
            {
                Cm_ShowCommandDeclearMenuItem.Visible = false;
                Cm_DeleteMenuItem.Visible = false;
                Cm_SwitchSheetToolStripMenuItem.Visible = true;
            }
            else if (target is UserCommand)
            {
                // For a command, the definition item and the function-button settings item exclude
                // each other according to PresetType.
                bool isFuncButton =
                    (target as UserCommand).PresetType == UserCommand.PresetButtonType.FuncButton;

                Cm_ShowCommandDeclearMenuItem.Visible = !isFuncButton;
                Cm_ShowSettingsMenuItem.Visible = isFuncButton;
                Cm_DeleteMenuItem.Visible = true;
                Cm_SwitchSheetToolStripMenuItem.Visible = false;
            }
        }

        private void This_MouseUp(object sender, MouseEventArgs e)
        {
            // Mouse-up on the panels, not on the buttons, is passed to the main form's navigation
            // handling.
            mainWin.HandleMouseNavigation(e);
        }

        private void This_ClickOnCmdButtonBar(object sender, MouseEventArgs e)
        {
            mainWin.HandleMouseNavigation(e);
        }

        //ボタンの有効化無効化を行う。
        //表示されている内容を修正をしたときと、選択対象をかえた時
        internal void RefreshContext(Context context)
        {
            bool isSelected = !context.IsNotSelected;
            // Selection and insertability are worked out once and shared by every button updated
            // in this pass.
            bool isInsertable = context.FindUnselectedAway();


            // A single evaluator is created for the context and passed to each role check.
            ExpressionEvaluator evaluator = ExpressionEvaluator.Create(context, null);

            foreach (Button btn in CommandButtonPanel.Controls)
            {
                object commandMaybe = btn.Tag;
                if (commandMaybe is UserCommand)
                {
                    UserCommand command = commandMaybe as UserCommand;
                    // Only buttons whose command belongs to this exact context are updated; all
                    // others keep their current state.
                    if (command.BelongsContext == context)
                    {

                        mainWin.CheckAccessibleRole(command, btn, evaluator);

                        UpdateVisibilityForEachButtonType(btn, command, isSelected, isInsertable);
                    }
                }
            }
        }

        // ボタン毎に活性、非活性を切り替え
        private void UpdateVisibilityForEachButtonType(
            Button button, UserCommand command, bool selected, bool insertable)
        {
            Context belonging = command.BelongsContext;
            // A command with no context leaves its button unchanged.
            if (belonging == null)
            {
                return;
            }

            AddinView activeSheet = belonging.GetCachedSource();
            bool isEditSheet = true;
            // Selection needs a selection, Editing also needs the cached source to be editing,
            // ExistRows needs at least one row in ViewRecordList, Insertable uses
            // FindUnselectedAway, and any other mode leaves the button enabled.
            switch (command.ActivationMode)
            {
                case UserCommand.ActivationType.Selection:
                    {
                        isEditSheet = selected;
                        break;
                    }
                case UserCommand.ActivationType.Editing:
                    {
                        isEditSheet = selected && ((activeSheet != null) && activeSheet.IsEditing);
                        break;
                    }
                case UserCommand.ActivationType.ExistRows:
                    {
                        isEditSheet = belonging.ViewRecordList.Count > 0;
                        break;
                    }
                case UserCommand.ActivationType.Insertable:
                    {
                        isEditSheet = insertable;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            button.Enabled = isEditSheet;
            // Buttons with an image keep their FlatStyle; text-only buttons switch to Standard
            // when enabled and to System when disabled.
            if (button.Image == null)
            {
                if (true == isEditSheet)
                {
                    button.FlatStyle = FlatStyle.Standard;
                }
                else
                {
                    button.FlatStyle = FlatStyle.System;
                }
            }
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナに必要なメソッドです。
        /// このメソッドの内容をコード エディタでは変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            CommandButtonPanel = new FlowLayoutPanel();
            SwitchButtonPanel = new Panel();
            cmenuToolStrip = new ContextMenuStrip(components);
            Cm_RenameMenuItem = new ToolStripMenuItem();
            Cm_ButtonOrderMenuItem = new ToolStripMenuItem();
            Cm_DeleteMenuItem = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            Cm_SwitchSheetToolStripMenuItem = new ToolStripMenuItem();
            Cm_ShowCommandDeclearMenuItem = new ToolStripMenuItem();
            Cm_ShowSettingsMenuItem = new ToolStripMenuItem();
            buttonTips = new ToolTip(components);
            cmenuToolStrip.SuspendLayout();
            SuspendLayout();
            // 
            // CommandButtonPanel
            // 
            CommandButtonPanel.AutoSize = true;
            CommandButtonPanel.Dock = DockStyle.Top;
            CommandButtonPanel.Location = new Point(0, 0);
            CommandButtonPanel.Name = "CommandButtonPanel";
            CommandButtonPanel.Padding = new Padding(3, 1, 3, 3);
            CommandButtonPanel.Size = new Size(422, 4);
            CommandButtonPanel.TabIndex = 1;
            CommandButtonPanel.MouseUp += This_ClickOnCmdButtonBar;
            // 
            // SwitchButtonPanel
            // 
            SwitchButtonPanel.AutoSize = true;
            SwitchButtonPanel.Dock = DockStyle.Right;
            SwitchButtonPanel.Location = new Point(422, 0);
            SwitchButtonPanel.Name = "SwitchButtonPanel";
            SwitchButtonPanel.Padding = new Padding(3, 0, 3, 3);
            SwitchButtonPanel.Size = new Size(6, 50);
            SwitchButtonPanel.TabIndex = 2;
            SwitchButtonPanel.MouseUp += This_MouseUp;
            // 
            // cmenuToolStrip
            // 
            cmenuToolStrip.ImageScalingSize = new Size(24, 24);
            cmenuToolStrip.Items.AddRange(new ToolStripItem[] { Cm_ShowCommandDeclearMenuItem, Cm_ShowSettingsMenuItem, Cm_RenameMenuItem, Cm_DeleteMenuItem, toolStripMenuItem1, Cm_ButtonOrderMenuItem, Cm_SwitchSheetToolStripMenuItem
             });
            cmenuToolStrip.Name = "contextMenuStrip1";
            cmenuToolStrip.Size = new Size(249, 223);
            cmenuToolStrip.Opening += cmenuToolStrip_Opening;
            // 
            // Cm_RenameMenuItem
            // 
            Cm_RenameMenuItem.Image = Resources.Rename;
            Cm_RenameMenuItem.Name = "Cm_RenameMenuItem";
            Cm_RenameMenuItem.Size = new Size(248, 30);
            Cm_RenameMenuItem.Text = "ボタン名の変更(&R)";
            Cm_RenameMenuItem.Click += Cm_RenameClick;
            // 
            // Cm_ButtonOrderMenuItem
            // 
            Cm_ButtonOrderMenuItem.Name = "Cm_ButtonOrderMenuItem";
            Cm_ButtonOrderMenuItem.Size = new Size(248, 30);
            Cm_ButtonOrderMenuItem.Text = "ボタン順の変更(&O)";
            Cm_ButtonOrderMenuItem.Click += Cm_ButtonOrderMenuItem_Click;
            // 
            // Cm_DeleteMenuItem
            // 
            Cm_DeleteMenuItem.Name = "Cm_DeleteMenuItem";
            Cm_DeleteMenuItem.Size = new Size(248, 30);
            Cm_DeleteMenuItem.Text = "削除(&D)";
            Cm_DeleteMenuItem.Click += Cm_DeleteClick;
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(245, 6);
            // 
            // Cm_SwitchSheetToolStripMenuItem
            // 
            Cm_SwitchSheetToolStripMenuItem.Name = "Cm_SwitchSheetToolStripMenuItem";
            Cm_SwitchSheetToolStripMenuItem.Size = new Size(248, 30);
            Cm_SwitchSheetToolStripMenuItem.Text = "切り替え設定(&F)";
            Cm_SwitchSheetToolStripMenuItem.Click += Cm_SwitchSheetMapClick;
            // 
            // Cm_ShowCommandDeclearMenuItem
            // 
            Cm_ShowCommandDeclearMenuItem.Image = Resources.Button_668;
            Cm_ShowCommandDeclearMenuItem.Name = "Cm_ShowCommandDeclearMenuItem";
            Cm_ShowCommandDeclearMenuItem.Size = new Size(248, 30);
            Cm_ShowCommandDeclearMenuItem.Text = "コマンド定義(&S)";
            Cm_ShowCommandDeclearMenuItem.Click += Cm_ShowCommandDeclear;
            // 
            // Cm_ShowSettingsMenuItem
            // 
            Cm_ShowSettingsMenuItem.Name = "Cm_ShowSettingsMenuItem";
            Cm_ShowSettingsMenuItem.Size = new Size(248, 30);
            Cm_ShowSettingsMenuItem.Text = "機能ボタン設定(&P)";
            Cm_ShowSettingsMenuItem.Click += Cm_ShowSettingButtonCommandDeclear;
            // 
            // ButtonBar
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(CommandButtonPanel);
            Controls.Add(SwitchButtonPanel);
            Name = "ButtonBar";
            Size = new Size(428, 50);
            cmenuToolStrip.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
