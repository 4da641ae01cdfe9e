/*
 * Holds plain data for site-server projects and for the signed-in account, plus a WebBrowser
 * subclass used by the startup screen. ProjectEntry can look up its page files by name.
 * EmulatedWebBrowser writes a browser emulation value under the current user's registry, keyed by
 * the executable's file name, when it is constructed, and deletes it on dispose. It also turns
 * mouse back and forward app commands into navigation.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer {
    /// <summary>
    /// サイトサーバーから取得した業務アプリの情報。
    /// </summary>
    internal class ProjectEntry : IContexerDeclaration {
        public string Location {
            get { return this.location; }
        }

        /// <summary>
        /// Id is reachable only through IContexerDeclaration; code inside the assembly uses the id
        /// field directly.
        /// </summary>
        string IContexerDeclaration.Id {
            get { return this.id; }
            set { this.id = value; }
        }

        internal string id;
        internal long cacheStamp = -1;
        internal string title;
        internal string location;
        internal System.DateTime updatedAt;
        internal List<ProjectFile> pages;
        internal string defaultPageId;
        internal string subtitle;
        internal string group;

        /// <summary>
        /// Linear search for an exact, case-sensitive Name match that returns the first hit. It
        /// returns null when pages is null or nothing matches. StartupPanel passes defaultPageId
        /// here, so page names also act as ids.
        /// </summary>
        internal ProjectFile FindPage (string dictionaryPrimaryFile) {
            if (this.pages == null) {
                return null;
            }
            foreach (var item in this.pages) {
                if (item.Name == dictionaryPrimaryFile) {
                    return item;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// ログインしているユーザのアカウント情報。
    /// </summary>
    internal class AccountInfo {
        internal string accountId;
        internal string displayName;
        internal string department;
        internal string userName;
        internal string mailAddress;
        internal string phone;
        internal string company;
        internal string role;
        internal string projectFilePath;
        internal string serverName;
        internal string serverVersion;
        internal string licenseKey;

        internal string licenseType;
        internal bool isLoggedIn;
    }

    /// <summary>
    /// StartupPageのWebBrowser拡張。
    /// IEのエミュレーションモードを設定し、マウスの戻る/進むボタンに対応する。
    /// </summary>
    internal class EmulatedWebBrowser : System.Windows.Forms.WebBrowser {
        const short appCommandBrowserBackward = 1;
        const short appCommandBrowserForward = 2;
        const int wmAppCommand = 793;
        public EmulatedWebBrowser () {
            string filename = System.IO.Path.GetFileName (Startup.AssemblyPath);
            // The value is keyed by the executable's file name, so it applies to every browser
            // control hosted by this process.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey ("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION")
            .SetValue (filename, 11001, Microsoft.Win32.RegistryValueKind.DWord);
        }
        /// <summary>
        /// Only the back and forward app commands are consumed; every other message, other app
        /// commands included, reaches the base handler.
        /// </summary>
        protected override void WndProc (ref System.Windows.Forms.Message m) {
            if (m.Msg == wmAppCommand) {
                switch (GetAppCommand (m.LParam)) {
                    case appCommandBrowserBackward:
                        this.GoBack ();
                        return;
                    case appCommandBrowserForward:
                        this.GoForward ();
                        return;
                }
            }
            base.WndProc (ref m);
        }

        int GetAppCommand (IntPtr p) {
            // Keeps bits 16 to 27 of lParam and drops the bits above them. Example: an lParam of
            // 0x00020000 gives 2, the forward command.
            return ((int)(((long)p) >> 16) & 0xFFF);
        }
        protected override void Dispose (bool disposing) {
            if (disposing) {
                // Reopens the key for writing and deletes this executable's value only if it is
                // present, so disposing when nothing was written does not throw.
                Microsoft.Win32.RegistryKey cd = Microsoft.Win32.Registry.CurrentUser.OpenSubKey ("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                if (cd != null) {
                    string filename = System.IO.Path.GetFileName (Startup.AssemblyPath);
                    var v = cd.GetValue (filename);
                    if (v != null){
                        cd.DeleteValue (filename);
                    }
                }
            }

            base.Dispose (disposing);
        }
    }
}
