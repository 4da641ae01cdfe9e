/*
 * Brackets one user command with two calls that share state in fields. The start call (finished
 * false) takes the command's effective context, or else the project's selected one, and remembers
 * the key of its selected row. It then suspends the command timers. The end call resumes the
 * timers, reselects the row with the remembered key, and publishes a refresh. The calls must pair
 * up, because a second start call overwrites the remembered context and key.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// ボタンのコマンドを実行する前後で、対象コンテキストの選択行を保つ
	/// 実行前に選択行のキーを覚えてタイマー起動のコマンドを止め、実行後にキーで選択行を戻して表示に知らせる。
	/// </summary>
	internal class SelectionPropagator
	{
		private readonly UserCommandService commandService;
		private readonly Project project;
		private Context context;
		private object selectedKey;

		internal SelectionPropagator(UserCommandService commandService, Project project)
		{
			this.commandService = commandService;
			this.project = project;
		}

		/// <summary>
		/// コマンドの実行前（finished=false）と実行後（finished=true）に呼ぶ
		/// </summary>
		internal void PropagateCommand(UserCommand command, bool finished)
		{
			if (!finished)
			{
				context = command.GetEffectiveContext() ?? project.SelectedContext;
				ContextData record = context == null ? null : context.SelectedRecord;
				// The key stays null when there is no context or no selected row.
				selectedKey = record == null ? null : record.GetKeyValue();
				commandService.SuspendTimers();
				return;
			}
			// Timers are resumed before the context check, so they restart even when no context
			// was captured.
			commandService.ResumeTimers();
			if (context == null)
				return;
			if (!Model.IsNullOrEmpty(selectedKey))
			{
				// コマンドでデータが作り直されても、同じキーの行を選び直す
				ContextData record = context[selectedKey];
				// Nothing is reselected if the command removed the row, or if the row with that
				// key is already the selected one.
				if (record != null && record != context.SelectedRecord)
					context.SelectRecord(record, true);
			}
			// Published whenever a context was captured, even when no key was remembered.
			context.PublishRefresh();
		}
	}
}
