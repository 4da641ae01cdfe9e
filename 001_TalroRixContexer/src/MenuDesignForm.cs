/*
 * A modal dialog that edits two orderings of a project's sheets (Frame objects). The first is
 * which category each sheet belongs to and its position there; the second is which sheets appear
 * as tabs and in what order. On Load the frames dictionary maps each sheet title to its Frame.
 * Every handler then reads a title from a list box and resolves it through that dictionary, so
 * titles act as keys. Handlers change project.scripts, a Category's Frames, or a Frame's Group,
 * Index, SortOrder or IsActive, then redraw the tab from the model. Registering refuses to proceed
 * while any category has no sheets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using TalroRix.Contexer.Properties;

namespace TalroRix.Contexer
{
	internal partial class MenuDesignForm : ContexerDialog
	{
		/// <summary>
		/// The category the sub-menu handlers act on. It is set by selecting, adding or moving a
		/// category and cleared when that category is removed; the sub-menu handlers dereference it
		/// without a null check.
		/// </summary>
		Category selectedCategory;
		MainFormService mainFormService;

		/// <summary>
		/// Title-to-sheet lookup filled once on Load; every list box holds only titles, so each
		/// handler goes through this map to reach the Frame.
		/// </summary>
		Dictionary<string, Frame> frames = new Dictionary<string, Frame>();

		/// <summary>
		/// 生成者
		/// </summary>
		public MenuDesignForm(Contexer.Project sheet)
			: base(sheet)

		{
			InitializeComponent();

			// Fetched once here and used by RegisterButton_Click to rebuild the main form's layout
			// after the checks pass.
			mainFormService = sheet.DataHub.GetService<MainFormService>();
		}

		/// <summary>
		/// Rebuilds the category list, the unassigned-sheet list and the selected category's sheet
		/// list from the model, and restores the category selection by title.
		/// </summary>
		void RefreshMenuTab()
		{
			// メイン切替のイベントを抑止する(SubMenuListを書き換えてしまうため)
			escapeChange = true;

			// 以前に選んでいた物を保存
			string prevSelectedMain = null;
			// Captured before Items.Clear, because clearing the list drops the selection.
			if (MainMenuListBox.SelectedItem != null) { prevSelectedMain = (string)MainMenuListBox.SelectedItem; }

			MainMenuListBox.BeginUpdate();
			MainMenuListBox.Items.Clear();
			foreach (Category menu in project.scripts)
			{
				MainMenuListBox.Items.Add(menu.Name);
			}
			MainMenuListBox.EndUpdate();

			NotAssignedSheetListBox.BeginUpdate();
			NotAssignedSheetListBox.Items.Clear();
			foreach (Frame sheet in project.FrameList)
			{
				// Only valid sheets with no Group are offered for assignment, so a sheet can
				// belong to at most one category through this dialog.
				if (sheet.IsValid() && sheet.Group == null)
				{
					NotAssignedSheetListBox.Items.Add(sheet.Title);
				}
			}
			NotAssignedSheetListBox.EndUpdate();

			// サブメニュー追加ボタンの有効状態を、未割り当てシートの有無で決める
			bool enable = NotAssignedSheetListBox.Items.Count > 0;
			SubAddButton.Enabled = enable;

			// サブメニューの割当を初期化
			foreach (Category menu in project.scripts)
			{
				// Sorting by Index here makes SheetListBox below show each category's sheets in
				// stored Index order.
				menu.SortFramesByIndex();
			}


			// 以前に選んでいたものを選択
			MainMenuListBox.SelectedItem = prevSelectedMain;

			// サブメニューの割当を作成
			Category selectedMenu = project.FindScript(prevSelectedMain);
			SheetListBox.BeginUpdate();
			SheetListBox.Items.Clear();
			if (selectedMenu != null)
			{
				foreach (Frame sheet in selectedMenu.Frames)
				{
					SheetListBox.Items.Add(sheet.Title);
				}
			}
			SheetListBox.EndUpdate();

			escapeChange = false;
		}

		/// <summary>
		/// Left list: valid sheets whose IsActive is false. Right list: the order GetRankedFrames
		/// returns. Neither selection is restored after the rebuild.
		/// </summary>
		void RefreshSheetTab()
		{
			NonTabSheetListBox.BeginUpdate();
			NonTabSheetListBox.Items.Clear();
			SheetTabListBox.BeginUpdate();
			SheetTabListBox.Items.Clear();

			foreach (Frame sheet in project.FrameList)
			{
				if (sheet.IsValid() && !sheet.IsActive)
				{
					NonTabSheetListBox.Items.Add(sheet.Title);
				}
			}

			foreach (Frame sheet in project.GetRankedFrames())
			{
				SheetTabListBox.Items.Add(sheet.Title);
			}

			NonTabSheetListBox.EndUpdate();
			SheetTabListBox.EndUpdate();
		}

		/// <summary>
		/// Replaces the contents of the category's Frames list in place, then rebuilds SheetListBox
		/// from the same list and reselects the previously selected title. Renumbering runs last so
		/// Index follows the new order.
		/// </summary>
		void ApplySubMenuOrder(List<Frame> sheets)
		{
			// プロジェクトに登録されているメインメニューを差し替え
			selectedCategory.Frames.Clear();
			selectedCategory.Frames.AddRange(sheets);

			string selectedItem = (string)SheetListBox.SelectedItem;

			SheetListBox.BeginUpdate();
			SheetListBox.Items.Clear();
			foreach (Frame sheet in sheets)
			{
				SheetListBox.Items.Add(sheet.Title);
			}
			SheetListBox.EndUpdate();

			SheetListBox.SelectedItem = selectedItem;

			RenumberSubMenu();

		}

		/// <summary>
		/// Gives the sheets in the selected category Index values 0, 1, 2… in list order, then marks
		/// the project changed. This requires selectedCategory to be set.
		/// </summary>
		void RenumberSubMenu()
		{
			// 並びを割り当てた順に整理しなおす
			int i = 0;
			foreach (Frame sheet in selectedCategory.Frames)
			{
				// Example: sheets [X, Y, Z] get Index 0, 1, 2, so removing Y leaves X=0, Z=1 with
				// no gap.
				sheet.Index = i++;
			}

			project.MarkDirty();
		}

		/// <summary>
		/// 名前を入力して、トップレベルメニューを作成
		/// </summary>
		Category CreateCategory()
		{
			// Default text shown in the input box; ShowInput can replace it through the ref
			// parameter.
			string name = "カテゴリ";
			InputDialog inputName = new InputDialog("カテゴリ名の入力");
			// The validator runs on the entered text; ShowInput returns false on cancel and no
			// category is created.
			inputName.ValidateName += ValidateCategoryName;

			if (!inputName.ShowInput(ref name, this)) { return null; }

			Category menu = new Category(name);
			// Appended at the end of project.scripts, so a new category is listed last.
			project.scripts.Add(menu);

			return menu;
		}
		/// <summary>
		/// Returns true only for a non-empty name that passes Model.IsStringClean and matches no
		/// existing category; each rejection shows its own warning and returns false.
		/// </summary>
		bool ValidateCategoryName(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				Startup.ShowWarning((LocalizedMessage)"カテゴリ名を入力してください。", this);
			}
			else if (!Model.IsStringClean(text, false))
			{
				Startup.ShowWarning((LocalizedMessage)"カテゴリ名には指定できない名前です。", this);
			}
			else if (project.FindScript(text) != null)
			{
				Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」というカテゴリは、既に業務アプリで定義されています。", text), this);
			}
			else
			{
				return true;
			}
			return false;
		}

		void MenuDesignForm_Load(object sender, EventArgs e)
		{
			frames.Clear();
			foreach (Frame sheet in project.FrameList)
			{
				// The indexer overwrites, so if two sheets share a title the later one in
				// FrameList is the one every handler will find.
				frames[sheet.Title] = sheet;
			}
			// Called directly so whichever tab is selected at load gets filled.
			tabControl1_SelectedIndexChanged(tabControl1, EventArgs.Empty);
		}
		void AddMainButton_Click(object sender, EventArgs e)
		{
			Category menu = CreateCategory();
			if (menu == null) { return; }

			// Set before the refresh so the sub-menu handlers target the new category.
			selectedCategory = menu;
			RefreshMenuTab();
			// 一覧でも新しいカテゴリを選ぶ(RefreshMenuTab は前の選択に戻すため)
			MainMenuListBox.SelectedItem = menu.Name;
		}
		void RemoveMainButton_Click(object sender, EventArgs e)
		{
			if (MainMenuListBox.SelectedItem == null) { return; }
			string key = (string)MainMenuListBox.SelectedItem;

			Category menu = project.FindScript(key);
			if (menu != null)
			{
				// 念のため割当先を全検索して取り除く
				foreach (Frame frame in project.FrameList)
				{
					// Every sheet pointing at the removed category loses its Group, so the refresh
					// lists those sheets as unassigned again.
					if (frame.Group == menu) { frame.Group = null; }
				}

				project.RemoveScript(key);

				// Cleared so the sub-menu handlers don't keep acting on a category that is no
				// longer in the project.
				if (selectedCategory == menu) { selectedCategory = null; }
			}

			RefreshMenuTab();
		}
		void MainMenuListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (escapeChange) { return; }

			selectedCategory = project.FindScript((string)MainMenuListBox.SelectedItem);

			// When nothing is selected or the name isn't found, SheetListBox keeps whatever it
			// showed before.
			if (selectedCategory == null) { return; }

			selectedCategory.SortFramesByIndex();

			SheetListBox.BeginUpdate();
			SheetListBox.Items.Clear();
			foreach (Frame sheet in selectedCategory.Frames)
			{
				SheetListBox.Items.Add(sheet.Title);
			}
			SheetListBox.EndUpdate();

			bool enableAdd = SheetListBox.Items.Count > 0;
			SubAddButton.Enabled = enableAdd;
			RemoveSubButton.Enabled = enableAdd;
		}
		void UpMainButton_Click(object sender, EventArgs e)
		{
			if (MainMenuListBox.SelectedItem == null) { return; }

			// Move up. With [A, B, C, D] and C selected (index 2, destIndex 1): i=0 adds A; i=1
			// adds C then B; i=2 is skipped; i=3 adds D, giving [A, C, B, D]. At index 0,
			// destIndex is 0 too, and the order is unchanged.
			selectedCategory = project.FindScript((string)MainMenuListBox.SelectedItem);
			int index = MainMenuListBox.SelectedIndex;

			int destIndex = index - 1;
			if (destIndex < 0) { destIndex = 0; }

			// Snapshot first, because menus is the same list that is cleared and refilled below.
			Category[] old = project.scripts.ToArray();
			List<Category> menus = project.scripts;
			menus.Clear();

			for (int i = 0; i < old.Length; i++)
			{
				Category item = old[i];
				if (i == destIndex)
				{
					// 上げる
					menus.Add(selectedCategory);
				}
				if (i != index)
				{
					menus.Add(item);
				}
			}

			// RefreshMenuTab reselects by title, so the moved category stays selected at its new
			// position.
			RefreshMenuTab();
		}
		void DownMainButton_Click(object sender, EventArgs e)
		{
			if (MainMenuListBox.SelectedItem == null) { return; }

			selectedCategory = project.FindScript((string)MainMenuListBox.SelectedItem);
			int index = MainMenuListBox.SelectedIndex;

			// Move down. With [A, B, C, D] and B selected (index 1, destIndex 2): i=0 adds A; i=1
			// is skipped; i=2 adds C then B, giving [A, C, B, D]. On the last item destIndex is
			// clamped to index, so the item is skipped and re-added in place.
			int destIndex = index + 1;
			if (destIndex >= MainMenuListBox.Items.Count) { destIndex = MainMenuListBox.Items.Count - 1; }

			// 移動を適用
			Category[] old = project.scripts.ToArray();
			List<Category> menus = project.scripts;
			menus.Clear();

			for (int i = 0; i < old.Length; i++)
			{
				Category item = old[i];
				if (i != index)
				{
					menus.Add(item);
				}
				if (i == destIndex)
				{
					// 下げる
					menus.Add(selectedCategory);
				}
			}

			RefreshMenuTab();
		}
		/// <summary>
		/// Also reached by double-clicking the unassigned list. A category must be selected, and
		/// the sheet is added to Frames and linked through Group before the lists are rebuilt.
		/// </summary>
		void SubAddButton_Click(object sender, EventArgs e)
		{
			if (NotAssignedSheetListBox.SelectedItem == null) { return; }

			string selectedSheet = (string)NotAssignedSheetListBox.SelectedItem;

			if (MainMenuListBox.SelectedItem == null) { return; }

			Frame frame;
			if (!frames.TryGetValue(selectedSheet, out frame)) { return; }

			// Both links are set: the sheet joins the category's Frames, and Group below points
			// back at the category.
			selectedCategory.Frames.Add(frame);

			// 割当先を設定する
			string selectedMenu = (string)MainMenuListBox.SelectedItem;
			frame.Group = project.FindScript(selectedMenu);

			// Renumbering gives the new sheet the last Index; the refresh then drops it from the
			// unassigned list.
			RenumberSubMenu();
			RefreshMenuTab();
		}
		/// <summary>
		/// Unlinks the sheet from both sides: it is removed from Frames, and Group is cleared so the
		/// sheet shows up as unassigned again.
		/// </summary>
		void RemoveSubButton_Click(object sender, EventArgs e)
		{
			if (SheetListBox.SelectedItem == null) { return; }
			string selectedSheet = (string)SheetListBox.SelectedItem;

			Frame frame;
			if (!frames.TryGetValue(selectedSheet, out frame)) { return; }

			// The refresh afterwards shows the sheet in the unassigned list again.
			selectedCategory.Frames.Remove(frame);

			frame.Group = null;

			RenumberSubMenu();
			RefreshMenuTab();
		}
		void UpSubButton_Click(object sender, EventArgs e)
		{
			if (SheetListBox.SelectedItem == null) { return; }
			string selectedSheet = (string)SheetListBox.SelectedItem;

			Frame frame;
			if (!frames.TryGetValue(selectedSheet, out frame)) { return; }

			int index = SheetListBox.SelectedIndex;

			int destIndex = index - 1;
			if (destIndex < 0) { destIndex = 0; }

			// シートを移動を適用
			List<Frame> list = new List<Frame>();
			// The new order is built from the titles as displayed, so this relies on SheetListBox
			// mirroring selectedCategory.Frames; any title missing from the frames map is dropped.
			// The index arithmetic matches the category move-up.
			for (int i = 0; i < SheetListBox.Items.Count; i++)
			{
				string title = (string)SheetListBox.Items[i];

				if (i == destIndex)
				{
					// 上げる
					list.Add(frame);
				}

				Frame otherFrame;
				if (frames.TryGetValue(title, out otherFrame))
				{
					if (i != index)
					{
						list.Add(otherFrame);
					}
				}
			}

			ApplySubMenuOrder(list);
		}
		void DownSubButton_Click(object sender, EventArgs e)
		{
			if (SheetListBox.SelectedItem == null) { return; }
			string selectedSheet = (string)SheetListBox.SelectedItem;

			Frame frame;
			if (!frames.TryGetValue(selectedSheet, out frame)) { return; }

			int index = SheetListBox.SelectedIndex;

			int destIndex = index + 1;
			// Clamped like the category move-down, so the last sheet stays where it is.
			if (destIndex >= SheetListBox.Items.Count) { destIndex = SheetListBox.Items.Count - 1; }

			// 移動を適用
			List<Frame> list = new List<Frame>();
			for (int i = 0; i < SheetListBox.Items.Count; i++)
			{
				string title = (string)SheetListBox.Items[i];
				Frame otherFrame;
				if (frames.TryGetValue(title, out otherFrame))
				{
					if (i != index)
					{
						list.Add(otherFrame);
					}

					if (i == destIndex)
					{
						// 下げる
						list.Add(frame);
					}
				}
			}

			ApplySubMenuOrder(list);
		}
		/// <summary>
		/// Stores each sheet's position in the new list as SortOrder (0-based), then redraws and keeps
		/// the moved sheet selected.
		/// </summary>
		void ApplySheetTabOrder(string selected, List<Frame> sheets)
		{
			int i = 0;
			foreach (Frame sheet in sheets)
			{
				// Example: after a move the list [P, R, Q] gets SortOrder 0, 1, 2.
				sheet.SortOrder = i++;
			}

			SheetTabListBox.BeginUpdate();
			SheetTabListBox.Items.Clear();
			foreach (Frame sheet in sheets)
			{
				SheetTabListBox.Items.Add(sheet.Title);
			}
			SheetTabListBox.EndUpdate();

			// Reselecting by title keeps the moved sheet highlighted, so repeated clicks keep
			// moving it.
			SheetTabListBox.SelectedItem = selected;
		}


		void RegisterButton_Click(object sender, EventArgs e)
		{
			// この画面も閉じるタイミングでメインとサブの割当の検査を実施する
			project.DataHub.GetService<MainFormService>().RebuildLayout();

			// メインメニューにサブメニューの割当がゼロのものは許可しない
			foreach (Category menu in project.scripts)
			{
				// Checks categories in list order and stops at the first empty one, naming only
				// that category in the warning.
				if (menu.Frames.Count == 0)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("トップメニュー({0})にシートを割り当ててください。", menu.Name));
					// Setting DialogResult to None keeps the modal dialog open so the empty
					// category can be filled.
					DialogResult = DialogResult.None;
					return;
				}
			}

			// メニュー以下はシートデザイン直結なので画面再構築してから閉じる
			mainFormService.mainForm.RebuildLayout();
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape closes the dialog directly, without the assignment checks in
			// RegisterButton_Click.
			if (keyData == Keys.Escape)
			{
				Close();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		void MenuDesignForm_HelpButtonClicked(object sender, CancelEventArgs e)
		{
			Startup.OpenManualPage("MenuDesignForm");
			// Cancelling the event suppresses the default help-cursor behaviour after the manual
			// page is opened.
			e.Cancel = true;
		}

		void NotAssignedSheetListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool enable = NotAssignedSheetListBox.SelectedIndex != -1;
			SubAddButton.Enabled = enable;
		}

		void SheetListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool enable = SheetListBox.SelectedIndex != -1;
			RemoveSubButton.Enabled = enable;
		}

		internal void OpenDialog()
		{
			// Opening on the sheet-tab page; the explicit refresh fills its lists before the
			// dialog is shown.
			this.tabControl1.SelectedTab = sheetTabTabPage;
			RefreshSheetTab();

			ShowDialog();
		}

		void TabAddButton_Click(object sender, EventArgs e)
		{
			if (NonTabSheetListBox.SelectedItem == null) { return; }
			string selecteditem = (string)NonTabSheetListBox.SelectedItem;

			SetSheetTabVisible(selecteditem, true);
		}

		void TabRemoveButton_Click(object sender, EventArgs e)
		{
			if (SheetTabListBox.SelectedItem == null) { return; }
			string selecteditem = (string)SheetTabListBox.SelectedItem;

			SetSheetTabVisible(selecteditem, false);
		}

		/// <summary>
		/// Before rebuilding, writes each entry's current SheetTabListBox position into SortOrder so the
		/// shown order carries over to the refreshed list.
		/// </summary>
		void SetSheetTabVisible(string selecteditem, bool visible)
		{
			Frame frame;
			if (!frames.TryGetValue(selecteditem, out frame)) { return; }

			// frameの表示非表示オプションを書き換え
			frame.IsActive = visible;

			ListBox.ObjectCollection items = SheetTabListBox.Items;
			for (int i = 0; i < items.Count; i++)
			{
				string item = (string)items[i];

				// 現在のシートタブへの並び順で書き換え
				Frame currentItemFrame;
				if (frames.TryGetValue(item, out currentItemFrame))
				{
					// Example: with tabs [S, T, U], S gets 0, T gets 1 and U gets 2 before the
					// rebuild.
					currentItemFrame.SortOrder = i;
				}
			}

			RefreshSheetTab();
		}

		void TabUpButton_Click(object sender, EventArgs e)
		{
			if (SheetTabListBox.SelectedItem == null) { return; }
			string selectedSheet = (string)SheetTabListBox.SelectedItem;

			Frame frame;
			if (!frames.TryGetValue(selectedSheet, out frame)) { return; }

			int index = SheetTabListBox.SelectedIndex;

			int destIndex = index - 1;
			// Same ordering logic as the category move-up, applied to the displayed tab titles;
			// the first tab stays first.
			if (destIndex < 0) { destIndex = 0; }

			// シートを移動を適用
			ListBox.ObjectCollection items = SheetTabListBox.Items;

			List<Frame> list = new List<Frame>();

			for (int i = 0; i < items.Count; i++)
			{
				string title = (string)items[i];

				if (i == destIndex)
				{
					// 上げる
					list.Add(frame);
				}

				Frame otherFrame;
				if (frames.TryGetValue(title, out otherFrame))
				{
					if (i != index)
					{
						list.Add(otherFrame);
					}
				}
			}

			ApplySheetTabOrder(selectedSheet, list);
		}

		void TabDownButton_Click(object sender, EventArgs e)
		{
			if (SheetTabListBox.SelectedItem == null) { return; }
			string selectedSheet = (string)SheetTabListBox.SelectedItem;

			Frame frame;
			if (!frames.TryGetValue(selectedSheet, out frame)) { return; }

			int index = SheetTabListBox.SelectedIndex;

			int destIndex = index + 1;

			// シートを移動を適用
			ListBox.ObjectCollection items = SheetTabListBox.Items;

			// The last tab is clamped to its own index, so it is skipped and re-added in place.
			if (destIndex >= items.Count) { destIndex = items.Count - 1; }

			List<Frame> list = new List<Frame>();
			for (int i = 0; i < items.Count; i++)
			{
				string title = (string)items[i];
				Frame otherFrame;
				if (frames.TryGetValue(title, out otherFrame))
				{
					if (i != index)
					{
						list.Add(otherFrame);
					}

					if (i == destIndex)
					{
						// 下げる
						list.Add(frame);
					}
				}
			}

			ApplySheetTabOrder(selectedSheet, list);
		}

		void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only the tab page becoming visible is rebuilt from the model.
			if (tabControl1.SelectedTab == menuTabPage)
			{
				RefreshMenuTab();
			}
			else if (tabControl1.SelectedTab == sheetTabTabPage)
			{
				RefreshSheetTab();
			}
		}
	}
}
