/*
 * Drives MainForm's designer dialogs through reflection and simulated clicks, then checks the
 * resulting Project definitions, mostly both in memory and after a ProjectSerializer save and
 * reload. Each test queues answers on a Driver with On, OnFileDialog, OnMessageBox or
 * OnRefusedName. It then fires a MainForm handler by name with RunHandler, or a ribbon item by
 * caption with ClickRibbonCommand. Driver.Answer is passed to AppHost.Run as the callback for
 * opened forms, and it runs the first queued action whose type matches the form. Results are
 * copied into locals and asserted after Run returns, together with empty Dialogs, ThreadExceptions
 * and Driver.Pending, which shows that every queued answer was used.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// 設計の仕事(パネル・エンティティ・区分・シート・メニュー・ウィザード・グループ・設定の各エディタ)を、
	/// MainForm のハンドラと同じく開き、利用者と同じく入力して OK を押し、Project の定義が変わること
	/// (必要なところは ProjectSerializer で保存・再読込しても残ること)を確かめます。
	/// </summary>
	public class DesignJobsTests : IDisposable
	{
		/// <summary>このテストで作った一時フォルダ</summary>
		private readonly System.Collections.Generic.List<string> folders = new System.Collections.Generic.List<string>();

		/// <summary>
		/// xUnit disposes each per-test instance after its test, so this removes every folder
		/// NewTempFolder made in that test. Folders that are already gone are skipped.
		/// </summary>
		public void Dispose()
		{
			foreach (string folder in folders)
			{
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// 設定(mcPreference_Click)でサイトサーバーの URL と業務ごとのフォルダを入れて登録すると、URL は ini に、
		/// フォルダは業務アプリのパラメータに入り、保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void PreferenceFormSavesSiteUrlToIniAndAppFolderToProject()
		{
			string folder = NewTempFolder();
			string iniPath = Path.Combine(folder, "test.ini");
			string reloadedTextPath = null;
			bool answered = false;
			int confirmClose = -1;
			var result = AppHost.Run((main, r) =>
			{
				// The static settings the form touches are captured here and put back in the
				// finally block, so later tests see the original INI path, site URL, licence
				// server, data folder and close confirmation.
				int oldConfirmClose = SettingManager.GetValue("ConfirmClose", -1);
				string oldIni = IniSettings.IniFilePath;
				string oldSite = SiteContext.SiteServerUrl;
				string oldLicense = LicenseManager.IsServerConfigured ? LicenseManager.ServerUrl : null;
				string oldDataPath = AppConstants.ExtraTextC;
				// Points the INI file at the temp folder, so the form's register writes there and
				// the assertions can read it.
				IniSettings.IniFilePath = iniPath;
				AppConstants.ExtraTextC = folder;
				try
				{
					RunHandler(main, "mcPreference_Click");
					// Read inside try, before the finally block restores the old value.
					confirmClose = SettingManager.GetValue("ConfirmClose", -1);
				}
				finally
				{
					SettingManager.SetValue("ConfirmClose", oldConfirmClose);
					AppConstants.ExtraTextC = oldDataPath;
					IniSettings.IniFilePath = oldIni;
					SiteContext.SiteServerUrl = oldSite;
					LicenseManager.ServerUrl = oldLicense;
				}
				// Runs after the globals are restored. TEXTPATH is a project parameter, so it
				// survives the save.
				reloadedTextPath = SaveAndReload(main, folder).GetAppParameter("TEXTPATH");
			}, form =>
			{
				// The form is filled only once; any other form gets false.
				if (!(form is PreferenceForm) || answered)
					return false;
				answered = true;
				UiRun.AssertLaidOut(form, "RegisterButton", "CloseButton", "ApplyButton", "AppInfoTabPage", "BasicTabPage", "SiteServerTabPage", "label3", "ClearLocalSettingsButton", "AppHoldPathCheckBox", "UseDefaultServerCheckBox");
				// 何も変えずに適用しても、PC ごとのフォルダはそのまま残る
				Field<Button>(form, "applyButton").PerformClick();
				Field<CheckBox>(form, "useDefaultServerCheckBox").Checked = false;
				// The URL contains &, so the INI assertion checks that it is written escaped as
				// &amp;.
				Field<TextBox>(form, "siteServerUrlTextBox").Text = "http://127.0.0.1:9/site/?a=1&b=2";
				Field<CheckBox>(form, "appHoldPathCheckBox").Checked = true;
				Field<Control>(form, "textFolderSelectBox").Text = folder;
				Field<CheckBox>(form, "confirmCloseCheckBox").Checked = false;
				Field<Button>(form, "registerButton").PerformClick();
				return true;
			});

			Assert.True(answered, "PreferenceForm not shown");
			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Contains("<LoginUri value=\"http://127.0.0.1:9/site/?a=1&amp;b=2\"/>", File.ReadAllText(iniPath));
			Assert.Contains("<DataFilePath value=\"" + folder + "\"/>", File.ReadAllText(iniPath));
			Assert.Equal(folder, reloadedTextPath);
			// 終了時の確認を外して登録すると、次に開いたときも外れている(-1 はオン)
			Assert.NotEqual(-1, confirmClose);
		}

		/// <summary>
		/// 販売店ライセンス(AccountMode.Dealer)でデベロッパー版が有効なとき、設定(mcPreference_Click)に開発ツールの
		/// タブが出て、定義出力を「XMLデータ」で押すと、業務アプリのフォルダへ業務アプリのファイル名で定義の XML が書かれます。
		/// </summary>
		[Fact]
		public void DealerLicenceExportsDefinitionsAsXmlFromPreferenceForm()
		{
			string folder = NewTempFolder();
			bool devToolShown = false;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				// The licence mode and level are static, so both are saved and restored around the
				// handler.
				AccountMode oldMode = Startup.LicenseMode;
				LicenseLevel oldLevel = MainForm.currentLicense;
				// ライセンスの確認を通った後と同じく、販売店ライセンスとデベロッパー版を有効にする
				Startup.LicenseMode = AccountMode.Dealer;
				MainForm.currentLicense = LicenseLevel.Developer;
				try
				{
					AddPanel(main, driver, "受注");
					// The export goes beside the project file under its base name, so app.ctp in
					// folder leads to app.xml.
					main.Project.AppFullPath = Path.Combine(folder, "app.ctp");
					driver.On<PreferenceForm>(form =>
					{
						TabControl tabs = Field<TabControl>(form, "tabControl1");
						// Records whether the dealer licence put the tab into the control, before
						// the tab is selected.
						devToolShown = tabs.TabPages.Contains(Field<TabPage>(form, "devToolTabPage"));
						tabs.SelectedTab = Field<TabPage>(form, "devToolTabPage");
						Field<ComboBox>(form, "exportComboBox").SelectedIndex = 1;
						Field<Button>(form, "defExportButton").PerformClick();
						form.Close();
					});
					RunHandler(main, "mcPreference_Click");
				}
				finally
				{
					Startup.LicenseMode = oldMode;
					MainForm.currentLicense = oldLevel;
				}
			}, driver.Answer);

			Assert.True(devToolShown, "the developer tools tab was not shown");
			Assert.Empty(result.ThreadExceptions);
			// The completion message is expected among Dialogs, so this test does not require
			// Dialogs to be empty.
			Assert.Contains(result.Dialogs, d => d.Contains("xmlファイルを生成しました"));
			var xml = new System.Xml.XmlDocument();
			xml.Load(Path.Combine(folder, "app.xml"));
			Assert.Equal("業務アプリ", xml.DocumentElement.Name);
			// The root element must be 業務アプリ, with a コンテキスト child whose ID attribute is 受注.
			Assert.NotNull(xml.SelectSingleNode("/業務アプリ/コンテキスト[@ID='受注']"));
		}

		/// <summary>
		/// フォームのパネルで、名前が与えられれば「新規」を押し、各入力欄に入れて Enter を押してから「確定」を押します。
		/// </summary>
		private static void EnterRow(Context panel, string name, string age)
		{
			// A null name means the current row is edited instead of a new one. Only the non-null
			// values are typed.
			FormDesignerPanel form = panel.GetCachedSource().DesignerPanel;
			if (name != null)
				Field<Button>(form, "newButton").PerformClick();
			// OnFieldKeyDown is non-public. Invoking it with Return stands in for pressing Enter
			// in the field.
			MethodInfo keyDown = typeof(FormDesignerPanel).GetMethod("OnFieldKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (var entry in new[] { Tuple.Create("名前", name), Tuple.Create("年齢", age) })
			{
				if (entry.Item2 == null)
					continue;
				Control field = panel.StoreState.FindValueItem(panel.GetProperty(entry.Item1)).HostControl;
				// DoEvents after Focus lets the focus handlers run before the text changes.
				field.Focus();
				Application.DoEvents();
				field.Text = entry.Item2;
				keyDown.Invoke(form, new object[] { field, new KeyEventArgs(Keys.Return) });
			}
			Field<Button>(form, "registerButton").PerformClick();
			// Processes the messages posted by 確定 before the caller reads the rows.
			Application.DoEvents();
		}

		/// <summary>パネルのエンティティの行(名前/年齢、並べ替え済み)</summary>
		private static string[] Rows(Context panel)
		{
			// Values come from the entity's DataList, indexed by each property's attribute, so
			// only rows that reached the entity are counted. They are sorted for an order-free
			// comparison.
			return panel.EntityClass.DataList.Select(d => d[panel.GetProperty("名前").Attribute] + "/" + d[panel.GetProperty("年齢").Attribute]).OrderBy(s => s).ToArray();
		}

		/// <summary>
		/// パネルの追加(mcConvert_ExecuteEvent → AddPanelForm)で名前・新しいシート・表形式を選んで追加すると、
		/// その名前のパネルが新しいシートに載り、選択され、保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void AddPanelFormAddsPanelOnNewSheet()
		{
			string folder = NewTempFolder();
			Context panel = null;
			Project reloaded = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				panel = AddPanel(main, driver, "受注");
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			// An empty Pending shows that AddPanelForm was opened and answered.
			Assert.Empty(driver.Pending);
			Assert.NotNull(panel);
			Assert.Equal("受注", panel.Id);
			Assert.Equal(ContextLayout.ViewMode2.Table, panel.StoreState.ViewMode);
			Assert.NotNull(panel.Frame);
			Assert.Same(panel, panel.Project.SelectedContext);
			Context again = reloaded.GetContext("受注");
			Assert.NotNull(again);
			Assert.NotNull(again.Frame);
			// The sheet is matched across the reload by its Frame Id.
			Assert.Equal(panel.Frame.Id, again.Frame.Id);
		}

		/// <summary>
		/// リボンの「グループと権限」(mcUserGroup_ExecuteEvent → UserGroupForm)はサイトのグループ一覧(getgrouplist)を出し、
		/// その一つを追加してシートを隠して登録すると、業務アプリにそのグループとシートの許可が入り、
		/// 保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void UserGroupFormAddsSiteGroupWithSheetPermission()
		{
			string folder = NewTempFolder();
			string[] offered = null;
			UserGroup group = null, reloadedGroup = null;
			Frame sheet = null, reloadedSheet = null;
			var driver = new Driver();
			// The stub site's setup writes a group list with the two lines 営業 and 経理, and the
			// form's combo box must offer both.
			using (var site = new StubServer("SiteServer", f => File.WriteAllText(Path.Combine(f, "groups.txt"), "営業\n経理\n")))
			{
				var result = AppHost.Run((main, r) =>
				{
					string oldSite = SiteContext.SiteServerUrl;
					SiteContext.SiteServerUrl = site.Url;
					try
					{
						// The login must succeed before the form can list the site's groups.
						// Logout and the old URL are put back in finally.
						Assert.True(SiteContext.Login("site1", "user1", "password1"));
						sheet = AddPanel(main, driver, "受注").Frame;
						driver.On<UserGroupForm>(form =>
						{
							ComboBox groups = Field<ComboBox>(form, "SiteGroupIdComboBox");
							offered = groups.Items.Cast<object>().Select(o => o.ToString()).ToArray();
							groups.SelectedItem = "経理";
							Field<Button>(form, "AddButton").PerformClick();
							// 追加したグループを一覧で選ぶ(Mono の TreeView は作り直した一覧で別の節を選ぶため)
							TreeView tree = Field<TreeView>(form, "GroupTreeView");
							tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == "経理");
							var grid = Field<TableGrid>(form, "SheetTableGrid");
							var visible = Field<TableGrid.GridColumn>(form, "sheetVisibleColumn");
							foreach (TableGrid.GridRow row in grid.RowItems)
							{
								// Only the row tagged with this test's sheet has its visible
								// column cleared.
								if (row.Tag == sheet)
									row[visible] = false;
							}
							Field<Button>(form, "RegisterButton").PerformClick();
						});
						ClickRibbonCommand(main, "グループと権限");
					}
					finally
					{
						SiteContext.Logout();
						SiteContext.SiteServerUrl = oldSite;
					}
					group = main.Project.FindUserGroup("経理");
					Project reloaded = SaveAndReload(main, folder);
					reloadedGroup = reloaded.FindUserGroup("経理");
					// The reloaded group is checked against the reloaded frame, not the original
					// one.
					reloadedSheet = reloaded.GetFrame(sheet.Id);
				}, driver.Answer);

				Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
				Assert.Empty(driver.Pending);
			}
			Assert.Contains("営業", offered);
			Assert.Contains("経理", offered);
			Assert.NotNull(group);
			Assert.False(group.CanViewSheet(sheet), "sheet still visible to the group");
			Assert.NotNull(reloadedGroup);
			Assert.NotNull(reloadedSheet);
			Assert.False(reloadedGroup.CanViewSheet(reloadedSheet), "sheet visible to the group after reload");
		}

		/// <summary>
		/// 区分(mtt_Click → EnumerationDialog)で新しい区分を名前を入れて作り、値を二つ入れて登録し、さらに CSV
		/// (区分名,名前,値)を取り込むと、どちらの区分も業務アプリに入り、保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void EnumerationDialogCreatesAndImportsCsvEnumerations()
		{
			string folder = NewTempFolder();
			string csv = Path.Combine(folder, "kubun.csv");
			// The true argument writes a byte-order mark. After the header, two rows under 地域 give
			// 東=E and 西=W.
			File.WriteAllText(csv, "区分,名前,値\n地域,東,E\n地域,西,W\n", new System.Text.UTF8Encoding(true));
			Project reloaded = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				// The first New asks for a name through InputDialog, and ランク is typed into it.
				driver.On<InputDialog>(input =>
				{
					Field<TextBox>(input, "inputTextBox").Text = "ランク";
					Field<Button>(input, "okButton").PerformClick();
				});
				EnumerationDialog dialog = main.ShowPropertyPanel();
				// A kept dialog is claimed by Answer without running any action, so it stays open
				// while the test drives it directly.
				driver.Kept.Add(dialog);
				Field<Button>(dialog, "NewButton").PerformClick();
				// Index 0 of the type list; the reloaded ランク must be Integer, with the values
				// numbered 1, 2 and 3 in row order.
				Field<ComboBox>(dialog, "DataTypeComboBox").SelectedIndex = 0;
				var grid = Field<TableGrid>(dialog, "ValuesTableGrid");
				var name = Field<TableGrid.GridColumn>(dialog, "nameProperty");
				foreach (string each in new[] { "A", "B" })
				{
					TableGrid.GridRow row = grid.AppendRow();
					row[name] = each;
				}
				Field<Button>(dialog, "ApplyButton").PerformClick();
				// 新規で区分名の入力を取り消すと、ランクの編集のまま(足した値はランクに入る)
				driver.On<InputDialog>(input => Field<Button>(input, "cancelButton").PerformClick());
				Field<Button>(dialog, "NewButton").PerformClick();
				grid.AppendRow()[name] = "C";
				Field<Button>(dialog, "ApplyButton").PerformClick();
				// The file answer is queued just before ImportButton opens the file dialog.
				driver.OnFileDialog(csv);
				Field<Button>(dialog, "ImportButton").PerformClick();
				Field<Button>(dialog, "RegisterButton").PerformClick();
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			Enumeration rank = reloaded.GetEnumeration("ランク");
			// On failure, the message lists the enumeration ids that do exist.
			Assert.True(rank != null, "no ランク in " + string.Join(",", reloaded.enumerations.Select(e => e.Id)));
			Assert.Equal(Model.DataTypes.Integer, rank.DataType);
			Assert.Equal(new[] { "A:1", "B:2", "C:3" }, rank.ElementList.Select(e => e.Name + ":" + e.Value).ToArray());
			Enumeration area = reloaded.GetEnumeration("地域");
			Assert.True(area != null, "no 地域 in " + string.Join(",", reloaded.enumerations.Select(e => e.Id)));
			Assert.Equal(new[] { "東:E", "西:W" }, area.ElementList.Select(e => e.Name + ":" + e.Value).ToArray());
		}

		/// <summary>
		/// シートの設定(CmShowSheetDeclearMenuItem_Click → SheetDesignForm)から開いたメニュー設計(MenuDesignForm)で
		/// カテゴリを作ってシートを割り当て、シートの名前を変えて(シート名も合わせて)登録すると、シートはその
		/// カテゴリに入って名前が変わり、保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void SheetDesignFormRenamesSheetAndMenuDesignFormAssignsCategory()
		{
			string folder = NewTempFolder();
			Frame sheet = null;
			string menuCategory = null;
			Project reloaded = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				sheet = AddPanel(main, driver, "受注").Frame;
				// The MenuDesignForm answer is queued inside the SheetDesignForm answer, just
				// before SheetTabButton opens the menu form.
				driver.On<SheetDesignForm>(form =>
				{
					driver.On<MenuDesignForm>(menu =>
					{
						Field<TabControl>(menu, "tabControl1").SelectedIndex = 0;
						// 別のカテゴリ(予備)を選んだまま作ったカテゴリ(業務)は、そのまま選ばれてシートを受ける
						foreach (string category in new[] { "予備", "業務" })
						{
							// Each AddMainButton press asks for a category name, so one
							// InputDialog answer is queued per pass.
							driver.On<InputDialog>(input =>
							{
								Field<TextBox>(input, "inputTextBox").Text = category;
								Field<Button>(input, "okButton").PerformClick();
							});
							Field<ListBox>(menu, "MainMenuListBox").SelectedItem = "予備";
							Field<Button>(menu, "AddMainButton").PerformClick();
						}
						Field<ListBox>(menu, "NotAssignedSheetListBox").SelectedItem = sheet.Title;
						Field<Button>(menu, "SubAddButton").PerformClick();
						// Captured right after the sheet is assigned, before the menu form is
						// registered.
						menuCategory = sheet.Group?.Name;
						// シートのないカテゴリは登録できないので、予備は除く
						Field<ListBox>(menu, "MainMenuListBox").SelectedItem = "予備";
						Field<Button>(menu, "RemoveMainButton").PerformClick();
						Field<Button>(menu, "RegisterButton").PerformClick();
					});
					Field<Button>(form, "SheetTabButton").PerformClick();
					// シートの設定の欄は開いたときのままなので、カテゴリもここで選ぶ(一覧にないので追加を確かめられる)
					Field<TextBox>(form, "SheetNameTextBox").Text = "受注一覧";
					Field<ComboBox>(form, "CategoryComboBox").Text = "業務";
					// Two confirmation boxes are expected on register, each answered with Yes; an
					// empty Pending confirms that both appeared.
					driver.OnMessageBox("Yes");
					driver.OnMessageBox("Yes");
					Field<Button>(form, "RegisterButton").PerformClick();
				});
				RunHandler(main, "CmShowSheetDeclearMenuItem_Click");
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			Assert.Equal("業務", menuCategory);
			Assert.Equal("受注一覧", sheet.Id);
			Assert.Equal("受注一覧", sheet.Title);
			Assert.NotNull(sheet.Group);
			Assert.Equal("業務", sheet.Group.Name);
			Frame again = reloaded.GetFrame("受注一覧");
			Assert.NotNull(again);
			Assert.Equal("受注一覧", again.Title);
			Assert.True(again.Group != null && again.Group.Name == "業務", "category lost on reload");
			// The reloaded sheet must also be listed under the 業務 category's frames.
			Assert.Contains(again, reloaded.FindScript("業務").Frames);
		}

		/// <summary>
		/// 明細の追加(mcAddChildren_Click → WzChildrenForm)を既定の選択(親の連携キーと明細パネルは新規)で進め、
		/// 集計と追番を選んで登録すると、明細パネル・連携キー・絞り込みと集計のリレーション・集計コマンドができ、
		/// 保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void WzChildrenFormCreatesDetailPanelWithRelationsAndTotals()
		{
			string folder = NewTempFolder();
			Project project = null, reloaded = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				AddPanel(main, driver, "受注");
				driver.On<WzChildrenForm>(form =>
				{
					// One Next keeps the default choices of the first page.
					Field<Button>(form, "NextButton").PerformClick();
					Field<CheckBox>(form, "AggregateCheckBox").Checked = true;
					Field<CheckBox>(form, "CounterCheckBox").Checked = true;
					Field<Button>(form, "RegisterButton").PerformClick();
				});
				RunHandler(main, "mcAddChildren_Click");
				project = main.Project;
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			// The same checks run on the in-memory project and on the reloaded one.
			foreach (Project each in new[] { project, reloaded })
			{
				Context home = each.GetContext("受注");
				Context detail = each.GetContext("受注_明細");
				Assert.NotNull(detail);
				Assert.NotNull(detail.Frame);
				Assert.NotNull(home.GetProperty("ID"));
				Assert.NotNull(home.GetProperty("合計"));
				Assert.NotNull(detail.GetProperty("受注ID"));
				Assert.NotNull(detail.GetProperty("数値"));
				Assert.NotNull(detail.GetProperty("追番"));
				Assert.Contains(each.contextRelations, rel => rel.Id == "受注の明細だけに限定する");
				Assert.Contains(each.contextRelations, rel => rel.Id == "受注_明細から集計する");
				Assert.Contains(each.userCommands, c => c.Id == "受注_確定時の集計" && c.Trigger == UserCommand.TriggerType.Registered);
				Assert.Contains(each.userCommands, c => c.Id == "受注_行増減時の集計" && c.Trigger == UserCommand.TriggerType.TouchedRecords);
			}
		}

		/// <summary>
		/// 補助入力の追加(mcAddAssist_Click → AssistWizardForm)で候補のパネルと写す項目を選んで登録すると、入力補助の
		/// リレーションとその値の対応、写し先の項目ができ、保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void AssistWizardFormAddsAssistRelationWithCopiedFields()
		{
			string folder = NewTempFolder();
			Project project = null, reloaded = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				Context customer = AddPanel(main, driver, "得意先");
				// 得意先 gets two string fields. Ticking every entry in AwayPropertyListBox copies
				// both into 受注 under the same names.
				customer.AddProperty("コード", Model.DataTypes.String);
				customer.AddProperty("名称", Model.DataTypes.String);
				AddPanel(main, driver, "受注");
				driver.On<AssistWizardForm>(form =>
				{
					Field<ComboBox>(form, "AwayContextComboBox").SelectedItem = "得意先";
					Field<Button>(form, "NextButton").PerformClick();
					CheckedListBox fields = Field<CheckedListBox>(form, "AwayPropertyListBox");
					for (int i = 0; i < fields.Items.Count; i++)
						fields.SetItemChecked(i, true);
					Field<Button>(form, "RegisterButton").PerformClick();
				});
				RunHandler(main, "mcAddAssist_Click");
				project = main.Project;
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			foreach (Project each in new[] { project, reloaded })
			{
				Context home = each.GetContext("受注");
				Assert.NotNull(home.GetProperty("コード"));
				Assert.NotNull(home.GetProperty("名称"));
				Context.Relation assist = each.contextRelations.FirstOrDefault(rel => rel.Id == "得意先から入力補助する");
				Assert.True(assist is Context.AssistRelation, "no assist relation");
				// The home=away id pairs are sorted, so the order of the correspondences does not
				// matter.
				Assert.Equal(new[] { "コード=コード", "名称=名称" }, assist.ValueCorrespondences.Select(c => c.Home.Id + "=" + c.Away.Id).OrderBy(x => x).ToArray());
			}
		}

		/// <summary>
		/// リボンの「検索の追加」(mcAddSearch_Click → SearchWizardForm)で項目を選び、一つは範囲、一つは初期値付きの「等しい」にして
		/// 登録すると、同じシートに検索パネルと、範囲の両端・等しいの各絞り込みリレーションができ、保存して読み直しても
		/// 残ります。
		/// </summary>
		[Fact]
		public void SearchWizardFormAddsSearchPanelWithConditions()
		{
			string folder = NewTempFolder();
			Project project = null, reloaded = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				Context orders = AddPanel(main, driver, "受注");
				orders.AddProperty("日付", Model.DataTypes.DateTime);
				orders.AddProperty("担当", Model.DataTypes.String);
				driver.On<SearchWizardForm>(form =>
				{
					CheckedListBox fields = Field<CheckedListBox>(form, "propertyListBox");
					// An item is selected before it is ticked, so the operator and initial value
					// controls act on it. 日付 gets Range, then 担当 gets 山田 and keeps its operator,
					// which must come out as EQ.
					fields.SelectedItem = "日付";
					fields.SetItemChecked(fields.Items.IndexOf("日付"), true);
					// The long operator label is found by parsing each entry back to
					// ConditionOper.Range, not by its text.
					Field<ComboBox>(form, "operatorComboBox").SelectedItem = FilterCondition.ConditionTypeListLong.Cast<string>().First(o => FilterCondition.ParseConditionOper(o) == ConditionOper.Range);
					fields.SelectedItem = "担当";
					fields.SetItemChecked(fields.Items.IndexOf("担当"), true);
					Field<TextBox>(form, "initValueTextBox").Text = "山田";
					Field<Button>(form, "registerButton").PerformClick();
				});
				ClickRibbonCommand(main, "検索の追加");
				project = main.Project;
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			foreach (Project each in new[] { project, reloaded })
			{
				Context search = each.GetContext("受注_検索");
				Assert.NotNull(search);
				Assert.Same(each.GetContext("受注").Frame, search.Frame);
				Assert.NotNull(search.GetProperty("日付_開始"));
				Assert.NotNull(search.GetProperty("日付_終了"));
				Assert.Equal("山田", search.GetProperty("担当").ConditionText);
				// Range must split into two relations, GE for _開始 and LE for _終了.
				Assert.Equal(ConditionOper.GE, each.contextRelations.Single(rel => rel.Id == "日付で検索する_開始").KeyCorrespondences.Single().Operator);
				Assert.Equal(ConditionOper.LE, each.contextRelations.Single(rel => rel.Id == "日付で検索する_終了").KeyCorrespondences.Single().Operator);
				Assert.Equal(ConditionOper.EQ, each.contextRelations.Single(rel => rel.Id == "担当で検索する").KeyCorrespondences.Single().Operator);
			}
		}

		/// <summary>
		/// エンティティ(ShowLogViewer の bntLogView → EntityForm)で、連結キー(RelationEditDialog)を作り、インデックス
		/// (EntityIndexForm)を一意で加え、属性を必須にして登録すると、エンティティ連結・インデックス・属性が変わり、
		/// 保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void EntityFormAddsRelationIndexAndNotNullAttribute()
		{
			string folder = NewTempFolder();
			string entityId = null;
			Project project = null, reloaded = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				AddPanel(main, driver, "得意先").AddProperty("コード", Model.DataTypes.String);
				Context orders = AddPanel(main, driver, "受注");
				orders.AddProperty("得意先コード", Model.DataTypes.String);
				entityId = orders.EntityClass.Id;
				// The handler leaves an EntityForm open. It is found in OpenForms, and Single
				// fails if there is not exactly one.
				RunHandler(main, "ShowLogViewer");
				EntityForm form = Application.OpenForms.OfType<EntityForm>().Single();
				driver.Kept.Add(form);
				// 新規でも複製でも、編集中のエンティティの名前は断られる(警告が出て入力は開いたまま)
				string editing = Field<Entity>(form, "entity").Id;
				foreach (string button in new[] { "_newButton", "_duplicateButton" })
				{
					// Each button gets one refused-name answer: an InputDialog entry followed by
					// the warning's OK.
					driver.OnRefusedName(editing);
					Field<Button>(form, button).PerformClick();
				}
				// After both refusals there is still exactly one entity with the edited name.
				Assert.Single(main.Project.EntityList, each => each.Id == editing);

				driver.On<RelationEditDialog>(dialog =>
				{
					Field<ComboBox>(dialog, "HomeAttributeComboBox").Text = "得意先コード";
					Field<ComboBox>(dialog, "AwayEntityComboBox").Text = main.Project.GetContext("得意先").EntityClass.Id;
					Field<ComboBox>(dialog, "AwayAttributeComboBox").Text = "コード";
					// The relation dialog asks for a name, and OK accepts the proposed text
					// unchanged.
					driver.On<InputDialog>(input => Field<Button>(input, "okButton").PerformClick());
					Field<Button>(dialog, "RegisterButton").PerformClick();
				});
				Field<Button>(form, "_relationKeyButton").PerformClick();
				// 連結先の属性が見つからない連結キー(読み込んだ定義にありうる)を選んでも、画面を描き直しても落ちない
				Entity.Relation loose = main.Project.AddEntityRelation("連結先なし");
				loose.HomeAttribute = orders.EntityClass.GetAttribute("得意先コード");
				MethodInfo refresh = typeof(EntityForm).GetMethod("RefreshEntityEditArea", BindingFlags.Instance | BindingFlags.NonPublic);
				refresh.Invoke(form, null);
				Field<ComboBox>(form, "_relationIdComboBox").SelectedItem = loose.Id;
				refresh.Invoke(form, null);
				// The loose relation is removed again, so it plays no part in the save or in the
				// relation assertions.
				main.Project.EntityRelationList.Remove(loose);
				// 名前のない属性が先にあっても、主キーの一覧で選んだ属性が主キーになる
				Entity editingEntity = Field<Entity>(form, "entity");
				Entity.Attribute unnamed = editingEntity.CreateAttribute();
				editingEntity.AttributeList.Insert(0, unnamed);
				refresh.Invoke(form, null);
				// The original key id is kept so it can be restored after the switch to 得意先コード.
				// The unnamed attribute is then removed.
				string key = editingEntity.PrimaryKey.Id;
				Field<ComboBox>(form, "_primaryKeyComboBox").SelectedItem = "得意先コード";
				Assert.Equal("得意先コード", editingEntity.PrimaryKey.Id);
				Field<ComboBox>(form, "_primaryKeyComboBox").SelectedItem = key;
				editingEntity.AttributeList.Remove(unnamed);

				driver.On<EntityIndexForm>(dialog =>
				{
					TableGrid keys = Field<TableGrid>(dialog, "AttrListGrid");
					// A pending row is appended through TryAppendRow, and EnterCell then commits
					// 得意先コード into the attribute column.
					EnterCell(keys, NewRow(keys), Field<TableGrid.GridColumn>(dialog, "col_Attribute"), "得意先コード");
					Field<CheckBox>(dialog, "UniqueCheckBox").Checked = true;
					// 登録ボタンは DialogResult を持ち、Mono ではその時点で閉じる確認が先に走るので、適用してから閉じる
					Field<Button>(dialog, "ApplyButton").PerformClick();
					Field<Button>(dialog, "CloseButton").PerformClick();
				});
				Field<Button>(form, "_indexLookupButton").PerformClick();

				TableGrid attributes = Field<TableGrid>(form, "_attributeTableGrid");
				var notNull = Field<TableGrid.GridColumn>(form, "_notNullColumn");
				// Only the row tagged with the 得意先コード attribute gets the not-null check.
				EnterCell(attributes, attributes.RowItems.Cast<TableGrid.GridRow>().Single(row => ((Entity.Attribute)row.Tag).Id == "得意先コード"), notNull, true);
				Field<Button>(form, "_registerButton").PerformClick();
				project = main.Project;
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			foreach (Project each in new[] { project, reloaded })
			{
				Entity entity = each.GetEntity(entityId);
				// SingleOrDefault also fails if more than one relation starts at this entity.
				Entity.Relation relation = each.EntityRelationList.SingleOrDefault(rel => rel.HomeEntity == entity);
				Assert.True(relation != null, "no entity relation");
				Assert.Equal("得意先コード", relation.HomeAttribute.Id);
				Assert.Equal("コード", relation.AwayAttribute.Id);
				Assert.Same(each.GetContext("得意先").EntityClass, relation.AwayEntity);
				Entity.Index index = Assert.Single(entity.IndexList);
				Assert.True(index.IsUnique);
				Assert.Equal(new[] { "得意先コード" }, index.Keys.Select(k => k.Id).ToArray());
				Assert.True(entity.GetAttribute("得意先コード").IsNotNull, "attribute not made not-null");
			}
		}

		/// <summary>
		/// データベース接続の設定(DbSettingForm)のインポートで、別の業務アプリの接続を接頭辞を付け、同名は上書きにして
		/// 取り込むと、接頭辞付きの名前の接続に取り込んだ設定が入ります(接続は増えません)。
		/// </summary>
		[Fact]
		public void DbSettingFormImportsConnectionUnderPrefixOverwritingSameName()
		{
			// The source project is written before the host starts. It holds one MySQL connection,
			// 販売DB, whose Name is sales_new.
			string source = Path.Combine(NewTempFolder(), "販売.ctp");
			var app = new Project(null);
			app.CreateDataBase("販売DB", DataBase.DbmsEngineType.MySQL).Name = "sales_new";
			new ProjectSerializer(app).SaveFile(source);
			Project project = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				project = main.Project;
				// The target already has 取込販売DB (sales_old), which is the prefixed name the import
				// produces, so overwrite replaces its settings.
				project.CreateDataBase("取込販売DB", DataBase.DbmsEngineType.MySQL).Name = "sales_old";
				driver.On<DbSettingForm>(form =>
				{
					// Queued inside the form answer, so the file dialog opened by ImportButton
					// takes it.
					driver.OnFileDialog(source);
					driver.On<ImportForm>(dialog =>
					{
						CheckedListBox items = Field<CheckedListBox>(dialog, "ItemCheckedListBox");
						items.SetItemChecked(items.Items.IndexOf("販売DB"), true);
						Field<TextBox>(dialog, "PrefixTextBox").Text = "取込";
						Field<CheckBox>(dialog, "OverwriteCheckBox").Checked = true;
						Field<Button>(dialog, "ImportButton").PerformClick();
					});
					Field<Button>(form, "ImportButton").PerformClick();
					// Closes the settings form once the import answer has run.
					form.Close();
				});
				using (var form = new DbSettingForm(project, Context.ConnectionClass.InputType.RDB))
					form.ShowDialog(main);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			// Single shows that the connection count stays at one and that the entry now carries
			// sales_new.
			DataBase imported = Assert.Single(project.GetDataSourcesOfType<DataBase>());
			Assert.Equal("取込販売DB", imported.Id);
			Assert.Equal("sales_new", imported.Name);
		}

		/// <summary>
		/// パネルの定義(OpenStyleDesigner → ContextForm)で選んだパネルの表示名と項目の表示名・説明を書き換えて登録すると、
		/// パネルと項目の定義が変わり、保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void ContextFormEditsPanelTitleAndFieldNames()
		{
			string folder = NewTempFolder();
			Project project = null, reloaded = null;
			bool closed = false;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				AddPanel(main, driver, "受注").AddProperty("数量", Model.DataTypes.Integer);
				RunHandler(main, "OpenStyleDesigner");
				ContextForm form = Application.OpenForms.OfType<ContextForm>().Single();
				driver.Kept.Add(form);
				Assert.Same(main.Project.GetContext("受注"), form.CurrentContext);
				// 複製で元と同じ名前を入れると断られ(警告が出て入力は開いたまま)、キャンセルすれば何も増えない
				driver.OnRefusedName("受注");
				Field<Button>(form, "DuplicateButton").PerformClick();
				Assert.Single(main.Project.ContextClassList, c => c.Id == "受注");
				// The detail pane is read as object, because its controls are reached only through
				// their field names.
				object pane = Field<object>(form, "contextDetailPane");
				Field<TextBox>(pane, "titleTextBox").Text = "受注一覧";
				DataGridView fields = Field<DataGridView>(pane, "propertyGridView");
				DataGridViewRow quantity = fields.Rows.Cast<DataGridViewRow>().Single(row => ((Context.Property)row.Tag).Id == "数量");
				// Cells are written through the grid columns' indexes, the same columns register
				// reads from.
				quantity.Cells[Field<DataGridViewColumn>(pane, "displayNameColumn").Index].Value = "受注数量";
				quantity.Cells[Field<DataGridViewColumn>(pane, "descriptionColumn").Index].Value = "注文された個数";
				// FormClosed sets closed, which shows that 登録 closes the form.
				form.FormClosed += (s, e) => closed = true;
				Field<Button>(form, "RegisterButton").PerformClick();
				project = main.Project;
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			Assert.True(closed, "ContextForm not closed by 登録");
			foreach (Project each in new[] { project, reloaded })
			{
				Context panel = each.GetContext("受注");
				Assert.Equal("受注一覧", panel.Title);
				Assert.Equal("受注数量", panel.GetProperty("数量").DisplayName);
				Assert.Equal("注文された個数", panel.GetProperty("数量").Description);
			}
		}

		/// <summary>
		/// 入力フォームのパネル(FormDesignerPanel)をリボン(PanelRibbonController)で設計します: 見出しの切り替え、ラベルの
		/// 追加、コマンドの追加(名前の入力と CommandEditorForm でボタンの表示名)。パネルの配置とコマンドが変わり、
		/// 保存して読み直しても残ります。
		/// </summary>
		[Fact]
		public void FormDesignerRibbonTogglesHeaderAddsLabelAndCommand()
		{
			string folder = NewTempFolder();
			bool headerBefore = false;
			bool hasDesigner = false;
			string pages = null;
			Project project = null, reloaded = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				Context panel = AddPanel(main, driver, "受注", "TypeFormRadioButton");
				panel.AddProperty("数量", Model.DataTypes.Integer);
				// The null-conditional records a missing designer without throwing; the next line
				// would throw in that case.
				hasDesigner = panel.GetCachedSource()?.DesignerPanel != null;
				// 入力フォームと右クリックメニューが使える: 部品が重ならず、メニューの項目に文字がある
				FormDesignerPanel designer = panel.GetCachedSource().DesignerPanel;
				UiRun.AssertLaidOut(designer);
				// Gathers the ToolStripMenuItems with empty text from both context menus. The list
				// must be empty, and their names are shown on failure.
				Assert.Empty(new[] { "runtimeMenu", "designMenu" }.SelectMany(m => Field<ContextMenuStrip>(designer, m).Items.OfType<ToolStripMenuItem>()).Where(i => string.IsNullOrEmpty(i.Text)).Select(i => i.Name));
				object ribbon = Field<object>(main, "ribbonController");
				// The header state is recorded before toggling; both projects must show the
				// opposite afterwards.
				headerBefore = panel.StoreState.ShowHeader;
				ClickRibbon(Field<object>(ribbon, "headerCheck"));

				driver.On<InputDialog>(input =>
				{
					Field<TextBox>(input, "inputTextBox").Text = "見出し1";
					Field<Button>(input, "okButton").PerformClick();
				});
				// The label's caption comes from the queued InputDialog answer.
				ClickRibbon(Field<object>(ribbon, "addLabelButton"));

				driver.On<InputDialog>(input =>
				{
					Field<TextBox>(input, "inputTextBox").Text = "印刷";
					Field<Button>(input, "okButton").PerformClick();
				});
				driver.On<CommandEditorForm>(editor =>
				{
					Field<TextBox>(editor, "buttonTextBox").Text = "印刷する";
					Field<Button>(editor, "okButton").PerformClick();
				});
				// Adding a command asks for its name (印刷) and then opens CommandEditorForm for the
				// button text.
				ClickRibbon(Field<object>(ribbon, "addCommandButton"));
				// ページを2つ足し、表示中のページの名前を変えてから後ろへ移す
				for (int i = 0; i < 2; i++)
				{
					// Each page add accepts the proposed name unchanged.
					driver.On<InputDialog>(input => Field<Button>(input, "okButton").PerformClick());
					ClickRibbon(Field<object>(ribbon, "addPageButton"));
				}
				driver.On<InputDialog>(input =>
				{
					Field<TextBox>(input, "inputTextBox").Text = "表紙";
					Field<Button>(input, "okButton").PerformClick();
				});
				ClickRibbon(Field<object>(ribbon, "renamePageButton"));
				ClickRibbon(Field<object>(ribbon, "pageDownButton"));
				pages = string.Join(",", panel.StoreState.Names);
				project = main.Project;
				reloaded = SaveAndReload(main, folder);
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			Assert.True(hasDesigner, "form panel has no designer");
			Assert.Equal("ページ2,表紙", pages);
			foreach (Project each in new[] { project, reloaded })
			{
				Context panel = each.GetContext("受注");
				Assert.Equal(!headerBefore, panel.StoreState.ShowHeader);
				Assert.Contains(panel.StoreState.Items, item => item.Caption == "見出し1");
				UserCommand command = each.userCommands.SingleOrDefault(c => c.Id == "印刷");
				Assert.True(command != null, "no command");
				Assert.Equal("印刷する", command.ButtonText);
				Assert.Equal(UserCommand.TriggerType.Button, command.Trigger);
				Assert.Same(panel, command.TargetContext);
			}
		}

		/// <summary>
		/// デベロッパー版で入力フォームのパネルを作り、フォームの「新規」・入力欄(Enter)・「確定」で2行を入れ、
		/// 値を変えて確定すると、行はパネルのエンティティに残ります。名前を付けて保存して開き直すと、フォームは
		/// 入力欄とボタンを持って描かれ(スレッドの例外なし)、そのまま行を入れられます。
		/// </summary>
		[Fact]
		public void FormPanelKeepsRowsEnteredWithItsButtonsAndWorksAfterReopening()
		{
			string path = Path.Combine(NewTempFolder(), "顧客.ctp");
			string[] entered = null, reopened = null;
			var driver = new Driver();
			var result = AppHost.Run((main, r) =>
			{
				// The licence level and the cross-thread check flag are global, so both are
				// restored in finally.
				LicenseLevel oldLevel = MainForm.currentLicense;
				bool oldCheck = Control.CheckForIllegalCrossThreadCalls;
				MainForm.currentLicense = LicenseLevel.Developer;
				try
				{
					Context panel = AddPanel(main, driver, "顧客", "TypeFormRadioButton");
					panel.AddProperty("名前", Model.DataTypes.String);
					panel.AddProperty("年齢", Model.DataTypes.Integer);
					// 写真 uses a picture editor, so its host control is a PictureBox.
					panel.AddProperty("写真", Model.DataTypes.String).CellEditor = ContextLayout.ControlKind.Picture;
					// Puts every field on the form, so EnterRow can find a host control for each
					// property.
					ClickRibbonCommand(main, "すべての項目を追加");
					EnterRow(panel, "山田", "30");
					EnterRow(panel, "佐藤", "41");
					// Trace: 山田/30 and 佐藤/41 are added as new rows, then 佐藤 becomes 42 without 新規.
					// 前の行 moves back to 山田, which becomes 31, giving 佐藤/42 and 山田/31.
					EnterRow(panel, null, "42");
					ClickRibbonCommand(main, "前の行");
					EnterRow(panel, null, "31");
					entered = Rows(panel);
					// 確定前のコマンドが通らない行は、確定されないまま直せるよう残る
					var check = new UserCommand(main.Project, "年齢の確認") { Trigger = UserCommand.TriggerType.Validate, TargetContext = panel };
					check.ActionList.Add(UserAction.Create(check, UserAction.ActionTypes.Validate));
					check.ActionList[0].Modifier = "顧客";
					// Validates the condition 年齢<100, which 150 fails, yet 田中/150 must still
					// appear in the entity's rows.
					check.ActionList[0].SetParameter(0, "年齢<100");
					main.Project.RegisterCommand(check);
					EnterRow(panel, "田中", "150");
					Assert.Contains("田中/150", Rows(panel));
					// Removed before saving, so the check does not reach the saved file.
					main.Project.RemoveCommand(check);

					driver.OnFileDialog(path);
					ClickRibbonCommand(main, "名前を付けて保存");
					// 保存は BeginInvoke で続くので、終わるまでメッセージを処理する
					Assert.True(AppJobsTests.Pump(() => File.Exists(path) && !main.Project.Dirty), "not saved");
					driver.OnFileDialog(path);
					ClickRibbonCommand(main, "開く");
					Context again = main.Project.GetContext("顧客");
					// Opening replaces the panel object, so the old reference must differ from the
					// new one.
					Assert.NotSame(panel, again);
					Application.DoEvents();
					FormDesignerPanel form = again.GetCachedSource().DesignerPanel;
					UiRun.AssertLaidOut(form);
					// Exactly two text boxes must be visible, one each for 名前 and 年齢.
					Assert.Equal(2, AppHost.AllControls(form).OfType<TextBox>().Count(t => t.Visible));
					EnterRow(again, "鈴木", "25");
					reopened = Rows(again);
					// 画像の項目は、最初に見たときは無く、後からできたファイルも読んで表示する
					Context.Property photo = again.GetProperty("写真");
					PictureBox box = (PictureBox)again.StoreState.FindValueItem(photo).HostControl;
					string image = Path.Combine(Path.GetDirectoryName(path), "写真.png");
					// The image file is later created in the folder of the saved project; before
					// that exists, the box must show its ErrorImage.
					form.SetFieldValue(photo, "\\写真.png");
					Assert.True(AppJobsTests.Pump(() => box.Image == box.ErrorImage), "a missing image file is not shown as an error");
					using (var bitmap = new System.Drawing.Bitmap(40, 20))
						bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
					// 部品に別のスレッドから触れれば例外になるようにして表示させる
					Control.CheckForIllegalCrossThreadCalls = true;
					form.SetFieldValue(photo, "\\写真.png");
					// Success needs the tooltip to show the full image path and the box to hold an
					// image other than ErrorImage.
					Assert.True(AppJobsTests.Pump(() => Field<ToolTip>(form, "toolTip").GetToolTip(box) == image && box.Image != box.ErrorImage), "the image file is not shown");
				}
				finally
				{
					MainForm.currentLicense = oldLevel;
					Control.CheckForIllegalCrossThreadCalls = oldCheck;
				}
			}, driver.Answer);

			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(driver.Pending);
			Assert.Equal(new[] { "佐藤/42", "山田/31" }, entered);
			Assert.Contains("鈴木/25", reopened);
		}

		#region 共通

		/// <summary>
		/// 開いた画面に型ごとに一度だけ答えます(AppHost.Run の answer に渡します)。
		/// </summary>
		private sealed class Driver
		{
			/// <summary>
			/// Queued answers as (form type, action). Answer takes the first entry whose type
			/// matches, so entries for the same type are used in queue order.
			/// </summary>
			internal readonly System.Collections.Generic.List<Tuple<Type, Action<Form>>> Pending = new System.Collections.Generic.List<Tuple<Type, Action<Form>>>();

			internal void On<T>(Action<T> act) where T : Form
			{
				// Wraps the typed action in one that casts the Form it receives.
				Pending.Add(Tuple.Create(typeof(T), (Action<Form>)(f => act((T)f))));
			}

			/// <summary>開いたままにする画面(モードレスのエディタ)</summary>
			internal readonly System.Collections.Generic.HashSet<Form> Kept = new System.Collections.Generic.HashSet<Form>();

			/// <summary>次に開くファイルの選択(OpenFileDialog、Mono では CommonDialog の画面)でファイル名を入れて開きます。</summary>
			internal void OnFileDialog(string path)
			{
				// Queued under Form, so it matches whatever form next opens unless an earlier
				// entry matches first. It types the path into the first ComboBox of exactly that
				// type with DropDown style, then presses the first button labelled Open or Save.
				Pending.Add(Tuple.Create(typeof(Form), (Action<Form>)(form =>
				{
					var controls = AppHost.AllControls(form).ToList();
					controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
					controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
				})));
			}

			/// <summary>次に出るメッセージボックスで、指定の文字のボタンを押します。</summary>
			internal void OnMessageBox(string button)
			{
				Pending.Add(Tuple.Create(typeof(Form), (Action<Form>)(form =>
				{
					// Button text is compared after removing & mnemonic marks, so &Yes matches
					// Yes.
					AppHost.AllControls(form).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
				})));
			}

			/// <summary>次の名前の入力(InputDialog)で名前を入れて OK を押し、断られたら(警告の OK を押して)入力を取り消します。</summary>
			internal void OnRefusedName(string name)
			{
				On<InputDialog>(input =>
				{
					Field<TextBox>(input, "inputTextBox").Text = name;
					Field<Button>(input, "okButton").PerformClick();
					// A refused name leaves DialogResult other than OK, and cancel then closes the
					// input. The warning is answered by the OnMessageBox entry queued after this
					// one.
					if (input.DialogResult != DialogResult.OK)
						Field<Button>(input, "cancelButton").PerformClick();
				});
				OnMessageBox("OK");
			}

			/// <summary>答えている途中の画面</summary>
			private readonly System.Collections.Generic.HashSet<Form> busy = new System.Collections.Generic.HashSet<Form>();

			internal bool Answer(Form form)
			{
				// Kept forms and forms whose answer is still running are claimed without taking
				// another entry.
				if (Kept.Contains(form) || busy.Contains(form))
					return true;
				var next = Pending.FirstOrDefault(p => p.Item1.IsInstanceOfType(form));
				// false when nothing queued matches this form.
				if (next == null)
					return false;
				// Removed before it runs, so each entry answers once.
				Pending.Remove(next);
				// 答えの中で次の画面を開いても見張りのタイマーが止まらないように、タイマーの外で答える
				busy.Add(form);
				form.BeginInvoke((MethodInvoker)(() =>
				{
					try
					{
						next.Item2(form);
					}
					finally
					{
						busy.Remove(form);
					}
				}));
				return true;
			}
		}

		/// <summary>
		/// パネルの追加(mcConvert_ExecuteEvent → AddPanelForm)で、新しいシートに表形式のパネルを作ります。
		/// </summary>
		private static Context AddPanel(MainForm main, Driver driver, string name, string typeRadioButton = "TypeTableRadioButton")
		{
			driver.On<AddPanelForm>(form =>
			{
				Field<TextBox>(form, "NameTextBox").Text = name;
				Field<RadioButton>(form, "LocationNewSheetRadioButton").Checked = true;
				Field<RadioButton>(form, typeRadioButton).Checked = true;
				Field<Button>(form, "AddButton").PerformClick();
			});
			RunHandler(main, "mcConvert_ExecuteEvent");
			// Returns the panel looked up by name after the handler, or null if none was made.
			return main.Project.GetContext(name);
		}


		/// <summary>
		/// A GUID-named folder under the temp path, recorded so Dispose deletes it.
		/// </summary>
		private string NewTempFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ctx-design-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			folders.Add(folder);
			return folder;
		}

		/// <summary>MainForm のメニュー・リボンのハンドラを利用者の操作と同じく呼びます。</summary>
		private static void RunHandler(MainForm main, string name)
		{
			MethodInfo method = typeof(MainForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			Assert.NotNull(method);
			// Passes an array of nulls sized to the parameter count, so a (sender, EventArgs)
			// handler gets null for both.
			method.Invoke(main, new object[method.GetParameters().Length]);
		}

		/// <summary>表の最後に行を加えます(利用者が新しい行へ進んだときと同じく、値が入るまで未確定の行)。</summary>
		private static TableGrid.GridRow NewRow(TableGrid grid)
		{
			// TryAppendRow is non-public and must return true. The new row is the last one in
			// RowItems.
			Assert.True((bool)typeof(TableGrid).GetMethod("TryAppendRow", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, null));
			return grid.RowItems.Cast<TableGrid.GridRow>().Last();
		}

		/// <summary>表のセルへ値を入れて確定します(利用者の入力を確定したときと同じく値の変更を知らせます)。</summary>
		private static void EnterCell(TableGrid grid, TableGrid.GridRow row, TableGrid.GridColumn column, object value)
		{
			row[column] = value;
			typeof(TableGrid).GetMethod("OnCellValueChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { row.Index, column.Index, 0 });
		}

		/// <summary>リボン(RibbonLib の代わり)のコマンドを利用者と同じくクリックします。</summary>
		private static void ClickRibbon(object ribbonControl)
		{
			// Reads the Item property, public or not, from the ribbon control. The item must exist
			// and be enabled before it is clicked.
			var item = (ToolStripItem)ribbonControl.GetType().GetProperty("Item", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(ribbonControl);
			Assert.True(item != null && item.Enabled, "ribbon command not available");
			item.PerformClick();
		}

		/// <summary>リボン(RibbonLib の代わりのツールストリップ)の、その表示名のコマンドをクリックします。</summary>
		private static void ClickRibbonCommand(MainForm main, string label)
		{
			var items = new System.Collections.Generic.List<ToolStripItem>();
			foreach (ToolStrip strip in AppHost.AllControls(main).OfType<ToolStrip>())
				CollectItems(strip.Items, items);
			// Takes the first item across all tool strips, nested drop-down items included, whose
			// Text equals the caption exactly.
			ToolStripItem item = items.FirstOrDefault(i => i.Text == label);
			Assert.True(item != null, "no ribbon command " + label);
			item.PerformClick();
		}

		/// <summary>
		/// Depth-first: each item is added before the items of its drop-down.
		/// </summary>
		private static void CollectItems(ToolStripItemCollection collection, System.Collections.Generic.List<ToolStripItem> items)
		{
			foreach (ToolStripItem item in collection)
			{
				items.Add(item);
				if (item is ToolStripDropDownItem dropDown)
					CollectItems(dropDown.DropDownItems, items);
			}
		}

		/// <summary>画面の部品(非公開フィールド)を取り出します。</summary>
		internal static T Field<T>(object owner, string name)
		{
			// Walks from the runtime type up through its base types with DeclaredOnly, so private
			// fields of a base class are found as well. The cast throws if the field holds another
			// type.
			for (Type type = owner.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (field != null)
					return (T)field.GetValue(owner);
			}
			// Reached only when no type in the chain declares the name. The exception names the
			// runtime type.
			throw new MissingFieldException(owner.GetType().Name, name);
		}

		/// <summary>業務アプリを ProjectSerializer で保存し、MainForm が開くのと同じく読み直します。</summary>
		private static Project SaveAndReload(MainForm main, string folder)
		{
			// Always writes app.ctp in the folder, replacing any earlier save there.
			string path = Path.Combine(folder, "app.ctp");
			new ProjectSerializer(main.Project).SaveFile(path);
			Project reloaded = new Project(main.DataManager);
			// The new project shares the form's DataManager and is reset before its path and the
			// loaded sections are applied.
			reloaded.ResetProject();
			reloaded.AppFullPath = path;
			new ProjectSerializer(reloaded).ApplyReader(ProjectSerializer.SectionFile.Load(path));
			return reloaded;
		}

		#endregion
	}
}
