/*
 * Reads a small XML settings file whose root element is IniFile and whose child elements carry
 * their settings in attributes. Recognised values go into static fields of other classes, and a
 * WebProxy element also sets the process-wide default web proxy. SaveIniFile then writes the file
 * back from those fields. LoadIniFile records every child's value attribute in iniValues, keyed by
 * element name, and SaveIniFile reuses that dictionary both for entries it copies verbatim and to
 * decide whether some flags are written. IniFilePath must be assigned before either call, and
 * saving before loading leaves iniValues empty. SaveIniFile emits only a fixed subset of names, so
 * elements such as StartPage, CommonPath or UserAuth do not survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace TalroRix.Contexer {
    static class IniSettings {
        /// <summary>
        /// Callers set this before loading or saving; when it is null or names a missing file,
        /// LoadIniFile returns false without changing any setting.
        /// </summary>
        internal static string IniFilePath;
        /// <summary>
        /// Elements are handled in document order, so when a name repeats, the last occurrence wins
        /// both in iniValues and in the field it sets.
        /// </summary>
        public static bool LoadIniFile() {
            string path = IniFilePath;
            if (!File.Exists(path)) {
                return false;
            }
            XmlDocument document = new XmlDocument();
            XmlNode root;
            try {
                document.Load(path);
            } catch (Exception ex) {
                Startup.ShowError("CTG-37X", Startup.IniFileName + "の読み込み", ex);
            }
            root = document.SelectSingleNode("IniFile");
            if (root != null) {
                // Only direct children of the root are read; text and comment nodes have null
                // Attributes and are skipped by the next check.
                foreach (XmlNode node in root.ChildNodes) {
                    if (node.Attributes != null) {
                        string name = node.LocalName;
                        XmlAttribute valueAttribute = node.Attributes["value"];
                        string value = valueAttribute != null ? valueAttribute.Value : null;
                        // Stored even when the value attribute is missing, so SaveIniFile can
                        // later tell that the element was present.
                        iniValues[name] = value;
                        if (name == "StartPage") {
                            StartupPanel.baseUrl = value;
                        } else if (name == "CommonPath") {
                            // Any value other than "local" leaves DataFolder unchanged.
                            if (value == "local") {
                                Startup.DataFolder = Application.StartupPath;
                            }
                        } else if (name == "TextFileEncoding") {
                            ContextFileHandler.currentFileName = value;
                        } else if (name == "TextFilePath") {
                            // Empty or missing values keep the previous path instead of clearing
                            // it; the same holds for the other path and URI entries below.
                            if (!string.IsNullOrEmpty(value)) {
                                AppConstants.ExtraTextB = value;
                            }
                        } else if (name == "PictureFilePath") {
                            if (!string.IsNullOrEmpty(value)) {
                                AppConstants.ExtraTextD = value;
                            }
                        } else if (name == "DataFilePath") {
                            if (!string.IsNullOrEmpty(value)) {
                                AppConstants.ExtraTextC = value;
                            }
                        } else if (name == "ExcelFilePath") {
                            if (!string.IsNullOrEmpty(value)) {
                                AppConstants.ExtraTextE = value;
                            }
                        } else if (name == "LicenseUri") {
                            if (!string.IsNullOrEmpty(value)) {
                                LicenseManager.ServerUrl = value;
                            }
                        } else if (name == "LoginUri") {
                            if (!string.IsNullOrEmpty(value)) {
                                SiteContext.SiteServerUrl = value;
                            }
                        } else if (name == "AutoUpdate") {
                            if (value != null) {
                                // Matching is case-insensitive through ToLower, so "YES" also
                                // counts; a value that is neither yes nor no leaves
                                // AutoUpdateEnabled as it was.
                                if (value.ToLower() == "yes") {
                                    UpdateManager.AutoUpdateEnabled = true;
                                } else if (value.ToLower() == "no") {
                                    UpdateManager.AutoUpdateEnabled = false;
                                }
                            }
                        } else if (!(name == "UserAuth")) {
                            if (name == "ProfileDownload") {
                                if (value != null) {
                                    // Unlike AutoUpdate, any present value other than yes, such as
                                    // "maybe", sets the flag to false.
                                    AppConstants.ShowMessages = value.ToLower() == "yes";
                                }
                            } else if (name == "PreviousSetting") {
                                if (value != null) {
                                    AppConstants.SkipValidation = value.ToLower() == "yes";
                                }
                            } else if (name == "LicenseFile") {
                                XmlAttribute licenseAttribute = node.Attributes["value"];
                                if (licenseAttribute != null) {
                                    Startup.ActiveLicenseFileName = licenseAttribute.Value;
                                }
                            } else if (name == "IniFile") {
                                XmlAttribute iniAttribute = node.Attributes["value"];
                                if (iniAttribute != null) {
                                    Startup.ActiveLicenseFileName = iniAttribute.Value;
                                }
                            } else if (name == "KeepWindow") {
                                if (value != null) {
                                    AppConstants.AllowRetry = value.ToLower() == "yes";
                                }
                            } else if (name == "WebProxy") {
                                // Server, port, user and pass are separate optional attributes on
                                // this element, and none of them is read from a value attribute.
                                XmlAttribute serverAttribute = node.Attributes["server"];
                                XmlAttribute userAttribute, passAttribute;
                                if (serverAttribute != null) {
                                    XmlAttribute portAttribute = node.Attributes["port"];
                                    if (portAttribute != null) {
                                        int port;
                                        // An unparsable port leaves port at 0, and SaveIniFile
                                        // then omits it. Example: port="8080" gives RetryCount
                                        // 8080, which is written back as port="8080".
                                        int.TryParse(portAttribute.Value, out port);
                                        WebRequest.DefaultWebProxy = new WebProxy(serverAttribute.Value, port);
                                        AppConstants.RetryCount = port;
                                    } else {
                                        WebRequest.DefaultWebProxy = new WebProxy(serverAttribute.Value);
                                    }
                                    AppConstants.DefaultTitle = serverAttribute.Value;
                                }
                                userAttribute = node.Attributes["user"];
                                passAttribute = node.Attributes["pass"];
                                // Credentials are attached only when both user and pass are
                                // present; either one alone is ignored.
                                if (userAttribute != null && passAttribute != null) {
                                    WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(userAttribute.Value, passAttribute.Value);
                                    AppConstants.DefaultFolder = userAttribute.Value;
                                    AppConstants.DefaultName = passAttribute.Value;
                                }
                                // Set whenever a WebProxy element is seen, even one with no server
                                // attribute. This flag alone decides whether SaveIniFile writes a
                                // WebProxy element.
                                AppConstants.IsOffline = true;
                            } else if (name == "DbConnectionTimeout") {
                                // A missing value leaves engineIndex unchanged, and a non-numeric
                                // one gives -1. For example, "abc" becomes -1 while "30" becomes
                                // 30.
                                if (value != null && !int.TryParse(value, out DataBaseEngine.engineIndex)) {
                                    DataBaseEngine.engineIndex = -1;
                                }
                            } else if (name == "InitialProfile" && value != null) {
                                AppConstants.ExtraText = value;
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the file as text, escaping values placed inside attributes so that the
        /// result stays valid XML.
        /// </summary>
        internal static void SaveIniFile() {
            StringBuilder builder = new StringBuilder();
            // File.WriteAllText writes UTF-8 by default, which matches this declaration.
            builder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            builder.AppendLine("<IniFile>");
            // AppTitle and AppIcon have no field of their own, so they are copied from the values
            // read at load time.
            if (iniValues.ContainsKey("AppTitle")) {
                AppendValue(builder, "AppTitle", iniValues["AppTitle"]);
            }
            if (iniValues.ContainsKey("AppIcon")) {
                AppendValue(builder, "AppIcon", iniValues["AppIcon"]);
            }
            if (!string.IsNullOrEmpty(AppConstants.ExtraTextB)) {
                AppendValue(builder, "TextFilePath", AppConstants.ExtraTextB);
            }
            if (!string.IsNullOrEmpty(AppConstants.ExtraTextD)) {
                AppendValue(builder, "PictureFilePath", AppConstants.ExtraTextD);
            }
            if (!string.IsNullOrEmpty(AppConstants.ExtraTextC)) {
                AppendValue(builder, "DataFilePath", AppConstants.ExtraTextC);
            }
            if (!string.IsNullOrEmpty(AppConstants.ExtraTextE)) {
                AppendValue(builder, "ExcelFilePath", AppConstants.ExtraTextE);
            }
            // The license URL is written only when LicenseManager also reports a configured
            // server.
            if (!string.IsNullOrEmpty(LicenseManager.ServerUrl) && LicenseManager.IsServerConfigured) {
                AppendValue(builder, "LicenseUri", LicenseManager.ServerUrl);
            }
            // The login URL is skipped when it equals the literal address compared here, so only a
            // different address is saved.
            if (!string.IsNullOrEmpty(SiteContext.SiteServerUrl) && "https://login.example/site/" != SiteContext.SiteServerUrl) {
                AppendValue(builder, "LoginUri", SiteContext.SiteServerUrl);
            }
            // AutoUpdate and KeepWindow are written only as yes, and only if the element existed
            // at load; leaving the element out stands for no.
            if (iniValues.ContainsKey("AutoUpdate") && UpdateManager.AutoUpdateEnabled) {
                AppendValue(builder, "AutoUpdate", "yes");
            }
            // ProfileDownload works the other way round: it is written only as no, and only if it
            // was present at load.
            if (iniValues.ContainsKey("ProfileDownload") && !AppConstants.ShowMessages) {
                AppendValue(builder, "ProfileDownload", "no");
            }
            // PreviousSetting does not check iniValues, so a yes set at run time is saved even
            // when the file never had this element.
            if (AppConstants.SkipValidation) {
                AppendValue(builder, "PreviousSetting", "yes");
            }
            if (iniValues.ContainsKey("KeepWindow") && AppConstants.AllowRetry) {
                AppendValue(builder, "KeepWindow", "yes");
            }
            if (iniValues.ContainsKey("InitialProfile")) {
                AppendValue(builder, "InitialProfile", iniValues["InitialProfile"]);
            }
            if (iniValues.ContainsKey("LicenseFile")) {
                AppendValue(builder, "LicenseFile", iniValues["LicenseFile"]);
            }
            if (AppConstants.IsOffline) {
                string portText = AppConstants.RetryCount > 0 ? " port=\"" + AppConstants.RetryCount + "\"" : "";
                // Server, user and pass are written even if they were never set.
                // SecurityElement.Escape returns null for null, which concatenates as an empty
                // attribute value.
                builder.AppendLine("\t<WebProxy server=\"" + SecurityElement.Escape(AppConstants.DefaultTitle) + "\"" + portText + " user=\"" + SecurityElement.Escape(AppConstants.DefaultFolder) + "\" pass=\"" + SecurityElement.Escape(AppConstants.DefaultName) + "\"/>");
            }
            builder.AppendLine("</IniFile>");
            // Write failures are reported through Startup.ShowError and not rethrown, so the
            // caller gets no sign of whether the save succeeded.
            try {
                File.WriteAllText(IniFilePath, builder.ToString());
            } catch (Exception ex) {
                Startup.ShowError("CTG-38X", Startup.IniFileName + "ファイルの更新", ex);
            }
        }
        /// <summary>
        /// The element name is a fixed literal from SaveIniFile and is not escaped; only the value
        /// is, and a null value produces value="".
        /// </summary>
        private static void AppendValue(StringBuilder builder, string name, string value) {
            builder.AppendLine("\t<" + name + " value=\"" + SecurityElement.Escape(value) + "\"/>");
        }
        /// <summary>
        /// Filled only by LoadIniFile and never cleared, so a second load merges into earlier
        /// entries instead of replacing them.
        /// </summary>
        private static Dictionary<string, string> iniValues = new Dictionary<string, string>();
    }
}
