/*
 * Builds three dialogs in code: a read-only view of a user command's trigger and action lines, a
 * flow that adds a button command, and a reorder dialog for a sheet's button commands. The add
 * flow registers the command in the project before showing the settings editor, and removes it
 * again if the editor is cancelled. The reorder dialog moves entries in a local list and in the
 * list box together, and assigns SortOrder only after OK. CreateDialog, CreateButton and
 * CreateButtonPanel provide the shared form, buttons and bottom strip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コマンドの定義の表示・追加・ボタン順の変更のダイアログです。
	/// </summary>
	internal static class CommandDialogs
	{
		/// <summary>
		/// コマンドの定義(起動のタイミングと動作の一覧)を表示します。
		/// </summary>
		/// <param name="command">表示するコマンド</param>
		/// <param name="owner">親ウィンドウ(null ならアクティブなウィンドウ)</param>
		internal static void ShowCommandDefinition(UserCommand command, IWin32Window owner)
		{
			if (command == null)
			{
				return;
			}
			// The using block disposes the form and the controls added to it after the modal
			// dialog closes.
			using (Form dialog = CreateDialog("コマンド定義 [" + command.Id + "]", new Size(640, 360)))
			{
				Label triggerLabel = new Label();
				triggerLabel.Dock = DockStyle.Top;
				triggerLabel.Height = 24;
				triggerLabel.TextAlign = ContentAlignment.MiddleLeft;
				triggerLabel.Text = "起動のタイミング: " + command.TriggerDisplayName
					+ (string.IsNullOrEmpty(command.Description) ? "" : "    " + command.Description);

				ListView actionListView = new ListView();
				actionListView.Dock = DockStyle.Fill;
				actionListView.View = View.Details;
				actionListView.FullRowSelect = true;
				actionListView.GridLines = true;
				actionListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
				actionListView.Columns.Add("行", 40);
				actionListView.Columns.Add("動作", 140);
				actionListView.Columns.Add("対象", 120);
				actionListView.Columns.Add("パラメータ", 200);
				actionListView.Columns.Add("コメント", 120);
				foreach (UserAction action in command.ActionList)
				{
					ListViewItem item = new ListViewItem(action.LineNo.ToString());
					item.SubItems.Add(action.Info != null ? action.Info.DisplayName : action.GetType().Name);
					item.SubItems.Add(action.Modifier);
					item.SubItems.Add(string.Join(", ", action.ParameterList));
					item.SubItems.Add(action.Comment);
					// 実行しない動作は灰色で示す
					if (action.Skip)
					{
						item.ForeColor = SystemColors.GrayText;
					}
					actionListView.Items.Add(item);
				}

				Button closeButton = CreateButton("閉じる", DialogResult.Cancel);
				FlowLayoutPanel buttonPanel = CreateButtonPanel(closeButton);
				dialog.CancelButton = closeButton;
				// Docking lays controls out starting from the last one added, so the Fill list,
				// added first, gets the space left between the Top label and the Bottom button
				// strip.
				dialog.Controls.Add(actionListView);
				dialog.Controls.Add(triggerLabel);
				dialog.Controls.Add(buttonPanel);
				dialog.ShowDialog(owner);
			}
		}

		/// <summary>
		/// 名前を入力させて、選択中のシートとコンテキストにボタンで起動するコマンドを追加します。
		/// </summary>
		/// <param name="mainForm">メインフォーム</param>
		/// <returns>追加したとき true、キャンセルで false。</returns>
		internal static bool ShowAddCommand(MainForm mainForm)
		{
			Project project = mainForm.Project;
			// The proposed name can be edited in the input dialog; cancelling or entering an empty
			// name adds nothing.
			string id = project.MakeUniqueCommandId("コマンド1");
			InputDialog dialog = new InputDialog("コマンド名の入力");
			if (!dialog.ShowInput(ref id, mainForm) || string.IsNullOrEmpty(id))
			{
				return false;
			}
			string buttonText = id;
			// The command exists in the project while the editor is open, so the editor works on
			// the real object.
			UserCommand command = project.CreateUniqueCommand(id);
			command.Trigger = UserCommand.TriggerType.Button;
			command.TargetSheet = project.SelectedFrame;
			command.TargetContext = project.SelectedContext;
			command.ButtonWidth = project.Scale(80);
			command.ButtonText = buttonText;
			command.PlaceType = UserCommand.CommandButtonPlaceType.Panel;
			// ボタンの設定をキャンセルしたら追加も取りやめる
			using (CommandEditorForm editor = new CommandEditorForm(command))
			{
				if (editor.ShowDialog(mainForm) != DialogResult.OK)
				{
					project.RemoveCommand(command);
					return false;
				}
			}
			// Reached only after OK in the editor.
			project.ResetContextFlags();
			mainForm.MarkModified();
			return true;
		}

		/// <summary>
		/// シートのコマンドボタンの並び順を変更します。
		/// </summary>
		/// <param name="frame">対象のシート</param>
		/// <returns>並び順を変更したとき true、キャンセルで false。</returns>
		internal static bool ShowCommandDeclearDialogByDescripteOrder(Frame frame)
		{
			if (frame == null)
			{
				return false;
			}
			// A sheet with no button commands returns false without showing a dialog.
			List<UserCommand> commands = frame.Project.GetButtonCommands(frame);
			if (commands.Count == 0)
			{
				return false;
			}
			using (Form dialog = CreateDialog("ボタン順の変更", new Size(320, 300)))
			{
				ListBox commandListBox = new ListBox();
				commandListBox.Dock = DockStyle.Fill;
				commandListBox.IntegralHeight = false;
				foreach (UserCommand command in commands)
				{
					commandListBox.Items.Add(command.DisplayText);
				}
				// The first entry starts selected, so the up and down buttons have a target
				// immediately.
				commandListBox.SelectedIndex = 0;

				Button upButton = CreateButton("上へ", DialogResult.None);
				Button downButton = CreateButton("下へ", DialogResult.None);
				// The handlers reorder the local commands list directly; on cancel, the method
				// returns before any SortOrder is written, so the new order is discarded.
				upButton.Click += (sender, e) => MoveCommand(commandListBox, commands, -1);
				downButton.Click += (sender, e) => MoveCommand(commandListBox, commands, 1);
				Button okButton = CreateButton("OK", DialogResult.OK);
				Button cancelButton = CreateButton("キャンセル", DialogResult.Cancel);
				dialog.AcceptButton = okButton;
				dialog.CancelButton = cancelButton;
				dialog.Controls.Add(commandListBox);
				// With right-to-left flow, the first button passed sits at the right edge: Cancel,
				// then OK, Down, Up.
				dialog.Controls.Add(CreateButtonPanel(cancelButton, okButton, downButton, upButton));
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}
			}
			// 今の並び順の値を並べ替えた順に配り直す。値が揃っていなければ 0 から振る
			List<int> orders = new List<int>();
			// Reuses the existing SortOrder values in the new order, which keeps their spacing
			// relative to the other commands.
			foreach (UserCommand command in commands)
			{
				// A negative value or a duplicate means the values cannot be reused, and the
				// commands are numbered from 0 instead; for example, 3, 3, 7 become 0, 1, 2.
				if (command.SortOrder < 0 || orders.Contains(command.SortOrder))
				{
					orders = null;
					break;
				}
				orders.Add(command.SortOrder);
			}
			if (orders != null)
			{
				orders.Sort();
			}
			for (int i = 0; i < commands.Count; i++)
			{
				// Example: A=2, B=5, C=9 reordered to C, A, B collects {9, 2, 5}, sorts it to {2,
				// 5, 9}, and gives C=2, A=5, B=9.
				commands[i].SortOrder = orders != null ? orders[i] : i;
			}
			frame.Project.MarkDirty();
			return true;
		}

		/// <summary>
		/// 選択中のコマンドを一覧の中で offset だけ移動します。
		/// </summary>
		private static void MoveCommand(ListBox commandListBox, List<UserCommand> commands, int offset)
		{
			int index = commandListBox.SelectedIndex;
			int target = index + offset;
			// Does nothing with no selection or when moving past either end; for example, Up on
			// index 0 gives a target of -1.
			if (index < 0 || target < 0 || target >= commands.Count)
			{
				return;
			}
			UserCommand command = commands[index];
			// Removing and then inserting at the target index moves the entry one step, because
			// the offset is always ±1.
			commands.RemoveAt(index);
			commands.Insert(target, command);
			object item = commandListBox.Items[index];
			commandListBox.Items.RemoveAt(index);
			commandListBox.Items.Insert(target, item);
			// Selection follows the moved entry, so repeated presses keep moving the same command.
			commandListBox.SelectedIndex = target;
		}

		private static Form CreateDialog(string caption, Size clientSize)
		{
			Form dialog = new Form();
			dialog.Text = caption;
			dialog.AutoScaleDimensions = new SizeF(96F, 96F);
			dialog.AutoScaleMode = AutoScaleMode.Dpi;
			dialog.ClientSize = clientSize;
			dialog.MinimizeBox = false;
			dialog.ShowIcon = false;
			dialog.ShowInTaskbar = false;
			// CenterParent centres the dialog over the owner window passed to ShowDialog.
			dialog.StartPosition = FormStartPosition.CenterParent;
			return dialog;
		}

		private static Button CreateButton(string text, DialogResult result)
		{
			Button button = new Button();
			button.DialogResult = result;
			button.Size = new Size(75, 23);
			button.Text = text;
			button.UseVisualStyleBackColor = true;
			return button;
		}

		/// <summary>
		/// ダイアログの下に右から順にボタンを並べる帯を作ります。
		/// </summary>
		private static FlowLayoutPanel CreateButtonPanel(params Button[] buttons)
		{
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.Dock = DockStyle.Bottom;
			// The first button given ends up at the right edge of the strip.
			panel.FlowDirection = FlowDirection.RightToLeft;
			panel.Height = 35;
			panel.Padding = new Padding(6);
			panel.Controls.AddRange(buttons);
			return panel;
		}
	}
}
