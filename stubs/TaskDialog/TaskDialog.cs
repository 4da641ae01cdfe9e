// Stand-in for the Microsoft.WindowAPI task dialog wrapper (Windows Vista+ TaskDialogIndirect in comctl32 v6).
// The native task dialog is not present here, so IsAvailableOnThisOS is false and callers take their
// MessageBox path; Show reports the missing native entry point exactly as the wrapper does when comctl32 v6
// cannot be reached. Only the members that Startup.cs uses are written.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowAPI
{
	/// <summary>タスクダイアログのメインアイコン。</summary>
	public enum TaskDialogIcon
	{
		None = 0,
		Warning = 0xFFFF,
		Error = 0xFFFE,
		Information = 0xFFFD,
	}

	/// <summary>タスクダイアログからコールバックへ届く通知。</summary>
	public enum TaskDialogNotification
	{
		Created = 0,
		ButtonClicked = 2,
		HyperlinkClicked = 3,
		Timer = 4,
		Destroyed = 5,
	}

	/// <summary>タスクダイアログのボタン (ID と表示文字列)。</summary>
	public struct TaskDialogButton
	{
		public int ButtonId { get; set; }

		public string ButtonText { get; set; }
	}

	/// <summary>コールバックに渡される通知内容。</summary>
	public class TaskDialogNotificationArgs
	{
		public TaskDialogNotification Notification { get; set; }

		public string Hyperlink { get; set; }
	}

	/// <summary>表示中のタスクダイアログ。</summary>
	public class ActiveTaskDialog : IWin32Window
	{
		public ActiveTaskDialog(IntPtr handle)
		{
			this.Handle = handle;
		}

		public IntPtr Handle { get; }
	}

	/// <summary>タスクダイアログの通知を受け取るコールバック。</summary>
	public delegate bool TaskDialogCallback(ActiveTaskDialog taskDialog, TaskDialogNotificationArgs args, object callbackData);

	/// <summary>タスクダイアログ。</summary>
	public class TaskDialog
	{
		/// <summary>このOSでタスクダイアログ (comctl32 v6) が使えるならtrue。ここでは使えない。</summary>
		public static bool IsAvailableOnThisOS
		{
			get { return false; }
		}

		public string WindowTitle { get; set; }

		public string MainInstruction { get; set; }

		public string Content { get; set; }

		public string Footer { get; set; }

		public TaskDialogIcon MainIcon { get; set; }

		public Icon CustomMainIcon { get; set; }

		public TaskDialogButton[] Buttons { get; set; }

		public int DefaultButton { get; set; }

		public bool EnableHyperlinks { get; set; }

		public string VerificationText { get; set; }

		public bool VerificationFlagChecked { get; set; }

		public TaskDialogCallback Callback { get; set; }

		public int Show(IWin32Window owner)
		{
			bool verificationFlagChecked;
			return this.Show(owner == null ? IntPtr.Zero : owner.Handle, out verificationFlagChecked);
		}

		public int Show(IWin32Window owner, out bool verificationFlagChecked)
		{
			return this.Show(owner == null ? IntPtr.Zero : owner.Handle, out verificationFlagChecked);
		}

		public int Show(IntPtr hwndOwner, out bool verificationFlagChecked)
		{
			verificationFlagChecked = this.VerificationFlagChecked;
			// TaskDialogIndirect (comctl32 v6) はここにはない。
			throw new EntryPointNotFoundException("TaskDialogIndirect is not available on this OS.");
		}
	}
}
