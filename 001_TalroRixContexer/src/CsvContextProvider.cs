/*
 * Creates CSV-backed input/output contexts in a project, either from an existing file or as a copy
 * of another context that will be saved to a given path. Both routes add a uniquely named Connect
 * context and pass it through ConfigureConnection. That step makes this provider the connection's
 * persistence, allows writing and applies the header setting; only then is the connection pointed
 * at the file. The delimiter, quoting, name and extension overrides supply the values the
 * delimited-text base class works with.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// CSVファイルを生成する機能
    /// </summary>
    internal class CsvContextProvider : DelimitedTextImporter
    {
        internal CsvContextProvider(DataManager manager)
            : base(manager)
        {
        }

        /// <summary>
        /// コンテキストを生成
        /// </summary>
        internal Context CreateFromCsv(Project project, string path)
        {
            string baseName = System.IO.Path.GetFileNameWithoutExtension(path);
            bool headerExists;
            System.Windows.Forms.DialogResult result = Startup.AskYesNoCancel((LocalizedMessage)"1行目をフィールド行として定義しますか?", "入出力コンテキスト(CSVファイル)の生成", "フィールド行に");
            switch (result)
            {
                case System.Windows.Forms.DialogResult.Cancel:
                    return null;
                case System.Windows.Forms.DialogResult.Yes:
                    headerExists = true;
                    break;
                default:
                    headerExists = false;
                    break;
            }

            // コンテキストを作成
            string id = project.MakeUniqueContextId(baseName + "_" + Extension);
            Entity a = project.AddEntityUnique(baseName);
            Context c = project.AddContext(id, Context.UseType.Connect, a);
            c.Title = baseName + " (CSVファイル)";
            c.Remark = "[自動生成]" + System.IO.Path.GetFileName(path);

            // The persistence and header offset are set before the file path is assigned and
            // before the file is imported.
            ConfigureConnection(c, headerExists);
            Context.ConnectionClass f = c.Connection;
            f.SetFromFilePath(path);

            try
            {
                // Any exception from the import is reported with its code and the new context, and
                // the method then returns null.
                ImportFile(path, f, headerExists);
            }
            catch (System.Exception x)
            {
                Startup.ShowError("CTG-10X", "入出力コンテキスト(CSVファイル)の生成", x, c);
                return null;
            }

            if (c.PropertyList.Count > 0)
            {
                Context.Property d = c.PropertyList[0];
                // The id's suffix is tested without case. "CustomerId" or "OrderKey" triggers the
                // primary-key prompt; "Name" does not.
                string lower = d.Id;
                // ファイルの1列目は主キーの可能性が高いのでそのように選択
                if (lower.EndsWith("ID", System.StringComparison.CurrentCultureIgnoreCase) ||
                    lower.EndsWith("KEY", System.StringComparison.CurrentCultureIgnoreCase) ||
                    lower.EndsWith("番", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Startup.AskYesNoCancel((LocalizedMessage)"1列目を主キーとして定義しますか?", "入出力コンテキスト(CSVファイル)の生成", "主キーに");
                    bool isPrimary;
                    switch (result)
                    {
                        case System.Windows.Forms.DialogResult.Cancel:
                            return null;
                        case System.Windows.Forms.DialogResult.Yes:
                            isPrimary = true;
                            break;
                        default:
                            isPrimary = false;
                            break;
                    }
                    if (isPrimary)
                    {
                        // The entity's current primary key is read before the first column is
                        // marked. If that key belongs to a different attribute, it is then unset.
                        Entity.Attribute g = c.EntityClass.PrimaryKey;
                        d.SetAsPrimaryKey();
                        if (g != null && g != d.Attribute)
                        {
                            g.UnsetPrimaryKey();
                        }
                    }
                }
            }

            return c;
        }

        /// <summary>
        /// コンテキストを特定の場所にコピーして作成
        /// </summary>
        internal Context SaveToCsv(Project project, Context source, string path)
        {
            // The id is the source id plus "_csv", made unique by the project. The new context
            // shares the source's entity and copies the source's settings.
            string id = project.MakeUniqueContextId(source.Id + "_" + Extension);
            Context created = project.AddContext(id, Context.UseType.Connect, source.EntityClass);
            created.Copy(source);
            created.Title = created.Id + " (CSVファイル)";
            // A copy made for saving always uses a header line, so its offset is 1.
            ConfigureConnection(created, true);
            Context.ConnectionClass connection = created.Connection;
            connection.SetFromFilePath(path);
            created.Remark = "[自動生成]" + source.Id + "保存用";
            // The connection is marked as filled, and the copy is applied before it is returned.
            connection.IsFilled = true;
            // Only sources that are not already Connect contexts have their properties normalized
            // for the file connection.
            if (source.ContextType != Context.UseType.Connect)
            {
                connection.NormalizeProperties();
            }
            created.Apply();

            return created;
        }

        /// <summary>
        /// Makes this provider the connection's persistence, allows writes, applies the header
        /// setting and clears the context's Frame.
        /// </summary>
        private void ConfigureConnection(Context context, bool headerExists)
        {
            Context.ConnectionClass g = context.Connection;

            g.Persistence = this;
            g.IsPermissionWrite = true;
            SetHeaderLine(headerExists, g);
            context.Frame = null;
        }

        /// <summary>
        /// Offset 1 skips the header line when reading, while 0 reads from the first line. The same
        /// flag is also stored as the HasHeaderLine parameter.
        /// </summary>
        internal void SetHeaderLine(bool hasHeader, Context.ConnectionClass connection)
        {
            if (hasHeader)
            {
                connection.Offset = 1;
            }
            else
            {
                connection.Offset = 0;
            }
            connection.SetParameter("HasHeaderLine", hasHeader);
        }

        public override bool CanCreatePanel
        {
            get { return true; }
        }

        internal override string Delimiter
        {
            get { return ","; }
        }

        internal override bool QuoteFields
        {
            get { return true; }
        }

        public override string DisplayName
        {
            get { return "CSVファイル"; }
        }

        public override string Name
        {
            get { return "CSV"; }
        }

        public override string Extension
        {
            get { return "csv"; }
        }

        internal override Context.ConnectionClass.InputType InputKind
        {
            get { return Context.ConnectionClass.InputType.CSV; }
        }
    }
}
