/*
 * Manages add-ins and per-user settings. AddinManagerForm lists the add-ins in
 * AddinManagerSerivce.AddinInfos, reading version data from each file, and installs, removes or
 * opens readmes through UpdateManager. When PermissionHelper.CanWriteTo says the plugin directory
 * is not writable, an install is handed to UpdateManager.RunInstallAddin instead of running in
 * this process. PermissionHelper inspects the current Windows identity and file ACLs, grants
 * Modify to the built-in Users group, and starts processes with the runas verb. SettingManager
 * keeps one XmlDocument, loaded by its static constructor, for key/value items, string lists and
 * password-encrypted values, and writes it to disk only on Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using TalroRix.Contexer;
namespace TalroRix.Contexer
{
    /// <summary>
    /// Dialog with two tabs, the installed-add-in list and the install page. The owning MainForm is
    /// kept only to switch its waiting state on and off around slow UpdateManager calls.
    /// </summary>
    internal class AddinManagerForm : Form
    {
        /// <summary>
        /// owner must not be null, because loading the list and both install paths call
        /// owner.SetWating.
        /// </summary>
        public AddinManagerForm(MainForm owner)
        {
            mainForm = owner;
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the form is shown, so the list reflects AddinManagerSerivce.AddinInfos as
        /// they are at that moment.
        /// </summary>
        private void AddinManagerForm_Load(object sender, EventArgs e)
        {
            LoadAddinList();
        }

        private void AddinManagerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the list from scratch. Each row shows the file name, then the file version,
        /// status, description and company taken from the file's version resource. The AddinInfo is
        /// stored in Tag so the selection, readme and uninstall handlers can reach its FilePath.
        /// </summary>
        private void LoadAddinList()
        {
            mainForm.SetWating(true);
            addinListView.Items.Clear();
            foreach (AddinInfo id in AddinManagerSerivce.AddinInfos)
            {
                string localName = Path.GetFileName(id.FilePath);
                UpdateManager.GetPluginFilePath(localName);
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(id.FilePath);
                ListViewItem item = new ListViewItem(localName);
                item.SubItems.Add(versionInfo.FileVersion);
                // An available add-in shows a fixed status text; any other add-in shows its own
                // StatusText.
                item.SubItems.Add(id.IsAvailable ? "利用可能" : id.StatusText);
                item.SubItems.Add(versionInfo.FileDescription);
                item.SubItems.Add(versionInfo.CompanyName);
                item.Tag = id;
                addinListView.Items.Add(item);
            }
            mainForm.SetWating(false);
        }

        /// <summary>
        /// With an empty text box it warns and stops. When the plugin directory is writable it
        /// installs in this process and reports the result in statusLabel, adding a warning dialog
        /// on failure. Otherwise the name goes to UpdateManager.RunInstallAddin, and nothing here
        /// reports that outcome.
        /// </summary>
        private void InstallAddinButton_Click(object sender, EventArgs e)
        {
            if (addinIdTextBox.TextLength == 0)
            {
                Startup.ShowWarning((LocalizedMessage)"ベンダーIDとアドインID、またはアドイン名を入力してください。");
                return;
            }
            // CanWriteTo walks up to the nearest existing folder, so this check also works before
            // the plugin directory exists.
            if (PermissionHelper.CanWriteTo(UpdateManager.GetPluginDirectory()))
            {
                mainForm.SetWating(true);
                bool flag = UpdateManager.InstallAddinByName(addinIdTextBox.Text);
                mainForm.SetWating(false);
                if (flag)
                {
                    statusLabel.Text = "アドインをインストールしました。\nコンテキサーを再起動してください。";
                    return;
                }
                statusLabel.Text = "アドインが見つからないか、インストールに失敗しました。";
                Startup.ShowWarning((LocalizedMessage)statusLabel.Text);
                return;
            }
            else
            {
                mainForm.SetWating(true);
                UpdateManager.RunInstallAddin(addinIdTextBox.Text);
                mainForm.SetWating(false);
            }
        }

        /// <summary>
        /// Both buttons follow whether a row is selected. The readme button is then limited to
        /// whether a .txt file with the add-in's base name exists beside it; for example, Foo.dll
        /// looks for Foo.txt in the same folder.
        /// </summary>
        private void AddinListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool flag = addinListView.SelectedItems.Count > 0;
            readMeButton.Enabled = flag;
            uninstallButton.Enabled = flag;
            if (!flag)
            {
                return;
            }
            string localName = (addinListView.SelectedItems[0].Tag as AddinInfo).FilePath;
            string path = Path.ChangeExtension(localName, "txt");
            Path.ChangeExtension(localName, "xml");
            readMeButton.Enabled = File.Exists(path);
        }

        /// <summary>
        /// Asks whether to look up and install addinName. It returns false only when the user
        /// declines; every other path returns true, whatever happens to the install. If
        /// GetAddinFilesByName returns null, this form opens modally on the install tab with the
        /// name filled in. If the plugin directory is writable, a successful install restarts the
        /// application. Otherwise the install is handed to RunInstallAddin.
        /// </summary>
        internal static bool PromptInstall(string addinName, MainForm owner)
        {
            bool result;
            if (Startup.AskYesNo((LocalizedMessage)("次のアドインを検索してインストールしますか?\n" + addinName), "アドインのインストール", "インストール"))
            {
                if (UpdateManager.GetAddinFilesByName(addinName) == null)
                {
                    AddinManagerForm form = new AddinManagerForm(owner);
                    form.tabControl.SelectedTab = form.installTabPage;
                    form.addinIdTextBox.Text = addinName;
                    form.ShowDialog();
                }
                else if (PermissionHelper.CanWriteTo(UpdateManager.GetPluginDirectory()))
                {
                    if (UpdateManager.InstallAddinByName(addinName))
                    {
                        Startup.ShowInformation((LocalizedMessage)"アドインをインストールしました。\nコンテキサーを再起動してください。", "アドインのインストール");
                        // Application.Restart launches a new instance and ExitApplication then
                        // ends this one, so the new instance starts with the add-in already in
                        // place.
                        Application.Restart();
                        Startup.ExitApplication();
                    }
                }
                else
                {
                    UpdateManager.RunInstallAddin(addinName);
                }
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Removal works by the file name without its extension, so Foo.dll becomes Foo. When
        /// RunRemoveAddin returns true the application exits; when it returns false the dialog
        /// stays open and shows no message.
        /// </summary>
        private void UninstallButton_Click(object sender, EventArgs e)
        {
            if (addinListView.SelectedItems.Count == 0)
            {
                return;
            }
            string text = (addinListView.SelectedItems[0].Tag as AddinInfo).FilePath;
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text);
            if (!Startup.AskYesNo((LocalizedMessage)(fileNameWithoutExtension + "をアンインストールしますか?"), "アドイン", "削除"))
            {
                return;
            }
            if (UpdateManager.RunRemoveAddin(fileNameWithoutExtension))
            {
                Startup.ExitApplication();
            }
        }

        /// <summary>
        /// Process.Start with a bare .txt path opens the file in its associated program. The button
        /// is enabled only if that file existed when the row was selected.
        /// </summary>
        private void ReadMeButton_Click(object sender, EventArgs e)
        {
            if (addinListView.SelectedItems.Count == 0)
            {
                return;
            }
            Process.Start(Path.ChangeExtension((addinListView.SelectedItems[0].Tag as AddinInfo).FilePath, "txt"));
        }

        /// <summary>
        /// Clears the per-site record under the key installedaddings.&lt;SiteId&gt; to an empty
        /// string and saves it before calling InstallMissingAddins(true). The button stays disabled
        /// for the length of that call, and the status text changes only on success.
        /// </summary>
        private void AutoInstallButton_Click(object sender, EventArgs e)
        {
            autoInstallButton.Enabled = false;
            string key = Startup.LicenseService.SiteId;
            SettingManager.SetValue("installedaddings." + key, "");
            SettingManager.Save();
            UpdateManager updateManager = new UpdateManager();
            if (updateManager.InstallMissingAddins(true))
            {
                statusLabel.Text = "アドインを自動インストールしました。";
            }
            autoInstallButton.Enabled = true;
        }

        /// <summary>
        /// Opens the manual page, then sets Cancel so that WinForms does not enter its default help
        /// mode.
        /// </summary>
        private void AddinManagerForm_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            Startup.OpenManualPage("UpdateForm");
            e.Cancel = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes, positions and texts come from the form's resources through ApplyResources. The
        /// lookups use the resource names given here (tabControl1, tabPage1, label2 and so on)
        /// rather than the field names, so renaming a field leaves the resources untouched, but
        /// changing a key string does not.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinManagerForm));
            addinListView = new ListView();
            fileColumn = new ColumnHeader();
            versionColumn = new ColumnHeader();
            statusColumn = new ColumnHeader();
            descriptionColumn = new ColumnHeader();
            companyColumn = new ColumnHeader();
            cancelButton = new Button();
            tabControl = new TabControl();
            installedTabPage = new TabPage();
            installTabPage = new TabPage();
            autoInstallButton = new Button();
            statusLabel = new Label();
            addinIdLabel = new Label();
            addinIdTextBox = new TextBox();
            installAddinButton = new Button();
            uninstallButton = new Button();
            readMeButton = new Button();
            tabControl.SuspendLayout();
            installedTabPage.SuspendLayout();
            installTabPage.SuspendLayout();
            SuspendLayout();
            resources.ApplyResources(addinListView, "AddinListView");
            addinListView.Columns.AddRange(new ColumnHeader[]
            {
                fileColumn,
                versionColumn,
                statusColumn,
                descriptionColumn,
                companyColumn
            });
            addinListView.FullRowSelect = true;
            addinListView.HideSelection = false;
            addinListView.MultiSelect = false;
            addinListView.Name = "AddinListView";
            addinListView.UseCompatibleStateImageBehavior = false;
            addinListView.View = View.Details;
            addinListView.SelectedIndexChanged += AddinListView_SelectedIndexChanged;
            resources.ApplyResources(fileColumn, "FileColumn");
            resources.ApplyResources(versionColumn, "VersionColumn");
            resources.ApplyResources(statusColumn, "StatusColumn");
            resources.ApplyResources(descriptionColumn, "DescriptionColumn");
            resources.ApplyResources(companyColumn, "CompanyColumn");
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            resources.ApplyResources(tabControl, "tabControl1");
            tabControl.Controls.Add(installedTabPage);
            tabControl.Controls.Add(installTabPage);
            tabControl.Name = "tabControl1";
            tabControl.SelectedIndex = 0;
            resources.ApplyResources(installedTabPage, "tabPage1");
            installedTabPage.Controls.Add(addinListView);
            installedTabPage.Name = "tabPage1";
            installedTabPage.UseVisualStyleBackColor = true;
            resources.ApplyResources(installTabPage, "tabPage2");
            installTabPage.Controls.Add(autoInstallButton);
            installTabPage.Controls.Add(statusLabel);
            installTabPage.Controls.Add(addinIdLabel);
            installTabPage.Controls.Add(addinIdTextBox);
            installTabPage.Controls.Add(installAddinButton);
            installTabPage.Name = "tabPage2";
            installTabPage.UseVisualStyleBackColor = true;
            resources.ApplyResources(autoInstallButton, "AutoInstallButton");
            autoInstallButton.Name = "AutoInstallButton";
            autoInstallButton.UseVisualStyleBackColor = true;
            autoInstallButton.Click += AutoInstallButton_Click;
            resources.ApplyResources(statusLabel, "StatusLabel");
            statusLabel.Name = "StatusLabel";
            resources.ApplyResources(addinIdLabel, "label2");
            addinIdLabel.Name = "label2";
            resources.ApplyResources(addinIdTextBox, "AddinIdTextBox");
            addinIdTextBox.Name = "AddinIdTextBox";
            resources.ApplyResources(installAddinButton, "InstallAddinButton");
            installAddinButton.Name = "InstallAddinButton";
            installAddinButton.UseVisualStyleBackColor = true;
            installAddinButton.Click += InstallAddinButton_Click;
            resources.ApplyResources(uninstallButton, "UninstallButton");
            uninstallButton.Name = "UninstallButton";
            uninstallButton.UseVisualStyleBackColor = true;
            uninstallButton.Click += UninstallButton_Click;
            resources.ApplyResources(readMeButton, "ReadMeButton");
            readMeButton.Name = "ReadMeButton";
            readMeButton.UseVisualStyleBackColor = true;
            readMeButton.Click += ReadMeButton_Click;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Dpi;
            base.CancelButton = cancelButton;
            Controls.Add(readMeButton);
            Controls.Add(uninstallButton);
            Controls.Add(tabControl);
            Controls.Add(cancelButton);
            HelpButton = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UpdateForm";
            HelpButtonClicked += AddinManagerForm_HelpButtonClicked;
            FormClosing += AddinManagerForm_FormClosing;
            Load += AddinManagerForm_Load;
            tabControl.ResumeLayout(false);
            installedTabPage.ResumeLayout(false);
            installTabPage.ResumeLayout(false);
            installTabPage.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Set in the constructor; used only for SetWating.
        /// </summary>
        private MainForm mainForm;

        private IContainer components;

        private ListView addinListView;

        private ColumnHeader descriptionColumn;

        private ColumnHeader statusColumn;

        private ColumnHeader fileColumn;

        private Button cancelButton;

        private ColumnHeader versionColumn;

        private ColumnHeader companyColumn;

        /// <summary>
        /// tabControl, installTabPage and addinIdTextBox are also reached from PromptInstall, which
        /// preselects the install tab and prefills the name.
        /// </summary>
        private TabControl tabControl;

        private TabPage installedTabPage;

        private TabPage installTabPage;

        private Label addinIdLabel;

        private TextBox addinIdTextBox;

        private Button installAddinButton;

        private Label statusLabel;

        private Button uninstallButton;

        private Button readMeButton;

        private Button autoInstallButton;
    }

    /// <summary>
    /// Static helpers for the current Windows identity, file-system ACLs and starting processes
    /// with elevation.
    /// </summary>
    internal static class PermissionHelper
    {
        /// <summary>
        /// Evaluated on every access. Under UAC, a non-elevated process of an administrator account
        /// reports false, because the filtered token is not in the Administrators role.
        /// </summary>
        internal static bool IsAdministrator
        {
            get
            {
                WindowsPrincipal windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Adds an Allow Modify rule for BUILTIN\Users to the file's ACL. If writing the ACL is
        /// refused, the exception is swallowed for non-administrators and rethrown for
        /// administrators.
        /// </summary>
        internal static void GrantUserModifyFileAccess(string path)
        {
            FileSystemAccessRule rule = new FileSystemAccessRule(new NTAccount("BUILTIN\\Users"), FileSystemRights.Modify, AccessControlType.Allow);
            FileSecurity accessControl = File.GetAccessControl(path);
            accessControl.AddAccessRule(rule);
            try
            {
                File.SetAccessControl(path, accessControl);
            }
            catch (UnauthorizedAccessException)
            {
                if (IsAdministrator)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Directory version of GrantUserModifyFileAccess. The rule is created without inheritance
        /// flags, so it applies to the directory object itself and not to its contents.
        /// </summary>
        internal static void GrantUserModifyDirectoryAccess(string path)
        {
            FileSystemAccessRule rule = new FileSystemAccessRule(new NTAccount("BUILTIN\\Users"), FileSystemRights.Modify, AccessControlType.Allow);
            DirectorySecurity accessControl = Directory.GetAccessControl(path);
            accessControl.AddAccessRule(rule);
            try
            {
                Directory.SetAccessControl(path, accessControl);
            }
            catch (UnauthorizedAccessException)
            {
                if (IsAdministrator)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Judges writability from ACL entries rather than by trying a write. A path that exists
        /// neither as a file nor as a directory is replaced by its parent, recursively, so a folder
        /// not yet created is judged by its nearest existing ancestor. An entry counts when its
        /// identity equals the user's account, its name equals WindowsIdentity.Name, or it equals
        /// one of the user's group accounts, and its rights contain every bit of Write.
        /// </summary>
        public static bool CanWriteTo(string path)
        {
            bool result;
            if (!Directory.Exists(path) && !File.Exists(path))
            {
                result = CanWriteTo(Path.GetDirectoryName(path));
            }
            else
            {
                WindowsIdentity current = WindowsIdentity.GetCurrent();
                IdentityReference identityReference = current.User.Translate(typeof(NTAccount));
                IdentityReferenceCollection identityReferenceCollection = current.Groups.Translate(typeof(NTAccount));
                FileSecurity accessControl = File.GetAccessControl(path);
                bool flag = false;
                foreach (AuthorizationRule authorizationRule in accessControl.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    FileSystemAccessRule fileSystemAccessRule = (FileSystemAccessRule)authorizationRule;
                    if (fileSystemAccessRule.IdentityReference.Equals(identityReference) || string.Equals(fileSystemAccessRule.IdentityReference.Value, current.Name))
                    {
                        // Write combines WriteData, AppendData and the two attribute-write flags,
                        // so a rule granting WriteData alone does not count. Modify and
                        // FullControl rules do count, because they contain all of those bits.
                        if ((fileSystemAccessRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                        {
                            flag = true;
                            break;
                        }
                    }
                    // The break in this loop leaves only the group loop. The outer loop keeps
                    // going, but flag stays true once it has been set.
                    foreach (object obj in identityReferenceCollection)
                    {
                        IdentityReference identityReference2 = (IdentityReference)obj;
                        if (fileSystemAccessRule.IdentityReference.Equals(identityReference2) && (fileSystemAccessRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                result = flag;
            }
            return result;
        }

        /// <summary>
        /// Relaunches this executable through the shell with the runas verb, in the current working
        /// directory, with args joined by single spaces and no added quoting. This instance exits
        /// right after Process.Start returns; if Process.Start throws, the exit is never reached.
        /// </summary>
        internal static void RunElevated(params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Startup.AssemblyPath,
                Verb = "runas"
            };
            if (args.Length > 0)
            {
                startInfo.Arguments = string.Join(" ", args);
            }
            Process.Start(startInfo);
            Startup.ExitApplication();
        }

        /// <summary>
        /// Asks for elevation only when the process is not already in the Administrators role.
        /// </summary>
        internal static bool StartElevatedIfNeeded(string fileName, string arguments)
        {
            return StartProcess(fileName, arguments, !IsAdministrator);
        }

        /// <summary>
        /// The runas verb is honoured only with UseShellExecute, so both are set together. Any
        /// failure to start, for example a declined elevation prompt, is shown as error CTU-36X and
        /// returned as false.
        /// </summary>
        internal static bool StartProcess(string fileName, string arguments, bool runAs)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo(fileName, arguments);
            if (runAs)
            {
                processStartInfo.UseShellExecute = true;
                processStartInfo.Verb = "runas";
            }
            bool result;
            try
            {
                Process.Start(processStartInfo);
                result = true;
            }
            catch (Exception exception)
            {
                Startup.ShowError("CTU-36X", "再起動", exception);
                result = false;
            }
            return result;
        }

        internal static void RestartViaExplorer()
        {
            // explorer.exe is taken from %windir% and given the assembly path as its argument. The
            // quotes keep a path that contains spaces as a single argument.
            Process.Start(Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe"), "\"" + Startup.AssemblyPath + "\"");
        }

        /// <summary>
        /// The Users Modify grant is applied only to a directory created here, and only to the leaf
        /// folder; an existing directory's ACL is left as it is.
        /// </summary>
        internal static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                GrantUserModifyDirectoryAccess(path);
            }
        }
    }


    /// <summary>
    /// Per-user settings kept in %LOCALAPPDATA%\Contexer\CALVARIXModeler.config. Values sit in
    /// Setting/Contexer/Item elements with "key" and "value" attributes, and string lists sit in
    /// Setting/Contexer/&lt;key&gt;/item. Changes stay in memory until Save.
    /// </summary>
    public static class SettingManager
    {
        /// <summary>
        /// Runs once, before first use. A legacy config in the same folder is copied to the new
        /// name only when the new file is missing, so an existing new file is never overwritten. If
        /// the settings folder cannot be created, construction stops at that point.
        /// </summary>
        static SettingManager()
        {
            settingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Contexer\\";
            serializers = new Dictionary<Type, ISetting>();
            if (!Directory.Exists(settingDirectory))
            {
                try
                {
                    Directory.CreateDirectory(settingDirectory);
                }
                catch
                {
                    return;
                }
            }


            configFilePath = settingDirectory + "CALVARIXModeler.config";
            if (!File.Exists(configFilePath))
            {
                string text = settingDirectory + "Contexer.config";
                if (File.Exists(text))
                {
                    File.Copy(text, configFilePath);
                }
            }
            document = new XmlDocument();
            // Serializers are keyed by exact type. RestoreObject and SaveObject look up typeof(T),
            // not the runtime type of obj, so a caller whose T is a Form subclass finds no entry.
            serializers.Add(typeof(Form), new FormSetting());
            serializers.Add(typeof(SplitContainer), new SplitterSetting());
            serializers.Add(typeof(ListView), new ListViewSetting());
            serializers.Add(typeof(RibbonLib.Ribbon), new RibbonSetting());
            serializers.Add(typeof(TableGrid), new TableGridSetting());
            LoadDocument();
        }

        /// <summary>
        /// A missing or unparsable file is replaced by a document holding only an empty Setting
        /// root. That document is saved at once, so a successful save overwrites the unreadable
        /// file on disk.
        /// </summary>
        private static void LoadDocument()
        {
            bool flag = false;
            if (File.Exists(configFilePath))
            {
                try
                {
                    document.Load(configFilePath);
                }
                catch
                {
                    flag = true;
                }
            }
            else
            {
                flag = true;
            }
            if (flag)
            {
                XmlNode xmlNode = document.CreateElement("Setting");
                document.AppendChild(xmlNode);
                try
                {
                    Save();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Write errors are swallowed. The changes then exist only in memory until a later Save
        /// succeeds.
        /// </summary>
        public static void Save()
        {
            try
            {
                document.Save(configFilePath);
            }
            catch
            {
            }

        }

        /// <summary>
        /// value is null and the result false when no Item has this key, when the Item has no value
        /// attribute, or when the lookup throws, for instance because the document has no root.
        /// </summary>
        public static bool TryGetValue(string key, out string value)
        {
            bool result;
            try
            {
                XmlNode xmlNode = FindItemNode(key);
                if (xmlNode == null || xmlNode.Attributes["value"] == null)
                {
                    value = null;
                    result = false;
                }
                else
                {
                    value = xmlNode.Attributes["value"].Value;
                    result = true;
                }
            }
            catch (Exception)
            {
                value = null;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Converts the stored text with T's TypeConverter under the current culture. A missing key
        /// or a failed conversion gives defaultValue; for example, a stored "42" read as int gives
        /// 42, and a stored "abc" gives the default.
        /// </summary>
        public static T GetValue<T>(string key, T defaultValue)
        {
            T result;
            try
            {
                string data;
                if (TryGetValue(key, out data))
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                    result = (T)converter.ConvertFrom(null, Thread.CurrentThread.CurrentCulture, data);
                }
                else
                {
                    result = defaultValue;
                }
            }
            catch (Exception)
            {
                result = defaultValue;
            }
            return result;
        }

        public static bool GetValue(string key, bool defaultValue)
        {
            return GetValue<bool>(key, defaultValue);
        }

        public static int GetValue(string key, int defaultValue)
        {
            return GetValue<int>(key, defaultValue);
        }

        /// <summary>
        /// No conversion is done, so an empty value attribute comes back as an empty string, not as
        /// defaultValue.
        /// </summary>
        public static string GetValue(string key, string defaultValue)
        {
            string result;
            if (TryGetValue(key, out result))
            {
                result = result;
            }
            else
            {
                result = defaultValue;
            }
            return result;
        }

        internal static void SetValue(string key, object value)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(value.ToString());
            SetValue(key, converter.ConvertToString(null, Thread.CurrentThread.CurrentCulture, value));
        }

        internal static void SetValue(string key, int value)
        {
            SetValue(key, (object)value);
        }

        /// <summary>
        /// Creates the Item and its value attribute when they are absent. Only the in-memory
        /// document changes; Save writes it out.
        /// </summary>
        public static void SetValue(string key, string value)
        {
            XmlNode xmlNode = GetOrCreateItemNode(key);
            XmlAttribute xmlAttribute = xmlNode.Attributes["value"];
            if (xmlAttribute == null)
            {
                xmlAttribute = document.CreateAttribute("value");
                xmlNode.Attributes.Append(xmlAttribute);
            }
            xmlAttribute.Value = value;
        }

        /// <summary>
        /// Searches only the Item children of the Contexer element directly under the root. The
        /// first Item whose key matches wins, so later duplicates are never read or changed.
        /// </summary>
        private static XmlNode FindItemNode(string key)
        {
            XmlNodeList xmlNodeList = document.DocumentElement.SelectNodes("Contexer/Item");
            XmlNode result;
            if (xmlNodeList != null)
            {
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    if (xmlNode.Attributes["key"] != null && xmlNode.Attributes["key"].Value == key)
                    {
                        result = xmlNode;
                        return result;
                    }
                }
            }
            result = null;
            return result;
        }

        /// <summary>
        /// If the root is missing or not named Setting, the whole document is cleared and a fresh
        /// Setting root is built, dropping everything it held. The Contexer section and the keyed
        /// Item are created when absent, so the returned node is never null.
        /// </summary>
        private static XmlNode GetOrCreateItemNode(string key)
        {
            XmlNode xmlNode = FindItemNode(key);
            if (xmlNode == null)
            {
                XmlNode xmlNode2 = document.DocumentElement;
                if (xmlNode2 == null || xmlNode2.Name != "Setting")
                {
                    if (xmlNode2 != null)
                    {
                        document.RemoveAll();
                    }
                    xmlNode2 = document.CreateElement("Setting");
                    document.AppendChild(xmlNode2);
                }
                XmlNode xmlNode3 = xmlNode2.SelectSingleNode("Contexer");
                if (xmlNode3 == null)
                {
                    xmlNode3 = document.CreateElement("Contexer");
                    xmlNode2.AppendChild(xmlNode3);
                }
                xmlNode = document.CreateElement("Item");
                XmlAttribute xmlAttribute = document.CreateAttribute("key");
                xmlAttribute.Value = key;
                xmlNode.Attributes.Append(xmlAttribute);
                xmlNode3.AppendChild(xmlNode);
            }
            return xmlNode;
        }

        /// <summary>
        /// Removes only the first Item with this key.
        /// </summary>
        internal static void RemoveItem(string key)
        {
            XmlNode xmlNode = FindItemNode(key);
            if (xmlNode == null)
            {
                return;
            }
            XmlNode documentElement = document.DocumentElement;
            if (documentElement == null)
            {
                return;
            }
            XmlNode xmlNode2 = documentElement.SelectSingleNode("Contexer");
            if (xmlNode2 == null)
            {
                return;
            }
            xmlNode2.RemoveChild(xmlNode);
        }

        /// <summary>
        /// The key is spliced into the XPath as an element name. When there are no items the result
        /// is null, not an empty array.
        /// </summary>
        internal static string[] GetStringList(string key)
        {
            XmlNodeList xmlNodeList = document.DocumentElement.SelectNodes("Contexer/" + key + "/item");
            string[] result;
            if (xmlNodeList.Count == 0)
            {
                result = null;
            }
            else
            {
                string[] array = new string[xmlNodeList.Count];
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    array[i] = xmlNodeList[i].InnerText;
                }
                result = array;
            }
            return result;
        }

        /// <summary>
        /// Replaces the whole section: an existing element named key is removed and rebuilt from
        /// list. CreateElement requires key to be a valid XML name. A null or empty list leaves an
        /// empty element, which GetStringList then reports as null.
        /// </summary>
        internal static void SetStringList(string key, string[] list)
        {
            XmlNode xmlNode = document.DocumentElement;
            if (xmlNode == null)
            {
                xmlNode = document.CreateElement("Setting");
                document.AppendChild(xmlNode);
            }
            XmlNode xmlNode2 = xmlNode.SelectSingleNode("Contexer");
            if (xmlNode2 == null)
            {
                xmlNode2 = document.CreateElement("Contexer");
                xmlNode.AppendChild(xmlNode2);
            }
            else
            {
                XmlNode oldChild = xmlNode2.SelectSingleNode(key);
                if (oldChild != null)
                {
                    xmlNode2.RemoveChild(oldChild);
                }
            }
            XmlNode xmlNode3 = document.CreateElement(key);
            if (list != null)
            {
                foreach (string innerText in list)
                {
                    XmlNode xmlNode4 = document.CreateElement("item");
                    xmlNode4.InnerText = innerText;
                    xmlNode3.AppendChild(xmlNode4);
                }
            }
            xmlNode2.AppendChild(xmlNode3);
        }

        /// <summary>
        /// Removes the first element named key under Contexer, including string-list sections.
        /// </summary>
        internal static void RemoveSection(string key)
        {
            XmlNode xmlNode = document.DocumentElement.SelectSingleNode("Contexer/" + key);
            if (xmlNode == null)
            {
                return;
            }
            XmlNode documentElement = document.DocumentElement;
            if (documentElement == null)
            {
                return;
            }
            XmlNode xmlNode2 = documentElement.SelectSingleNode("Contexer");
            if (xmlNode2 == null)
            {
                return;
            }
            xmlNode2.RemoveChild(xmlNode);
        }

        /// <summary>
        /// Missing or empty text returns defaultValue. So does any Base64 or decryption failure,
        /// for example a different password or a different machine id.
        /// </summary>
        internal static string GetEncryptedValue(string key, string password, string defaultValue)
        {
            string text;
            string result;
            if (!TryGetValue(key, out text) || string.IsNullOrEmpty(text))
            {
                result = defaultValue;
            }
            else
            {
                try
                {
                    result = Decrypt(text, password);
                }
                catch (Exception)
                {
                    result = defaultValue;
                }
            }
            return result;
        }

        /// <summary>
        /// A null or empty value is not encrypted; it reaches SetValue as null.
        /// </summary>
        internal static void SetEncryptedValue(string key, string password, string value)
        {
            string value2;
            if (string.IsNullOrEmpty(value))
            {
                value2 = null;
            }
            else
            {
                value2 = Encrypt(value, password);
            }
            SetValue(key, value2);
        }

        /// <summary>
        /// Uses Rfc2898DeriveBytes (PBKDF2) with 999 iterations, salted with the UTF-8 bytes of
        /// LicenseManager.GetMachineId(). Key and IV are consecutive slices of one output stream.
        /// With RijndaelManaged's default 256-bit key and 128-bit block, the first 32 bytes form
        /// the key and the next 16 the IV. The same password and id always give the same pair.
        /// </summary>
        private static void DeriveKeyAndIV(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(LicenseManager.GetMachineId());
            Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, bytes);
            rfc2898DeriveBytes.IterationCount = 999;
            key = rfc2898DeriveBytes.GetBytes(keySize / 8);
            iv = rfc2898DeriveBytes.GetBytes(blockSize / 8);
        }

        /// <summary>
        /// Runs UTF-8 text through Rijndael in the default CBC mode with PKCS7 padding and returns
        /// it as Base64. Decrypt reverses each step with the same derived key and IV.
        /// </summary>
        private static string Encrypt(string source, string password)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            byte[] array;
            byte[] array2;
            DeriveKeyAndIV(password, rijndaelManaged.KeySize, out array, rijndaelManaged.BlockSize, out array2);
            rijndaelManaged.Key = array;
            rijndaelManaged.IV = array2;
            byte[] bytes = Encoding.UTF8.GetBytes(source);
            string result;
            using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateEncryptor())
            {
                result = Convert.ToBase64String(cryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length));
            }
            return result;
        }

        private static string Decrypt(string source, string password)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            byte[] array;
            byte[] array2;
            DeriveKeyAndIV(password, rijndaelManaged.KeySize, out array, rijndaelManaged.BlockSize, out array2);
            rijndaelManaged.Key = array;
            rijndaelManaged.IV = array2;
            byte[] array3 = Convert.FromBase64String(source);
            string result;
            using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor())
            {
                byte[] bytes = cryptoTransform.TransformFinalBlock(array3, 0, array3.Length);
                result = Encoding.UTF8.GetString(bytes);
            }
            return result;
        }

        /// <summary>
        /// Passes the Item node for key, created if absent, to the serializer registered for
        /// typeof(T). An unregistered T throws.
        /// </summary>
        internal static void RestoreObject<T>(string key, T obj)
        {
            XmlNode xmlNode = GetOrCreateItemNode(key);
            if (xmlNode == null)
            {
                return;
            }
            ISetting serializer;
            if (serializers.TryGetValue(typeof(T), out serializer))
            {
                ((ISettingSerializer<T>)(object)serializer).Restore(xmlNode, obj);
                return;
            }
            throw new Exception("シリアライザが登録されていません");
        }

        /// <summary>
        /// Mirrors RestoreObject: the registered serializer writes obj into the Item node for key.
        /// </summary>
        internal static void SaveObject<T>(string key, T obj)
        {
            XmlNode xmlNode = GetOrCreateItemNode(key);
            if (xmlNode == null)
            {
                return;
            }
            ISetting serializer;
            if (serializers.TryGetValue(typeof(T), out serializer))
            {
                ((ISettingSerializer<T>)(object)serializer).Save(xmlNode, obj);
                return;
            }
            throw new Exception("シリアライザが登録されていません");
        }

        /// <summary>
        /// Joins the keys with '.', escaping each part first. Backslashes are doubled before dots
        /// get a backslash prefix, so the backslashes added for dots are not doubled again. For
        /// example, the parts a.b and c\d give a\.b.c\\d.
        /// </summary>
        internal static string BuildKeyPath(params string[] keys)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < keys.Length; i++)
            {
                string text = keys[i];
                if (text.IndexOf('\\') != -1)
                {
                    text = text.Replace("\\", "\\\\");
                }
                if (text.IndexOf('.') != -1)
                {
                    text = text.Replace(".", "\\.");
                }
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(".");
                }
                stringBuilder.Append(text);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Created in the static constructor and shared by every member; later changes replace its
        /// contents but never the object itself.
        /// </summary>
        private static XmlDocument document;

        private static string configFilePath;

        private const string RootElementName = "Contexer";

        private const string ConfigFileName = "CALVARIXModeler.config";

        private const string LegacyConfigFileName = "Contexer.config";

        private static string settingDirectory;

        private const string SettingElementName = "Setting";

        /// <summary>
        /// Filled in the static constructor with one serializer for each of five control types.
        /// </summary>
        private static Dictionary<Type, ISetting> serializers;
    }
}
