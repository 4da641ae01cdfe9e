
namespace TalroRix.Contexer
{
	/// <summary>
	/// コマンドボタン単位の強調表示条件
	/// </summary>
	public class ButtonEmphasizeConstraint : EmphasizeCondition
	{
		private UserCommand _userCommand;
		private bool _disabled;

		/// <summary>
		/// FilterCondition によって初期化する。
		/// </summary>
		/// <param name="condition"></param>
		public ButtonEmphasizeConstraint(FilterCondition condition)
			:base (condition)
		{ }

		/// <summary>
		/// 書式を設定する対象コマンド
		/// </summary>
		public UserCommand UserCommand
		{
			get { return this._userCommand; }
			set { this._userCommand = value; }
		}

		/// <summary>
		/// 条件に合ったときにボタンを使用不可にするならtrue
		/// </summary>
		public bool Disabled
		{
			get { return this._disabled; }
			set { this._disabled = value; }
		}

		/// <summary>
		/// 複製メソッド。
		/// </summary>
		/// <param name="source"></param>
		/// <param name="context"></param>
		public void Copy(ButtonEmphasizeConstraint source, Context context)
		{
			// The command is looked up by Id in the target context's project, so the copy points
			// at that project's command.
			this.InternalCopy(source, context);
			if (null != source._userCommand)
			{
				this._userCommand = context.Project.FindCommand(source._userCommand.Id);
			}
			_disabled = source._disabled;
		}
	}
}
