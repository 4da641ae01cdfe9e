/*
 * User action whose modifier text names a frame, looked up with GetFrame in the owning command's
 * project; once resolved, the Modifier getter returns the frame's Id, and otherwise the raw text.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// フレームによって操作を定義するためのクラスです。
    /// </summary>
    class FrameAction : UserAction
    {
        private Frame frame;

        internal FrameAction(UserCommand userCommand)
            : base(userCommand)
        {
        }

        public override string Modifier
        {
            get
            {
                return (this.frame == null) ? this.modifier : this.frame.Id;
            }
            set
            {
                this.frame = this.command.Project.GetFrame(value);
                this.modifier = value;
            }
        }

        /// <summary>
        /// フレームを取得もしくは設定します。
        /// </summary>
        public Frame TargetFrame
        {
            get { return this.frame; }
            set { this.frame = value; }
        }
    }
}
