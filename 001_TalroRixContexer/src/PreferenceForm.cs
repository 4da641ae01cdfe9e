/*
 * Shows one preferences dialog that edits one project's settings, this PC's client settings, or
 * both, with the set of visible tabs chosen by whoever opens it. The dialog has three entry
 * points: ShowConnectionSettings with no project, ShowAppPreferences with a project but no main
 * form, and the public constructor with both. On Load, the grids are built first and then
 * RefreshView copies client settings and project data into the controls, while isUpdating keeps
 * the share-mode handler quiet during that fill. Apply and Register both run ApplySettings, which
 * writes project settings first and may stop there, then pushes client values into static settings
 * and saves the INI file. Register also closes the form with OK, which the static helpers test
 * before reloading the INI file.
 */
using System.Xml.XPath;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Cryptography;

using System.ComponentModel.Design;
using System.ComponentModel;
using System;
using System.Drawing;
using TalroRix.Contexer;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Every tab page is created by InitializeComponent; the entry points only choose which pages
	/// stay in tabControl1. Hidden pages keep their controls, and ApplyClientSettings still reads
	/// them.
	/// </summary>
	internal class PreferenceForm : Form
	{
		/// <summary>
		/// Opens the dialog with only the network and server pages. Project, mainForm and
		/// mainFormService stay null, so DisplayProject returns after setting the Enabled flags and
		/// ApplySettings skips the project part.
		/// </summary>
		internal static void ShowConnectionSettings()
		{
			// 接続設定フォーム
			PreferenceForm formPref = new PreferenceForm();
			formPref.Text = "接続設定";
			
			// タブを編集
			formPref.tabControl1.TabPages.Clear();
			// Clearing first and then adding pages limits the dialog to these two, in this order.
			formPref.tabControl1.TabPages.AddRange(new TabPage[] 
				{
					formPref.networkTabPage,
					formPref.siteServerTabPage
				});
			
			// 表示して必要なら再読み込み
			if (formPref.ShowDialog() == DialogResult.OK)
			{
				// Runs only when the dialog closed through Register, after UpdateIniFile has saved
				// the file, so in-memory settings are read back from what was just written.
				IniSettings.LoadIniFile();
			}
		}
		
		/// <summary>
		/// Returns true only when the user closed the dialog with Register and the settings were
		/// applied; Close and Escape return false.
		/// </summary>
		internal static bool ShowAppPreferences(Project project)
		{
			// アプリのプロパティ入力フォーム
			PreferenceForm frmPref = new PreferenceForm();
			// Only the project is set here, so mainFormService stays null and
			// InitializeParameterGrids leaves the application parameter grid disabled.
			frmPref.project = project;
			
			// タブを編集
			frmPref.tabControl1.TabPages.Clear();
			frmPref.tabControl1.TabPages.AddRange(new TabPage[] 
				{
					frmPref.currentTimeTabPage
				});
			
			// 表示して必要なら再読み込み
			if (frmPref.ShowDialog() == DialogResult.OK)
			{
				IniSettings.LoadIniFile();
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Builds the full dialog for an open project; owner must not be null because GetService is
		/// called on it.
		/// </summary>
		public PreferenceForm(Project project, MainForm owner)
			: this()
		{
			this.mainFormService = owner.GetService<MainFormService>();
			this.mainForm = owner;
			this.project = project;
			
			// タブの表示を編集
			tabControl1.TabPages.Clear();

			// アプリ情報
			tabControl1.TabPages.AddRange(new TabPage[] 
				{
					appInfoTabPage, currentTimeTabPage, basicTabPage, pathTabPage, systemParamsTabPage
				});
			
			// 業務設定でのみ有効
			if (MainForm.IsLicensed(ContextKind.Talrorix))
			{
				// The share-mode page needs the ContextKind.Talrorix license, and the template and
				// developer-tool pages also need Startup.HasEditionAccess. Network and server
				// pages are always added last.
				tabControl1.TabPages.Add(shareModeTabPage);

				// ベンダー用機能有効
				if (Startup.HasEditionAccess)
				{
					tabControl1.TabPages.Add(templateTabPage);
					tabControl1.TabPages.Add(devToolTabPage);
				}
			}
			tabControl1.TabPages.AddRange(new TabPage[] 
				{
					networkTabPage,
					siteServerTabPage
				});
		}

		
		#region フィールド
		/// <summary>
		/// One dialog is shared by all five folder pickers; each picker seeds SelectedPath only
		/// when its own box has text, so otherwise the path last chosen in any picker is shown.
		/// </summary>
		private readonly FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

		/// <summary>
		/// 対象の業務アプリ
		/// </summary>
		private Project project;

		/// <summary>
		/// Set only by the public constructor; null under both static helpers, which is why each
		/// use is wrapped in a null check.
		/// </summary>
		private MainFormService mainFormService;

		/// <summary>
		/// Set only by the public constructor; it is used for logging, Invoke, confirmClose and
		/// OpenFiles.
		/// </summary>
		private MainForm mainForm;

		/// <summary>
		/// 画面更新中はイベントを処理しない
		/// </summary>
		private bool isUpdating;

		/// <summary>
		/// Column handles returned by AddColumn in InitializeParameterGrids; rows are read and
		/// written through them, so they must exist before LoadParameters or SaveParameters runs.
		/// </summary>
		private TableGrid.GridColumn appNameColumn;

		private TableGrid.GridColumn appValueColumn;

		private TableGrid.GridColumn localNameColumn;

		private TableGrid.GridColumn localValueColumn;

		/// <summary>
		/// Columns of the path grid, created once in InitializePathGrid.
		/// </summary>
		private TableGrid.GridColumn pathNameColumn;

		private TableGrid.GridColumn pathCurrentColumn;

		/// <summary>
		/// The four rows of the path grid, created once in InitializePathGrid; DisplayProject only
		/// rewrites their current-path cells.
		/// </summary>
		private TableGrid.GridRow ioFolderRow;

		private TableGrid.GridRow attachmentFolderRow;

		private TableGrid.GridRow pictureFolderRow;

		private TableGrid.GridRow excelFolderRow;
		#endregion
		
		#region コンストラクタ
		
		/// <summary>
		/// Builds the controls only; callers must pick the tab pages and set project before the
		/// form is shown.
		/// </summary>
		private PreferenceForm()
		{
			InitializeComponent();
		}
		
		#endregion

		#region イベントハンドラ

		/// <summary>
		/// Order matters here: the parameter and path grids need their columns and rows before
		/// RefreshView writes cells into them. SetWaiting is toggled around the work only when a
		/// main form service exists.
		/// </summary>
		private void OnFormLoad(object sender, EventArgs e)
		{
			if (mainFormService != null)
			{
				mainFormService.SetWaiting(true);
			}

			this.InitializeParameterGrids();
			
			// 初回のみ
			this.InitializePathGrid();

			this.RefreshView();

			if (mainFormService != null)
			{
				mainFormService.SetWaiting(false);
			}
		}
		
		/// <summary>
		/// 画面を最新の状態に更新する
		/// </summary>
		private void RefreshView()
		{
			// Client settings are shown before project data; RefreshView runs again after Apply so
			// the controls show values as they were stored.
			this.DisplayClientSettings();
			this.DisplayProject();
		}
		
		/// <summary>
		/// プロジェクト毎の情報をもとに画面を描画する
		/// </summary>
		private void DisplayProject()
		{
			// The name, title and description boxes are enabled or disabled before the null check,
			// so the connection-only dialog gets the same license gating.
			bool enabled = MainForm.IsLicensed(ContextKind.Talrorix);

			// アプリケーション情報
			projectNameTextBox.Enabled = enabled;
			appTitleTextBox.Enabled = enabled;
			appDescriptionTextBox.Enabled = enabled;

			// With no project, nothing else on the project pages is filled and the designer
			// defaults stay.
			if (project == null)
			{
				return;
			}
			projectNameTextBox.Text = project.Name;
			ctpPathTextBox.Text = project.AppFullPath;

			if (project.OwnerName != null)
			{
				createUserTxtBox.Text = project.OwnerName;
			}
			// DateTime.MinValue marks an unset time, so the box keeps whatever it held before.
			if (project.CreatedTime != DateTime.MinValue)
			{
				createDateTextBox.Text = project.CreatedTime.ToShortDateString();
			}
			if (project.UpdaterName != null)
			{
				registerUserTextBox.Text = project.UpdaterName;
			}
			if (project.ModifiedTime != DateTime.MinValue)
			{
				registerDateTextBox.Text = project.ModifiedTime.ToShortDateString();
			}

			// カレント時間
			if (Model.isTimeOverridden)
			{
				changeCurrentDateCheckBox.Checked = true;
				currentDateTimePicker.Value = project.CurrentTime;
			}
			else
			{
				changeCurrentDateCheckBox.Checked = false;
				currentDateTimePicker.Enabled = false;
			}
			
			// Rebuilds both parameter grids from the project's dictionaries.
			this.LoadParameters();
			

			customerSiteIdTextBox.Text = project.ShareSiteId;
			developerInfoTextBox.Text = project.ContactInfo;
			// The check box shows the inverse of DevelopLocked; ApplyProjectSettings inverts it
			// back when saving.
			customerDevelopLockedCheckBox.Checked = !project.DevelopLocked;
			
			
			// 標準でExcel
			exportComboBox.SelectedIndex = 0;
			
			// 業務管理者の場合
			bool sman = MainForm.IsLicensed(ContextKind.TalrorixBase);
			
			bool vend = Startup.HasEditionAccess;
			bool selfApp = project.IsSelfApp;

			// Example: a vendor with a project that is not its own gets false, while anyone with
			// the TalrorixBase license gets true whatever the project.
			bool exEnabled = sman || (vend && selfApp);
			
			this.ctpTargetGroupBox.Enabled = exEnabled;
			customerDevelopLockedCheckBox.Enabled = exEnabled;
			subLicensedCheckBox.Enabled = exEnabled;

			// サブライセンス（バインディング）
			if (vend)
			{
				// Vendor boxes are filled only when a template source exists; otherwise they keep
				// their previous text.
				AppTemplateSource templ = project.TemplateSource;
				if (templ != null)
				{
					vendorIdTextBox.Text = templ.VendorId;
					vendorAppIdTextBox.Text = templ.VendorProductId;
					vendorAppVersionTextBox.Text = templ.Version;
				}
			}
			
			// Radio buttons are set while isUpdating is true, so OnShareModeCheckedChanged ignores
			// these changes and the site ID box is set once by the explicit call below.
			this.isUpdating = true;
			if (tabControl1.TabPages.Contains(shareModeTabPage))
			{
				// 管理者専用
				var sub = project.TemplateSource != null && !project.TemplateSource.VendorInfo.rvi;
				this.acceptAllRadioButton.Enabled = exEnabled && !sub;
				this.acceptNoneRadioButton.Enabled = exEnabled;
				this.acceptForSiteRadioButton.Enabled = exEnabled && !sub;
				
				switch(project.ShareMode)
				{
					// Any value outside the three listed falls through to None and is shown as not
					// shared.
					default:
					case Project.ShareModes.None:
						// 非配布
						this.acceptNoneRadioButton.Checked = true;
						break;
					case Project.ShareModes.All:
						// 全社配布
						this.acceptAllRadioButton.Checked = true;
						break;
					case Project.ShareModes.Site:
						// 指定共有サーバー配布
						acceptForSiteRadioButton.Checked = true;
						break;
				}
				this.UpdateShareModeControls(project.ShareMode);

				// ライセンス
				subLicensedCheckBox.Checked = sub;
				// The lock message is written only when a sub-license exists; otherwise the label
				// keeps its text.
				if (sub)
				{
					applockLabel.Text = "サブライセンスが設定されているため変更できません。";
				}
			}

			
			incrementCountTextBox.Text = project.Increment.ToString();
			developmentMinutesTextBox.Text = project.DevelopmentMinutes.ToString();
			
			// パスワード
			if (project.AuthorName != LicenseManager.blankHash)
			{
				passwordTextBox.Text = project.AuthorName;
				passwordConfirmTextBox.Text = project.AuthorName;
			}

			commonFolderSelectBox.Text = project.CustomDirectory;
			// Each current-path cell takes the path the project reports, and the grid's
			// RefreshView then repaints the new cell values.
			ioFolderRow[pathCurrentColumn] = project.GetDefaultFolder();
			attachmentFolderRow[pathCurrentColumn] = project.GetDataFolder();
			pictureFolderRow[pathCurrentColumn] = project.GetTextFolder();
			excelFolderRow[pathCurrentColumn] = project.GetExcelFolder();
			
			pathTableGrid.RefreshView();
			
			enableCacheCheckBox.Checked = project.IsOffline;

			// Cleared only on this path; the early return for a null project happens before the
			// flag is set.
			this.isUpdating = false;
		}
		
		/// <summary>
		/// The application parameter grid and its label are editable only when a main form service
		/// reports IsDesignable; the local grid is always left enabled. Both grids get a name
		/// column 200 wide and a value column 300 wide.
		/// </summary>
		private void InitializeParameterGrids()
		{
			bool enabled = mainFormService != null ? mainFormService.IsDesignable : false;
			
			this.appEnvVariableTableGrid.Enabled = enabled;
			this.appEnvVariableLabel.Enabled = enabled;
			this.appNameColumn = this.appEnvVariableTableGrid.AddColumn("name", "変数名", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 200, true);
			this.appValueColumn = this.appEnvVariableTableGrid.AddColumn("value", "値", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 300, true);

			this.localNameColumn = this.localEnvVariableTableGrid.AddColumn("name", "変数名", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 200, true);
			this.localValueColumn = this.localEnvVariableTableGrid.AddColumn("value", "値", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 300, true);
		}
		
		/// <summary>
		/// Rebuilds both dictionaries from the grid rows. Rows with an empty key or value are
		/// dropped, a row whose Tag holds an AppParameter reuses that object, and other rows get a
		/// new one from CreateAppParameter. A repeated key overwrites the earlier row: rows (A, 1)
		/// and (A, 2) leave A = 2.
		/// </summary>
		private void SaveParameters()
		{
			// アプリsetting
			this.project.appParameters.Clear();
			foreach (TableGrid.GridRow row in this.appEnvVariableTableGrid.RowItems)
			{
				string key = row.GetString(this.appNameColumn);
				string value = row.GetString(this.appValueColumn);
				if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
				{
					AppParameter appParam = (AppParameter)row.Tag;
					if (appParam == null)
					{
						appParam = this.project.CreateAppParameter(key);
					}
					appParam.Value = value;
					
					this.project.appParameters[key] = appParam;
				}
			}
			
			// ローカルsetting
			this.project.localParameters.Clear();
			// The same rules apply to the local parameters, stored in localParameters.
			foreach (TableGrid.GridRow row in this.localEnvVariableTableGrid.RowItems)
			{
				string key = row.GetString(this.localNameColumn);
				string value = row.GetString(this.localValueColumn);
				if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
				{
					AppParameter appParam = (AppParameter)row.Tag;
					if (appParam == null)
					{
						appParam = this.project.CreateAppParameter(key);
					}
					appParam.Value = value;
					
					this.project.localParameters[key] = appParam;
				}
			}
		}
		
		/// <summary>
		/// Each row's Tag keeps its AppParameter so that SaveParameters updates the same object
		/// instead of creating a new one.
		/// </summary>
		private void LoadParameters()
		{
			this.appEnvVariableTableGrid.ClearRows();
			foreach (AppParameter appParam in project.appParameters.Values)
			{
				TableGrid.GridRow row = this.appEnvVariableTableGrid.AppendRow();
				row.Tag = appParam;
				row[this.appNameColumn] = appParam.Key;
				row[this.appValueColumn] = appParam.Value;
			}
			this.appEnvVariableTableGrid.RefreshView();
			
			this.localEnvVariableTableGrid.ClearRows();
			foreach (AppParameter appParam in project.localParameters.Values)
			{
				TableGrid.GridRow row = this.localEnvVariableTableGrid.AppendRow();
				row.Tag = appParam;
				row[this.localNameColumn] = appParam.Key;
				row[this.localValueColumn] = appParam.Value;
			}
			this.localEnvVariableTableGrid.RefreshView();
		}
		
		/// <summary>
		/// Removes the parameter from the project as soon as the row is deleted, without cancelling
		/// the deletion; rows with no Tag have nothing to remove yet.
		/// </summary>
		private void OnAppParameterRowDeleting(TableGrid.GridRow row, CancelEventArgs e)
		{
			AppParameter appParam = row.Tag as AppParameter;
			if (appParam != null)
			{
				project.appParameters.Remove(appParam.Key);
			}
		}
		
		/// <summary>
		/// Does the same for the local parameter grid and localParameters.
		/// </summary>
		private void OnLocalParameterRowDeleting(TableGrid.GridRow row, CancelEventArgs e)
		{
			AppParameter appParam = row.Tag as AppParameter;
			if (appParam != null)
			{
				project.localParameters.Remove(appParam.Key);
			}
		}
		
		/// <summary>
		/// Ctrl + Shift + Sを押下時はサイトIDを空にしてクリアできるようにする
		/// </summary>
		private void OnSiteIdKeyDown(object sender, KeyEventArgs e)
		{
			// Besides clearing the site ID box, this shortcut leaves it writable for the rest of
			// the dialog.
			if (e.Control && e.Shift && e.KeyCode == Keys.S)
			{
				customerSiteIdTextBox.ReadOnly = false;
				customerSiteIdTextBox.Text = "";
			}
		}
		
		/// <summary>
		/// 定義出力の実行イベント
		/// </summary>
		private void OnDefExportButtonClick(object sender, EventArgs e)
		{
			
			// Compares the selected item's display text; any selection other than "Excel" takes
			// the XML branch.
			if (exportComboBox.Text == "Excel")
			{
				// Excel
				try
				{
					// Export failures are logged through LoggingService with the code CTX-05X, and
					// the layout reset below runs whether or not the export succeeded.
					ExcelBookService ec = new ExcelBookService(this.project);
					ec.ExportDefinitions(this.exportEachCheckBox.Checked);
				}
				catch (Exception ex)
				{
					mainForm.GetService<LoggingService>().Fail(
						"CTX-05X", "Excelへ定義を出力できませんでした。", null, ex);
				}
				
				if (mainFormService != null)
				{
					mainFormService.ResetLayout();
				}
				
			}
			else
			{
				// XMLデータ
				ProjectExporter eg = new ProjectExporter();
				// Exceptions from the XML export are not caught here.
				eg.ExportProject(this.project, this.exportEachCheckBox.Checked);
				
				// Only the message path depends on the check box. Example: with it unchecked and
				// Name "Sales", the message shows the project folder joined with "Sales.xml".
				string outputPath;
				if (this.exportEachCheckBox.Checked)
				{
					outputPath = this.project.GetProjectFolder();
				}
				else
				{
					outputPath = Path.Combine(this.project.GetProjectFolder(), this.project.Name + ".xml");
				}
				Startup.ShowInformation("次のフォルダにxmlファイルを生成しました。\n" + outputPath, "定義出力");
			}
			
			// Shows the project name again after either export.
			projectNameTextBox.Text = this.project.Name;
		}
		
		/// <summary>
		/// The site ID box is editable only in Site mode; All, None and any other value disable it.
		/// </summary>
		private void UpdateShareModeControls(Project.ShareModes mode)
		{
			switch(mode)
			{
				case Project.ShareModes.All:
					this.customerSiteIdTextBox.Enabled = false;
					break;
				case Project.ShareModes.Site:
					this.customerSiteIdTextBox.Enabled = true;
					break;
				default:
				case Project.ShareModes.None:
					this.customerSiteIdTextBox.Enabled = false;
					break;
			}
		}
		
		/// <summary>
		/// Apply keeps the dialog open and refreshes it only if ApplySettings succeeded.
		/// </summary>
		private void OnApplyButtonClick(object sender, EventArgs e)
		{
			if (this.ApplySettings())
			{
				this.RefreshView();
			}
		}

		/// <summary>
		/// DialogResult OK is what the static helpers test before reloading the INI file.
		/// </summary>
		private void OnRegisterButtonClick(object sender, EventArgs e)
		{
			if (this.ApplySettings())
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}
		
		/// <summary>
		/// Returns false only when ApplyProjectSettings fails, in which case no client setting is
		/// written and the INI file is not saved. Project values set before the failing check stay
		/// on the project.
		/// </summary>
		private bool ApplySettings()
		{
			// 入力チェック
			if (project != null)
			{
				if (!this.ApplyProjectSettings())
				{
					return false;
				}
			}
			
			this.ApplyClientSettings();
			this.UpdateIniFile();
			
			return true;
		}
		
		private bool ApplyProjectSettings()
		{
			// The name, parameters, current time and share settings are written before the
			// password check, so they remain even if that check fails.
			project.Name = projectNameTextBox.Text;
			this.SaveParameters();
			
			// カレントシステム時間
			bool useCurrent = changeCurrentDateCheckBox.Checked;
			if (useCurrent)
			{
				DateTime sel = currentDateTimePicker.Value;
				// Removes the seconds field, so a picked 10:15:42 is stored as 10:15:00.
				project.CurrentTime = sel.AddSeconds(-sel.Second);
			}
			else
			{
				// MinValue stores "no overridden time".
				project.CurrentTime = DateTime.MinValue;
			}
			
			bool roleSMan = MainForm.IsLicensed(ContextKind.Talrorix);
			bool roleVender = MainForm.IsLicensed(ContextKind.TalrorixBase);
			bool vendor = Startup.HasEditionAccess;

			// Share mode, contact info, custom directory and offline flag are written only under
			// the ContextKind.Talrorix license.
			if (roleSMan)
			{
				if (this.acceptAllRadioButton.Checked)
				{
					project.ShareMode = Project.ShareModes.All;
				}
				else if (this.acceptForSiteRadioButton.Checked)
				{
					project.ShareMode = Project.ShareModes.Site;
				}
				else if (vendor && this.acceptNoneRadioButton.Checked)
				{
					project.ShareMode = Project.ShareModes.None;
				}
				
				project.ContactInfo = developerInfoTextBox.Text;
				project.CustomDirectory = this.commonFolderSelectBox.Text.Trim();

				project.IsOffline = enableCacheCheckBox.Checked;
			}
			
			// Password rules for vendors: a non-empty box that differs from the confirmation box
			// shows a warning and returns false. An empty box stores blankHash, and text different
			// from the stored hash is hashed and stored. Text equal to the stored hash, as loaded
			// by DisplayProject, leaves it unchanged.
			if (vendor)
			{
				// パスワード
				if (this.passwordTextBox.TextLength > 0 && this.passwordTextBox.Text != this.passwordConfirmTextBox.Text)
				{
					// 新しいパスワードと確認用パスワードが一致しない
					Startup.ShowWarning("入力したパスワードが一致しません。");
					return false;
				}
				if (this.passwordTextBox.TextLength == 0)
				{
					project.AuthorName = LicenseManager.blankHash;
				}
				else if (this.passwordTextBox.Text != project.AuthorName)
				{
					project.AuthorName = LicenseManager.ComputeLicenseHash(this.passwordTextBox.Text);
				}
				
				// サイトID
				project.ShareSiteId = customerSiteIdTextBox.Text.Trim();

				// Inverts the check box back, matching how DisplayProject showed it.
				project.DevelopLocked = !this.customerDevelopLockedCheckBox.Checked;
				
				string vendorId = vendorIdTextBox.Text.Trim();
				string productId = vendorAppIdTextBox.Text.Trim();
				string version = vendorAppVersionTextBox.Text.Trim();
				
				AppTemplateSource templ = project.TemplateSource;
				
				// An empty product ID or an unchecked sub-license box detaches any existing
				// template source and removes it from AppTemplateList.
				if (string.IsNullOrEmpty(productId) || !subLicensedCheckBox.Checked)
				{
					// 製品IDが無いかチェックボックスがオフ⇒ サブライセンス解除
					if (templ != null)
					{
						project.TemplateSource = null;
						project.AppTemplateList.Remove(templ);
					}
				}
				else
				{
					// サブライセンス
					if (templ == null)
					{
						// 生成
						templ = new AppTemplateSource(project);
						project.AppTemplateList.Add(templ);
						project.TemplateSource = templ;
					}
					
					// 製品ID設定
					templ.VendorInfo = new ProductVendorInfo(
						vendorId, productId, version, "");

					// 非配布設定
					project.ShareMode = Project.ShareModes.None;
				}
			}
			return true;
		}

		/// <summary>
		/// With a project and per-application paths checked, the four trimmed boxes become
		/// parameter values, and an empty box becomes null. Otherwise the boxes are copied into the
		/// AppConstants client fields and all four values stay null.
		/// </summary>
		private void ApplyClientSettings()
		{
			// クライアント設定
			string textPath = null;
			string dataPath = null;
			string pictPath = null;
			string excelPath = null;

			if (project != null && this.appHoldPathCheckBox.Checked)
			{
				// ※ アプリフォルダの場合
				textPath = this.textFolderSelectBox.Text.Trim();
				dataPath = this.attachmentFolderTextBox.Text.Trim();
				pictPath = this.pictureFolderTextBox.Text.Trim();
				excelPath = this.excelFolderTextBox.Text.Trim();

				textPath = textPath.Length > 0 ? textPath : null;
				dataPath = dataPath.Length > 0 ? dataPath : null;
				pictPath = pictPath.Length > 0 ? pictPath : null;
				excelPath = excelPath.Length > 0 ? excelPath : null;
			}
			else
			{
				AppConstants.ExtraTextB = this.textFolderSelectBox.Text;
				AppConstants.ExtraTextC = this.attachmentFolderTextBox.Text;
				AppConstants.ExtraTextD = this.pictureFolderTextBox.Text;
				AppConstants.ExtraTextE = this.excelFolderTextBox.Text;
			}
			
			// 業務ごとの設定
			if (project != null)
			{
				// The project's remark comes from the title box, not from its name.
				project.remark = this.appTitleTextBox.Text;

				project.SetAppParameter("TEXTPATH", textPath);
				project.SetAppParameter("DATAPATH", dataPath);
				project.SetAppParameter("PICTPATH", pictPath);
				project.SetAppParameter("EXCELPATH", excelPath);
				
				// Runs after all four path parameters have been set, so it sees the new values.
				project.LoadPathParameters();
			}
			
			
			// PC毎設定
			bool useDefServer = !this.serverGroupBox.Enabled;
			if (useDefServer)
			{
				this.licenseUriTextBox.Text = "";
				this.siteServerUrlTextBox.Text = "";
			}
			LicenseManager.ServerUrl = licenseUriTextBox.Text;
			SiteContext.SiteServerUrl = siteServerUrlTextBox.Text;
			
			// These four check boxes map one to one onto static settings that UpdateIniFile then
			// saves.
			UpdateManager.AutoUpdateEnabled = autoApplyUpdateCheckBox.Checked;
			AppConstants.SkipValidation = previousSettingCheckBox.Checked;
			AppConstants.ShowMessages = showAppsMenuCheckBox.Checked;
			AppConstants.AllowRetry = keepWindowCheckBox.Checked;
			
			// -1 is written when checked and 0 when unchecked; DisplayProject reads -1 (or no value)
			// as checked.
			if (confirmCloseCheckBox.Checked)
			{
				SettingManager.SetValue("ConfirmClose", -1);
			}
			else
			{
				SettingManager.SetValue("ConfirmClose", 0);
			}
			
			// プロキシ
			AppConstants.IsOffline = proxyCheckBox.Checked;
			if (AppConstants.IsOffline)
			{
				AppConstants.DefaultTitle = proxyAddrTextBox.Text;
				AppConstants.DefaultFolder = proxyUserTextBox.Text;
				AppConstants.DefaultName = proxyPassTextBox.Text;
			}
			else
			{
				AppConstants.DefaultTitle = null;
				AppConstants.DefaultFolder = null;
				AppConstants.DefaultName = null;
			}
		}

		/// <summary>
		/// Fills the client-side controls from static settings and the project's path parameters;
		/// isUpdating is true for the whole fill.
		/// </summary>
		private void DisplayClientSettings()
		{
			this.isUpdating = true;
			this.appTitleTextBox.Text = project != null ? project.remark : null;

			// True when the project holds any of the four path parameters; false with no project.
			bool existAppParams = project != null && 
				(project.ContainsParameter("TEXTPATH") || project.ContainsParameter("DATAPATH") || 
					project.ContainsParameter("PICTPATH") || project.ContainsParameter("EXCELPATH"));

			// 業務ごとのパス
			this.appHoldPathCheckBox.Checked = existAppParams;
			// Called directly because assigning Checked its current value raises no
			// CheckedChanged, and the folder boxes must be filled either way.
			this.OnAppHoldPathCheckedChanged(this.appHoldPathCheckBox, EventArgs.Empty);
			
			// サーバーURL
			bool useBaseUri = LicenseManager.IsServerConfigured;
			// The license server box is filled only when a server is configured; otherwise it
			// keeps its text.
			if (useBaseUri)
			{
				this.licenseUriTextBox.Text = LicenseManager.ServerUrl;
			}
			
			// サイトサーバーURL
			bool useSiteServer = SiteContext.HasCustomSiteUrl;
			this.siteServerUrlTextBox.Text = useSiteServer ? SiteContext.SiteServerUrl : null;
			
			// どちらも未設定ならデフォルトサーバー
			this.useDefaultServerCheckBox.Checked = !useBaseUri && !useSiteServer;
			
			// 以前使用されていた業務を復元する
			this.previousSettingCheckBox.Checked = AppConstants.SkipValidation;
			this.autoApplyUpdateCheckBox.Checked = UpdateManager.AutoUpdateEnabled;
			// In the personal edition the box is only disabled; its Checked state is not loaded.
			if (Startup.LicenseService.IsPersonalEdition)
			{
				this.showAppsMenuCheckBox.Enabled = false;
			}
			else
			{
				this.showAppsMenuCheckBox.Checked = AppConstants.ShowMessages;
				
			}
			keepWindowCheckBox.Checked = AppConstants.AllowRetry;
			
			// ConfirmCloseの設定をチェック、－１のときはオフ
			confirmCloseCheckBox.Checked = (SettingManager.GetValue("ConfirmClose", -1) == -1) ? true : false;
			
			// An unchecked box is enabled here; this method never disables it.
			if (!this.confirmCloseCheckBox.Checked)
			{
				this.confirmCloseCheckBox.Enabled = true;
			}
			
			// プロキシ有効にするか
			proxyCheckBox.Checked = AppConstants.IsOffline;
			proxyGroupBox.Enabled = proxyCheckBox.Checked;
			// The proxy fields are loaded only when the proxy is on; otherwise all three boxes are
			// emptied.
			if (AppConstants.IsOffline)
			{
				// プロキシアドレス
				proxyAddrTextBox.Text = AppConstants.DefaultTitle;
				// プロキシユーザー
				proxyUserTextBox.Text = AppConstants.DefaultFolder;
				// プロキシパスワード
				proxyPassTextBox.Text = AppConstants.DefaultName;
			}
			else
			{
				proxyAddrTextBox.Text = "";
				proxyUserTextBox.Text = "";
				proxyPassTextBox.Text = "";
			}
			
			this.isUpdating = false;
		}
		
		/// <summary>
		/// A save failure is shown with code CTG-55X and the INI file name and is not rethrown, so
		/// ApplySettings still returns true.
		/// </summary>
		private void UpdateIniFile()
		{
			try
			{
				// アプリケーション構成情報の更新
				IniSettings.SaveIniFile();
			}
			catch (Exception e)
			{
				Startup.ShowError(
					"CTG-55X", Startup.IniFileName + "ファイルの更新", e);
			}
		}

		/// <summary>
		/// Each folder picker seeds the shared dialog with its box's text when there is any, and
		/// writes back the choice only on OK.
		/// </summary>
		private void OnTextFolderSelect(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(textFolderSelectBox.Text))
			{
				this.folderBrowserDialog.SelectedPath = textFolderSelectBox.Text;
			}
			if (this.folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.textFolderSelectBox.Text = this.folderBrowserDialog.SelectedPath;
			}
		}
		
		private void OnAttachmentFolderSelect(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(attachmentFolderTextBox.Text))
			{
				this.folderBrowserDialog.SelectedPath = attachmentFolderTextBox.Text;
			}
			if (this.folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.attachmentFolderTextBox.Text = this.folderBrowserDialog.SelectedPath;
			}
		}
		
		private void OnPictureFolderSelect(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(pictureFolderTextBox.Text))
			{
				this.folderBrowserDialog.SelectedPath = pictureFolderTextBox.Text;
			}
			if (this.folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.pictureFolderTextBox.Text = this.folderBrowserDialog.SelectedPath;
			}
		}
		
		private void OnExcelFolderSelect(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(excelFolderTextBox.Text))
			{
				this.folderBrowserDialog.SelectedPath = excelFolderTextBox.Text;
			}
			if (this.folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.excelFolderTextBox.Text = this.folderBrowserDialog.SelectedPath;
			}
		}
		
		/// <summary>
		/// The picker can be edited only while the override box is checked.
		/// </summary>
		private void OnChangeCurrentDateCheckedChanged(object sender, EventArgs e)
		{
			// カレントシステム時間を設定する
			this.currentDateTimePicker.Enabled = this.changeCurrentDateCheckBox.Checked;
			
		}
		/// <summary>
		/// パスのテーブルグリッドを設定する
		/// </summary>
		private void InitializePathGrid()
		{
			this.pathNameColumn = this.pathTableGrid.AddColumn(
				"name", "名前", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 180, false);

			this.pathCurrentColumn = this.pathTableGrid.AddColumn(
				"current", "現在パス", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 300, false);
			this.pathCurrentColumn.IsFixedWidth = true;

			this.ioFolderRow = this.pathTableGrid.AppendRow();
			this.ioFolderRow[this.pathNameColumn] = "入出力フォルダ";
			
			this.attachmentFolderRow = this.pathTableGrid.AppendRow();
			this.attachmentFolderRow[this.pathNameColumn] = "添付ファイルフォルダ";
			
			this.pictureFolderRow = this.pathTableGrid.AppendRow();
			this.pictureFolderRow[this.pathNameColumn] = "画像フォルダ";
			
			this.excelFolderRow = this.pathTableGrid.AppendRow();
			this.excelFolderRow[this.pathNameColumn] = "Excelフォルダ";
		}

		/// <summary>
		/// Escape closes the form without applying anything; returning true marks the key as
		/// handled.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Escape)
			{
				this.Close();
				return true;
			}
			else
			{
				return base.ProcessDialogKey(keyData);
			}
		}
		
		/// <summary>
		/// Each radio button's CheckedChanged fires for both the button leaving and the button
		/// gaining the check, so the handler reads the current state instead of the sender.
		/// </summary>
		private void OnShareModeCheckedChanged(object sender, EventArgs e)
		{
			if (isUpdating)
			{
				return;
			}
			
			if (acceptAllRadioButton.Checked)
			{
				this.UpdateShareModeControls(Project.ShareModes.All);
			}
			else if (acceptForSiteRadioButton.Checked)
			{
				this.UpdateShareModeControls(Project.ShareModes.Site);
			}
			else if (acceptNoneRadioButton.Checked)
			{
				this.UpdateShareModeControls(Project.ShareModes.None);
			}
		}
		
		/// <summary>
		/// The proxy address box is filled from the current user's ProxyServer registry value only
		/// when the proxy is being turned on and none was stored. Any read failure is ignored, and
		/// a missing value leaves the box empty.
		/// </summary>
		private void OnProxyCheckedChanged(object sender, EventArgs e)
		{
			proxyGroupBox.Enabled = proxyCheckBox.Checked;
			if (proxyCheckBox.Checked && !AppConstants.IsOffline)
			{
				try
				{
					string proxy = (string)Microsoft.Win32.Registry.GetValue(
						@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings\",
						"ProxyServer", null);
					proxyAddrTextBox.Text = proxy;
				}
				catch (Exception)
				{
				}
			}
		}
		
		/// <summary>
		/// When the default server is turned off, empty server boxes are filled with built-in
		/// addresses; boxes with text are kept.
		/// </summary>
		private void OnUseDefaultServerCheckedChanged(object sender, EventArgs e)
		{
			// デフォルトで使用サーバー
			bool baseUriEnabled = !this.useDefaultServerCheckBox.Checked;
			this.serverGroupBox.Enabled = baseUriEnabled;
			if (baseUriEnabled)
			{
				if (this.licenseUriTextBox.TextLength == 0)
				{
					this.licenseUriTextBox.Text = "https://secure.vendor.example/license/";
				}
				if (this.siteServerUrlTextBox.TextLength == 0)
				{
					this.siteServerUrlTextBox.Text = "https://secure.vendor.example/ctsite/";
				}
			}
		}
		
		
		/// <summary>
		/// After confirmation the form is hidden, and ClearLocalSettings runs on the main form's
		/// thread through Invoke, which waits for it to finish before this form closes.
		/// </summary>
		private void OnClearLocalSettingsButtonClick(object sender, EventArgs e)
		{
			if (!Startup.AskYesNo(
				LocalizedMessage.CreateMessage(1302, "この業務アプリについてPC固有の設定値をクリアしますか?"),
				this.Text, "PC固有設定値のクリア"))
			{
				return;
			}
			
			// フォーム削除後に処理
			this.Hide();
			this.mainForm.Invoke(new System.Action(this.ClearLocalSettings));

			this.Close();
		}
		
		private void OnCommonFolderSelect(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(this.commonFolderSelectBox.Text))
			{
				this.folderBrowserDialog.SelectedPath = this.commonFolderSelectBox.Text;
			}
			if (this.folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.commonFolderSelectBox.Text = this.folderBrowserDialog.SelectedPath;
			}
		}
		
		/// <summary>
		/// Per-application mode shows DataManager.ReservedTextOne to Four; client mode shows
		/// AppConstants.ExtraTextB to E. The pairing text, attachment, picture, Excel matches the
		/// one ApplyClientSettings writes back.
		/// </summary>
		private void OnAppHoldPathCheckedChanged(object sender, EventArgs e)
		{
			// 業務ごとのパスかクライアント設定のパスを表示する
			if (this.appHoldPathCheckBox.Checked)
			{
				this.textFolderSelectBox.Text = DataManager.ReservedTextOne;
				this.pictureFolderTextBox.Text = DataManager.ReservedTextThree;
				this.attachmentFolderTextBox.Text = DataManager.ReservedTextTwo;
				this.excelFolderTextBox.Text = DataManager.ReservedTextFour;
			}
			else
			{
				this.textFolderSelectBox.Text = AppConstants.ExtraTextB;
				this.pictureFolderTextBox.Text = AppConstants.ExtraTextD;
				this.attachmentFolderTextBox.Text = AppConstants.ExtraTextC;
				this.excelFolderTextBox.Text = AppConstants.ExtraTextE;
			}
		}
		
		/// <summary>
		/// The vendor fields can be edited only while the sub-license box is checked.
		/// </summary>
		private void OnSubLicensedCheckedChanged(object sender, EventArgs e)
		{
			this.vendorGroupBox.Enabled = subLicensedCheckBox.Checked;
		}

		/// <summary>
		/// Opens Explorer with the project file selected; the path is quoted so spaces are kept,
		/// and nothing happens for an empty path.
		/// </summary>
		private void OnOpenCtpFolderButtonClick(object sender, EventArgs e)
		{
			string path = this.project.AppFullPath;
			if (!string.IsNullOrEmpty(path))
			{
				System.Diagnostics.Process.Start(
					"explorer.exe", "/select,\"" + path + "\"");
			}
		}

		/// <summary>
		/// The manual page key is "PreferenceForm." plus the selected tab's Name, for example
		/// "PreferenceForm.NetworkTabPage". Setting Cancel stops the default help handling.
		/// </summary>
		private void OnHelpButtonClicked(object sender, CancelEventArgs e)
		{
			if (this.tabControl1.SelectedTab != null)
			{
				Startup.OpenManualPage("PreferenceForm." + this.tabControl1.SelectedTab.Name);
			}
			else
			{
				Startup.OpenManualPage("PreferenceForm");
			}
			e.Cancel = true;
		}

		/// <summary>
		/// PC固有の設定ファイルを削除して業務アプリを開き直す
		/// </summary>
		private void ClearLocalSettings()
		{
			string filePath = this.project.LocalSettingsPath;
			string appPath = this.project.AppFullPath;
			if (!this.mainForm.confirmClose())
			{
				return;
			}
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
			this.mainForm.OpenFiles(new string[] { appPath });
		}
		
		#endregion
		
		#region 破棄

		/// <summary>
		/// Disposes the designer component container when the form is disposed explicitly, then the
		/// base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#endregion

		/// <summary>
		/// Creates all controls, applies texts and layout from resources and wires every event
		/// handler. The dialog starts with All sharing and develop-lock checked, Enter triggers
		/// Register, and Close returns Cancel without applying.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreferenceForm));
			this.registerButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.closeButton = new System.Windows.Forms.Button();
			this.applyButton = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.customerSiteIdTextBox = new System.Windows.Forms.TextBox();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.ctpTargetGroupBox = new System.Windows.Forms.GroupBox();
			this.passwordConfirmTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.developerInfoTextBox = new System.Windows.Forms.TextBox();
			this.acceptAllRadioButton = new System.Windows.Forms.RadioButton();
			this.acceptForSiteRadioButton = new System.Windows.Forms.RadioButton();
			this.acceptNoneRadioButton = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.projectNameTextBox = new System.Windows.Forms.TextBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.appInfoTabPage = new System.Windows.Forms.TabPage();
			this.openCtpFolderButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.appDescriptionTextBox = new System.Windows.Forms.TextBox();
			this.label34 = new System.Windows.Forms.Label();
			this.label33 = new System.Windows.Forms.Label();
			this.developmentMinutesTextBox = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.clearLocalSettingsButton = new System.Windows.Forms.Button();
			this.incrementCountTextBox = new System.Windows.Forms.TextBox();
			this.label22 = new System.Windows.Forms.Label();
			this.ctpPathTextBox = new System.Windows.Forms.TextBox();
			this.registerUserTextBox = new System.Windows.Forms.TextBox();
			this.createUserTxtBox = new System.Windows.Forms.TextBox();
			this.label21 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.registerDateTextBox = new System.Windows.Forms.TextBox();
			this.createDateTextBox = new System.Windows.Forms.TextBox();
			this.appTitleTextBox = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.currentTimeTabPage = new System.Windows.Forms.TabPage();
			this.currentDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.changeCurrentDateCheckBox = new System.Windows.Forms.CheckBox();
			this.shareModeTabPage = new System.Windows.Forms.TabPage();
			this.applockLabel = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.systemParamsTabPage = new System.Windows.Forms.TabPage();
			this.label17 = new System.Windows.Forms.Label();
			this.appEnvVariableLabel = new System.Windows.Forms.Label();
			this.localEnvVariableTableGrid = new TalroRix.Contexer.TableGrid();
			this.appEnvVariableTableGrid = new TalroRix.Contexer.TableGrid();
			this.basicTabPage = new System.Windows.Forms.TabPage();
			this.enableCacheCheckBox = new System.Windows.Forms.CheckBox();
			this.confirmCloseCheckBox = new System.Windows.Forms.CheckBox();
			this.appHoldPathCheckBox = new System.Windows.Forms.CheckBox();
			this.keepWindowCheckBox = new System.Windows.Forms.CheckBox();
			this.previousSettingCheckBox = new System.Windows.Forms.CheckBox();
			this.autoApplyUpdateCheckBox = new System.Windows.Forms.CheckBox();
			this.showAppsMenuCheckBox = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.excelFolderTextBox = new TalroRix.Contexer.DetailSelectBox();
			this.pictureFolderTextBox = new TalroRix.Contexer.DetailSelectBox();
			this.attachmentFolderTextBox = new TalroRix.Contexer.DetailSelectBox();
			this.textFolderSelectBox = new TalroRix.Contexer.DetailSelectBox();
			this.pathTabPage = new System.Windows.Forms.TabPage();
			this.commonFolderSelectBox = new TalroRix.Contexer.DetailSelectBox();
			this.pathTableGrid = new TalroRix.Contexer.TableGrid();
			this.label32 = new System.Windows.Forms.Label();
			this.networkTabPage = new System.Windows.Forms.TabPage();
			this.label25 = new System.Windows.Forms.Label();
			this.proxyGroupBox = new System.Windows.Forms.GroupBox();
			this.label20 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.proxyPassTextBox = new System.Windows.Forms.TextBox();
			this.proxyAddrTextBox = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.proxyUserTextBox = new System.Windows.Forms.TextBox();
			this.proxyCheckBox = new System.Windows.Forms.CheckBox();
			this.siteServerTabPage = new System.Windows.Forms.TabPage();
			this.label36 = new System.Windows.Forms.Label();
			this.serverGroupBox = new System.Windows.Forms.GroupBox();
			this.label13 = new System.Windows.Forms.Label();
			this.licenseUriTextBox = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.siteServerUrlTextBox = new System.Windows.Forms.TextBox();
			this.useDefaultServerCheckBox = new System.Windows.Forms.CheckBox();
			this.templateTabPage = new System.Windows.Forms.TabPage();
			this.subLicensedCheckBox = new System.Windows.Forms.CheckBox();
			this.label16 = new System.Windows.Forms.Label();
			this.vendorGroupBox = new System.Windows.Forms.GroupBox();
			this.vendorAppVersionTextBox = new System.Windows.Forms.TextBox();
			this.label26 = new System.Windows.Forms.Label();
			this.label27 = new System.Windows.Forms.Label();
			this.label28 = new System.Windows.Forms.Label();
			this.vendorIdTextBox = new System.Windows.Forms.TextBox();
			this.vendorAppIdTextBox = new System.Windows.Forms.TextBox();
			this.customerDevelopLockedCheckBox = new System.Windows.Forms.CheckBox();
			this.devToolTabPage = new System.Windows.Forms.TabPage();
			this.exportEachCheckBox = new System.Windows.Forms.CheckBox();
			this.exportComboBox = new System.Windows.Forms.ComboBox();
			this.defExportButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1.SuspendLayout();
			this.ctpTargetGroupBox.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.appInfoTabPage.SuspendLayout();
			this.currentTimeTabPage.SuspendLayout();
			this.shareModeTabPage.SuspendLayout();
			this.systemParamsTabPage.SuspendLayout();
			this.basicTabPage.SuspendLayout();
			this.pathTabPage.SuspendLayout();
			this.networkTabPage.SuspendLayout();
			this.proxyGroupBox.SuspendLayout();
			this.siteServerTabPage.SuspendLayout();
			this.serverGroupBox.SuspendLayout();
			this.templateTabPage.SuspendLayout();
			this.vendorGroupBox.SuspendLayout();
			this.devToolTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// registerButton
			// 
			resources.ApplyResources(this.registerButton, "RegisterButton");
			this.registerButton.Name = "RegisterButton";
			this.registerButton.UseVisualStyleBackColor = true;
			this.registerButton.Click += new System.EventHandler(this.OnRegisterButtonClick);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.registerButton);
			this.flowLayoutPanel1.Controls.Add(this.closeButton);
			this.flowLayoutPanel1.Controls.Add(this.applyButton);
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "CloseButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Name = "CloseButton";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// applyButton
			// 
			resources.ApplyResources(this.applyButton, "ApplyButton");
			this.applyButton.Name = "ApplyButton";
			this.applyButton.UseVisualStyleBackColor = true;
			this.applyButton.Click += new System.EventHandler(this.OnApplyButtonClick);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// customerSiteIdTextBox
			// 
			resources.ApplyResources(this.customerSiteIdTextBox, "CustomerSiteIdTextBox");
			this.customerSiteIdTextBox.Name = "CustomerSiteIdTextBox";
			this.customerSiteIdTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSiteIdKeyDown);
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "PasswordTextBox");
			this.passwordTextBox.Name = "PasswordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			// 
			// ctpTargetGroupBox
			// 
			this.ctpTargetGroupBox.Controls.Add(this.passwordConfirmTextBox);
			this.ctpTargetGroupBox.Controls.Add(this.label1);
			this.ctpTargetGroupBox.Controls.Add(this.passwordTextBox);
			this.ctpTargetGroupBox.Controls.Add(this.label6);
			this.ctpTargetGroupBox.Controls.Add(this.label5);
			this.ctpTargetGroupBox.Controls.Add(this.customerSiteIdTextBox);
			resources.ApplyResources(this.ctpTargetGroupBox, "CtpTargetGroupBox");
			this.ctpTargetGroupBox.Name = "CtpTargetGroupBox";
			this.ctpTargetGroupBox.TabStop = false;
			// 
			// passwordConfirmTextBox
			// 
			resources.ApplyResources(this.passwordConfirmTextBox, "PasswordConfirmTextBox");
			this.passwordConfirmTextBox.Name = "PasswordConfirmTextBox";
			this.passwordConfirmTextBox.UseSystemPasswordChar = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// developerInfoTextBox
			// 
			resources.ApplyResources(this.developerInfoTextBox, "DeveloperInfoTextBox");
			this.developerInfoTextBox.Name = "DeveloperInfoTextBox";
			// 
			// acceptAllRadioButton
			// 
			resources.ApplyResources(this.acceptAllRadioButton, "AcceptAllRadioButton");
			this.acceptAllRadioButton.Checked = true;
			this.acceptAllRadioButton.Name = "AcceptAllRadioButton";
			this.acceptAllRadioButton.TabStop = true;
			this.acceptAllRadioButton.UseVisualStyleBackColor = true;
			this.acceptAllRadioButton.CheckedChanged += new System.EventHandler(this.OnShareModeCheckedChanged);
			// 
			// acceptForSiteRadioButton
			// 
			resources.ApplyResources(this.acceptForSiteRadioButton, "AcceptForSiteRadioButton");
			this.acceptForSiteRadioButton.Name = "AcceptForSiteRadioButton";
			this.acceptForSiteRadioButton.UseVisualStyleBackColor = true;
			this.acceptForSiteRadioButton.CheckedChanged += new System.EventHandler(this.OnShareModeCheckedChanged);
			// 
			// acceptNoneRadioButton
			// 
			resources.ApplyResources(this.acceptNoneRadioButton, "AcceptNoneRadioButton");
			this.acceptNoneRadioButton.Name = "AcceptNoneRadioButton";
			this.acceptNoneRadioButton.UseVisualStyleBackColor = true;
			this.acceptNoneRadioButton.CheckedChanged += new System.EventHandler(this.OnShareModeCheckedChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// projectNameTextBox
			// 
			resources.ApplyResources(this.projectNameTextBox, "ProjectNameTextBox");
			this.projectNameTextBox.Name = "ProjectNameTextBox";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.appInfoTabPage);
			this.tabControl1.Controls.Add(this.currentTimeTabPage);
			this.tabControl1.Controls.Add(this.shareModeTabPage);
			this.tabControl1.Controls.Add(this.systemParamsTabPage);
			this.tabControl1.Controls.Add(this.basicTabPage);
			this.tabControl1.Controls.Add(this.pathTabPage);
			this.tabControl1.Controls.Add(this.networkTabPage);
			this.tabControl1.Controls.Add(this.siteServerTabPage);
			this.tabControl1.Controls.Add(this.templateTabPage);
			this.tabControl1.Controls.Add(this.devToolTabPage);
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// appInfoTabPage
			// 
			this.appInfoTabPage.Controls.Add(this.openCtpFolderButton);
			this.appInfoTabPage.Controls.Add(this.label2);
			this.appInfoTabPage.Controls.Add(this.appDescriptionTextBox);
			this.appInfoTabPage.Controls.Add(this.label34);
			this.appInfoTabPage.Controls.Add(this.label33);
			this.appInfoTabPage.Controls.Add(this.developmentMinutesTextBox);
			this.appInfoTabPage.Controls.Add(this.label14);
			this.appInfoTabPage.Controls.Add(this.clearLocalSettingsButton);
			this.appInfoTabPage.Controls.Add(this.incrementCountTextBox);
			this.appInfoTabPage.Controls.Add(this.label22);
			this.appInfoTabPage.Controls.Add(this.ctpPathTextBox);
			this.appInfoTabPage.Controls.Add(this.registerUserTextBox);
			this.appInfoTabPage.Controls.Add(this.createUserTxtBox);
			this.appInfoTabPage.Controls.Add(this.label21);
			this.appInfoTabPage.Controls.Add(this.label18);
			this.appInfoTabPage.Controls.Add(this.registerDateTextBox);
			this.appInfoTabPage.Controls.Add(this.createDateTextBox);
			this.appInfoTabPage.Controls.Add(this.appTitleTextBox);
			this.appInfoTabPage.Controls.Add(this.projectNameTextBox);
			this.appInfoTabPage.Controls.Add(this.label3);
			this.appInfoTabPage.Controls.Add(this.label15);
			resources.ApplyResources(this.appInfoTabPage, "AppInfoTabPage");
			this.appInfoTabPage.Name = "AppInfoTabPage";
			this.appInfoTabPage.UseVisualStyleBackColor = true;
			// 
			// openCtpFolderButton
			// 
			resources.ApplyResources(this.openCtpFolderButton, "OpenCtpFolderButton");
			this.openCtpFolderButton.Name = "OpenCtpFolderButton";
			this.openCtpFolderButton.UseVisualStyleBackColor = true;
			this.openCtpFolderButton.Click += new System.EventHandler(this.OnOpenCtpFolderButtonClick);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// appDescriptionTextBox
			// 
			resources.ApplyResources(this.appDescriptionTextBox, "AppDescriptionTextBox");
			this.appDescriptionTextBox.Name = "AppDescriptionTextBox";
			// 
			// label34
			// 
			resources.ApplyResources(this.label34, "label34");
			this.label34.Name = "label34";
			// 
			// label33
			// 
			resources.ApplyResources(this.label33, "label33");
			this.label33.Name = "label33";
			// 
			// developmentMinutesTextBox
			// 
			resources.ApplyResources(this.developmentMinutesTextBox, "DevelopmentMinutesTextBox");
			this.developmentMinutesTextBox.Name = "DevelopmentMinutesTextBox";
			this.developmentMinutesTextBox.ReadOnly = true;
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// clearLocalSettingsButton
			// 
			resources.ApplyResources(this.clearLocalSettingsButton, "ClearLocalSettingsButton");
			this.clearLocalSettingsButton.Name = "ClearLocalSettingsButton";
			this.clearLocalSettingsButton.UseVisualStyleBackColor = true;
			this.clearLocalSettingsButton.Click += new System.EventHandler(this.OnClearLocalSettingsButtonClick);
			// 
			// incrementCountTextBox
			// 
			resources.ApplyResources(this.incrementCountTextBox, "IncrementCountTextBox");
			this.incrementCountTextBox.Name = "IncrementCountTextBox";
			this.incrementCountTextBox.ReadOnly = true;
			// 
			// label22
			// 
			resources.ApplyResources(this.label22, "label22");
			this.label22.Name = "label22";
			// 
			// ctpPathTextBox
			// 
			resources.ApplyResources(this.ctpPathTextBox, "CtpPathTextBox");
			this.ctpPathTextBox.Name = "CtpPathTextBox";
			this.ctpPathTextBox.ReadOnly = true;
			// 
			// registerUserTextBox
			// 
			resources.ApplyResources(this.registerUserTextBox, "RegisterUserTextBox");
			this.registerUserTextBox.Name = "RegisterUserTextBox";
			this.registerUserTextBox.ReadOnly = true;
			// 
			// createUserTxtBox
			// 
			resources.ApplyResources(this.createUserTxtBox, "CreateUserTxtBox");
			this.createUserTxtBox.Name = "CreateUserTxtBox";
			this.createUserTxtBox.ReadOnly = true;
			// 
			// label21
			// 
			resources.ApplyResources(this.label21, "label21");
			this.label21.Name = "label21";
			// 
			// label18
			// 
			resources.ApplyResources(this.label18, "label18");
			this.label18.Name = "label18";
			// 
			// registerDateTextBox
			// 
			resources.ApplyResources(this.registerDateTextBox, "RegisterDateTextBox");
			this.registerDateTextBox.Name = "RegisterDateTextBox";
			this.registerDateTextBox.ReadOnly = true;
			// 
			// createDateTextBox
			// 
			resources.ApplyResources(this.createDateTextBox, "CreateDateTextBox");
			this.createDateTextBox.Name = "CreateDateTextBox";
			this.createDateTextBox.ReadOnly = true;
			// 
			// appTitleTextBox
			// 
			resources.ApplyResources(this.appTitleTextBox, "AppTitleTextBox");
			this.appTitleTextBox.Name = "AppTitleTextBox";
			// 
			// label15
			// 
			resources.ApplyResources(this.label15, "label15");
			this.label15.Name = "label15";
			// 
			// currentTimeTabPage
			// 
			this.currentTimeTabPage.Controls.Add(this.currentDateTimePicker);
			this.currentTimeTabPage.Controls.Add(this.changeCurrentDateCheckBox);
			resources.ApplyResources(this.currentTimeTabPage, "CurrentTimeTabPage");
			this.currentTimeTabPage.Name = "CurrentTimeTabPage";
			this.currentTimeTabPage.UseVisualStyleBackColor = true;
			// 
			// currentDateTimePicker
			// 
			resources.ApplyResources(this.currentDateTimePicker, "CurrentDateTimePicker");
			this.currentDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.currentDateTimePicker.Name = "CurrentDateTimePicker";
			// 
			// changeCurrentDateCheckBox
			// 
			resources.ApplyResources(this.changeCurrentDateCheckBox, "ChangeCurrentDateCheckBox");
			this.changeCurrentDateCheckBox.Name = "ChangeCurrentDateCheckBox";
			this.changeCurrentDateCheckBox.TabStop = false;
			this.changeCurrentDateCheckBox.UseVisualStyleBackColor = true;
			this.changeCurrentDateCheckBox.CheckedChanged += new System.EventHandler(this.OnChangeCurrentDateCheckedChanged);
			// 
			// shareModeTabPage
			// 
			this.shareModeTabPage.Controls.Add(this.applockLabel);
			this.shareModeTabPage.Controls.Add(this.label4);
			this.shareModeTabPage.Controls.Add(this.label23);
			this.shareModeTabPage.Controls.Add(this.developerInfoTextBox);
			this.shareModeTabPage.Controls.Add(this.acceptAllRadioButton);
			this.shareModeTabPage.Controls.Add(this.acceptForSiteRadioButton);
			this.shareModeTabPage.Controls.Add(this.ctpTargetGroupBox);
			this.shareModeTabPage.Controls.Add(this.acceptNoneRadioButton);
			resources.ApplyResources(this.shareModeTabPage, "ShareModeTabPage");
			this.shareModeTabPage.Name = "ShareModeTabPage";
			this.shareModeTabPage.UseVisualStyleBackColor = true;
			// 
			// applockLabel
			// 
			resources.ApplyResources(this.applockLabel, "ApplockLabel");
			this.applockLabel.Name = "ApplockLabel";
			// 
			// label23
			// 
			resources.ApplyResources(this.label23, "label23");
			this.label23.Name = "label23";
			// 
			// systemParamsTabPage
			// 
			this.systemParamsTabPage.Controls.Add(this.label17);
			this.systemParamsTabPage.Controls.Add(this.appEnvVariableLabel);
			this.systemParamsTabPage.Controls.Add(this.localEnvVariableTableGrid);
			this.systemParamsTabPage.Controls.Add(this.appEnvVariableTableGrid);
			resources.ApplyResources(this.systemParamsTabPage, "SystemParamsTabPage");
			this.systemParamsTabPage.Name = "SystemParamsTabPage";
			this.systemParamsTabPage.UseVisualStyleBackColor = true;
			// 
			// label17
			// 
			resources.ApplyResources(this.label17, "label17");
			this.label17.Name = "label17";
			// 
			// appEnvVariableLabel
			// 
			resources.ApplyResources(this.appEnvVariableLabel, "AppEnvVariableLabel");
			this.appEnvVariableLabel.Name = "AppEnvVariableLabel";
			// 
			// localEnvVariableTableGrid
			// 
			this.localEnvVariableTableGrid.InsertEnabled = true;
			this.localEnvVariableTableGrid.DeleteEnabled = true;
			resources.ApplyResources(this.localEnvVariableTableGrid, "LocalEnvVariableTableGrid");
			this.localEnvVariableTableGrid.BackColor = System.Drawing.Color.LightGray;
			this.localEnvVariableTableGrid.FullRowSelect = true;
			this.localEnvVariableTableGrid.ColumnHeaderVisible = true;
			this.localEnvVariableTableGrid.ShowGridLines = false;
			this.localEnvVariableTableGrid.RowHeaderVisible = true;
			this.localEnvVariableTableGrid.Name = "LocalEnvVariableTableGrid";
			this.localEnvVariableTableGrid.TabStop = false;
			this.localEnvVariableTableGrid.RowDeleting += new TalroRix.Contexer.TableGrid.RowCancelEventHandler(this.OnLocalParameterRowDeleting);
			// 
			// appEnvVariableTableGrid
			// 
			this.appEnvVariableTableGrid.InsertEnabled = true;
			this.appEnvVariableTableGrid.DeleteEnabled = true;
			resources.ApplyResources(this.appEnvVariableTableGrid, "AppEnvVariableTableGrid");
			this.appEnvVariableTableGrid.BackColor = System.Drawing.Color.LightGray;
			this.appEnvVariableTableGrid.FullRowSelect = true;
			this.appEnvVariableTableGrid.ColumnHeaderVisible = true;
			this.appEnvVariableTableGrid.ShowGridLines = false;
			this.appEnvVariableTableGrid.RowHeaderVisible = true;
			this.appEnvVariableTableGrid.Name = "AppEnvVariableTableGrid";
			this.appEnvVariableTableGrid.TabStop = false;
			this.appEnvVariableTableGrid.RowDeleting += new TalroRix.Contexer.TableGrid.RowCancelEventHandler(this.OnAppParameterRowDeleting);
			// 
			// basicTabPage
			// 
			this.basicTabPage.Controls.Add(this.enableCacheCheckBox);
			this.basicTabPage.Controls.Add(this.confirmCloseCheckBox);
			this.basicTabPage.Controls.Add(this.appHoldPathCheckBox);
			this.basicTabPage.Controls.Add(this.keepWindowCheckBox);
			this.basicTabPage.Controls.Add(this.previousSettingCheckBox);
			this.basicTabPage.Controls.Add(this.autoApplyUpdateCheckBox);
			this.basicTabPage.Controls.Add(this.showAppsMenuCheckBox);
			this.basicTabPage.Controls.Add(this.label8);
			this.basicTabPage.Controls.Add(this.label9);
			this.basicTabPage.Controls.Add(this.label10);
			this.basicTabPage.Controls.Add(this.label11);
			this.basicTabPage.Controls.Add(this.excelFolderTextBox);
			this.basicTabPage.Controls.Add(this.pictureFolderTextBox);
			this.basicTabPage.Controls.Add(this.attachmentFolderTextBox);
			this.basicTabPage.Controls.Add(this.textFolderSelectBox);
			resources.ApplyResources(this.basicTabPage, "BasicTabPage");
			this.basicTabPage.Name = "BasicTabPage";
			this.basicTabPage.UseVisualStyleBackColor = true;
			// 
			// enableCacheCheckBox
			// 
			resources.ApplyResources(this.enableCacheCheckBox, "EnableCacheCheckBox");
			this.enableCacheCheckBox.Name = "EnableCacheCheckBox";
			this.enableCacheCheckBox.UseVisualStyleBackColor = true;
			// 
			// confirmCloseCheckBox
			// 
			resources.ApplyResources(this.confirmCloseCheckBox, "ConfirmCloseCheckBox");
			this.confirmCloseCheckBox.Name = "ConfirmCloseCheckBox";
			this.confirmCloseCheckBox.UseVisualStyleBackColor = true;
			// 
			// appHoldPathCheckBox
			// 
			resources.ApplyResources(this.appHoldPathCheckBox, "AppHoldPathCheckBox");
			this.appHoldPathCheckBox.Name = "AppHoldPathCheckBox";
			this.appHoldPathCheckBox.UseVisualStyleBackColor = true;
			this.appHoldPathCheckBox.CheckedChanged += new System.EventHandler(this.OnAppHoldPathCheckedChanged);
			// 
			// keepWindowCheckBox
			// 
			resources.ApplyResources(this.keepWindowCheckBox, "KeepWindowCheckBox");
			this.keepWindowCheckBox.Name = "KeepWindowCheckBox";
			this.keepWindowCheckBox.UseVisualStyleBackColor = true;
			// 
			// previousSettingCheckBox
			// 
			resources.ApplyResources(this.previousSettingCheckBox, "PreviousSettingCheckBox");
			this.previousSettingCheckBox.Name = "PreviousSettingCheckBox";
			this.previousSettingCheckBox.UseVisualStyleBackColor = true;
			// 
			// autoApplyUpdateCheckBox
			// 
			resources.ApplyResources(this.autoApplyUpdateCheckBox, "AutoApplyUpdateCheckBox");
			this.autoApplyUpdateCheckBox.Name = "AutoApplyUpdateCheckBox";
			this.autoApplyUpdateCheckBox.UseVisualStyleBackColor = true;
			// 
			// showAppsMenuCheckBox
			// 
			resources.ApplyResources(this.showAppsMenuCheckBox, "ShowAppsMenuCheckBox");
			this.showAppsMenuCheckBox.Name = "ShowAppsMenuCheckBox";
			this.showAppsMenuCheckBox.UseVisualStyleBackColor = true;
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// excelFolderTextBox
			// 
			resources.ApplyResources(this.excelFolderTextBox, "ExcelFolderTextBox");
			this.excelFolderTextBox.Name = "ExcelFolderTextBox";
			this.excelFolderTextBox.SelectDetail += new System.EventHandler(this.OnExcelFolderSelect);
			// 
			// pictureFolderTextBox
			// 
			resources.ApplyResources(this.pictureFolderTextBox, "PictureFolderTextBox");
			this.pictureFolderTextBox.Name = "PictureFolderTextBox";
			this.pictureFolderTextBox.SelectDetail += new System.EventHandler(this.OnPictureFolderSelect);
			// 
			// attachmentFolderTextBox
			// 
			resources.ApplyResources(this.attachmentFolderTextBox, "AttachmentFolderTextBox");
			this.attachmentFolderTextBox.Name = "AttachmentFolderTextBox";
			this.attachmentFolderTextBox.SelectDetail += new System.EventHandler(this.OnAttachmentFolderSelect);
			// 
			// textFolderSelectBox
			// 
			resources.ApplyResources(this.textFolderSelectBox, "TextFolderSelectBox");
			this.textFolderSelectBox.Name = "TextFolderSelectBox";
			this.textFolderSelectBox.SelectDetail += new System.EventHandler(this.OnTextFolderSelect);
			// 
			// pathTabPage
			// 
			this.pathTabPage.Controls.Add(this.commonFolderSelectBox);
			this.pathTabPage.Controls.Add(this.pathTableGrid);
			this.pathTabPage.Controls.Add(this.label32);
			resources.ApplyResources(this.pathTabPage, "PathTabPage");
			this.pathTabPage.Name = "PathTabPage";
			this.pathTabPage.UseVisualStyleBackColor = true;
			// 
			// commonFolderSelectBox
			// 
			resources.ApplyResources(this.commonFolderSelectBox, "CommonFolderSelectBox");
			this.commonFolderSelectBox.Name = "CommonFolderSelectBox";
			this.commonFolderSelectBox.SelectDetail += new System.EventHandler(this.OnCommonFolderSelect);
			// 
			// pathTableGrid
			// 
			pathTableGrid.ReorderEnabled = false;
			resources.ApplyResources(this.pathTableGrid, "PathTableGrid");
			this.pathTableGrid.BackColor = System.Drawing.Color.LightGray;
			this.pathTableGrid.FullRowSelect = true;
			this.pathTableGrid.ColumnHeaderVisible = true;
			this.pathTableGrid.ShowGridLines = true;
			this.pathTableGrid.RowHeaderVisible = false;
			this.pathTableGrid.Name = "PathTableGrid";
			this.pathTableGrid.TabStop = false;
			// 
			// label32
			// 
			resources.ApplyResources(this.label32, "label32");
			this.label32.Name = "label32";
			// 
			// networkTabPage
			// 
			this.networkTabPage.Controls.Add(this.label25);
			this.networkTabPage.Controls.Add(this.proxyGroupBox);
			this.networkTabPage.Controls.Add(this.proxyCheckBox);
			resources.ApplyResources(this.networkTabPage, "NetworkTabPage");
			this.networkTabPage.Name = "NetworkTabPage";
			this.networkTabPage.UseVisualStyleBackColor = true;
			// 
			// label25
			// 
			resources.ApplyResources(this.label25, "label25");
			this.label25.Name = "label25";
			// 
			// proxyGroupBox
			// 
			resources.ApplyResources(this.proxyGroupBox, "ProxyGroupBox");
			this.proxyGroupBox.Controls.Add(this.label20);
			this.proxyGroupBox.Controls.Add(this.label19);
			this.proxyGroupBox.Controls.Add(this.proxyPassTextBox);
			this.proxyGroupBox.Controls.Add(this.proxyAddrTextBox);
			this.proxyGroupBox.Controls.Add(this.label7);
			this.proxyGroupBox.Controls.Add(this.proxyUserTextBox);
			this.proxyGroupBox.Name = "ProxyGroupBox";
			this.proxyGroupBox.TabStop = false;
			// 
			// label20
			// 
			resources.ApplyResources(this.label20, "label20");
			this.label20.Name = "label20";
			// 
			// label19
			// 
			resources.ApplyResources(this.label19, "label19");
			this.label19.Name = "label19";
			// 
			// proxyPassTextBox
			// 
			resources.ApplyResources(this.proxyPassTextBox, "ProxyPassTextBox");
			this.proxyPassTextBox.Name = "ProxyPassTextBox";
			this.proxyPassTextBox.UseSystemPasswordChar = true;
			// 
			// proxyAddrTextBox
			// 
			resources.ApplyResources(this.proxyAddrTextBox, "ProxyAddrTextBox");
			this.proxyAddrTextBox.Name = "ProxyAddrTextBox";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// proxyUserTextBox
			// 
			resources.ApplyResources(this.proxyUserTextBox, "ProxyUserTextBox");
			this.proxyUserTextBox.Name = "ProxyUserTextBox";
			// 
			// proxyCheckBox
			// 
			resources.ApplyResources(this.proxyCheckBox, "ProxyCheckBox");
			this.proxyCheckBox.Name = "ProxyCheckBox";
			this.proxyCheckBox.UseVisualStyleBackColor = true;
			this.proxyCheckBox.CheckedChanged += new System.EventHandler(this.OnProxyCheckedChanged);
			// 
			// siteServerTabPage
			// 
			this.siteServerTabPage.Controls.Add(this.label36);
			this.siteServerTabPage.Controls.Add(this.serverGroupBox);
			this.siteServerTabPage.Controls.Add(this.useDefaultServerCheckBox);
			resources.ApplyResources(this.siteServerTabPage, "SiteServerTabPage");
			this.siteServerTabPage.Name = "SiteServerTabPage";
			this.siteServerTabPage.UseVisualStyleBackColor = true;
			// 
			// label36
			// 
			resources.ApplyResources(this.label36, "label36");
			this.label36.Name = "label36";
			// 
			// serverGroupBox
			// 
			resources.ApplyResources(this.serverGroupBox, "ServerGroupBox");
			this.serverGroupBox.Controls.Add(this.label13);
			this.serverGroupBox.Controls.Add(this.licenseUriTextBox);
			this.serverGroupBox.Controls.Add(this.label12);
			this.serverGroupBox.Controls.Add(this.siteServerUrlTextBox);
			this.serverGroupBox.Name = "ServerGroupBox";
			this.serverGroupBox.TabStop = false;
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// licenseUriTextBox
			// 
			resources.ApplyResources(this.licenseUriTextBox, "LicenseUriTextBox");
			this.licenseUriTextBox.Name = "LicenseUriTextBox";
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// siteServerUrlTextBox
			// 
			resources.ApplyResources(this.siteServerUrlTextBox, "SiteServerUrlTextBox");
			this.siteServerUrlTextBox.Name = "SiteServerUrlTextBox";
			// 
			// useDefaultServerCheckBox
			// 
			resources.ApplyResources(this.useDefaultServerCheckBox, "UseDefaultServerCheckBox");
			this.useDefaultServerCheckBox.Name = "UseDefaultServerCheckBox";
			this.useDefaultServerCheckBox.UseVisualStyleBackColor = true;
			this.useDefaultServerCheckBox.CheckedChanged += new System.EventHandler(this.OnUseDefaultServerCheckedChanged);
			// 
			// templateTabPage
			// 
			this.templateTabPage.Controls.Add(this.subLicensedCheckBox);
			this.templateTabPage.Controls.Add(this.label16);
			this.templateTabPage.Controls.Add(this.vendorGroupBox);
			this.templateTabPage.Controls.Add(this.customerDevelopLockedCheckBox);
			resources.ApplyResources(this.templateTabPage, "TemplateTabPage");
			this.templateTabPage.Name = "TemplateTabPage";
			this.templateTabPage.UseVisualStyleBackColor = true;
			// 
			// subLicensedCheckBox
			// 
			resources.ApplyResources(this.subLicensedCheckBox, "SubLicensedCheckBox");
			this.subLicensedCheckBox.Name = "SubLicensedCheckBox";
			this.subLicensedCheckBox.UseVisualStyleBackColor = true;
			this.subLicensedCheckBox.CheckedChanged += new System.EventHandler(this.OnSubLicensedCheckedChanged);
			// 
			// label16
			// 
			resources.ApplyResources(this.label16, "label16");
			this.label16.Name = "label16";
			// 
			// vendorGroupBox
			// 
			this.vendorGroupBox.Controls.Add(this.vendorAppVersionTextBox);
			this.vendorGroupBox.Controls.Add(this.label26);
			this.vendorGroupBox.Controls.Add(this.label27);
			this.vendorGroupBox.Controls.Add(this.label28);
			this.vendorGroupBox.Controls.Add(this.vendorIdTextBox);
			this.vendorGroupBox.Controls.Add(this.vendorAppIdTextBox);
			resources.ApplyResources(this.vendorGroupBox, "VendorGroupBox");
			this.vendorGroupBox.Name = "VendorGroupBox";
			this.vendorGroupBox.TabStop = false;
			// 
			// vendorAppVersionTextBox
			// 
			resources.ApplyResources(this.vendorAppVersionTextBox, "VendorAppVersionTextBox");
			this.vendorAppVersionTextBox.Name = "VendorAppVersionTextBox";
			// 
			// label26
			// 
			resources.ApplyResources(this.label26, "label26");
			this.label26.Name = "label26";
			// 
			// label27
			// 
			resources.ApplyResources(this.label27, "label27");
			this.label27.Name = "label27";
			// 
			// label28
			// 
			resources.ApplyResources(this.label28, "label28");
			this.label28.Name = "label28";
			// 
			// vendorIdTextBox
			// 
			resources.ApplyResources(this.vendorIdTextBox, "VendorIdTextBox");
			this.vendorIdTextBox.Name = "VendorIdTextBox";
			// 
			// vendorAppIdTextBox
			// 
			resources.ApplyResources(this.vendorAppIdTextBox, "VendorAppIdTextBox");
			this.vendorAppIdTextBox.Name = "VendorAppIdTextBox";
			// 
			// customerDevelopLockedCheckBox
			// 
			resources.ApplyResources(this.customerDevelopLockedCheckBox, "CustomerDevelopLockedCheckBox");
			this.customerDevelopLockedCheckBox.Checked = true;
			this.customerDevelopLockedCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.customerDevelopLockedCheckBox.Name = "CustomerDevelopLockedCheckBox";
			this.customerDevelopLockedCheckBox.UseVisualStyleBackColor = true;
			// 
			// devToolTabPage
			// 
			this.devToolTabPage.Controls.Add(this.exportEachCheckBox);
			this.devToolTabPage.Controls.Add(this.exportComboBox);
			this.devToolTabPage.Controls.Add(this.defExportButton);
			resources.ApplyResources(this.devToolTabPage, "DevToolTabPage");
			this.devToolTabPage.Name = "DevToolTabPage";
			this.devToolTabPage.UseVisualStyleBackColor = true;
			// 
			// exportEachCheckBox
			// 
			resources.ApplyResources(this.exportEachCheckBox, "ExportEachCheckBox");
			this.exportEachCheckBox.Name = "ExportEachCheckBox";
			this.exportEachCheckBox.UseVisualStyleBackColor = true;
			// 
			// exportComboBox
			// 
			this.exportComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.exportComboBox.FormattingEnabled = true;
			this.exportComboBox.Items.AddRange(new object[] {
            resources.GetString("exportComboBox.Items"),
            resources.GetString("exportComboBox.Items1")});
			resources.ApplyResources(this.exportComboBox, "exportComboBox");
			this.exportComboBox.Name = "exportComboBox";
			// 
			// defExportButton
			// 
			resources.ApplyResources(this.defExportButton, "DefExportButton");
			this.defExportButton.Name = "DefExportButton";
			this.defExportButton.UseVisualStyleBackColor = true;
			this.defExportButton.Click += new System.EventHandler(this.OnDefExportButtonClick);
			// 
			// PreferenceForm
			// 
			this.AcceptButton = this.registerButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.flowLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PreferenceForm";
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.OnHelpButtonClicked);
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ctpTargetGroupBox.ResumeLayout(false);
			this.ctpTargetGroupBox.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.appInfoTabPage.ResumeLayout(false);
			this.appInfoTabPage.PerformLayout();
			this.currentTimeTabPage.ResumeLayout(false);
			this.currentTimeTabPage.PerformLayout();
			this.shareModeTabPage.ResumeLayout(false);
			this.shareModeTabPage.PerformLayout();
			this.systemParamsTabPage.ResumeLayout(false);
			this.systemParamsTabPage.PerformLayout();
			this.basicTabPage.ResumeLayout(false);
			this.basicTabPage.PerformLayout();
			this.pathTabPage.ResumeLayout(false);
			this.pathTabPage.PerformLayout();
			this.networkTabPage.ResumeLayout(false);
			this.networkTabPage.PerformLayout();
			this.proxyGroupBox.ResumeLayout(false);
			this.proxyGroupBox.PerformLayout();
			this.siteServerTabPage.ResumeLayout(false);
			this.siteServerTabPage.PerformLayout();
			this.serverGroupBox.ResumeLayout(false);
			this.serverGroupBox.PerformLayout();
			this.templateTabPage.ResumeLayout(false);
			this.templateTabPage.PerformLayout();
			this.vendorGroupBox.ResumeLayout(false);
			this.vendorGroupBox.PerformLayout();
			this.devToolTabPage.ResumeLayout(false);
			this.devToolTabPage.PerformLayout();
			this.ResumeLayout(false);

        }

