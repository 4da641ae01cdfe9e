/*
 * Gives other code one narrow entry point to the main form. Nearly every member forwards to the
 * single MainForm captured at construction, and a few add null checks or branching. ExecuteCommand
 * switches on a command's function type and sends sheet, navigation, assist-form and panel
 * commands to RunTarget, which then dispatches on the target's runtime type. RunOnUiThread passes
 * its refresh through the form's UI invoke. ApplyCommandPlacement resets project flags and orders
 * the buttons before it shows the target sheet and rearranges the table view.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;

using TalroRix.Contexer;


namespace TalroRix.Contexer
{
	/// <summary>
	/// メインフォームの機能を呼び出すサービス
	/// </summary>
	internal class MainFormService : EmptyService
	{
		/// <summary>
		/// Every member reads or calls through this form. It is assigned once in the constructor
		/// and is never null-checked.
		/// </summary>
		internal readonly MainForm mainForm;

		public MainFormService(MainForm form)
		{
			mainForm = form;
		}

		internal bool IsDesignable
		{
			get { return mainForm.Designable; }
		}
		internal FrameEditor Sheet
		{
			get { return mainForm.CurrentSession2; }
		}
		internal bool IsBusy
		{
			get { return mainForm.IsBusy; }
		}

		internal void ResetLayout()
		{
			mainForm.ResetLayout();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="wating"></param>
		internal void SetWaiting(bool wating)
		{
			mainForm.SetWating(wating);
		}

		internal void RefreshSheet()
		{
			// With no current editor the refresh is skipped instead of throwing.
			if (null == mainForm.CurrentSession2)
			{
				return;
			}
			mainForm.CurrentSession2.Refresh();
		}

		internal void ApplyAll()
		{
			if (null == mainForm.CurrentSession2)
			{
				return;
			}

			// Calls EndCurrentEdit on each panel of the current editor; nothing happens when no
			// editor is current.
			foreach (AddinView view in mainForm.CurrentSession2.Panels)
			{
				view.EndCurrentEdit();
			}
		}

		internal void RebuildLayout()
		{
			mainForm.RebuildLayout();
		}

		internal void ShowFrame(Frame frame)
		{
			mainForm.ShowFrame(frame);
		}

		internal FrameEditor GetSheetFor(Frame frame)
		{
			return mainForm.GetSheetEntry(frame);
		}

		internal bool TryOpenContext(Context context)
		{
			return mainForm.TryOpenContext(context);
		}

		internal void RunOnUiThread(Context context)
		{
			// The lambda runs through the form's UI invoke, so the cached view and its active
			// editor are read when it executes, not when this method is called; if either is null,
			// no refresh happens.
			mainForm.InvokeOnUi(new MethodInvoker(() =>
			{
				AddinView view = context.GetCachedSource();
				if (view != null && view.ActiveEditor != null)
				{
					view.ActiveEditor.Refresh();
				}
			}));
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="header"></param>
		/// <param name="declaration"></param>
		internal void ReportProgress(string header, IContexerDeclaration declaration)
		{
			mainForm.Progress(header, declaration);
		}

		internal void ClearProgress()
		{
			mainForm.ProgressClear();
		}

		internal void SelectContext(Context context)
		{
			mainForm.SelectContext(context);
		}

		internal void ActivateFrame(Frame frame)
		{
			mainForm.ActivateFrame(frame);
		}

		internal void RefreshFrames()
		{
			mainForm.RearrangeTableView();
		}

		internal void ResetSheets()
		{
			mainForm.ResetSheets();
		}

		internal void ShowProperty(Context.Property property)
		{
			mainForm.ShowProperty(property);
		}

		internal void ClearSelection()
		{
			mainForm.RefreshContextState();
		}

		internal void ShowColumns()
		{
			mainForm.ShowColumns();
		}

		internal void HideColumns()
		{
			mainForm.HideColumns();
		}

		internal void ApplyFilter(ContextLayout.LayoutItem item)
		{
			mainForm.ApplyFilter(item);
		}

		internal void OpenFrame(Frame frame)
		{
			mainForm.ShowWindow(frame, true);
		}

		/// <summary>
		/// 対応した機能を呼び出す
		/// </summary>
		/// <param name="cmd"></param>
		internal bool ExecuteCommand(UserCommand cmd)
		{
			// The result is false only when the command cannot proceed: the app file is missing,
			// the current project refuses to close, or the RunTarget or CallProject result is
			// false.
			switch (cmd.FuncType)
			{
				case UserCommand.FuncButtonType.Sheet:
				case UserCommand.FuncButtonType.Navigation:
				case UserCommand.FuncButtonType.AssistForm:
				case UserCommand.FuncButtonType.Panel:
					return RunTarget(cmd.FuncTarget);
				case UserCommand.FuncButtonType.LoadApp:
					// The app file is looked up by the target's Id. A null result shows error
					// CTL58-1E and returns before the open project is touched.
					ContextFile file = ContextFile.OpenById(cmd.FuncTarget.Id);
					if (file == null)
					{
						Startup.ShowError((LocalizedMessage)"CTL58-1E", "業務アプリが見つかりません。\nファイルが移動されたか削除された可能性があります。");
						return false;
					}
					// Asked only after the file is found, so a missing file never triggers the
					// close-or-save check.
					if (!mainForm.CanCloseSaveProject())
					{
						return false;
					}
					return mainForm.CallProject(file);
				case UserCommand.FuncButtonType.HomeMenu:
					// HomeMenu only asks whether the current project may be closed, and that
					// answer becomes the result.
					return mainForm.CanCloseSaveProject();
				case UserCommand.FuncButtonType.ExitApp:
					mainForm.Close();
					return true;
				case UserCommand.FuncButtonType.CloseDialog:
					// A target that is not a Context, or that has no cached view, is ignored but
					// still reported as handled.
					Context closingContext = cmd.FuncTarget as Context;
					if (null != closingContext)
					{
						AddinView closingView = closingContext.GetCachedSource();
						if (closingView != null)
						{
							closingView.CloseModalDialog(false);
						}
					}
					return true;
				default:
					return true;
			}
		}
		/// <summary>
		/// Only Context targets can return false, through TryOpenContext. Frame, Navigation and
		/// AssistRelation targets, and any other type, return true even if nothing was done. Frames
		/// are shown with a false second argument, unlike OpenFrame, which passes true.
		/// </summary>
		internal bool RunTarget(IContexerDeclaration dec)
		{
			if (dec is Context)
			{
				return TryOpenContext(dec as Context);
			}
			if (dec is Frame)
			{
				mainForm.ShowWindow(dec as Frame, false);
			}
			else if (dec is Navigation)
			{
				mainForm.CallNavigation(dec as Navigation);
			}
			else if (dec is Context.AssistRelation)
			{
				Context.AssistRelation relation = dec as Context.AssistRelation;
				AddinView win = relation.HomeContext.GetCachedSource();
				if (win != null)
				{
					win.EditAssistRelation(relation);
				}
			}
			return true;
		}
		/// <summary>
		/// コマンドボタンの配置を反映し、対象のフレームを開く。
		/// </summary>
		/// <param name="project"></param>
		/// <param name="cmd"></param>
		internal void ApplyCommandPlacement(Project project, UserCommand cmd)
		{
			// Flags are reset first. For table or all-sheet buttons, a SortOrder of -1 becomes the
			// current count of project.userCommands (with 5 commands it becomes 5) before
			// AssignButtonOrder runs.
			project.ResetContextFlags();
			if (cmd.PlaceType == UserCommand.CommandButtonPlaceType.Table || cmd.PlaceType == UserCommand.CommandButtonPlaceType.AllSheet)
			{
				if (cmd.SortOrder == -1)
				{
					cmd.SortOrder = project.userCommands.Count;
				}
				project.AssignButtonOrder();
				mainForm.RearrangeTableViewField();
			}
			project.MarkDirty();

			if (cmd != null)
			{
				ShowFrame(cmd.TargetSheet);
			}
			mainForm.RearrangeTableView();
		}
	}
}
