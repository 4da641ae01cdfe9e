/*
 * Edits the project's connection definitions in a dialog whose mode is fixed when it is built:
 * relational mode handles DataBase entries and cloud mode handles CloudDbDataSource entries. The
 * left tree lists the project's sources for that mode, and each node carries its DataSource in
 * Tag. Picking a node sets selectDataSource, and ChangeOutput copies that source into the visible
 * tab page; RegisterValue writes the controls back through UpdateRdbDataSource or
 * StoreCloudDbSetting. The isTouched flag is cleared after each load or save and checked by
 * CouldProcess, which asks to save before the selection changes, a new connection is added or the
 * dialog closes. The escapeChange flag keeps the engine-change handler from altering the source
 * while controls are being filled, and the static lastSelectedSource carries the selection from
 * one dialog instance to the next.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using Microsoft.Win32;

using System.Data.Common;

namespace TalroRix.Contexer {
	/// <summary>
	/// データベース接続の設定画面
	/// </summary>
	class DbSettingForm : ContexerDialog, IImportEnumerator {

		#region コンストラクタ

		/// <summary>
		/// dataType picks the mode for the dialog's lifetime; IsRdb compares it on every call, so
		/// the tab page, title and button set chosen here stay consistent with the list shown in
		/// the tree.
		/// </summary>
		internal DbSettingForm(Project project, Context.ConnectionClass.InputType dataType)
			: base(project) {

			// The project's DataHub supplies the progress service and the entity and definition
			// persistence objects used by the handlers below.
			this.dataManager = project.DataHub;
			this.engineListType = dataType;

			this.InitializeComponent();

			// In relational mode the engine list holds RdbEngineInfo objects, not strings;
			// TestRdb, UpdateRdbDataSource and the engine-change handler cast SelectedItem back to
			// that type to read EngineId.
			if(this.IsRdb) {

				this.EngineComboBox.BeginUpdate();
				this.EngineComboBox.Items.Clear();
				foreach(DataBaseEngine.RdbEngineInfo engine in DataBaseEngine.RegisteredEngines) {
					EngineComboBox.Items.Add(engine);
				}

				this.EngineComboBox.EndUpdate();

				this.OpenAdminPageButton.Visible = false;

				// The designer adds both pages, so they are removed and only the page for this
				// mode is added back; the other page's controls are never shown.
				this.tabControl1.TabPages.Clear();
				this.tabControl1.TabPages.Add(this.RdbTabPage);

				// typeLabel is the base window title; ApplyWindow appends the selected connection
				// Id in brackets after it.
				this.typeLabel = "データベース接続";

			} else {
				this.OdbcButton.Visible = false;

				this.tabControl1.TabPages.Clear();
				this.tabControl1.TabPages.Add(this.CloudDbTabPage);

				this.typeLabel = "クラウドデータベース接続";
			}

			this.Text = typeLabel;
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// リレーショナルデータベース設定の場合 true
		/// </summary>
		internal bool IsRdb {
			// Only InputType.RDB counts as relational; every other value selects cloud behaviour
			// in each branch of this class.
			get { return (this.engineListType == Context.ConnectionClass.InputType.RDB); }
		}

		#endregion

		#region メソッド


		/// <summary>
		/// ウィンドウの内容を接続定義へ反映させる
		/// </summary>
		bool RegisterValue() {
			// With nothing selected there is nothing to write, and true lets RegisterButton_Click
			// go on to close the dialog.
			if(this.selectDataSource == null) {
				return true;
			}

			// StoreCloudDbSetting always returns true, so only the relational path can stop a
			// register by returning false.
			return this.IsRdb ? UpdateRdbDataSource() : StoreCloudDbSetting();
		}

		/// <summary>
		/// ツリーにデータセットの接続情報を表示する
		/// </summary>
		void ApplyDataSourceList() {
			//----------------------------
			// ツリーにデータソースを追加
			//----------------------------
			this.DataSourceTreeView.BeginUpdate();
			// The tree is rebuilt from scratch on each call, so callers use this after adding,
			// renaming, deleting or importing to make the labels current.
			this.DataSourceTreeView.Nodes.Clear();


			DataSource[] dataSourceList;
			if(this.IsRdb) {
				// Filtering by type is left to project.GetDataSourcesOfType, so the tree only ever
				// shows entries of this dialog's kind.
				DataBase[] List = project.GetDataSourcesOfType<DataBase>();
				dataSourceList = List;

			} else {
				CloudDbDataSource[] List = project.GetDataSourcesOfType<CloudDbDataSource>();
				dataSourceList = List;
			}

			foreach(DataSource source in dataSourceList) {
				string label;
				// Relational nodes are labelled by Id and cloud nodes by Name, the same choice
				// CouldProcess uses for its prompt.
				if(this.IsRdb) {
					label = source.Id;

				} else {
					label = source.Name;
				}

				TreeNode treeNode = this.DataSourceTreeView.Nodes.Add(label);
				// The node's Tag holds the DataSource object itself;
				// DataSourceTreeView_AfterSelect reads it back as the new selection.
				treeNode.Tag = source;
				// The previous selection is restored by reference, so a source that was replaced
				// by a different object will not be re-selected.
				if(source == this.selectDataSource) {
					this.DataSourceTreeView.SelectedNode = treeNode;
				}
			}

			this.DataSourceTreeView.EndUpdate();
		}

		/// <summary>
		/// 選択中の接続の内容をウィンドウへ表示する
		/// </summary>
		void ApplyWindow() {

			// Only DataBase selections are shown here; cloud sources go through
			// ApplyCloudDbDataSource, and a null selection returns without touching the controls.
			DataBase database = this.selectDataSource as DataBase;
			if(database == null) {
				return;
			}

			bool isEnabled = (database != null);

			string typeLabel = this.typeLabel;
			if(isEnabled) {
				// For example, with Id "Sales" the title becomes typeLabel followed by " [Sales]";
				// an empty Id leaves the plain title.
				if(!string.IsNullOrEmpty(this.selectDataSource.Id)) {
					typeLabel += " [" + this.selectDataSource.Id + "]";
				}
			}

			//----
			// 有効性の指定
			//----
			this.EngineComboBox.Enabled = isEnabled;
			this.AuthGroupBox.Enabled = isEnabled;
			this.button3.Enabled = isEnabled;

			this.TestButton.Enabled = isEnabled;
			this.RegisterButton.Enabled = isEnabled;
			this.DeleteButton.Enabled = isEnabled;

			//----

			this.escapeChange = true;

			if(!isEnabled) {
				this.Text = typeLabel;

				this.UserNameTextBox.Clear();
				this.PasswordTextBox.Clear();
				this.KeyTableNameTextBox.Clear();

				this.EngineComboBox.SelectedItem = null;
				this.LocationTextBox.Clear();
				this.FileSelectButton.Enabled = false;

				this.KeySyncCheckBox.Checked = false;
				this.escapeChange = false;
				return;
			}

			// escapeChange was set just above, so the EngineComboBox assignment below does not
			// lead the engine-change handler to call SetEngine on the source being displayed.
			this.Text = typeLabel;

			this.UserNameTextBox.Text = this.selectDataSource.UserName;
			this.PasswordTextBox.Text = this.selectDataSource.Password;

			this.LocationTextBox.Text = this.selectDataSource.Location;

			this.DataBaseNameTextBox.Text = this.selectDataSource.Name;

			this.KeyTableNameTextBox.Text = database.KeyTableName;
			// The engine entry is chosen by its display text, since the combo holds RdbEngineInfo
			// objects rather than the engine itself.
			this.EngineComboBox.Text = database.Engine.DisplayName;

			// Only file-based engines get the file picker; server engines type a location by hand.
			this.FileSelectButton.Enabled = database.Engine.IsFileDataBase;

			// The key table name box follows the sync flag so a name can only be edited when
			// numbering sync is on.
			if(database.IsSyncId) {
				this.KeySyncCheckBox.Checked = true;
				this.KeyTableNameTextBox.Enabled = true;
			} else {
				this.KeySyncCheckBox.Checked = false;
				this.KeyTableNameTextBox.Enabled = false;
			}

			// The control changes made by this method are not user edits, so isTouched is cleared
			// before escapeChange is released.
			this.isTouched = false;
			this.escapeChange = false;
		}

		/// <summary>
		/// 選択中のデータセットを接続済みデータセットから選択する
		/// </summary>
		void UpdateDataSourceList() {
			// ConnectionCaption is matched against the mode's kind string to pick a source of this
			// dialog's type.
			string kind = this.IsRdb ? "database" : "awclouddb";
			// With an empty project list the selection is cleared and ChangeOutput will later hide
			// the tab control.
			if(this.project.DataSourceList.Count == 0) {
				this.selectDataSource = null;
				return;
			}

			// 前回の接続は、閉じた別の業務アプリのものでなければ選ぶ
			if(lastSelectedSource != null && this.project.DataSourceList.Contains(lastSelectedSource)) {
				if(lastSelectedSource.ConnectionCaption == kind) {
					this.selectDataSource = lastSelectedSource;
					return;
				}
			} else {

				// The fallback takes the first source of the right kind in list order; if none
				// matches, the selection is left unchanged.
				List<DataSource> list = this.project.DataSourceList;
				foreach(DataSource source in list) {
					if(source.ConnectionCaption == kind) {
						this.selectDataSource = source;
						return;
					}
				}
			}
		}

		/// <summary>
		/// ファイル接続データベースのファイルを選択する
		/// </summary>
		/// <returns>ファイル名が指定されたか</returns>
		bool SelectFile() {
			if(this.selectDataSource == null) {
				return false;
			}

			try {
				// The cast assumes a DataBase selection; any failure, the cast included, is
				// reported by the catch below and gives false.
				string extention = ((DataBase)this.selectDataSource).Engine.FileExtention;

				OpenFileDialog fileDlg = new OpenFileDialog();
				fileDlg.RestoreDirectory = true;
				// With a FileExtention of "db" the filter reads "dbファイル (*.db)|*.db" followed by
				// the all-files entry.
				fileDlg.Filter = extention  + "ファイル (*."+ extention + ")|*." + extention + "|すべてのファイル|*.*";

				// An existing location only preselects its file name; without one the dialog
				// starts in Startup.DataFolder.
				if(!String.IsNullOrEmpty(this.selectDataSource.Location)) {
					fileDlg.FileName = Path.GetFileName(this.selectDataSource.Location);
				} else {
					fileDlg.InitialDirectory = Startup.DataFolder;
				}

				if(fileDlg.ShowDialog() == DialogResult.OK) {
					// Both Id and Location are replaced, so picking C:\data\sales.db sets Id to
					// "sales.db"; ApplyWindow then reloads the controls, which also clears
					// isTouched.
					this.selectDataSource.Id = Path.GetFileName(fileDlg.FileName);
					this.selectDataSource.Location = fileDlg.FileName;

					this.ApplyWindow();
					return true;
				}
				return false;
			} catch(Exception e) {
				Startup.ShowError("CTG-46X", "ファイルの選択", e);
				return false;
			}
		}

		/// <summary>
		/// RDB接続の設定内容を接続定義へ反映させる
		/// </summary>
		bool UpdateRdbDataSource() {

			// A false result keeps RegisterButton_Click from closing, so the dialog stays open
			// when the selection is not a DataBase.
			if(this.selectDataSource == null) {
				return false;
			}

			DataBase database = this.selectDataSource as DataBase;
			if(database == null) {
				return false;
			}


			// The connection fields are copied straight from the text boxes, including the
			// password as entered.
			this.selectDataSource.UserName = this.UserNameTextBox.Text;
			this.selectDataSource.Password = this.PasswordTextBox.Text;

			this.selectDataSource.Location = this.LocationTextBox.Text;

			this.selectDataSource.Name = this.DataBaseNameTextBox.Text;

			// The stored error is reset only when the source reports itself available;
			// UpdateContextStates then runs with the new values.
			if(this.selectDataSource.IsAvailable) {
				this.selectDataSource.ResetError();
			}

			this.project.UpdateContextStates();

			// The engine changes only when an entry is chosen; a blank combo keeps the source's
			// current engine.
			if(this.EngineComboBox.SelectedItem != null) {
				database.SetEngine(((DataBaseEngine.RdbEngineInfo)EngineComboBox.SelectedItem).EngineId);
			}

			database.IsSyncId = this.KeySyncCheckBox.Checked;

			string tableName = this.KeyTableNameTextBox.Text.Trim();

			// A key table name is kept only when sync is checked and the trimmed name is
			// non-empty; otherwise KeyTableName becomes null even if sync is on.
			if(database.IsSyncId && tableName.Length > 0) {

				// The waiting indicator is shown while the engine opens its transaction and checks
				// for the table, which can take time.
				IProgressNotifier progress = dataManager.GetService<IProgressNotifier>();
				progress.SetWating(true);

				database.KeyTableName = tableName;

				try {
					// Any exception from SetTransaction, ExistsTable or the creation prompt is
					// swallowed, so a connection failure skips the table check and the save still
					// returns true.
					database.Engine.SetTransaction();
					if(!database.Engine.ExistsTable(tableName, database)) {
						// The table is created only if the user agrees; CreateKeyTable reports its
						// own success or error.
						if(Startup.AskYesNo((LocalizedMessage)("主キー採番管理テーブル「" + tableName + "」が存在しません。生成しますか?"), "主キー採番管理テーブル", "生成")) {
							this.CreateKeyTable(tableName);
						}
					}
				} catch(Exception) {
				}
				progress.SetWating(false);
			} else {
				database.KeyTableName = null;
			}

			// Connections are validated only after every field and the engine have been written
			// back.
			project.ValidateConnections();

			isTouched = false;
			return true;

		}

		/// <summary>
		/// 編集中の内容があれば登録するか確認する。処理を続行できる場合 true
		/// </summary>
		/// <returns></returns>
		bool CouldProcess() {
			// No selection or no pending edit means the caller may go on without asking.
			if(this.selectDataSource == null || !isTouched) {
				return true;
			}

			string id = this.IsRdb ? this.selectDataSource.Id : this.selectDataSource.Name;
			DialogResult dr = Startup.AskYesNoCancel((LocalizedMessage)"次の定義内容が修正されています。\n登録しますか?", id, this.Text, "登録");

			// Yes saves, No discards by clearing the flag while the edited text stays in the
			// controls, and Cancel leaves the flag set.
			if(dr == DialogResult.Yes) {
				this.RegisterValue();
			} else if(dr == DialogResult.No) {
				this.isTouched = false;
			}

			// The result is true only when isTouched ended up cleared, so a cancelled prompt
			// returns false and the caller stops.
			return !this.isTouched;
		}

		#endregion

		#region イベントハンドラ

		/// <summary>
		/// 生成ボタンクリック。キー管理テーブルを作成する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void button3_Click(object sender, EventArgs e) {
			// A blank name is replaced by a default and written back into the box, so the created
			// table and the displayed name match.
			string tableName = this.KeyTableNameTextBox.Text.Trim();
			if(String.IsNullOrEmpty(tableName)) {
				tableName = "主キー管理";
				this.KeyTableNameTextBox.Text = tableName;
			}
			this.CreateKeyTable(tableName);
		}

		/// <summary>
		/// 採番管理テーブルを作成する
		/// </summary>
		/// <param name="name"></param>
		void CreateKeyTable(string name) {

			try {
				// Any failure, including a selection that is not a DataBase, is caught and shown
				// as error CTG-45X.
				DataBase database = this.selectDataSource as DataBase;
				dataManager.entityPersistence.CreateKeyManagementTable(database, name);
				Startup.ShowInformation((LocalizedMessage)"主キー採番管理テーブルを生成しました。", this.Text);

			} catch(Exception ex) {
				Startup.ShowError("CTG-45X", "主キー採番管理テーブルの生成", ex);
			}
		}

		/// <summary>
		/// Order matters: the selection is chosen first, edit tracking is attached to this mode's
		/// page, the tree is built with that selection restored, and ChangeOutput then fills the
		/// panel.
		/// </summary>
		void DbSettingForm_Load(object sender, EventArgs e) {
			this.UpdateDataSourceList();

			if(IsRdb) {
				this.AttachTouchedEvents(this.RdbTabPage.Controls);
				// New and Import buttons are shown only in relational mode.
				this.SetUiEnabled(true);
			} else {
				this.AttachTouchedEvents(this.CloudDbTabPage.Controls);
				this.SetUiEnabled(false);
			}

			IProgressNotifier progress = dataManager.GetService<IProgressNotifier>();
			progress.SetWating(true);

			this.ApplyDataSourceList();
			this.ChangeOutput();
			progress.SetWating(false);
		}

		void SetUiEnabled(bool rdb) {
			this.NewButton.Visible = rdb;
			this.ImportButton.Visible = rdb;
		}


		/// <summary>
		/// Closing is cancelled when the user cancels the save prompt; lastSelectedSource is stored
		/// in either case.
		/// </summary>
		void DbSettingForm_FormClosing(object sender, FormClosingEventArgs e) {
			if(!this.CouldProcess()) {
				e.Cancel = true;
			}
			lastSelectedSource = this.selectDataSource;
		}

		/// <summary>
		/// 登録ボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void RegisterButton_Click(object sender, EventArgs e) {

			// A failed register keeps the dialog open; a successful one refreshes the tree and
			// panel, then closes with OK.
			if(this.RegisterValue() == false) {
				return;
			}
			this.ApplyDataSourceList();
			this.ChangeOutput();

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// 適用ボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ApplyButton_Click(object sender, EventArgs e) {
			// Apply ignores the register result and keeps the dialog open.
			this.RegisterValue();
			this.ChangeOutput();
		}

		/// <summary>
		/// 閉じるボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Close_Click(object sender, EventArgs e) {
			// Close still passes through FormClosing, so pending edits trigger the save prompt and
			// can cancel the close.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		#region データソース

		/// <summary>
		/// 新しい接続先追加ボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AddNewButton_Click(object sender, EventArgs e) {

			// Pending edits are resolved first, because adding changes the selection.
			if(!this.CouldProcess()) {
				return;
			}
			string dsnName = "接続";
			string dsnValue = dsnName;
			int index = 1;


			// Numbers are tried from 1 upward until GetDataBase finds no match; with 接続1 and 接続2
			// taken, 接続3 is proposed.
			do {
				dsnValue = dsnName + (index++);
			} while(this.project.GetDataBase(dsnValue) != null);

			InputDialog newTableName = new InputDialog("新しい接続先名(DSN名)の入力");

			// InputValidation rejects empty names and names already used by a DataBase.
			newTableName.ValidateName += this.InputValidation;

			if(!newTableName.ShowInput(ref dsnValue, this)) {
				return;
			}

			this.RdbAddObject(dsnValue);
		}

		/// <summary>
		/// 指定した名前の接続を新しく追加する
		/// </summary>
		/// <param name="changingName"></param>
		void RdbAddObject(string changingName) {

			// The list-based add path skips InputValidation, so duplicates are checked again here
			// and quietly ignored.
			if(this.project.GetDataBase(changingName) != null) {
				return;
			}

			// The engine is guessed from the ODBC driver registered for this name in the registry.
			DataBase.DbmsEngineType engineType = GetEngineType(changingName);

			DataBase newDataBase = this.project.CreateDataBase(changingName, engineType);
			this.EngineComboBox.SelectedItem = newDataBase.Engine.DisplayName;

			// The new source becomes the selection with no pending edits, and the tree rebuild
			// selects its node.
			this.selectDataSource = newDataBase;

			this.isTouched = false;

			this.ApplyDataSourceList();
			this.ApplyWindow();
		}

		/// <summary>
		/// 指定した名称のデータセットの接続を選択する
		/// </summary>
		/// <param name="dsn"></param>
		void SelectDataSource(string dsn) {
			// The selection becomes the source the project returns for this dataset name, then the
			// tree and cloud panel are refreshed.
			this.selectDataSource = this.project.GetOrAddCloudDbSource(dsn);
			this.ApplyDataSourceList();
			this.ApplyCloudDbDataSource();

		}

		/// <summary>
		/// 一覧から追加ボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AddFromListButton_Click(object sender, EventArgs e) {
			SelectionDialog dialog = new SelectionDialog();

			List<object> list = new List<object>();

			if(IsRdb) {

				// DSN names come from the current user's ODBC key; the machine key is read only
				// when the user key is missing entirely, and the two are not merged.
				RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\Odbc\Odbc.ini", false);
				if(rkey == null) {
					rkey = Registry.LocalMachine.OpenSubKey(@"Software\Odbc\Odbc.ini", false);
				}

				if(rkey != null) {
					string[] subkeylist = rkey.GetSubKeyNames();
					foreach(string name in subkeylist) {
						list.Add(name);
					}
				}
				dialog.Message = "データソース(DSN)の選択";
			} else {
				// Dataset names are reloaded from persistence before listing, so the choice
				// reflects the current server state.
				this.dataManager.definitionPersistence.LoadDatasetNames();
				list.AddRange(this.dataManager.definitionPersistence.GetDatasetNames());
				dialog.Message = "データセットの選択";
			}

			dialog.List = list;


			if(dialog.ShowDialog() != DialogResult.OK) {
				return;
			}

			// Relational picks go through RdbAddObject and cloud picks through SelectDataSource;
			// neither path asks about pending edits first.
			if(this.IsRdb) {
				this.RdbAddObject(dialog.Selection);
			} else {
				this.SelectDataSource(dialog.Selection);
			}
		}

		/// <summary>
		/// データソース名から、エンジンの種別を判断する
		/// </summary>
		/// <param name="DsnName"></param>
		/// <returns></returns>
		static DataBase.DbmsEngineType GetEngineType(string DsnName) {

			// StandardSQL is the result whenever the DSN key or its Driver value is missing, the
			// driver is unrecognised, or any exception occurs.
			DataBase.DbmsEngineType engineType = DataBase.DbmsEngineType.StandardSQL;

			try {
				string driver = null;
				// The same user-then-machine lookup is used as in the DSN list, with the DSN name
				// appended to the key path.
				RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\Odbc\Odbc.ini\" + DsnName, false);
				if(rkey == null) {
					rkey = Registry.LocalMachine.OpenSubKey(@"Software\Odbc\Odbc.ini\" + DsnName, false);
				}
				if(rkey != null) {
					driver = (string)rkey.GetValue("Driver");
					rkey.Close();

					if(driver != null) {

						// Only the driver's file name is compared, so
						// C:\Windows\system32\SQLSRV32.dll gives "SQLSRV32.dll" and the SQLServer
						// type.
						string s = Path.GetFileName(driver);

						// All comparisons ignore case, and known file names or prefixes decide the
						// type.
						if(string.Compare(s, "myodbc5.dll", true) == 0
							|| string.Compare(s, "myodbc5a.dll", true) == 0
							|| string.Compare(s, "myodbc5w.dll", true) == 0
							|| s.StartsWith("MariaDB ODBC ", System.StringComparison.CurrentCultureIgnoreCase)
							|| s.StartsWith("MySQL ODBC ", System.StringComparison.CurrentCultureIgnoreCase)
							) {
							engineType = DataBase.DbmsEngineType.MySQL;

						} else if(string.Compare(s, "SQLSRV32.dll", true) == 0
							|| s.StartsWith("sqlncli", System.StringComparison.CurrentCultureIgnoreCase)) {
							engineType = DataBase.DbmsEngineType.SQLServer;

						} else if(string.Compare(s, "sqora32.dll", true) == 0) {
							engineType = DataBase.DbmsEngineType.Oracle;

						} else {
							engineType = DataBase.DbmsEngineType.StandardSQL;
						}
					}
				}

			} catch(Exception) {
			}

			return engineType;
		}

		/// <summary>
		/// 名前変更ボタンのクリック
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ChangeNameButton_Click(object sender, EventArgs e) {

			// A relational rename changes Id and then re-guesses the engine from the new name,
			// replacing any engine chosen earlier; a name that is not a registered DSN yields
			// StandardSQL.
			if(this.selectDataSource as DataBase != null) {
				InputDialog dialog = new InputDialog("接続先名の入力");
				dialog.ValidateName += new InputDialog.NameValidator(InputValidation);

				string newName = this.selectDataSource.Id;

				if(!dialog.ShowInput(ref newName, this)) {
					return;
				}

				this.selectDataSource.Id = newName;

				DataBase database = this.selectDataSource as DataBase;
				DataBase.DbmsEngineType type = DbSettingForm.GetEngineType(newName);
				database.SetEngine(DataBaseEngine.CreateEngine(type));
				EngineComboBox.SelectedItem = database.Engine.DisplayName;

			} else if(this.selectDataSource as CloudDbDataSource != null) {
				// A cloud rename chooses a different dataset rather than typing free text.
				CloudDbDataSource cdb = this.selectDataSource as CloudDbDataSource;
				this.dataManager.definitionPersistence.LoadDatasetNames();
				List<object> list = new List<object>();
				list.AddRange(this.dataManager.definitionPersistence.GetDatasetNames());

				SelectionDialog dlg = new SelectionDialog();
				dlg.Message = "データセットの選択";
				dlg.List = list;
				dlg.Selection = cdb.Name;

				if(dlg.ShowDialog() != DialogResult.OK) {
					return;
				}

				String newName = dlg.Selection;
				// The same source may keep its dataset; only a different source already holding it
				// blocks the change.
				var item = project.FindCloudDbSource(newName);
				if(item != null && item != cdb) {
					Startup.ShowWarning((LocalizedMessage)("すでに登録されているデータセットには変更できません。\n" + newName), "データセットの変更");
					return;
				}
				// The Id is derived from the dataset name and made unique, so dataset "orders"
				// gives "awclouddb_orders" unless that Id is taken.
				cdb.Id = project.MakeUniqueDataSourceId("awclouddb_" + newName);
				cdb.Name = newName;
			}

			// The tree is rebuilt so the node shows the new Id or Name.
			this.ApplyDataSourceList();
			this.ChangeOutput();
		}

		/// <summary>
		/// 接続先名の入力内容を検査する
		/// </summary>
		/// <param name="changingName"></param>
		/// <returns></returns>
		bool InputValidation(string changingName) {

			// A null or empty name gives a warning and false.
			if(string.IsNullOrEmpty(changingName)) {
				Startup.ShowWarning((LocalizedMessage)"接続先名を入力してください。", this);
				return false;
			}

			// The duplicate test covers only DataBase entries found by GetDataBase.
			if(this.project.GetDataBase(changingName) != null) {
				Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}という接続先名は、既に業務アプリで設定されています。", changingName), this);
				return false;
			}

			return true;
		}

		/// <summary>
		/// 削除ボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void DeleteButton_Click(object sender, EventArgs e) {

			if(this.selectDataSource == null) {
				return;
			}


			// project.CanRemove decides whether deletion is allowed; false stops here without a
			// prompt.
			if(!this.project.CanRemove(this.selectDataSource, true)) {
				return;
			}

			if(Startup.AskConfirmOrCancel((LocalizedMessage)"次の接続先を削除しますか?", this.selectDataSource.Label, this.Text, true, "削除")) {
				// After removal the selection is cleared and UpdateDataSourceList picks a
				// replacement, which may be lastSelectedSource or the first source of this kind.
				project.DataSourceList.Remove(this.selectDataSource);
				this.selectDataSource = null;
				this.UpdateDataSourceList();
				this.ApplyDataSourceList();
				this.ChangeOutput();
			}
		}

		/// <summary>
		/// インポートボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ImportButton_Click(object sender, EventArgs e) {
			// A null file name means the user cancelled the open dialog.
			string fileName = ImportForm.ShowOpenFileDialog("", true);
			if(fileName == null) {
				return;
			}

			ProjectImporter importer = project.DataHub.GetService<ProjectImporter>();
			this.Cursor = Cursors.WaitCursor;
			Project importProject = importer.ReadProject(fileName);
			this.Cursor = Cursors.Default;
			// A null project ends the import without a message here.
			if(importProject == null) {
				return;
			}

			// This form is passed as the Enumerator, so the import dialog can use Enumerate and
			// Import below on the loaded project.
			ImportForm dialog = new ImportForm() {
				TargetName = "データベース接続設定",
				SourceProject = project,
				Enumerator = this,
			};
			dialog.LoadProject(importProject);
			if(dialog.ShowDialog() != DialogResult.OK) {
				return;
			}

			// The tree and panel are refreshed only when the import dialog returns OK.
			this.ApplyDataSourceList();
			this.ApplyWindow();
		}

		#endregion

		#region 確認

		/// <summary>
		/// 接続確認ボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void TestButton_Click(object sender, EventArgs e) {
			if(this.IsRdb) {
				this.TestRdb();
			} else {
				this.TestCloudDb();
			}

		}

		void TestRdb() {

			// An engine must be chosen because the test builds its own engine from the combo
			// entry.
			if(EngineComboBox.SelectedItem == null) {
				Startup.ShowWarning((LocalizedMessage)"エンジンを指定してください。", "接続確認");
				return;
			}

			try {
				this.Cursor = Cursors.WaitCursor;

				// A separate engine and DataBase are built from the current control values, so the
				// test leaves the selected source unchanged; only its Id is reused.
				DataBaseEngine engine = DataBaseEngine.CreateEngine(((DataBaseEngine.RdbEngineInfo)EngineComboBox.SelectedItem).EngineId);

				DataBase database = new DataBase(this.selectDataSource.Id) {
					UserName = this.UserNameTextBox.Text,
					Password = this.PasswordTextBox.Text,
					Location = this.LocationTextBox.Text,
					Name = this.DataBaseNameTextBox.Text,
				};

				database.SetEngine(engine);

				// Success means SetTransaction returned without throwing.
				database.Engine.SetTransaction();

				Startup.ShowInformation((LocalizedMessage)"接続に成功しました。", "接続確認");
				return;

			} catch(DbException e) {
				Startup.ShowWarning((LocalizedMessage)(e.ErrorCode + ":" + e.Message), "接続確認");
				return;
			} catch(Exception f) {
				Startup.ShowWarning((LocalizedMessage)(f.Message + f.StackTrace), "接続確認");
				return;
			} finally {
				this.Cursor = Cursors.Default;
			}

		}

		/// <summary>
		/// クラウドデータベースへの接続を確認する
		/// </summary>
		void TestCloudDb() {
			try {
				this.Cursor = Cursors.WaitCursor;

				// The cloud test is the persistence Login result: false means the credentials were
				// refused, and an exception is shown as CTG-43X.
				if(this.dataManager.definitionPersistence.Login()) {
					Startup.ShowInformation((LocalizedMessage)"接続に成功しました。", "接続確認");
				} else {
					Startup.ShowWarning((LocalizedMessage)"認証に失敗しました。サイトID,ユーザID,パスワードの組み合わせが正しいかどうか確認してください。", "接続確認");
				}
				return;

			} catch(Exception ex) {
				Startup.ShowError("CTG-43X", "接続確認", ex);
				return;
			} finally {
				this.Cursor = Cursors.Default;
			}
		}

		#endregion

		#region キー管理テーブル

		/// <summary>
		/// キー管理テーブル名選択時、生成ボタンの有効性を保つ。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void KeySyncCheckBox_CheckedChanged(object sender, EventArgs e) {
			// Turning sync on with an empty name fills in a default, and the name box and create
			// button follow the checkbox.
			bool keySync = this.KeySyncCheckBox.Checked;
			if(keySync && this.KeyTableNameTextBox.TextLength == 0) {
				this.KeyTableNameTextBox.Text = "キー管理";
			}
			this.KeyTableNameTextBox.Enabled = keySync;
			this.button3.Enabled = keySync;
		}

		/// <summary>
		/// 自動採番キーエンティティの作成ボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CreateKeyEntityButton_Click(object sender, EventArgs e) {
			// A blank entity name gets a default before the settings are stored.
			if(this.SyncAutoNumberEntityTextBox.TextLength == 0) {
				this.SyncAutoNumberEntityTextBox.Text = "キー管理";
			}

			if(this.SyncAutoNumberEntityTextBox.TextLength != 0) {
				// The settings are stored first, so the project passed to CreateSyncTable already
				// holds the entity name in its app parameters.
				this.StoreCloudDbSetting();
				if(this.dataManager.definitionPersistence.CreateSyncTable(this.project)) {
					Startup.ShowInformation((LocalizedMessage)(this.SyncAutoNumberEntityTextBox.Text + "を作成しました。"), this.Text);
				}
			}

			// The project is marked dirty whether or not the table was created.
			this.project.MarkDirty();
		}

		#endregion

		#region データベース選択

		/// <summary>
		/// データベースエンジン選択のイベントを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void EngineComboBox_SelectedIndexChanged(object sender, EventArgs e) {

			// For a cloud selection database is null; SetEngine then throws inside the try and the
			// exception is swallowed.
			DataBase database = this.selectDataSource as DataBase;
			if(!this.escapeChange) {
				try {
					database.SetEngine(((DataBaseEngine.RdbEngineInfo)EngineComboBox.SelectedItem).EngineId);
				} catch(Exception) {

				}
			}


			// The location label reads データソース for file engines and サーバ otherwise, and the file
			// picker is enabled to match.
			bool fileDataBase = (this.selectDataSource != null && database.Engine.IsFileDataBase);

			if(fileDataBase) {
				this.dataSourceLabel.Text = "データソース";
			} else {
				this.dataSourceLabel.Text = "サーバ";
			}



			this.FileSelectButton.Enabled = fileDataBase;


		}

		/// <summary>
		/// ファイルDBの選択ボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void FileSelectButton_Click(object sender, EventArgs e) {

			// SelectFile reports its own errors, so its result is not needed here.
			this.SelectFile();
		}

		#region ODBC管理者

		/// <summary>
		/// ODBC管理者ボタンがクリックされた時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OdbcButton_Click(object sender, EventArgs e) {
			try {
				// Starts the system ODBC administrator by executable name; a launch failure shows
				// the exception message.
				Process.Start("odbcad32.exe");

			} catch(Exception ex) {
				Startup.ShowWarning((LocalizedMessage)ex.Message, this);
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Cancels the node change when the user cancels the save prompt, so the old selection and
		/// its edits stay.
		/// </summary>
		void DataSourceTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
			if(!this.CouldProcess()) {
				e.Cancel = true;
				return;
			}
		}

		#region メインパネル

		#region 接続先選択

		/// <summary>
		/// 接続先が選択された時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void DataSourceTreeView_AfterSelect(object sender, TreeViewEventArgs e) {
			// The new selection comes from the node's Tag, then ChangeOutput fills the matching
			// panel.
			this.selectDataSource = this.DataSourceTreeView.SelectedNode.Tag as DataSource;
			this.ChangeOutput();
		}

		/// <summary>
		/// 選択した接続先に関連する設定を有効にする
		/// </summary>
		void ChangeOutput() {
			// With no selection the tab control is hidden and every selection-dependent button is
			// disabled.
			bool isEnabled = this.selectDataSource != null;

			this.tabControl1.Visible = isEnabled;
			this.DeleteButton.Enabled = isEnabled;
			this.ChangeNameButton.Enabled = isEnabled;
			this.TestButton.Enabled = isEnabled;
			this.RegisterButton.Enabled = isEnabled;
			this.ApplyButton.Enabled = isEnabled;

			// The runtime type of the selection decides which panel loader runs.
			if(this.selectDataSource is DataBase) {
				this.ApplyWindow();
				return;
			}

			if(this.selectDataSource is CloudDbDataSource) {
				ApplyCloudDbDataSource();
			}
		}

		/// <summary>
		/// 選択中のクラウドデータベース接続の内容をウィンドウへ表示する
		/// </summary>
		void ApplyCloudDbDataSource() {
			CloudDbDataSource source = this.selectDataSource as CloudDbDataSource;
			if(source == null) {
				return;
			}

			// The dataset name is shown read-only; it changes only through ChangeNameButton_Click.
			this.CdbDataSetTextBox.Text = source.Name;
			this.SyncAutoNumberEntityTextBox.Text = source.SyncAutoNumberKeyEntity;
			this.isTouched = false;
		}

		/// <summary>
		/// クラウドデータベースの設定内容を接続定義へ反映させる
		/// </summary>
		/// <returns></returns>
		bool StoreCloudDbSetting() {
			CloudDbDataSource source = this.selectDataSource as CloudDbDataSource;
			string entityName = this.SyncAutoNumberEntityTextBox.Text.Trim();
			// A blank entity name is stored as null rather than an empty string.
			source.SyncAutoNumberKeyEntity = entityName.Length > 0 ? entityName : null;

			// If the project has no cloud source yet, the edited one becomes it; if one is already
			// set, the app parameters below come from that existing source.
			CloudDbDataSource current = this.project.cloudDbSource;
			if(current == null) {
				this.project.cloudDbSource = source;
				current = source;
			}

			if(current != null) {
				// The dataset name and auto-number entity are also written as app parameters of
				// the project.
				this.project.SetAppParameter("awkvs_dataset", current.Name);
				this.project.SetAppParameter("awkvs_syncautonumertable", current.SyncAutoNumberKeyEntity);
			}

			return true;
		}

		/// <summary>
		/// 管理ページを開くボタンのクリックを処理する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AdminCheckPageButton_Click(object sender, EventArgs e) {
			// The URL is ServerUrl with page, siteid and an optional projectid; a Name of "my set"
			// is encoded as projectid=my+set, while the site id is appended as is.
			string url = CloudDbConnector.ServerUrl + "?page=entities";
			string projectId = this.selectDataSource != null ? this.selectDataSource.Name : null;
			url = url + "&siteid=" + Startup.LicenseService.SiteId;
			if(!string.IsNullOrEmpty(projectId)) {
				url = url + "&projectid=" + HttpUtility.UrlEncode(projectId);
			}
			// Process.Start with a URL opens it with the system's default handler.
			Process.Start(url);
		}



		#endregion

		#endregion
		#endregion




		#region IImportEnumerator メンバ

		/// <summary>
		/// Only DataBase entries are offered for import; their Ids are listed so Import can look
		/// them up again.
		/// </summary>
		public List<string> Enumerate(Project importProject) {

			List<string> list = new List<string>();
			foreach(DataSource source in importProject.DataSourceList) {
				if(source as DataBase != null) {
					list.Add(source.Id);
				}
			}

			return list;
		}

		public bool Import(ImportForm dialog, Project importProject) {

			// Templates from the imported project are added before the data sources.
			if(importProject.TemplateSource != null) {
				project.AddTemplateFromProject(importProject);
			}

			CopyOptions merger = new CopyOptions();
			merger.prefix = dialog.Prefix;
			merger.overwrite = dialog.Overwrite;
			merger.importDepends = dialog.ImportDepends;


			List<DataSource> importList = new List<DataSource>();
			// Each checked Id is resolved in the imported project before any copying starts.
			foreach(string id in dialog.CheckedList) {
				importList.Add(importProject.GetDataSource(id));
			}

			foreach(DataSource source in importList) {
				// The prefix is added to each Id: with prefix "imp_", Sales becomes "imp_Sales";
				// overwrite copies into an existing DataBase with that Id, otherwise a unique Id
				// is made and the source is cloned under it.
				string id = merger.prefix + source.Id;
				DataBase copy = merger.overwrite ? this.project.GetDataBase(id) : null;
				if(copy != null) {
					copy.CopyFrom(source);
					// The engine is rebuilt from the source's EngineType after CopyFrom, so the
					// existing entry ends up with the imported engine.
					copy.SetEngine(DataBaseEngine.CreateEngine(((DataBase)source).EngineType));
				} else {
					id = this.project.MakeUniqueDataSourceId(id);
					this.project.CloneDataSource(source).Id = id;
				}
			}

			// The project is marked dirty after every import, whether or not anything was copied.
			this.project.MarkDirty();

			return true;
		}

		#endregion



		protected override bool ProcessDialogKey(Keys keyData) {
			// Escape closes the dialog, which still runs FormClosing and its save prompt.
			if(keyData == Keys.Escape) {
				Close();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		void DbSettingForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e) {
			if(this.IsRdb) {
				// The manual page name depends on the mode, and cancelling the event stops the
				// default help behaviour.
				Startup.OpenManualPage("DbSettingForm");
			} else {
				Startup.OpenManualPage("DbSettingFormWeb");
			}
			e.Cancel = true;
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region フィールド

		/// <summary>
		/// DataHub of the project, kept for service lookup and persistence calls.
		/// </summary>
		DataManager dataManager;

		/// <summary>
		/// 選択中の接続
		/// </summary>
		private DataSource selectDataSource;

		/// <summary>
		/// ウィンドウ表題
		/// </summary>
		private readonly string typeLabel;

		/// <summary>
		/// 前回選択されていた接続
		/// </summary>
		internal static DataSource lastSelectedSource;

		/// <summary>
		/// 設定対象の接続の種類
		/// </summary>
		private Context.ConnectionClass.InputType engineListType;

		#endregion

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button RegisterButton;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button NewButton;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.GroupBox KeyTableGroupBox;
		private System.Windows.Forms.CheckBox KeySyncCheckBox;
		/// <summary>
		/// Named CreateKeyTableButton at runtime; it creates the key management table and is
		/// enabled together with the sync checkbox.
		/// </summary>
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.TextBox KeyTableNameTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox UserNameTextBox;
		private System.Windows.Forms.TextBox PasswordTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox EngineComboBox;
		private System.Windows.Forms.Button TestButton;
		private System.Windows.Forms.Button FileSelectButton;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox AuthGroupBox;
		private System.Windows.Forms.Label dataSourceLabel;
		private System.Windows.Forms.TextBox LocationTextBox;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox DataBaseNameTextBox;
		private System.Windows.Forms.Button OdbcButton;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.Button ChangeNameButton;
		private System.Windows.Forms.Button ImportButton;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage RdbTabPage;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView DataSourceTreeView;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.TabPage CloudDbTabPage;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button CreateKeyEntityButton;
		private System.Windows.Forms.TextBox SyncAutoNumberEntityTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button OpenAdminPageButton;
		private System.Windows.Forms.Button AddFromListButton;
		private System.Windows.Forms.TextBox CdbDataSetTextBox;
		private System.Windows.Forms.Button ApplyButton;

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbSettingForm));
			this.RegisterButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.NewButton = new System.Windows.Forms.Button();
			this.AddFromListButton = new System.Windows.Forms.Button();
			this.DeleteButton = new System.Windows.Forms.Button();
			this.ChangeNameButton = new System.Windows.Forms.Button();
			this.ImportButton = new System.Windows.Forms.Button();
			this.OdbcButton = new System.Windows.Forms.Button();
			this.KeyTableGroupBox = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.button3 = new System.Windows.Forms.Button();
			this.KeyTableNameTextBox = new System.Windows.Forms.TextBox();
			this.KeySyncCheckBox = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.UserNameTextBox = new System.Windows.Forms.TextBox();
			this.PasswordTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.EngineComboBox = new System.Windows.Forms.ComboBox();
			this.TestButton = new System.Windows.Forms.Button();
			this.FileSelectButton = new System.Windows.Forms.Button();
			this.AuthGroupBox = new System.Windows.Forms.GroupBox();
			this.dataSourceLabel = new System.Windows.Forms.Label();
			this.LocationTextBox = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.DataBaseNameTextBox = new System.Windows.Forms.TextBox();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.CloseButton = new System.Windows.Forms.Button();
			this.ApplyButton = new System.Windows.Forms.Button();
			this.OpenAdminPageButton = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.RdbTabPage = new System.Windows.Forms.TabPage();
			this.CloudDbTabPage = new System.Windows.Forms.TabPage();
			this.CdbDataSetTextBox = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.CreateKeyEntityButton = new System.Windows.Forms.Button();
			this.SyncAutoNumberEntityTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.DataSourceTreeView = new System.Windows.Forms.TreeView();
			this.flowLayoutPanel1.SuspendLayout();
			this.KeyTableGroupBox.SuspendLayout();
			this.AuthGroupBox.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.RdbTabPage.SuspendLayout();
			this.CloudDbTabPage.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// RegisterButton
			// 
			resources.ApplyResources(this.RegisterButton, "RegisterButton");
			this.RegisterButton.Name = "RegisterButton";
			this.RegisterButton.UseVisualStyleBackColor = true;
			this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.NewButton);
			this.flowLayoutPanel1.Controls.Add(this.AddFromListButton);
			this.flowLayoutPanel1.Controls.Add(this.DeleteButton);
			this.flowLayoutPanel1.Controls.Add(this.ChangeNameButton);
			this.flowLayoutPanel1.Controls.Add(this.ImportButton);
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// NewButton
			// 
			this.NewButton.Image = global::TalroRix.Contexer.Properties.Resources.NewConstant;
			resources.ApplyResources(this.NewButton, "NewButton");
			this.NewButton.Name = "NewButton";
			this.NewButton.UseVisualStyleBackColor = true;
			this.NewButton.Click += new System.EventHandler(this.AddNewButton_Click);
			// 
			// AddFromListButton
			// 
			this.AddFromListButton.Image = global::TalroRix.Contexer.Properties.Resources.NewConstant;
			resources.ApplyResources(this.AddFromListButton, "AddFromList");
			this.AddFromListButton.Name = "AddFromList";
			this.AddFromListButton.UseVisualStyleBackColor = true;
			this.AddFromListButton.Click += new System.EventHandler(this.AddFromListButton_Click);
			// 
			// DeleteButton
			// 
			this.DeleteButton.Image = global::TalroRix.Contexer.Properties.Resources.action_Cancel_16xLG;
			resources.ApplyResources(this.DeleteButton, "DeleteButton");
			this.DeleteButton.Name = "DeleteButton";
			this.DeleteButton.UseVisualStyleBackColor = true;
			this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// ChangeNameButton
			// 
			this.ChangeNameButton.Image = global::TalroRix.Contexer.Properties.Resources.Rename;
			resources.ApplyResources(this.ChangeNameButton, "ChangeNameButton");
			this.ChangeNameButton.Name = "ChangeNameButton";
			this.ChangeNameButton.UseVisualStyleBackColor = true;
			this.ChangeNameButton.Click += new System.EventHandler(this.ChangeNameButton_Click);
			// 
			// ImportButton
			// 
			this.ImportButton.Image = global::TalroRix.Contexer.Properties.Resources.AddNodefromFile_354;
			resources.ApplyResources(this.ImportButton, "ImportButton");
			this.ImportButton.Name = "ImportButton";
			this.ImportButton.UseVisualStyleBackColor = true;
			this.ImportButton.Click += new System.EventHandler(this.ImportButton_Click);
			// 
			// OdbcButton
			// 
			resources.ApplyResources(this.OdbcButton, "OdbcButton");
			this.OdbcButton.Name = "OdbcButton";
			this.OdbcButton.UseVisualStyleBackColor = true;
			this.OdbcButton.Click += new System.EventHandler(this.OdbcButton_Click);
			// 
			// KeyTableGroupBox
			// 
			this.KeyTableGroupBox.Controls.Add(this.label6);
			this.KeyTableGroupBox.Controls.Add(this.button3);
			this.KeyTableGroupBox.Controls.Add(this.KeyTableNameTextBox);
			this.KeyTableGroupBox.Controls.Add(this.KeySyncCheckBox);
			resources.ApplyResources(this.KeyTableGroupBox, "KeyTableGroupBox");
			this.KeyTableGroupBox.Name = "KeyTableGroupBox";
			this.KeyTableGroupBox.TabStop = false;
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// button3
			// 
			resources.ApplyResources(this.button3, "CreateKeyTableButton");
			this.button3.Name = "CreateKeyTableButton";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// KeyTableNameTextBox
			// 
			resources.ApplyResources(this.KeyTableNameTextBox, "KeyTableNameTextBox");
			this.KeyTableNameTextBox.Name = "KeyTableNameTextBox";
			// 
			// KeySyncCheckBox
			// 
			resources.ApplyResources(this.KeySyncCheckBox, "KeySyncCheckBox");
			this.KeySyncCheckBox.Name = "KeySyncCheckBox";
			this.KeySyncCheckBox.UseVisualStyleBackColor = true;
			this.KeySyncCheckBox.CheckedChanged += new System.EventHandler(this.KeySyncCheckBox_CheckedChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// UserNameTextBox
			// 
			resources.ApplyResources(this.UserNameTextBox, "UserNameTextBox");
			this.UserNameTextBox.Name = "UserNameTextBox";
			// 
			// PasswordTextBox
			// 
			resources.ApplyResources(this.PasswordTextBox, "PasswordTextBox");
			this.PasswordTextBox.Name = "PasswordTextBox";
			this.PasswordTextBox.UseSystemPasswordChar = true;
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// EngineComboBox
			// 
			this.EngineComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.EngineComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.EngineComboBox, "EngineComboBox");
			this.EngineComboBox.Name = "EngineComboBox";
			this.EngineComboBox.SelectedIndexChanged += new System.EventHandler(this.EngineComboBox_SelectedIndexChanged);
			// 
			// TestButton
			// 
			resources.ApplyResources(this.TestButton, "TestButton");
			this.TestButton.Name = "TestButton";
			this.TestButton.UseVisualStyleBackColor = true;
			this.TestButton.Click += new System.EventHandler(this.TestButton_Click);
			// 
			// FileSelectButton
			// 
			resources.ApplyResources(this.FileSelectButton, "FileSelectButton");
			this.FileSelectButton.Name = "FileSelectButton";
			this.FileSelectButton.UseVisualStyleBackColor = true;
			this.FileSelectButton.Click += new System.EventHandler(this.FileSelectButton_Click);
			// 
			// AuthGroupBox
			// 
			this.AuthGroupBox.Controls.Add(this.label2);
			this.AuthGroupBox.Controls.Add(this.PasswordTextBox);
			this.AuthGroupBox.Controls.Add(this.UserNameTextBox);
			this.AuthGroupBox.Controls.Add(this.label3);
			resources.ApplyResources(this.AuthGroupBox, "AuthGroupBox");
			this.AuthGroupBox.Name = "AuthGroupBox";
			this.AuthGroupBox.TabStop = false;
			// 
			// dataSourceLabel
			// 
			resources.ApplyResources(this.dataSourceLabel, "dataSourceLabel");
			this.dataSourceLabel.Name = "dataSourceLabel";
			// 
			// LocationTextBox
			// 
			resources.ApplyResources(this.LocationTextBox, "LocationTextBox");
			this.LocationTextBox.Name = "LocationTextBox";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// DataBaseNameTextBox
			// 
			resources.ApplyResources(this.DataBaseNameTextBox, "DataBaseNameTextBox");
			this.DataBaseNameTextBox.Name = "DataBaseNameTextBox";
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add(this.RegisterButton);
			this.flowLayoutPanel2.Controls.Add(this.CloseButton);
			this.flowLayoutPanel2.Controls.Add(this.ApplyButton);
			this.flowLayoutPanel2.Controls.Add(this.TestButton);
			this.flowLayoutPanel2.Controls.Add(this.OpenAdminPageButton);
			this.flowLayoutPanel2.Controls.Add(this.OdbcButton);
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// CloseButton
			// 
			resources.ApplyResources(this.CloseButton, "CloseButton");
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new System.EventHandler(this.Close_Click);
			// 
			// ApplyButton
			// 
			resources.ApplyResources(this.ApplyButton, "ApplyButton");
			this.ApplyButton.Name = "ApplyButton";
			this.ApplyButton.UseVisualStyleBackColor = true;
			this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			// 
			// OpenAdminPageButton
			// 
			resources.ApplyResources(this.OpenAdminPageButton, "OpenAdminPageButton");
			this.OpenAdminPageButton.Name = "OpenAdminPageButton";
			this.OpenAdminPageButton.UseVisualStyleBackColor = true;
			this.OpenAdminPageButton.Click += new System.EventHandler(this.AdminCheckPageButton_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.RdbTabPage);
			this.tabControl1.Controls.Add(this.CloudDbTabPage);
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// RdbTabPage
			// 
			this.RdbTabPage.Controls.Add(this.EngineComboBox);
			this.RdbTabPage.Controls.Add(this.DataBaseNameTextBox);
			this.RdbTabPage.Controls.Add(this.label4);
			this.RdbTabPage.Controls.Add(this.label7);
			this.RdbTabPage.Controls.Add(this.LocationTextBox);
			this.RdbTabPage.Controls.Add(this.KeyTableGroupBox);
			this.RdbTabPage.Controls.Add(this.dataSourceLabel);
			this.RdbTabPage.Controls.Add(this.FileSelectButton);
			this.RdbTabPage.Controls.Add(this.AuthGroupBox);
			resources.ApplyResources(this.RdbTabPage, "RdbTabPage");
			this.RdbTabPage.Name = "RdbTabPage";
			this.RdbTabPage.UseVisualStyleBackColor = true;
			// 
			// CloudDbTabPage
			// 
			this.CloudDbTabPage.Controls.Add(this.CdbDataSetTextBox);
			this.CloudDbTabPage.Controls.Add(this.groupBox1);
			this.CloudDbTabPage.Controls.Add(this.label5);
			resources.ApplyResources(this.CloudDbTabPage, "CloudDbTabPage");
			this.CloudDbTabPage.Name = "CloudDbTabPage";
			this.CloudDbTabPage.UseVisualStyleBackColor = true;
			// 
			// CdbDataSetTextBox
			// 
			resources.ApplyResources(this.CdbDataSetTextBox, "CdbDataSetTextBox");
			this.CdbDataSetTextBox.Name = "CdbDataSetTextBox";
			this.CdbDataSetTextBox.ReadOnly = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.CreateKeyEntityButton);
			this.groupBox1.Controls.Add(this.SyncAutoNumberEntityTextBox);
			this.groupBox1.Controls.Add(this.label1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// CreateKeyEntityButton
			// 
			resources.ApplyResources(this.CreateKeyEntityButton, "CreateKeyEntityButton");
			this.CreateKeyEntityButton.Name = "CreateKeyEntityButton";
			this.CreateKeyEntityButton.UseVisualStyleBackColor = true;
			this.CreateKeyEntityButton.Click += new System.EventHandler(this.CreateKeyEntityButton_Click);
			// 
			// SyncAutoNumberEntityTextBox
			// 
			resources.ApplyResources(this.SyncAutoNumberEntityTextBox, "SyncAutoNumberEntityTextBox");
			this.SyncAutoNumberEntityTextBox.Name = "SyncAutoNumberEntityTextBox";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.DataSourceTreeView);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
			// 
			// DataSourceTreeView
			// 
			resources.ApplyResources(this.DataSourceTreeView, "DataSourceTreeView");
			this.DataSourceTreeView.FullRowSelect = true;
			this.DataSourceTreeView.HideSelection = false;
			this.DataSourceTreeView.Name = "DataSourceTreeView";
			this.DataSourceTreeView.ShowLines = false;
			this.DataSourceTreeView.ShowPlusMinus = false;
			this.DataSourceTreeView.ShowRootLines = false;
			this.DataSourceTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.DataSourceTreeView_BeforeSelect);
			this.DataSourceTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.DataSourceTreeView_AfterSelect);
			// 
			// DbSettingForm
			// 
			this.AcceptButton = this.RegisterButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.flowLayoutPanel2);
			this.Controls.Add(this.flowLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DbSettingForm";
			this.ShowIcon = false;
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.DbSettingForm_HelpButtonClicked);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DbSettingForm_FormClosing);
			this.Load += new System.EventHandler(this.DbSettingForm_Load);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.KeyTableGroupBox.ResumeLayout(false);
			this.KeyTableGroupBox.PerformLayout();
			this.AuthGroupBox.ResumeLayout(false);
			this.AuthGroupBox.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.RdbTabPage.ResumeLayout(false);
			this.RdbTabPage.PerformLayout();
			this.CloudDbTabPage.ResumeLayout(false);
			this.CloudDbTabPage.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
