/*
 * Reads a link XML file whose Contexer/Project element names a data subfolder, a project file and
 * a list of files. It brings those files into the subfolder and loads the project file as a
 * SectionFile. A siteid attribute that matches the current site makes every download go through
 * SiteContext.DownloadSetting. Otherwise each file is fetched from the base prefix with a
 * conditional request, and the project file comes through LicenseFile.downloadNetworkFile. Open
 * returns null for a missing link file, unreadable XML, a missing Project element, a site mismatch
 * or a failed project download. Location reports the folder resolved during Open.
 */
using System;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace TalroRix.Contexer
{
	/// <summary>
	///     対象プロジェクトを表現します。
	/// </summary>
	internal class ContextLinkFile : AppRuntime
	{
		private string ourFileName;
		/// <summary>
		/// Assigned only inside LoadProjectClass, so Location is null until Open has reached that
		/// point.
		/// </summary>
		private string ourProjectPath;

		public ContextLinkFile(string fileName)
		{
			ourFileName = fileName;
		}

		#region AppRuntime メンバ

		internal override ProjectSerializer.SectionFile Open()
		{
			return LoadProjectClass(ourFileName);
		}

		private ProjectSerializer.SectionFile LoadProjectClass(string fileName)
		{
			if (!File.Exists(fileName))
			{
				return null;
			}

			var xdoc = new XmlDocument();
			// With no resolver, DTDs or external entities named in the link file are not fetched
			// during Load.
			xdoc.XmlResolver = null;
			try
			{
				xdoc.Load(fileName);
			}
			catch (Exception x)
			{
				Startup.ShowError("CTG-02X", "ctplnkファイルの読み込み", x);
				return null;
			}

			XmlNode prjNode = xdoc.SelectSingleNode("Contexer/Project");
            if (prjNode == null)
            {
                return null;
            }

            string projectPath = prjNode.Attributes["folder"].Value;

            // The result becomes the root that every file entry and the project file are combined
            // with.
            ourProjectPath = Startup.GetDataSubfolder(projectPath);

			var webClient = new ProgressWebClient();

			string ctpName = prjNode.Attributes["ctp"].Value;
			// Without a base attribute baseFolder stays null, and C# string concatenation then
			// yields the remote name with no prefix.
			string baseFolder = null;
			XmlAttribute attr = prjNode.Attributes["base"];
			if (attr != null)
			{
				baseFolder = attr.Value;
			}

            //「siteid」属性があった場合は、Webサーバから業務アプリファイルを読み込むように変更
            bool serverLoadFlag = false;
			XmlAttribute siteIdAttribute = prjNode.Attributes["siteid"];
			if (siteIdAttribute != null)
			{
				// A siteid that differs from the current site stops loading with a warning before
				// any file is touched.
				if(SiteContext.SiteId != siteIdAttribute.Value)
				{
					Startup.ShowWarning((LocalizedMessage)"この業務アプリは、このサイトでは開けません。");
					return null;
				}
				serverLoadFlag = true;
            }

            foreach (XmlNode item in prjNode.ChildNodes)
			{
				// Only child elements named file, in any letter case, are processed; other
				// children are ignored.
				if (string.Equals(item.LocalName, "file", StringComparison.CurrentCultureIgnoreCase))
				{
					string localPath = item.Attributes["path"].Value;
					XmlAttribute remoteAttr = item.Attributes["remote"];
					XmlAttribute overrwriteAttr = item.Attributes["overwrite"];
					// overwrite defaults to true when the attribute is absent. Any value other
					// than "true" (case-insensitive) disables it, so the file is fetched only when
					// it is missing locally.
					bool overwrite = ((overrwriteAttr != null) ? (0 == string.Compare("true", overrwriteAttr.Value, true)) : true);
					string localFilePath = Path.Combine(ourProjectPath, localPath);
					// An entry whose combined path resolves outside the project folder, such as
					// path "..\x", is skipped without a message.
					if (!IsInsideProjectFolder(localFilePath))
					{
						continue;
					}
                    if (overwrite || !File.Exists(localFilePath))
					{
						if (serverLoadFlag)
						{
                            // remote, when present, replaces path as the server-side name;
                            // otherwise the local relative path is reused.
                            string serverSidePath = (remoteAttr == null) ? localPath : remoteAttr.Value;
                            SiteContext.DownloadSetting(localFilePath, serverSidePath, DateTime.MinValue, -1L);
						}
						else
						{
							// The remote address is the base prefix plus remote or path. For
							// example, base "B/" and path "a.xml" give "B/a.xml".
							var remoteSidePath = (remoteAttr != null) ? (baseFolder + remoteAttr.Value) : (baseFolder + localPath);
							// The directory is created first because the download ends with a
							// File.Copy into this path, and File.Copy does not create missing
							// folders.
							PermissionHelper.EnsureDirectoryExists(Path.GetDirectoryName(localFilePath));
							webClient.DownloadFileIfModified(remoteSidePath, localFilePath);
						}
					}
				}
			}

            ProjectSerializer.SectionFile res;
            if (serverLoadFlag)
            {
                string ctpPath = Path.Combine(ourProjectPath, ctpName);
                // The project file is loaded only if its path stays inside the project folder and
                // DownloadSetting reports success. If either check fails, the result is null and
                // no message is shown.
                if (IsInsideProjectFolder(ctpPath) && SiteContext.DownloadSetting(ctpPath, ctpName, DateTime.MinValue, -1L))
                {
                    try
                    {
                        res = ProjectSerializer.SectionFile.Load(ctpPath);
                    }
                    catch (Exception x)
                    {
                        Startup.ShowError("CTG-03X", "業務アプリファイル読み込み処理", x);
                        res = null;
                    }
                }
                else
                {
                    res = null;
                }
            }
            else
			{
                string download;
                try
                {
                    // A throw here is reported and then treated the same as a missing downloaded
                    // file.
                    download = LicenseFile.downloadNetworkFile(baseFolder + ctpName, ourProjectPath);
                }
                catch (Exception x)
                {
                    Startup.ShowError("CTG-08X", "業務アプリネットワークファイル読み込み処理", x);
                    res = null;
                    download = null;
                }

                if (download != null && File.Exists(download))
                {
                    res = ProjectSerializer.SectionFile.Load(download);
                }
				else
				{
					res = null;
				}
			}

            return res;
		}

		/// <summary>
		/// Both paths are resolved to full form, and a separator is appended to the base, so a
		/// sibling such as "proj2" does not count as inside "proj". The comparison ignores case.
		/// With no project path set, the current directory is the base.
		/// </summary>
		private bool IsInsideProjectFolder(string path)
		{
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(ourProjectPath) ? "." : ourProjectPath)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}

		public override string DisplayName
		{
			get
			{
				return ourFileName;
			}
		}

		public override string Location
		{
			get
			{
				return ourProjectPath;
			}
		}

		#endregion

	}
}
