/*
 * Dialog listing a project's navigations and editing one at a time. The grid holds a row for every
 * sheet: the navigation's steps first, checked and in step order, then every other sheet
 * unchecked. Changing the selection writes the grid back into the navigation being left and then
 * loads the new one. OK writes the shown navigation and marks the project dirty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ナビゲーションの名前・形式と、ナビゲーションに並べるシートを編集するダイアログです。
	/// </summary>
	internal class NavigationEditor : Form
	{
		private readonly Project project;
		/// <summary>
		/// The navigation whose values are in the controls; null when none is loaded.
		/// </summary>
		private Navigation current;

		private ListBox navigationListBox;
		private Label nameLabel;
		private TextBox nameTextBox;
		private CheckBox styleCheckBox;
		private TableGrid itemTableGrid;
		private Button okButton;
		private Button cancelButton;

		private TableGrid.GridColumn useColumn;
		private TableGrid.GridColumn sheetColumn;
		private TableGrid.GridColumn nameColumn;
		private TableGrid.GridColumn iconColumn;
		private TableGrid.GridColumn descriptionColumn;

		internal NavigationEditor(Project project)
		{
			this.project = project;
			InitializeComponent();
			useColumn = itemTableGrid.AddColumn("use", "表示", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 40, true, false);
			sheetColumn = itemTableGrid.AddColumn("sheet", "シート", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 140, false);
			nameColumn = itemTableGrid.AddColumn("name", "表示名", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 140, true);
			iconColumn = itemTableGrid.AddColumn("icon", "アイコン", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 100, true);
			descriptionColumn = itemTableGrid.AddColumn("description", "説明", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 200, true);
			// Runs after every column is added so all widths are scaled for the current DPI.
			itemTableGrid.ScaleColumns(CurrentAutoScaleDimensions);
			foreach (Navigation navigation in project.navigations)
			{
				navigationListBox.Items.Add(navigation);
			}
			// Setting SelectedIndex fires SelectedIndexChanged, which loads the first navigation
			// because current is still null. With no navigations, the inputs are disabled by
			// loading null directly.
			if (navigationListBox.Items.Count > 0)
				navigationListBox.SelectedIndex = 0;
			else
				LoadNavigation(null);
		}

		/// <summary>
		/// 指定したナビゲーションを編集する。OKで閉じたらプロジェクトを変更ありにする。
		/// </summary>
		internal static void Edit(Navigation navigation, MainForm mainForm)
		{
			if (navigation == null)
				return;
			using (NavigationEditor editor = new NavigationEditor(navigation.Project))
			{
				// This selection goes through the same handler, so the navigation loaded in the
				// constructor is stored back before this one is loaded.
				editor.navigationListBox.SelectedItem = navigation;
				editor.ShowDialog(mainForm);
			}
		}

		private void NavigationListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			Navigation selected = navigationListBox.SelectedItem as Navigation;
			// Reselecting the shown navigation does nothing, so the grid is not rebuilt over edits
			// in progress.
			if (selected == current)
				return;
			// Storing must come first: LoadNavigation replaces current and clears the grid, so the
			// other order loses the edits.
			StoreNavigation();
			LoadNavigation(selected);
		}

		/// <summary>
		/// ナビゲーションの内容を画面に出す。使っているシートを並び順に、残りのシートをその後に並べる。
		/// </summary>
		private void LoadNavigation(Navigation navigation)
		{
			current = navigation;
			bool enabled = navigation != null;
			nameTextBox.Enabled = enabled;
			styleCheckBox.Enabled = enabled;
			itemTableGrid.Enabled = enabled;
			nameTextBox.Text = enabled ? navigation.Name : "";
			styleCheckBox.Checked = enabled && navigation.Style;
			itemTableGrid.ClearRows();
			if (!enabled)
			{
				itemTableGrid.RefreshView();
				return;
			}
			foreach (Navigation.Item item in navigation.ItemList)
			{
				AddFrameRow(item.Frame, item, true);
			}
			// Example: steps [B, A] and project sheets A, B, C give the rows B checked, A checked,
			// C unchecked.
			foreach (Frame frame in project.FrameList)
			{
				if (navigation.ItemFor(frame) == null)
					AddFrameRow(frame, null, false);
			}
			itemTableGrid.RefreshView();
		}

		private void AddFrameRow(Frame frame, Navigation.Item item, bool used)
		{
			TableGrid.GridRow row = itemTableGrid.AppendRow();
			row.Tag = frame;
			row[useColumn] = used;
			row[sheetColumn] = frame.Title;
			// Without a step, the display name defaults to the sheet title.
			row[nameColumn] = item != null ? item.Name : frame.Title;
			row[iconColumn] = item != null ? item.Icon : null;
			row[descriptionColumn] = item != null ? item.Description : null;
		}

		/// <summary>
		/// 画面の内容を編集中のナビゲーションに書き戻す（表示にチェックのある行を表の順に並べる）
		/// </summary>
		private void StoreNavigation()
		{
			if (current == null)
				return;
			// Commits a cell edit in progress so its value is read below.
			itemTableGrid.EndEdit();
			current.Name = nameTextBox.Text;
			current.Style = styleCheckBox.Checked;
			// Rebuilds the steps from the checked rows in the grid's current order. The grid
			// allows reordering, so dragging rows changes the step order.
			current.ItemList.Clear();
			foreach (TableGrid.GridRow row in itemTableGrid.RowItems)
			{
				Frame frame = row.Tag as Frame;
				if (frame == null || !row.GetBoolean(useColumn))
					continue;
				Navigation.Item item = new Navigation.Item(frame, row.GetString(nameColumn));
				item.Icon = row.GetString(iconColumn);
				item.Description = row.GetString(descriptionColumn);
				current.ItemList.Add(item);
			}
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			StoreNavigation();
			// The project is marked dirty on every OK, even when nothing was changed.
			project.MarkDirty();
			DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			this.navigationListBox = new System.Windows.Forms.ListBox();
			this.nameLabel = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.styleCheckBox = new System.Windows.Forms.CheckBox();
			this.itemTableGrid = new TableGrid();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// navigationListBox
			//
			this.navigationListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.navigationListBox.IntegralHeight = false;
			this.navigationListBox.Location = new System.Drawing.Point(12, 12);
			this.navigationListBox.Name = "navigationListBox";
			this.navigationListBox.Size = new System.Drawing.Size(150, 360);
			this.navigationListBox.TabIndex = 0;
			this.navigationListBox.SelectedIndexChanged += new System.EventHandler(this.NavigationListBox_SelectedIndexChanged);
			//
			// nameLabel
			//
			this.nameLabel.AutoSize = true;
			this.nameLabel.Location = new System.Drawing.Point(174, 15);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.TabIndex = 1;
			this.nameLabel.Text = "名前(&N)";
			//
			// nameTextBox
			//
			this.nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.nameTextBox.Location = new System.Drawing.Point(240, 12);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(272, 19);
			this.nameTextBox.TabIndex = 2;
			//
			// styleCheckBox
			//
			this.styleCheckBox.AutoSize = true;
			this.styleCheckBox.Location = new System.Drawing.Point(240, 40);
			this.styleCheckBox.Name = "styleCheckBox";
			this.styleCheckBox.TabIndex = 3;
			this.styleCheckBox.Text = "ナビゲーションシートとして表示する(&S)";
			this.styleCheckBox.UseVisualStyleBackColor = true;
			//
			// itemTableGrid
			//
			this.itemTableGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.itemTableGrid.BackColor = System.Drawing.Color.LightGray;
			this.itemTableGrid.FullRowSelect = true;
			this.itemTableGrid.ColumnHeaderVisible = true;
			this.itemTableGrid.ShowGridLines = true;
			this.itemTableGrid.ReorderEnabled = true;
			this.itemTableGrid.Location = new System.Drawing.Point(174, 66);
			this.itemTableGrid.Name = "itemTableGrid";
			this.itemTableGrid.Size = new System.Drawing.Size(338, 306);
			this.itemTableGrid.TabIndex = 4;
			this.itemTableGrid.TabStop = false;
			//
			// okButton
			//
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.Location = new System.Drawing.Point(356, 384);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 5;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			//
			// cancelButton
			//
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(437, 384);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 6;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			//
			// NavigationEditor
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(524, 419);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.itemTableGrid);
			this.Controls.Add(this.styleCheckBox);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.navigationListBox);
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.Name = "NavigationEditor";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ナビゲーションの編集";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
