/*
 * A user action whose Modifier text names a property of a context, written as a context id and a
 * property id separated by a line break. Setting Modifier resolves that pair through the command's
 * project into a Context.Property and keeps the raw text. Reading Modifier rebuilds the text from
 * the resolved property when there is one. PropertyId reads the second id straight from the raw
 * text.
 */
using System;

namespace TalroRix.Contexer
{
    /// <summary>
    /// コンテキストのプロパティの値に値を設定できるキャッシュアクションを表します。
    /// </summary>
    class PropertyAction : UserAction, IPropertyReference
    {
        private Context.Property startingPropertyAsGlobal;

        internal PropertyAction(UserCommand userCommand)
            : base(userCommand)
        {
        }

        public override string Modifier
        {
            get
            {
                // When a property is resolved, the text is rebuilt from its current context id and
                // id, for example "Orders\nTotal".
                return (this.startingPropertyAsGlobal == null) ? this.modifier : this.startingPropertyAsGlobal.Context.Id + "\n" + this.startingPropertyAsGlobal.Id;
            }
            set
            {
                if (value == null)
                {
                    startingPropertyAsGlobal = null;
                }
                else
                {
                    // Splits on "\n" or "\r\n" and drops empty pieces, so "Orders\r\nTotal" gives
                    // two pieces. Text with no line break gives one piece and clears the property,
                    // and any pieces past the second are ignored.
                    string[] s = value.Split(new [] { "\n", "\r\n" },
                        StringSplitOptions.RemoveEmptyEntries);
                    if (s.Length > 1)
                    {
                        Context c = this.command.Project.GetContext(s[0]);
                        // When the context is not found the previous resolved property is
                        // cleared.
                        this.startingPropertyAsGlobal = (c != null) ? c.GetProperty(s[1]) : null;
                    }
                    else
                    {
                        startingPropertyAsGlobal = null;
                    }
                }

                // The raw text is kept even when resolution fails, so PropertyId still returns the
                // second id.
                this.modifier = value;
            }
        }

        public Context.Property ReferencedProperty
        {
            get { return this.startingPropertyAsGlobal; }
            // Setting this leaves the stored modifier text untouched, and PropertyId keeps reading
            // that text.
            set { this.startingPropertyAsGlobal = value; }
        }

        public string PropertyId
        {
            get
            {
                if (modifier == null) return null;

                string[] s = this.modifier.Split(new [] { "\n", "\r\n" },
                    StringSplitOptions.RemoveEmptyEntries);
                // Same split as the Modifier setter; single-piece text yields null.
                if (s.Length > 1)
                {
                    return s[1];
                }
                return null;
            }
        }
    }
}
