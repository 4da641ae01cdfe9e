/*
 * Base form for the application's dialogs: it keeps the project and records whether the user has
 * changed any input. Subclasses pass their controls to AttachTouchedEvents so that edits set
 * isTouched, and while escapeChange is true, those change events are ignored.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer {
    public class ContexerDialog:Form, FormBase
        {
        protected Project project;
        protected bool isTouched;
        protected bool escapeChange;

        // 以下の文字列は1つの文字列なので改行しないでください。
        internal const string AllFilesFilter = "すべてのファイル|*.*";

        /// <summary>
        /// The code point lies above U+FFFF, so the returned string holds a surrogate pair of two
        /// chars.
        /// </summary>
        internal static readonly string SearchIcon = char.ConvertFromUtf32(0x1f50d);

        public ContexerDialog()
            {

            }

        public ContexerDialog(Project project)
            {
            this.project = project;
            }

        public string MessageTitle => Text;

        protected void AttachTouchedEvents(Control.ControlCollection controls)
            {
            foreach (Control control in controls)
                {
                AttachTouchedEvent(control);
                }
            }

        /// <summary>
        /// Read-only text boxes fall through the later checks and get no handler; GroupBox is the
        /// only container searched recursively, so controls inside other containers must be passed
        /// in separately.
        /// </summary>
        protected void AttachTouchedEvent(Control control)
            {
            if (control is CheckBox)
                {
                (control as CheckBox).CheckedChanged += ControlChanged;
                return;
                }
            if (control is TextBox)
                {
                var t = control as TextBox;
                if (!t.ReadOnly)
                    {
                    t.TextChanged += ControlChanged;
                    return;
                    }
                }
            if (control is RadioButton)
                {
                (control as RadioButton).CheckedChanged += ControlChanged;
                return;
                }
            if (control is GroupBox)
                {
                AttachTouchedEvents((control as GroupBox).Controls);
                }
            }

        void ControlChanged(object sender, EventArgs e)
            {
            // Touch, unlike this handler, marks the dialog as changed even while escapeChange is
            // set.
            if (escapeChange)
                {
                return;
                }
            isTouched = true;
            }

        protected void Touch()
            {
            isTouched = true;
            }
        }
    }
