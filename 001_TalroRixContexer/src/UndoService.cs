/*
 * Keeps undo and redo stacks of Command objects, each recorded after its change has already been
 * made. AddAction is the single entry point: the record helpers wrap their data in a command and
 * pass it there. While a group is open, commands are collected instead and pushed as one by the
 * outermost EndGroup. Undo and Redo move a command between the two stacks, then save it and show
 * it in the main form.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 行と部品の変更を記録し、取り消しと再実行を行うサービスです。
	/// </summary>
	/// <remarks>
	/// 操作は実行された後に記録されます。新しい操作が記録されると、再実行の履歴は捨てられます。
	/// BeginGroupとEndGroupの間に記録された操作は、一つの操作としてまとめて取り消されます。
	/// </remarks>
	public class UndoService : EmptyService
	{
		private MainForm mainForm;

		private readonly Stack<Command> undoStack = new Stack<Command>();

		private readonly Stack<Command> redoStack = new Stack<Command>();

		/// <summary>
		/// BeginGroupの入れ子の深さです。0のときはまとめていません。
		/// </summary>
		private int groupDepth;

		private List<Command> groupCommands;

		internal UndoService(MainForm form)
		{
			mainForm = form;
		}

		/// <summary>
		/// 取り消せる操作があるときtrueです。
		/// </summary>
		public bool CanUndo
		{
			get { return undoStack.Count > 0; }
		}

		/// <summary>
		/// 再実行できる操作があるときtrueです。
		/// </summary>
		public bool CanRedo
		{
			get { return redoStack.Count > 0; }
		}

		/// <summary>
		/// 実行済みの操作を記録します。
		/// </summary>
		/// <param name="command">記録する操作</param>
		internal void AddAction(Command command)
		{
			if (groupDepth > 0)
			{
				// Grouped commands skip the stack, so redo history is cleared only when the
				// finished group is pushed.
				groupCommands.Add(command);
				return;
			}
			undoStack.Push(command);
			redoStack.Clear();
		}

		/// <summary>
		/// 行の追加を記録します。
		/// </summary>
		internal void AddInsertAction(ContextData record)
		{
			AddAction(new RowAddCommand(record));
		}

		/// <summary>
		/// 複数行の削除を記録します。
		/// </summary>
		internal void AddDeleteAction(Context context, ContextData[] records)
		{
			AddAction(new BulkDeleteAction(context, records));
		}

		/// <summary>
		/// 行の値の変更を記録します。
		/// </summary>
		/// <param name="record">変更した行</param>
		/// <param name="oldValues">変更した項目と変更前の値</param>
		internal void RecordValues(ContextData record, Dictionary<Context.Property, object> oldValues)
		{
			AddAction(new RowUpdateCommand(record, oldValues));
		}

		/// <summary>
		/// 行の一つの項目の値の変更を記録します。
		/// </summary>
		/// <param name="record">変更した行</param>
		/// <param name="property">変更した項目</param>
		/// <param name="oldValue">変更前の値</param>
		internal void RecordValueChange(ContextData record, Context.Property property, object oldValue)
		{
			var oldValues = new Dictionary<Context.Property, object>();
			oldValues[property] = oldValue;
			RecordValues(record, oldValues);
		}

		/// <summary>
		/// 以降に記録する操作を一つにまとめ始めます。入れ子にできます。
		/// </summary>
		internal void BeginGroup()
		{
			// Only the outermost BeginGroup starts a new list; nested calls just raise the depth.
			if (groupDepth == 0)
			{
				groupCommands = new List<Command>();
			}
			groupDepth++;
		}

		/// <summary>
		/// 操作のまとめを終え、まとめた操作を一つの操作として記録します。
		/// </summary>
		internal void EndGroup()
		{
			// An unmatched EndGroup is ignored, so the depth never goes below zero.
			if (groupDepth == 0)
			{
				return;
			}
			groupDepth--;
			// Inner calls only lower the depth: after Begin, Begin, End, End, only the second End
			// pushes the collected commands.
			if (groupDepth > 0)
			{
				return;
			}
			List<Command> commands = groupCommands;
			groupCommands = null;
			// 何も記録されなかったまとめは履歴に残さない
			if (commands.Count == 1)
			{
				// groupDepth is already 0 here, so AddAction pushes onto the undo stack rather
				// than back into a group.
				AddAction(commands[0]);
			}
			else if (commands.Count > 1)
			{
				AddAction(new CompositeCommand(commands.ToArray()));
			}
		}

		/// <summary>
		/// 最後の操作を取り消します。
		/// </summary>
		public void Undo()
		{
			if (undoStack.Count == 0)
			{
				return;
			}
			Command command = undoStack.Pop();
			command.Undo();
			redoStack.Push(command);
			Show(command);
		}

		/// <summary>
		/// 最後に取り消した操作をやり直します。
		/// </summary>
		public void Redo()
		{
			if (redoStack.Count == 0)
			{
				return;
			}
			Command command = redoStack.Pop();
			command.Redo();
			undoStack.Push(command);
			Show(command);
		}

		/// <summary>
		/// 取り消し・再実行した操作の対象を描き直し、画面に表示します。
		/// </summary>
		private void Show(Command command)
		{
			command.Save();
			command.Attach(mainForm.GetService<MainFormService>());
		}
	}
}
