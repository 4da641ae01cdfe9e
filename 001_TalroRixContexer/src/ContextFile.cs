/*
 * Downloads project settings files into a "files" folder under the default cache folder and
 * exposes each downloaded copy so it can be loaded as a section file. OpenById searches the
 * project list for a matching id and opens that entry with OpenEntry; if no entry matches, it
 * treats the id as a plain file name and uses OpenFile. OpenEntry and OpenFile build the local
 * path, call SiteContext.DownloadSetting, and return null when that call reports failure. Only
 * these factories create instances, and they set the location to the cache directory after
 * construction.
 */
namespace TalroRix.Contexer
{
    internal class ContextFile : AppRuntime
    {
        /// <summary>ファイルパス。</summary>
        private string filePath;

        /// <summary>名前</summary>
        private string fileName;

        private string identifier;

        private string location;

        /// <summary>
        /// Private, so instances come only from the static factories; location is not set here and
        /// each factory assigns it after construction.
        /// </summary>
        private ContextFile(string path, string name, string id)
        {
            filePath = path;
            fileName = name;
            identifier = id;
        }

        internal override ProjectSerializer.SectionFile Open()
        {
            // Loads from the local path on every call, so it reads whatever the last download
            // wrote there.
            return ProjectSerializer.SectionFile.Load(filePath);
        }

        public override string DisplayName
        {
            get { return fileName; }
        }

        public override string Location
        {
            get { return location; }
        }

        public override bool IsCacheable
        {
            get { return true; }
        }

        public string Identifier
        {
            get { return identifier; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// 指定された名前のファイルを作成します。
        /// </summary>
        /// <param name="name">名前</param>
        internal static ContextFile OpenFile(string name)
        {
            string dirPath = EnsureFilesDirectory();
            string path = System.IO.Path.Combine(dirPath, name);
            // A bare name has no project entry, so the minimum date and -1 are passed as the
            // update time and cache stamp. A false result returns null instead of a file.
            if (SiteContext.DownloadSetting(path, name, System.DateTime.MinValue, -1L))
            {
                // A file opened by name has no known id, so Identifier stays null.
                ContextFile file = new ContextFile(path, name, null);
                file.location = dirPath;
                return file;
            }

            return null;
        }

        /// <summary>
        /// 指定されたローカルファイル情報を作成します。
        /// </summary>
        internal static ContextFile OpenEntry(ProjectEntry entry)
        {
            string dirPath = EnsureFilesDirectory();
            string path = System.IO.Path.Combine(dirPath, entry.location);
            // The entry's location is also used as the file name under the cache directory. Its
            // update time and cache stamp are passed to the download call.
            if (SiteContext.DownloadSetting(path, entry.location, entry.updatedAt, entry.cacheStamp))
            {
                ContextFile file = new ContextFile(path, entry.location, entry.id);
                file.location = dirPath;
                return file;
            }

            return null;
        }

        /// <summary>
        /// 指定されたIDのローカルファイル情報を作成します。
        /// </summary>
        /// <param name="id">ID</param>
        internal static ContextFile OpenById(string id)
        {
            ProjectEntry[] lfs = SiteContext.GetProjects();
            if (lfs == null)
            {
                return null;
            }

            ProjectEntry found = null;
            for (int i = 0; i < lfs.Length; i++)
            {
                ProjectEntry lf = lfs[i];
                // Ids are compared with ordinal string equality, and the first matching entry is
                // used.
                if (lf.id == id)
                {
                    found = lf;
                    break;
                }
            }

            if (found == null)
            {
                // An id that no project entry has is treated as a file name. For example,
                // OpenById("a.xml") with no match downloads "a.xml" directly.
                return OpenFile(id);
            }

            return OpenEntry(found);
        }

        /// <summary>
        /// ローカル保存領域のパスを取得します。
        /// </summary>
        internal static string EnsureFilesDirectory()
        {
            string dirPath = System.IO.Path.Combine(Startup.GetDefaultCacheFolder(), "files");
            if (!System.IO.Directory.Exists(dirPath))
            {
                // The folder is created only when it is missing, so repeated calls return the same
                // path without side effects.
                System.IO.Directory.CreateDirectory(dirPath);
            }

            return dirPath;
        }
    }
}