#region フィールド

		/// <summary>
		/// フォームの部品の寄せ場
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// 登録ボタン
		/// </summary>
		private System.Windows.Forms.Button registerButton;
		
		/// <summary>
		/// ボタンのパネル
		/// </summary>
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;

		/// <summary>
		/// パスワード
		/// </summary>
		private System.Windows.Forms.TextBox passwordTextBox;

		/// <summary>
		/// サイトID
		/// </summary>
		private System.Windows.Forms.TextBox customerSiteIdTextBox;

		private System.Windows.Forms.Label label5;

		private System.Windows.Forms.Label label6;

		/// <summary>
		/// アプリ環境変数のテーブルグリッド
		/// </summary>
		private TableGrid appEnvVariableTableGrid;
		
		private System.Windows.Forms.Label label3;

		/// <summary>
		/// プロジェクト名
		/// </summary>
		private System.Windows.Forms.TextBox projectNameTextBox;

		/// <summary>
		/// ページ管理
		/// </summary>
		private System.Windows.Forms.TabControl tabControl1;

		/// <summary>
		/// 配布設定ページ
		/// </summary>
		private System.Windows.Forms.TabPage shareModeTabPage;

		/// <summary>
		/// 環境変数ページ
		/// </summary>
		private System.Windows.Forms.TabPage systemParamsTabPage;

		private System.Windows.Forms.Label label7;

		/// <summary>
		/// アプリケーション情報ページ
		/// </summary>
		private System.Windows.Forms.TabPage appInfoTabPage;

		/// <summary>
		/// 基本設定ページ
		/// </summary>
		private System.Windows.Forms.TabPage basicTabPage;

		/// <summary>
		/// Loaded from and saved to AppConstants.ShowMessages; left unloaded and disabled in the
		/// personal edition.
		/// </summary>
		private System.Windows.Forms.CheckBox showAppsMenuCheckBox;

		/// <summary>
		/// 以前使用されていた業務を復元する
		/// </summary>
		private System.Windows.Forms.CheckBox previousSettingCheckBox;

		/// <summary>
		/// アップデートを自動で適用する
		/// </summary>
		private System.Windows.Forms.CheckBox autoApplyUpdateCheckBox;

		/// <summary>
		/// フォルダパスラベル
		/// </summary>
		private System.Windows.Forms.Label label8;

		/// <summary>
		/// フォルダパスラベル
		/// </summary>
		private System.Windows.Forms.Label label9;

		/// <summary>
		/// フォルダパスラベル
		/// </summary>
		private System.Windows.Forms.Label label10;

		/// <summary>
		/// フォルダパスラベル
		/// </summary>
		private System.Windows.Forms.Label label11;

		/// <summary>
		/// カレント時間を変更する
		/// </summary>
		private System.Windows.Forms.CheckBox changeCurrentDateCheckBox;
		
		/// <summary>
		/// Shows and stores the project's remark, not its name.
		/// </summary>
		private System.Windows.Forms.TextBox appTitleTextBox;

		private System.Windows.Forms.Label label15;

		/// <summary>
		/// ローカル環境変数のテーブルグリッド
		/// </summary>
		private TableGrid localEnvVariableTableGrid;

		private System.Windows.Forms.Label label17;

		/// <summary>
		/// 環境変数一覧ラベル
		/// </summary>
		private System.Windows.Forms.Label appEnvVariableLabel;

		/// <summary>
		/// 確認用パスワード
		/// </summary>
		private System.Windows.Forms.TextBox passwordConfirmTextBox;

		private System.Windows.Forms.Label label1;

		/// <summary>
		/// 非配布
		/// </summary>
		private System.Windows.Forms.RadioButton acceptNoneRadioButton;

		/// <summary>
		/// 指定共有サーバー配布
		/// </summary>
		private System.Windows.Forms.RadioButton acceptForSiteRadioButton;

		/// <summary>
		/// 全社配布
		/// </summary>
		private System.Windows.Forms.RadioButton acceptAllRadioButton;
		
		private System.Windows.Forms.Label label4;
		
		/// <summary>
		/// Holds the project's ContactInfo, saved only under the ContextKind.Talrorix license.
		/// </summary>
		private System.Windows.Forms.TextBox developerInfoTextBox;
		
		/// <summary>
		/// プロキシアドレス
		/// </summary>
		private System.Windows.Forms.TextBox proxyAddrTextBox;

		/// <summary>
		/// プロキシユーザー
		/// </summary>
		private System.Windows.Forms.TextBox proxyUserTextBox;

		/// <summary>
		/// プロキシパスワード
		/// </summary>
		private System.Windows.Forms.TextBox proxyPassTextBox;

		/// <summary>
		/// ネットワークページ
		/// </summary>
		private System.Windows.Forms.TabPage networkTabPage;

		/// <summary>
		/// プロキシを使用する
		/// </summary>
		private System.Windows.Forms.CheckBox proxyCheckBox;

		/// <summary>
		/// プロキシ設定
		/// </summary>
		private System.Windows.Forms.GroupBox proxyGroupBox;

		private System.Windows.Forms.Label label20;

		private System.Windows.Forms.Label label19;

		private System.Windows.Forms.Label label18;

		/// <summary>
		/// 更新日
		/// </summary>
		private System.Windows.Forms.TextBox registerDateTextBox;

		/// <summary>
		/// 作成日
		/// </summary>
		private System.Windows.Forms.TextBox createDateTextBox;

		/// <summary>
		/// 更新者
		/// </summary>
		private System.Windows.Forms.TextBox registerUserTextBox;

		/// <summary>
		/// 作成者
		/// </summary>
		private System.Windows.Forms.TextBox createUserTxtBox;

		private System.Windows.Forms.Label label21;

		private System.Windows.Forms.Label label22;

		/// <summary>
		/// 業務アプリファイルのパス
		/// </summary>
		private System.Windows.Forms.TextBox ctpPathTextBox;

		private System.Windows.Forms.Label label23;

		private System.Windows.Forms.Label label25;

		/// <summary>
		/// Loaded from and saved to AppConstants.AllowRetry.
		/// </summary>
		private System.Windows.Forms.CheckBox keepWindowCheckBox;

		/// <summary>
		/// テンプレートページ
		/// </summary>
		private System.Windows.Forms.TabPage templateTabPage;

		private System.Windows.Forms.Label label28;

		/// <summary>
		/// ベンダー製品ID
		/// </summary>
		private System.Windows.Forms.TextBox vendorAppIdTextBox;

		private System.Windows.Forms.Label label27;
		
		/// <summary>
		/// ベンダーID
		/// </summary>
		private System.Windows.Forms.TextBox vendorIdTextBox;

		/// <summary>
		/// 開発ツールタブページ
		/// </summary>
		private System.Windows.Forms.TabPage devToolTabPage;

		/// <summary>
		/// 個別に出力する
		/// </summary>
		private System.Windows.Forms.CheckBox exportEachCheckBox;

		/// <summary>
		/// 定義出力種別
		/// </summary>
		private System.Windows.Forms.ComboBox exportComboBox;

		/// <summary>
		/// 定義出力実行ボタン
		/// </summary>
		private System.Windows.Forms.Button defExportButton;
		
		/// <summary>
		/// サーバー設定
		/// </summary>
		private System.Windows.Forms.GroupBox serverGroupBox;

		private System.Windows.Forms.Label label13;

		/// <summary>
		/// ライセンス管理サーバー
		/// </summary>
		private System.Windows.Forms.TextBox licenseUriTextBox;

		private System.Windows.Forms.Label label12;

		/// <summary>
		/// サイトサーバ
		/// </summary>
		private System.Windows.Forms.TextBox siteServerUrlTextBox;

		/// <summary>
		/// デフォルトサーバーを使用する
		/// </summary>
		private System.Windows.Forms.CheckBox useDefaultServerCheckBox;

		/// <summary>
		/// サーバーページ
		/// </summary>
		private System.Windows.Forms.TabPage siteServerTabPage;

		/// <summary>
		/// 更新回数
		/// </summary>
		private System.Windows.Forms.TextBox incrementCountTextBox;

		/// <summary>
		/// ベンダー情報
		/// </summary>
		private System.Windows.Forms.GroupBox vendorGroupBox;
		
		/// <summary>
		/// カレント時刻ページ
		/// </summary>
		private System.Windows.Forms.TabPage currentTimeTabPage;

		/// <summary>
		/// カレント時刻日時ピッカー
		/// </summary>
		private System.Windows.Forms.DateTimePicker currentDateTimePicker;

		/// <summary>
		/// PC固有設定値のクリアボタン
		/// </summary>
		private System.Windows.Forms.Button clearLocalSettingsButton;

		/// <summary>
		/// 開発時間（分）
		/// </summary>
		private System.Windows.Forms.TextBox developmentMinutesTextBox;

		private System.Windows.Forms.Label label14;

		/// <summary>
		/// パスページ
		/// </summary>
		private System.Windows.Forms.TabPage pathTabPage;

		private System.Windows.Forms.Label label32;

		private System.Windows.Forms.Label label34;

		private System.Windows.Forms.Label label33;

		/// <summary>
		/// 閉じるボタン
		/// </summary>
		private System.Windows.Forms.Button closeButton;

		private System.Windows.Forms.Label label36;
		
		/// <summary>
		/// パスのテーブルグリッド
		/// </summary>
		private TableGrid pathTableGrid;

		/// <summary>
		/// 業務ごとのパスを使用する
		/// </summary>
		private System.Windows.Forms.CheckBox appHoldPathCheckBox;
		
		/// <summary>
		/// 入出力フォルダ
		/// </summary>
		private DetailSelectBox textFolderSelectBox;

		/// <summary>
		/// Excelフォルダ
		/// </summary>
		private DetailSelectBox excelFolderTextBox;

		/// <summary>
		/// 共通フォルダ
		/// </summary>
		private DetailSelectBox commonFolderSelectBox;

		/// <summary>
		/// 添付ファイルフォルダ
		/// </summary>
		private DetailSelectBox attachmentFolderTextBox;

		/// <summary>
		/// 画像フォルダ
		/// </summary>
		private DetailSelectBox pictureFolderTextBox;
		
		/// <summary>
		/// Enabled by the same rule as the share-mode radio buttons.
		/// </summary>
		private System.Windows.Forms.GroupBox ctpTargetGroupBox;

		private System.Windows.Forms.Label label2;

		/// <summary>
		/// Only its Enabled state is set by this form; its text is neither loaded nor saved here.
		/// </summary>
		private System.Windows.Forms.TextBox appDescriptionTextBox;

		/// <summary>
		/// Checked means DevelopLocked is false.
		/// </summary>
		private System.Windows.Forms.CheckBox customerDevelopLockedCheckBox;

		private System.Windows.Forms.Label label16;

		/// <summary>
		/// Stored as -1 when checked and 0 when unchecked under the ConfirmClose key.
		/// </summary>
		private System.Windows.Forms.CheckBox confirmCloseCheckBox;

		/// <summary>
		/// Shows the sub-license lock message when a sub-license exists.
		/// </summary>
		private System.Windows.Forms.Label applockLabel;

		/// <summary>
		/// サブライセンス
		/// </summary>
		private System.Windows.Forms.CheckBox subLicensedCheckBox;

		/// <summary>
		/// 適用ボタン
		/// </summary>
		private System.Windows.Forms.Button applyButton;
		
		/// <summary>
		/// 業務アプリファイルのフォルダを開くボタン
		/// </summary>
		private System.Windows.Forms.Button openCtpFolderButton;

		/// <summary>
		/// バージョン
		/// </summary>
		private System.Windows.Forms.TextBox vendorAppVersionTextBox;

		private System.Windows.Forms.Label label26;

		/// <summary>
		/// Holds the project's IsOffline flag, separate from the AppConstants.IsOffline proxy flag.
		/// </summary>
		private System.Windows.Forms.CheckBox enableCacheCheckBox;

		#endregion
	}
}
