/*
 * Dialog that collects a panel name, a placement (FrameChoice) and a panel layout
 * (ContextLayout.ViewMode2) before a panel is added. On load it fills the name box from _panelName
 * and checks the radio buttons that match the static last-used values. The Add button already
 * closes the dialog with OK, so AddButton_Click only reads the buttons into the fields and
 * statics, trims and checks the name, and sets DialogResult back to None when a check fails so the
 * dialog stays open. Callers read PanelName, Placement and PanelType after an OK result.
 */
using System;
using System.Windows.Forms;
using System.Linq;

namespace TalroRix.Contexer
{
    public partial class AddPanelForm : ContexerDialog
    {
        private string _panelName;
        private FrameChoice _positionEnum;
        private ContextLayout.ViewMode2 _definitionType;

        // 前回値を覚えておくためにstaticにしている
        private static FrameChoice lastPositionEnum;
        private static ContextLayout.ViewMode2 lastDefinitionType;

        public string PanelName
        {
            get
            {
                return this._panelName;
            }
            set
            {
                this._panelName = value;
            }
        }

        internal FrameChoice Placement
        {
            get
            {
                return this._positionEnum;
            }
            // Also writes the static, so a value set before ShowDialog becomes the preselected
            // button, because the Load handler reads the static and not this field.
            set
            {
                this._positionEnum = value;
                AddPanelForm.lastPositionEnum = value;
            }
        }

        internal ContextLayout.ViewMode2 PanelType
        {
            get
            {
                return this._definitionType;
            }
            set
            {
                this._definitionType = value;
                AddPanelForm.lastDefinitionType = value;
            }
        }
        public AddPanelForm(Project project) :
            base(project)
        {
            this.project = project;
            InitializeComponent();
        }

        /// <summary>
        /// If a stored value matches none of the cases, no button in that group is checked, and
        /// AddButton_Click's else branches then give RIGHT and TableAndForm.
        /// </summary>
        private void optionWindow_Load(object sender, EventArgs e)
        {
            // Shows a name the caller set through PanelName before the dialog was shown.
            NameTextBox.Text = this._panelName;

            switch (lastPositionEnum)
            {
                case FrameChoice.RIGHT:
                    LocationRightRadioButton.Checked = true;

                    break;
                case FrameChoice.BOTTOM:
                    LocationBottomRadioButton.Checked = true;

                    break;
                case FrameChoice.NEWSHEET:
                    LocationNewSheetRadioButton.Checked = true;

                    break;
            }

            switch (lastDefinitionType)
            {
                case ContextLayout.ViewMode2.Table:
                    TypeTableRadioButton.Checked = true;

                    break;
                case ContextLayout.ViewMode2.Form:
                    TypeFormRadioButton.Checked = true;

                    break;
                case ContextLayout.ViewMode2.TableAndForm:
                    TypeTableAndFormRadioButton.Checked = true;

                    break;
            }
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            if (LocationNewSheetRadioButton.Checked == true)
            {
                _positionEnum = FrameChoice.NEWSHEET;
            }
            else if (LocationBottomRadioButton.Checked == true)
            {
                _positionEnum = FrameChoice.BOTTOM;
            }
            else
            {
                _positionEnum = FrameChoice.RIGHT;
            }
            // The statics are updated before the name is validated, so even a rejected attempt is
            // remembered as the default for the next dialog.
            AddPanelForm.lastPositionEnum = this._positionEnum;

            if (TypeTableRadioButton.Checked == true)
            {
                this._definitionType = ContextLayout.ViewMode2.Table;
            }
            else if (TypeFormRadioButton.Checked == true)
            {
                this._definitionType = ContextLayout.ViewMode2.Form;
            }
            else
            {
                this._definitionType = ContextLayout.ViewMode2.TableAndForm;
            }
            AddPanelForm.lastDefinitionType = this._definitionType;

            // Leading and trailing spaces are dropped before every check; for example "  Sales "
            // is checked and stored as "Sales".
            this._panelName = NameTextBox.Text.Trim();

            // The checks run in order: empty name, then Model.IsStringClean, then an existing
            // context of the same name; the first failure shows its warning and falls through to
            // the DialogResult reset.
            if (string.IsNullOrEmpty(this._panelName))
            {
                NameTextBox.Select();
                Startup.ShowWarning((LocalizedMessage)"パネル名を入力してください。", this);
            }
            else if (!Model.IsStringClean(this._panelName, false))
            {
                Startup.ShowWarning((LocalizedMessage)"パネル名には指定できない名前です。", this);
            }
            else if (this.project.GetContext(this._panelName) != null)
            {
                NameTextBox.Select();
                Startup.ShowWarning((LocalizedMessage)"同じ名前のコンテキストが存在します。", this);
            }
            else
            {
                // Every check passed, so the OK result set by the Add button is left in place and
                // the dialog closes.
                return;
            }
            // Cancels the OK result from the button so the modal dialog stays open for the user to
            // correct the name.
            this.DialogResult = DialogResult.None;
        }

        // ボタンが選択された際に説明を表示する
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Shared by all three placement buttons; it copies the sender's tooltip text into
            // LocationLabel, so each buttons' tooltip doubles as its description.
            if (!(sender is RadioButton rb))
            {
                return;
            }

            LocationLabel.Text = this.locationToolTip.GetToolTip(rb);
        }
        /// <summary>
        /// Same as the placement handler, but for the layout buttons and TypeLabel.
        /// </summary>
        private void TypeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!(sender is RadioButton rb))
            {
                return;
            }

            TypeLabel.Text = this.locationToolTip.GetToolTip(rb);
        }
        #region ヘルプボタンが正常に動かないことの調整
        /// <summary>
        /// Escape is handled here by setting Cancel directly, which closes the modal dialog without
        /// going through CloseButton.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.DialogResult = DialogResult.Cancel;

                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        private void AddPanelForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Startup.OpenManualPage("AddPanelForm");
            // Cancelling the event stops Windows Forms from entering its context-help mode after
            // the manual page is opened.
            e.Cancel = true;
        }
        #endregion
    }
}
