/*
 * User action whose modifier text names a user command, resolved through the owning command's
 * project.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// コマンドを指定した呼び出しを表すクラスです。
    /// </summary>
    class CommandAction : UserAction
    {
        private UserCommand targetCommand;

        internal CommandAction(UserCommand userCommand)
            : base(userCommand)
        {
        }

        public override string Modifier
        {
            get
            {
                // Once resolved, the command's current Id is returned; otherwise the stored text
                // is returned.
                return (this.targetCommand == null) ? this.modifier : this.targetCommand.Id;
            }
            set
            {
                this.targetCommand = this.command.Project.FindCommand(value);
                // The text is kept even when FindCommand finds nothing.
                this.modifier = value;
            }
        }

        /// <summary>
        /// 呼び出すコマンドを取得もしくは設定します。
        /// </summary>
        public UserCommand TargetCommand
        {
            get { return this.targetCommand; }
            set { this.targetCommand = value; }
        }
    }
}
