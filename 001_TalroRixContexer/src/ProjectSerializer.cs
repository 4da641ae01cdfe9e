using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 「ctp」プロジェクトファイルの読み書きを行います。
    /// </summary>
    class ProjectSerializer
    {
        private const int SectionCount = 36;

        /// <summary>アプリプロジェクト</summary>
        private Project project;

        /// <summary>アプリテンプレート</summary>
        private AppTemplate template;

        /// <summary>
        /// Product version read from column 2 of section 1. IsOlderThan and IsVersionBetween
        /// compare against it, so it must be set before any Load method that applies version
        /// conversions; LoadProjectInfo sets it before LoadAll runs.
        /// </summary>
        internal Version fileVersion;

        /// <summary>
        /// Raw text from column 12 of section 1, kept exactly as read; nothing in this class
        /// applies it to the project.
        /// </summary>
        internal string extraText;

        /// <summary>コードキーで取得するためのコンテキスト保持辞書</summary>
        private Dictionary<string, Context> contextMap = new Dictionary<string, Context>();

        /// <summary>コードキーで取得するためのエンティティ保持辞書</summary>
        private Dictionary<string, Entity> entityMap = new Dictionary<string, Entity>();

        /// <summary>コードキーで取得するためのコマンド保持辞書</summary>
        private Dictionary<string, UserCommand> commandMap = new Dictionary<string, UserCommand>();

        /// <summary>ボタン、ビューシートコマンド保持リスト</summary>
        private List<UserCommand> presetCommands = new List<UserCommand>();

        /// <summary>リファレンス用のシート保持辞書</summary>
        private Dictionary<string, Frame> frameMap = new Dictionary<string, Frame>();

        /// <summary>リファレンス用の列挙定義保持辞書</summary>
        private Dictionary<string, Enumeration> enumerationMap = new Dictionary<string, Enumeration>();

        /// <summary>プロパティからインデックスを求める辞書</summary>
        private Dictionary<Context.Property, int> propertyIndexMap = new Dictionary<Context.Property, int>();

        /// <summary>インデックスからプロパティを求める辞書</summary>
        private Dictionary<int, Context.Property> indexPropertyMap = new Dictionary<int, Context.Property>();

        /// <summary>インポートusr項目保持辞書</summary>
        private Dictionary<string, SectionFile> importedFiles = new Dictionary<string, SectionFile>();

        /// <summary>
        /// Only stores the project. The lookup maps are filled by the Load methods and never
        /// cleared, except indexPropertyMap, so a second load through the same instance would still
        /// see the ids registered by the first.
        /// </summary>
        internal ProjectSerializer(Project prj)
        {
            this.project = prj;
        }

        /// <summary>
        /// Writes every section to fileName + ".tmp" and only replaces the target once all sections
        /// are written, so a failure while writing leaves the previous file in place. The order of
        /// the calls is the order of records in the output; the loader does not depend on it,
        /// because ParseStream files each record under its own section number.
        /// </summary>
        internal void SaveFile(string fileName)
        {
            string tempFileName = fileName + ".tmp";
            FileStream fs = new FileStream(tempFileName, FileMode.Create, FileAccess.Write);

            // The write layout follows the project, so a project read from a legacy file is saved
            // again as 16-byte records and a v4 project keeps the length-prefixed layout.
            this.v4Mode = this.project.IsV4Mode;
            this.WriteProjectInfo(fs, false);
            this.WriteTemplates(fs, fileName);
            this.WriteEnumerations(fs);
            this.WriteEntities(fs);
            this.WriteContexts(fs);
            this.WriteRelations(fs);
            this.WriteConditions(fs);
            this.WriteDataSources(fs);
            this.WriteConnections(fs);
            this.WriteFrames(fs);
            this.WriteCommands(fs);
            this.WriteNavigations(fs);
            this.WriteUserGroups(fs);
            // Attached resources are only stored in the v4 layout; the byte-array writer writes
            // nothing in legacy mode.
            if (this.v4Mode)
            {
                this.WriteResources(fs);
            }
            // The stream has to be closed before File.Move can rename the temporary file.
            fs.Dispose();

            // The old file is removed first because File.Move fails when the destination already
            // exists.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            File.Move(tempFileName, fileName);

            // The per-machine cache describes the state before this save; deleting it means the
            // next LoadCache finds no cache and keeps the values just written to the project file.
            string etcPath = project.LocalSettingsPath;
            if (File.Exists(etcPath))
            {
                File.Delete(etcPath);
            }
        }

        /// <summary>
        /// Writes machine-local state (auto-number counters, context and property sizes, frame
        /// offsets, diagram positions of assist relations and local parameters) to the project's
        /// LocalSettingsPath, in the record layout selected by the current v4Mode. A project
        /// without a name gets no cache.
        /// </summary>
        internal void SaveCache()
        {
            if (this.project == null || this.project.Name == null)
            {
                return;
            }
            string fileName = this.project.LocalSettingsPath;

            string dirname = Path.GetDirectoryName(fileName);
            // The settings directory may not exist yet on a machine that has never cached this
            // project.
            if (!Directory.Exists(dirname))
            {
                Directory.CreateDirectory(dirname);
            }
            bool valid;
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                this.WriteCacheInfo(fs);
                this.WriteCacheEntities(fs);
                this.WriteCacheContexts(fs);
                this.WriteCacheFrames(fs);
                this.WriteCacheRelations(fs);
                // Checked while the stream is still open; a zero-length cache is deleted below so
                // that no empty file is left for LoadCache to parse.
                valid = fs.Length > 0;
            }
            if (!valid)
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Overlays the cache written by SaveCache on a project that is already loaded. Entities,
        /// contexts, frames and relations are only looked up by id and updated, never created;
        /// local parameters are replaced from section 2. Nothing happens when the project has no
        /// name or no cache exists.
        /// </summary>
        internal void LoadCache()
        {
            if (this.project == null || this.project.Name == null)
            {
                return;
            }
            string fileName = this.project.LocalSettingsPath;
            if (!File.Exists(fileName))
            {
                return;
            }
            SectionFile reader = SectionFile.Load(fileName);
            // The cache may use either layout independently of the project file, so the mode is
            // taken from what the parser actually saw in it.
            this.v4Mode = reader.IsV4Mode;
            this.LoadCacheInfo(reader);
            this.LoadCacheEntities(reader);
            this.LoadCacheContexts(reader);
            this.LoadCacheFrames(reader);
            this.LoadCacheRelations(reader);
        }

        /// <summary>
        /// Writes the project in the v4 layout whatever the project's own mode, after giving every
        /// template-trackable object an origin id. Unlike SaveFile it writes directly to fileName,
        /// leaves the cache alone, writes no navigations and puts the conditions after the
        /// commands.
        /// </summary>
        internal void ExportV4File(string fileName)
        {
            FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);

            // Set before AssignOriginIds and all writers, and not restored afterwards, so later
            // writes through this same instance also use the v4 layout.
            this.v4Mode = true;
            // The origin ids filled in here are what MergeTemplates matches on when this output is
            // later imported as a template by another project.
            this.AssignOriginIds();
            this.WriteProjectInfo(fs, true);
            this.WriteTemplates(fs, fileName);
            this.WriteEnumerations(fs);
            this.WriteEntities(fs);
            this.WriteContexts(fs);
            this.WriteRelations(fs);
            this.WriteDataSources(fs);
            this.WriteConnections(fs);
            this.WriteFrames(fs);
            this.WriteCommands(fs);
            this.WriteConditions(fs);
            this.WriteUserGroups(fs);
            if (this.v4Mode)
            {
                this.WriteResources(fs);
            }
            fs.Dispose();
        }

        /// <summary>
        /// Selects the record layout used by every Write overload and how FindContext, FindEntity,
        /// FindCommand and ReadProperty interpret reference columns, which hold ids in the legacy
        /// layout and may hold list indexes in v4.
        /// </summary>
        public bool IsV4Mode
        {
            get
            {
                return this.v4Mode;
            }
            set
            {
                this.v4Mode = value;
            }
        }

        private bool v4Mode;

        /// <summary>
        /// Writes one boolean column. In v4 the header carries length -1 followed by the single
        /// value byte; in the legacy layout the value byte sits at offset 8 of a 16-byte record
        /// whose length field is 1.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, bool recordData)
        {
            byte[] b = BitConverter.GetBytes(recordData);
            if (this.v4Mode)
            {
                this.WriteHeader(fs, -b.Length, kk, ku, nn, FieldType2.Bool);
                fs.Write(b, 0, b.Length);
                return;
            }
            // Legacy records are always exactly 16 bytes: an 8-byte header filled by SetHeader and
            // 8 data bytes, zero past the value.
            byte[] bb = new Byte[16];
            this.SetHeader(ref bb, 1, kk, ku, nn, FieldType2.Bool);
            for (int i = 0; i < b.Length; i++)
            {
                bb[8 + i] = b[i];
            }
            fs.Write(bb, 0, 16);
        }

        /// <summary>
        /// Same two shapes as the boolean writer with a 4-byte payload: v4 writes length -4 and the
        /// four bytes, legacy packs them into bytes 8 to 11 of a 16-byte record.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, int recordData)
        {
            byte[] b = BitConverter.GetBytes(recordData);
            if (this.v4Mode)
            {
                this.WriteHeader(fs, -b.Length, kk, ku, nn, FieldType2.Int);
                fs.Write(b, 0, b.Length);
                return;
            }
            byte[] bb = new Byte[16];
            this.SetHeader(ref bb, 1, kk, ku, nn, FieldType2.Int);
            for (int i = 0; i < b.Length; i++)
            {
                bb[8 + i] = b[i];
            }
            fs.Write(bb, 0, 16);
        }

        /// <summary>
        /// Ordinary string columns are never compressed; compression is chosen per call through the
        /// six-argument overload.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, string recordData)
        {
            this.Write(fs, kk, nn, ku, recordData, false);
        }

        /// <summary>
        /// Leaves the column out entirely when the text is null or empty, so on load HasValue is
        /// false and GetString returns null rather than an empty string.
        /// </summary>
        private void WriteIfNotEmpty(FileStream fs, int kk, int nn, int ku, string recordData)
        {
            if (!string.IsNullOrEmpty(recordData))
            {
                this.Write(fs, kk, nn, ku, recordData, false);
            }
        }

        /// <summary>
        /// Leaves the column out when the value is 0, so on load GetInt(n) returns 0 and GetInt(n,
        /// def) returns def for it.
        /// </summary>
        private void WriteIfNonZero(FileStream fs, int kk, int nn, int ku, int recordData)
        {
            if (recordData != 0)
            {
                this.Write(fs, kk, nn, ku, recordData);
            }
        }

        /// <summary>
        /// Writes a string column in one of four shapes. Null and empty become a zero-length
        /// 16-byte record in both layouts. In v4 the text is encoded as UTF-16 and written with a
        /// negative byte count, deflated first when compress is set. In the legacy layout it is
        /// split into 4-character chunks of one 16-byte record each.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, string recordData, bool compress)
        {
            if (this.v4Mode)
            {
                if (string.IsNullOrEmpty(recordData))
                {
                    // A zero length makes ParseStream read 8 fixed data bytes and, in its String
                    // case, store the empty accumulated text, so both null and empty load back as
                    // an empty string.
                    byte[] b = new byte[16];
                    this.SetHeader(ref b, 0, kk, ku, nn, FieldType2.String);
                    fs.Write(b, 0, 16);
                    return;
                }
                // UTF-16 uses two bytes per character, so the 20-character text gives 40 bytes and
                // a header length of -40.
                byte[] bytes = Encoding.Unicode.GetBytes(recordData);
                if (compress)
                {
                    byte[] outBytes;
                    // The deflated output is only complete once the DeflateStream is disposed,
                    // which is why ToArray is taken after the inner using block has closed it.
                    using (MemoryStream outms = new MemoryStream())
                    {
                        using (DeflateStream deflate = new DeflateStream(outms, CompressionMode.Compress))
                        {
                            deflate.Write(bytes, 0, bytes.Length);
                        }
                        outBytes = outms.ToArray();
                    }
                    // The negative length tells ParseStream a variable-sized payload follows; the
                    // CompressedString type makes it inflate the bytes before decoding UTF-16.
                    this.WriteHeader(fs, -outBytes.Length, kk, ku, nn, FieldType2.CompressedString);
                    fs.Write(outBytes, 0, outBytes.Length);
                    return;
                }
                this.WriteHeader(fs, -bytes.Length, kk, ku, nn, FieldType2.String);
                fs.Write(bytes, 0, bytes.Length);
                return;
            }
            // Legacy null and empty strings use the same zero-length record as v4.
            if (string.IsNullOrEmpty(recordData))
            {
                byte[] b = new byte[16];
                this.SetHeader(ref b, 0, kk, ku, nn, FieldType2.String);
                fs.Write(b, 0, 16);
                return;
            }
            // Number of 4-character chunks, rounded up: a 10-character string gives (10 - 1) / 4 +
            // 1 = 3 records, a 4-character string exactly 1.
            int c = (recordData.Length - 1) / 4 + 1;
            for (int i = 0; i < c; i++)
            {
                byte[] b = new byte[16];
                // Only the first chunk carries the total character count; continuation chunks
                // carry length 0, which ParseStream treats as more text for the string in
                // progress.
                int n = (i == 0) ? recordData.Length : 0;
                this.SetHeader(ref b, n, kk, ku, nn, FieldType2.String);
                // Characters left for this chunk, capped at 4 so their UTF-16 bytes fit the 8 data
                // bytes; for 10 characters the three chunks hold 4, 4 and 2.
                int r = recordData.Length - i * 4;
                r = Math.Min(r, 4);
                byte[] bytes = Encoding.Unicode.GetBytes(recordData.Substring(i * 4, r));
                for (int n2 = 0; n2 < bytes.Length; n2++)
                {
                    b[8 + n2] = bytes[n2];
                }
                fs.Write(b, 0, 16);
            }
        }

        /// <summary>
        /// Writes a string array column, only in the v4 layout; in legacy mode nothing is written
        /// and the reader sees the column as absent. The payload is a 4-byte item count followed,
        /// for each item, by its 4-byte byte length and its UTF-16 bytes.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, string[] listData)
        {
            if (!this.v4Mode)
            {
                return;
            }
            // A null or empty array becomes a zero-length record, which the StringArray parser
            // ignores, so it loads back as a missing column and GetStringArray returns null.
            if (listData == null || listData.Length == 0)
            {
                byte[] b = new byte[16];
                this.SetHeader(ref b, 0, kk, ku, nn, FieldType2.StringArray);
                fs.Write(b, 0, 16);
                return;
            }
            int c = listData.Length;
            // Starts with 4 bytes for the count plus 4 per item for the length prefixes; item
            // bytes are added in the loop. For the items "ab" and "c": (2 + 1) * 4 = 12, plus 4
            // and 2 bytes of text, gives 18.
            int nbytes = (c + 1) * 4;
            byte[][] bytes = new byte[c][];
            for (int i = 0; i < c; i++)
            {
                bytes[i] = Encoding.Unicode.GetBytes(listData[i]);
                nbytes += bytes[i].Length;
            }
            this.WriteHeader(fs, -nbytes, kk, ku, nn, FieldType2.StringArray);
            fs.Write(BitConverter.GetBytes(c), 0, 4);
            for (int i = 0; i < c; i++)
            {
                byte[] b = bytes[i];
                fs.Write(BitConverter.GetBytes(b.Length), 0, 4);
                fs.Write(b, 0, b.Length);
            }
        }

        /// <summary>
        /// Writes raw bytes, only in the v4 layout. A non-empty array goes through WriteHeader with
        /// a positive length, which for the Bytes type always takes the escaped 8-byte length form.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, byte[] binData)
        {
            if (!this.v4Mode)
            {
                return;
            }
            // An empty array becomes a zero-length 16-byte record; the Bytes parser then copies
            // zero bytes and stores an empty array, so it round-trips as an empty array, not as a
            // missing column.
            if (binData.Length == 0)
            {
                byte[] b = new byte[16];
                this.SetHeader(ref b, 0, kk, ku, nn, FieldType2.Bytes);
                fs.Write(b, 0, 16);
                return;
            }
            this.WriteHeader(fs, binData.Length, kk, ku, nn, FieldType2.Bytes);
            fs.Write(binData, 0, binData.Length);
        }

        /// <summary>
        /// Stores the time as a Windows file time in 8 bytes, with DateTime.MinValue written as 0;
        /// ParseStream maps 0 or any negative value back to MinValue. The header length of 1 is
        /// positive and small, so in either layout the parser reads exactly 8 fixed data bytes and
        /// the record is 16 bytes long.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, DateTime recordData)
        {
            long t;
            if (recordData == DateTime.MinValue)
            {
                t = 0;
            }
            else
            {
                t = recordData.ToFileTime();
            }
            this.WriteHeader(fs, 1, kk, ku, nn, FieldType2.DateTime);
            byte[] b = BitConverter.GetBytes(t);
            fs.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Stored as total milliseconds in a double and read back with TimeSpan.FromMilliseconds;
        /// like the DateTime writer it always produces an 8-byte header and 8 data bytes.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, TimeSpan recordData)
        {
            double t = recordData.TotalMilliseconds;
            this.WriteHeader(fs, 1, kk, ku, nn, FieldType2.TimeSpan);
            byte[] b = BitConverter.GetBytes(t);
            fs.Write(b, 0, b.Length);
        }

        /// <summary>
        /// A template reference is stored as the template's number; ReadTemplate turns 0 or a
        /// missing column into no template and other numbers into project.FindTemplate results.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, AppTemplate tmpl)
        {
            this.Write(fs, kk, nn, ku, tmpl.No);
        }

        /// <summary>
        /// Writes a record header. In v4 the length normally takes 2 bytes, but a length outside
        /// the short range, or any Bytes record, is escaped as -32768, the Int type code and a
        /// 4-byte length, which ParseStream recognises by the -32768 marker. The remaining 6 bytes
        /// are the same in both layouts: section and column folded into one number, the record
        /// index and the field type.
        /// </summary>
        private void WriteHeader(FileStream fs, int len, int kk, int ku, int nn, FieldType2 fieldType)
        {
            if (this.v4Mode)
            {
                // Example: a 40000-byte compressed string arrives with length -40000, which is
                // below Int16.MinValue and so is escaped; a 20-byte string arrives with -20 and
                // fits the 2-byte field.
                if (len <= Int16.MinValue || Int16.MaxValue <= len || fieldType == FieldType2.Bytes)
                {
                    fs.Write(BitConverter.GetBytes(Int16.MinValue), 0, 2);
                    fs.Write(BitConverter.GetBytes((short)FieldType2.Int), 0, 2);
                    fs.Write(BitConverter.GetBytes(len), 0, 4);
                }
                else
                {
                    fs.Write(BitConverter.GetBytes((short)len), 0, 2);
                }
            }
            else
            {
                fs.Write(BitConverter.GetBytes((short)len), 0, 2);
            }
            // Column and section share one 2-byte field as ku * 100 + kk, so column 45 of section
            // 17 becomes 4517; ParseStream splits it back with % 100 and / 100, which only works
            // while section numbers stay below 100.
            fs.Write(BitConverter.GetBytes(ku * 100 + kk), 0, 2);
            // Only the first two bytes of BitConverter's 4-byte output are written; on
            // little-endian hardware that is the low half, read back as an unsigned 16-bit record
            // index.
            fs.Write(BitConverter.GetBytes(nn), 0, 2);
            fs.Write(BitConverter.GetBytes((short)fieldType), 0, 2);
        }

        /// <summary>
        /// Fills the first 8 bytes of a 16-byte legacy or zero-length record with the same four
        /// 2-byte fields WriteHeader streams, without the v4 escape form, so len must fit in 16
        /// bits.
        /// </summary>
        private void SetHeader(ref byte[] ba, int len, int kk, int ku, int nn, FieldType2 fieldType)
        {
            this.PutShort(ref ba, 0, len);
            this.PutShort(ref ba, 2, ku * 100 + kk);
            this.PutShort(ref ba, 4, nn);
            this.PutShort(ref ba, 6, (short)fieldType);
        }

        /// <summary>
        /// Copies the first two bytes of the int's BitConverter form into ba at offset si; on
        /// little-endian hardware those are its low 16 bits, e.g. 4517 becomes 0xA5, 0x11.
        /// </summary>
        private void PutShort(ref byte[] ba, int si, int n)
        {
            byte[] b = BitConverter.GetBytes(n);
            for (int i = 0; i < 2; i++)
            {
                ba[si + i] = b[i];
            }
        }

        /// <summary>
        /// Applies an already parsed file to the project. The layout the parser detected becomes
        /// the project's mode, so a later SaveFile keeps it; project information, which includes
        /// the version, parameters and templates, is loaded before LoadAll because many of its
        /// steps consult fileVersion and template numbers.
        /// </summary>
        internal void ApplyReader(SectionFile reader)
        {
            this.project.IsV4Mode = reader.IsV4Mode;
            v4Mode = this.project.IsV4Mode;
            this.LoadProjectInfo(reader);
            this.LoadAll(reader);
        }

        /// <summary>
        /// Loads the sections in dependency order: enumerations and entities first, frames before
        /// contexts because panel contexts look up their frame, context relations after contexts,
        /// enumeration links after contexts, data sources before connections, commands before
        /// layout items and conditions, which resolve commands, navigations before user groups, and
        /// context parameters once contexts exist. MergeTemplates runs last so every local object
        /// is present to match against its template.
        /// </summary>
        private void LoadAll(SectionFile reader)
        {
            this.LoadEnumerations(reader);
            this.LoadEntities(reader);
            this.LoadFrames(reader);
            this.LoadContexts(reader);
            this.LoadRelations(reader);
            this.LoadEnumerationContexts(reader);
            this.LoadDataSources(reader);
            this.LoadConnections(reader);
            this.LoadCommands(reader);
            this.LoadLayoutItems(reader);
            this.LoadConditions(reader);
            this.LoadNavigations(reader);
            this.LoadUserGroups(reader);
            this.LoadResources(reader);
            this.LoadContextParameters(reader);
            this.MergeTemplates();
        }

        /// <summary>
        /// Reads section 34. A record with an empty path becomes the project's AppTemplateSource;
        /// the others become AppTemplates numbered from 1 in record order, the numbers that
        /// ReadTemplate later resolves. Each numbered template whose file exists beside the project
        /// is parsed once and loaded into a temporary Project by a nested serializer.
        /// </summary>
        private void LoadTemplates(SectionFile reader)
        {
            string dir = Path.GetDirectoryName(reader.FilePath);
            Section section = reader[34];
            int num = 0;
            foreach (Record record in section.records)
            {
                string file = record.GetString(1);
                AppTemplate tmpl;
                // An empty path is what WriteTemplates stores for a template without an
                // ImportProject.
                if (string.IsNullOrEmpty(file))
                {
                    AppTemplateSource ast = new AppTemplateSource(this.project);
                    this.project.TemplateSource = ast;
                    tmpl = ast;
                }
                else
                {
                    // Pre-increment makes the first numbered template 1, leaving 0 to mean no
                    // template in ReadTemplate.
                    tmpl = new AppTemplate(++num, this.project);
                    tmpl.Location = file;
                }
                tmpl.AppCode = record.GetString(2);
                string pviPath = record.GetString(3);
                string location = record.GetString(5);
                // Built from the vendor id in column 5 and the product id in column 3, with a
                // fourth argument joining them as column5 + "/" + column3.
                tmpl.VendorInfo = new ProductVendorInfo(location, pviPath, "", location + "/" + pviPath);
                this.project.AppTemplateList.Add(tmpl);

                // Skips any template whose number is 0 and any application code already loaded.
                // importedFiles is shared with every nested serializer, so a template reachable
                // from several files is parsed once, and a template that imports itself or its
                // importer does not recurse without end.
                if (tmpl.No == 0 || this.importedFiles.ContainsKey(tmpl.AppCode))
                {
                    continue;
                }
                // The template path is resolved against the directory of the file being read; when
                // no file exists there the template stays in the list with nothing imported.
                string tmplPath = Path.Combine(dir, tmpl.Location);
                if (File.Exists(tmplPath))
                {
                    SectionFile importReader = SectionFile.Load(tmplPath);
                    // The temporary project shares the data hub and scale factor, so sizes read
                    // through ReadScaled in the nested load match this project's scaling.
                    Project prj = new Project(this.project.DataHub);
                    prj.IsTemporary = true;
                    prj.SetScaleFactor(this.project.ScaleFactor);
                    prj.AppFullPath = tmplPath;
                    prj.AppCode = tmpl.AppCode;
                    tmpl.ImportProject = prj;
                    ProjectSerializer ser = new ProjectSerializer(prj);
                    // Recorded before CheckTemplate, so a file whose application code does not
                    // match is still not parsed a second time.
                    this.importedFiles.Add(tmpl.AppCode, importReader);
                    // Only a file whose section-1 application code matches the template's is
                    // applied. The nested serializer gets this template, so its Load methods
                    // register every object under its origin id with SetValue, which
                    // MergeTemplates later looks up.
                    if (ser.CheckTemplate(tmpl, importReader))
                    {
                        ser.template = tmpl;
                        ser.importedFiles = this.importedFiles;
                        ser.ApplyReader(importReader);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the application code in column 6 of the first section-1 record with the
        /// template's and, on a match, copies the name in column 1 into the template. A file with
        /// no section-1 record passes the check.
        /// </summary>
        private bool CheckTemplate(AppTemplate tmpl, SectionFile reader)
        {
            Section section = reader[1];
            foreach (Record record in section.records)
            {
                string appCode = record.GetString(6);
                if (tmpl.AppCode != appCode)
                {
                    return false;
                }
                tmpl.Name = record.GetString(1);
                break;
            }
            return true;
        }

        /// <summary>
        /// Section 36 holds attached files, one per record: column 1 is the file name, used as the
        /// key, and column 2 its bytes.
        /// </summary>
        private void LoadResources(SectionFile reader)
        {
            Section section = reader[36];
            foreach (Record record in section.records)
            {
                AttachedResource tools = new AttachedResource(record.GetString(1));
                tools.Body = record.GetBytes(2);
                this.project.attachedResources.Add(tools.FileName, tools);
            }
        }

        /// <summary>
        /// True when the file's version is below limit; used to decide which conversions to apply
        /// for older releases. Any version with major 3 and minor 4 is treated as never older,
        /// whatever the limit: 3.4.10 skips the conversions for "4.0.0" that 3.3.5 gets.
        /// </summary>
        private bool IsOlderThan(string limit)
        {
            if (fileVersion.Major == 3 && fileVersion.Minor == 4)
            {
                return false;
            }
            return fileVersion.CompareTo(new Version(limit)) < 0;
        }

        /// <summary>
        /// Inclusive at both ends: with bounds "3.2.1" and "3.2.32", versions 3.2.1 and 3.2.32 both
        /// match and 3.2.33 does not.
        /// </summary>
        private bool IsVersionBetween(string lowBound, string uppBound)
        {
            return fileVersion.CompareTo(new Version(lowBound)) >= 0 && fileVersion.CompareTo(new Version(uppBound)) <= 0;
        }

        /// <summary>
        /// Formats each colour as at least six uppercase hex digits and concatenates them with no
        /// separator: 0xFF8000 and 0x0000FF give "FF80000000FF". Null gives an empty string.
        /// </summary>
        internal string EncodeHexArray(int[] colors)
        {
            if (colors == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < colors.Length; i++)
            {
                int color = colors[i];
                sb.Append(color.ToString("X6"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Applies a colour string to panelColors. A decoded list at least as long as the current
        /// palette replaces it outright; a shorter one overwrites only the leading entries, so 3
        /// colours applied to a 16-entry palette change entries 0 to 2 and keep the other 13.
        /// </summary>
        internal void LoadPrimaryColors(string colorsString)
        {
            if (colorsString == null)
            {
                return;
            }
            int[] colors = this.DecodeHexArray(colorsString);
            if (colors == null)
            {
                return;
            }
            if (colors.Length >= this.project.panelColors.Length)
            {
                this.project.panelColors = colors;
                return;
            }
            for (int i = 0; i < colors.Length; i++)
            {
                this.project.panelColors[i] = colors[i];
            }
        }

        /// <summary>
        /// Same rule as LoadPrimaryColors, applied to sheetColors.
        /// </summary>
        internal void LoadSecondaryColors(string colorsString)
        {
            if (colorsString == null)
            {
                return;
            }
            int[] colors = this.DecodeHexArray(colorsString);
            if (colors == null)
            {
                return;
            }
            if (colors.Length >= this.project.sheetColors.Length)
            {
                this.project.sheetColors = colors;
                return;
            }
            for (int i = 0; i < colors.Length; i++)
            {
                this.project.sheetColors[i] = colors[i];
            }
        }

        /// <summary>
        /// Returns baseColors untouched when the column was absent; otherwise a new 16-entry array
        /// with the decoded colours at the front and zeros after them, so the base palette's
        /// entries are not carried over.
        /// </summary>
        internal int[] MergeColors(int[] baseColors, string colorsString)
        {
            if (colorsString == null)
            {
                return baseColors;
            }
            int[] result = new int[16];
            int[] colors = this.DecodeHexArray(colorsString);
            for (int i = 0; i < colors.Length; i++)
            {
                result[i] = colors[i];
            }
            return result;
        }

        /// <summary>
        /// Reads the string as consecutive 6-character hex fields; a trailing partial field is
        /// ignored, so "FF8000FF" yields one value, and null or empty yields null. A non-hex
        /// character makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        internal int[] DecodeHexArray(string s)
        {
            if (s == null || s.Length == 0)
            {
                return null;
            }
            List<int> list = new List<int>();
            int num = s.Length / 6;
            for (int i = 0; i < num; i++)
            {
                int item = Convert.ToInt32(s.Substring(i * 6, 6), 16);
                list.Add(item);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Writes section 1 record 0 and then the parameters of section 2. Besides writing, it
        /// updates the project: the creator site id is filled in when missing or when fresh is set,
        /// owner and creation time are set on first save, updater and modification time on every
        /// save, the increment counter advances, and an application code is generated when there is
        /// none.
        /// </summary>
        private void WriteProjectInfo(FileStream fs, bool fresh)
        {
            // The non-short-circuit | on two bools gives the same result as ||; an export (fresh)
            // always records the current site as creator.
            if (this.project.CreatorSiteId == null | fresh)
            {
                this.project.CreatorSiteId = SiteContext.SiteId;
            }
            string vendorId = null;
            if (this.project.TemplateSource != null)
            {
                vendorId = this.project.TemplateSource.VendorId;
            }

            // Long free-text columns are written with compression, which only takes effect in the
            // v4 layout. Columns are not written in numeric order; the reader looks them up by
            // number, so the order does not matter.
            this.Write(fs, 1, 0, 1, this.project.Name, true);
            this.Write(fs, 1, 0, 14, this.project.remark, true);
            this.Write(fs, 1, 0, 2, Startup.ProductVersion, true);
            this.Write(fs, 1, 0, 3, this.project.CreatorSiteId, true);
            this.Write(fs, 1, 0, 4, vendorId, true);
            this.Write(fs, 1, 0, 5, this.project.AuthorName, true);
            // Colour palettes are stored as hex strings; LoadProjectInfo decodes them with
            // LoadPrimaryColors, LoadSecondaryColors and MergeColors.
            this.Write(fs, 1, 0, 8, this.EncodeHexArray(this.project.panelColors));
            this.Write(fs, 1, 0, 10, this.EncodeHexArray(this.project.sheetColors));
            this.Write(fs, 1, 0, 11, this.EncodeHexArray(this.project.gridColors));
            this.Write(fs, 1, 0, 9, this.project.CustomDirectory, true);
            this.Write(fs, 1, 0, 12, Startup.LicenseService.reg, true);
            this.Write(fs, 1, 0, 13, Project.ShareModeToString(this.project.ShareMode));
            this.Write(fs, 1, 0, 19, this.project.ContactInfo, true);
            this.Write(fs, 1, 0, 20, this.project.ShareSiteId, true);
            this.Write(fs, 1, 0, 21, this.project.TextFontName);
            // Post-increment: the file receives the current value and the in-memory counter moves
            // one ahead, so successive saves store consecutive values.
            this.Write(fs, 1, 0, 22, this.project.Increment++);
            this.Write(fs, 1, 0, 24, this.project.DevelopmentMinutes);
            this.Write(fs, 1, 0, 25, this.project.Logging);
            this.Write(fs, 1, 0, 26, this.project.DevelopLocked);
            // Column 23 is written only while the time override is active; LoadProjectInfo
            // restores CurrentTime only when the column is present.
            if (Model.isTimeOverridden)
            {
                this.Write(fs, 1, 0, 23, this.project.CurrentTime);
            }

            // Owner and updater are stored as "displayName@accountId" from the current session.
            string person = SiteContext.session.displayName + "@" + SiteContext.session.accountId;
            if (string.IsNullOrEmpty(this.project.OwnerName))
            {
                this.project.OwnerName = person;
            }
            // MinValue means no creation time has been recorded; the first save stamps it and
            // later saves keep it.
            if (this.project.CreatedTime == DateTime.MinValue)
            {
                this.project.CreatedTime = DateTime.Now;
            }
            this.project.UpdaterName = person;
            this.project.ModifiedTime = DateTime.Now;
            this.Write(fs, 1, 0, 15, this.project.CreatedTime);
            this.Write(fs, 1, 0, 17, this.project.OwnerName);
            this.Write(fs, 1, 0, 16, this.project.ModifiedTime);
            this.Write(fs, 1, 0, 18, this.project.UpdaterName);

            // A project without an application code gets a fresh NewOriginId value here, so every
            // saved file carries one for CheckTemplate and LoadCacheInfo to compare.
            if (string.IsNullOrEmpty(this.project.AppCode))
            {
                this.project.AppCode = NewOriginId();
            }
            this.Write(fs, 1, 0, 6, this.project.AppCode, true);
            this.Write(fs, 1, 0, 7, this.project.SourceUrl);
            this.Write(fs, 1, 0, 27, this.project.IsOffline);
            this.Write(fs, 1, 0, 28, this.project.ExtraSetting);

            // Project and context parameters go to section 2 from here, not from SaveFile, so
            // ExportV4File writes them too.
            this.WriteParameters(fs);
        }

        /// <summary>
        /// Writes section 34, one record per template in list order, which matches the numbering
        /// LoadTemplates gives them on reload. Column 1 is null for a template without an
        /// ImportProject, which the loader treats as the template source; otherwise it holds a path
        /// to the imported project.
        /// </summary>
        private void WriteTemplates(FileStream fs, string projectPath)
        {
            const int kk = 34;
            int num = 0;
            foreach (AppTemplate tmpl in project.AppTemplateList)
            {
                string path;
                if (tmpl.ImportProject == null)
                {
                    path = null;
                }
                else if (!string.IsNullOrEmpty(project.AppFullPath))
                {
                    path = FileUtils.GetAbsolutePath(Path.GetDirectoryName(projectPath), tmpl.ImportProject.AppFullPath);
                }
                else
                {
                    path = tmpl.Location;
                }
                Write(fs, kk, num, 1, path);
                Write(fs, kk, num, 2, tmpl.AppCode, true);
                Write(fs, kk, num, 3, tmpl.VendorProductId, true);
                Write(fs, kk, num, 5, tmpl.VendorId, true);
                num++;
            }
        }

        /// <summary>
        /// Writes project parameters (key and value) and then each context's parameters (key,
        /// value, type and owning context id) into section 2 under one shared record counter.
        /// LoadAppParameters and LoadContextParameters tell the two kinds apart by whether column 3
        /// is present.
        /// </summary>
        private void WriteParameters(FileStream fs)
        {
            int kk = 2;
            int num = 0;
            foreach (AppParameter item in this.project.appParameters.Values)
            {
                this.Write(fs, kk, num, 1, item.Key, true);
                this.Write(fs, kk, num, 2, item.Value, true);
                num++;
            }
            foreach (Context current in this.project.ContextClassList)
            {
                foreach (AppParameter item in current.Parameters.Values)
                {
                    this.WriteParameter(fs, kk, ref num, item, current.Id);
                }
            }
        }

        /// <summary>
        /// Writes one context parameter at record nn and advances the caller's counter through ref,
        /// so records from different contexts never share an index.
        /// </summary>
        private void WriteParameter(FileStream fs, int kk, ref int nn, AppParameter param, string argContext)
        {
            this.Write(fs, kk, nn, 1, param.Key, true);
            this.Write(fs, kk, nn, 2, param.Value, true);
            this.Write(fs, kk, nn, 3, AppParameter.FormatType(param.Type), true);
            this.Write(fs, kk, nn, 4, argContext, true);
            nn++;
        }

        /// <summary>
        /// Cache form of sections 1 and 2: increment counter, application code (checked on load so
        /// a cache of another project is rejected), the time override when active, the logging
        /// flag, and the local parameters.
        /// </summary>
        private void WriteCacheInfo(FileStream fs)
        {
            this.Write(fs, 1, 0, 22, this.project.Increment);
            this.Write(fs, 1, 0, 6, this.project.AppCode);
            if (Model.isTimeOverridden)
            {
                this.Write(fs, 1, 0, 23, this.project.CurrentTime);
            }
            this.Write(fs, 1, 0, 25, this.project.Logging);
            int kk = 2;
            int num = 0;
            foreach (AppParameter item in this.project.localParameters.Values)
            {
                this.Write(fs, kk, num, 1, item.Key, true);
                this.Write(fs, kk, num, 2, item.Value, true);
                num++;
            }
        }

        /// <summary>
        /// Reads the first record of section 1 into the project, then loads project parameters and
        /// templates. The version in column 2 is read first because LoadTemplates and everything in
        /// LoadAll depend on fileVersion. Only the first record is used; the loop always breaks
        /// after it.
        /// </summary>
        private void LoadProjectInfo(SectionFile reader)
        {
            string text = null;
            Section section = reader[1];
            foreach (Record item in section.records)
            {
                // new Version throws when column 2 is missing or not a version string, so data
                // without it cannot be loaded.
                this.fileVersion = new Version(item.GetString(2));
                string text2 = item.GetString(3);
                // Data without a creator site id is attributed to the current site.
                if (string.IsNullOrEmpty(text2))
                {
                    text2 = SiteContext.SiteId;
                }
                this.project.CreatorSiteId = text2;
                this.project.AuthorName = item.GetString(5);
                this.extraText = item.GetString(12);
                // Data without a share mode loads with ShareModes.All.
                if (item.HasValue(13))
                {
                    this.project.ShareMode = Project.ParseShareMode(item.GetString(13));
                }
                else
                {
                    this.project.ShareMode = Project.ShareModes.All;
                }
                // Column 4 holds the vendor id; a non-empty value makes the project its own
                // template source after the loop.
                text = item.GetString(4);
                this.project.Name = item.GetString(1);
                this.project.remark = item.GetString(14);
                this.project.CustomDirectory = item.GetString(9);
                this.project.ContactInfo = item.GetString(19);
                this.project.ShareSiteId = item.GetString(20);
                this.project.TextFontName = item.GetString(21);
                this.project.Increment = item.GetInt(22);
                this.project.DevelopmentMinutes = item.GetInt(24);
                this.project.Logging = item.GetBool(25);
                // ShareMode was assigned earlier in this loop, before IsShared is consulted here,
                // so when column 26 is absent DevelopLocked defaults according to this file's
                // share mode.
                this.project.DevelopLocked = item.GetBool(26, !this.project.IsShared);
                // Timestamps and names are only replaced when present, so the project keeps its
                // current values for data that lacks them.
                if (item.HasValue(15))
                {
                    this.project.CreatedTime = item.GetDateTime(15);
                }
                if (item.HasValue(16))
                {
                    this.project.ModifiedTime = item.GetDateTime(16);
                }
                if (item.HasValue(17))
                {
                    this.project.OwnerName = item.GetString(17);
                }
                if (item.HasValue(18))
                {
                    this.project.UpdaterName = item.GetString(18);
                }
                this.project.AppCode = item.GetString(6);
                this.project.SourceUrl = item.GetString(7);
                this.project.IsOffline = item.GetBool(27);
                this.project.ExtraSetting = item.GetString(28);
                string text3 = item.GetString(8);
                this.LoadPrimaryColors(text3);
                string text4 = item.GetString(10);
                // Without column 10 the sheet palette is taken from the primary colour string in
                // column 8.
                if (text4 == null)
                {
                    this.LoadSecondaryColors(text3);
                }
                else
                {
                    this.LoadSecondaryColors(text4);
                }
                string text5 = item.GetString(11);
                // Grid colours go through MergeColors, which replaces the palette with a fresh
                // 16-entry array instead of patching entries.
                this.project.gridColors = this.MergeColors(this.project.gridColors, text5);
                // Both paths leave the loop after the first record; column 23 only decides whether
                // CurrentTime is restored.
                if (!item.HasValue(23))
                {
                    break;
                }
                this.project.CurrentTime = item.GetDateTime(23);
                break;
            }
            // A vendor id marks this project as a template source whose ImportProject is the
            // project itself.
            if (!string.IsNullOrEmpty(text))
            {
                AppTemplateSource ast = new AppTemplateSource(this.project);
                ast.ImportProject = this.project;
                this.project.TemplateSource = ast;
            }
            this.LoadAppParameters(reader);
            // Templates load before LoadAll so template numbers exist when ReadTemplate resolves
            // them in the other sections, and nested imports register their objects before
            // MergeTemplates runs.
            this.LoadTemplates(reader);
            // An ExtFolder parameter overrides the custom directory read from column 9, resolved
            // through Startup.GetDataSubfolder.
            string extFolder = this.project.GetParameter("ExtFolder");
            if (extFolder != null)
            {
                this.project.CustomDirectory = Startup.GetDataSubfolder(extFolder);
            }
        }

        /// <summary>
        /// Takes section-2 records without a type column as project parameters, keyed by their key
        /// so a repeated key keeps the last value, then lets the project derive its path
        /// parameters.
        /// </summary>
        private void LoadAppParameters(SectionFile reader)
        {
            Section section = reader[2];
            foreach (Record item in section.records)
            {
                if (!item.HasValue(3))
                {
                    AppParameter helpTopic = this.project.CreateAppParameter(item.GetString(1));
                    helpTopic.Value = item.GetString(2);
                    this.project.appParameters[helpTopic.Key] = helpTopic;
                }
            }
            this.project.LoadPathParameters();
        }

        /// <summary>
        /// Takes section-2 records that have a type column. Only parameters of the Context type are
        /// kept, attached to the context named in column 4; this runs at the end of LoadAll because
        /// the contexts must exist by then.
        /// </summary>
        private void LoadContextParameters(SectionFile reader)
        {
            Section section = reader[2];
            foreach (Record item in section.records)
            {
                if (item.HasValue(3))
                {
                    AppParameter helpTopic = this.project.CreateAppParameter(item.GetString(1));
                    helpTopic.Value = item.GetString(2);
                    helpTopic.Type = AppParameter.ParseType(item.GetString(3));
                    string text = item.GetString(4);
                    if (helpTopic.Type == AppParameter.ParamType.Context)
                    {
                        this.project.GetContext(text).Parameters[helpTopic.Key] = helpTopic;
                    }
                }
            }
        }

        /// <summary>
        /// Applies cache sections 1 and 2. A cache whose application code differs from the
        /// project's is rejected before any value is applied, including the local parameters.
        /// </summary>
        private void LoadCacheInfo(SectionFile reader)
        {
            Section section = reader[1];
            foreach (Record item in section.records)
            {
                if (item.GetString(6) != this.project.AppCode)
                {
                    return;
                }
                // Without a saved current time the global time override is switched off.
                if (item.HasValue(23))
                {
                    this.project.CurrentTime = item.GetDateTime(23);
                }
                else
                {
                    Model.isTimeOverridden = false;
                }
                if (!item.HasValue(25))
                {
                    break;
                }
                this.project.Logging = item.GetBool(25);
                break;
            }
            // Local parameters replace entries by key in localParameters, separate from
            // appParameters.
            Section paramSection = reader[2];
            foreach (Record record in paramSection.records)
            {
                AppParameter param = this.project.CreateAppParameter(record.GetString(1));
                param.Value = record.GetString(2);
                this.project.localParameters[param.Key] = param;
            }
        }

        /// <summary>
        /// Gives every object that templates match on a fresh id when it has none: enumerations,
        /// entities with their attributes and indexes, entity relations, contexts with their
        /// conditions, emphasis and button conditions, context relations, frames and commands.
        /// Properties use their Template field and context relations their PopupFormId as that id,
        /// the same columns WriteContexts and WriteRelations store.
        /// </summary>
        private void AssignOriginIds()
        {
            foreach (Enumeration item in this.project.enumerations)
            {
                if (item.OriginId == null)
                {
                    item.OriginId = NewOriginId();
                }
            }
            foreach (Entity entity in this.project.EntityList)
            {
                if (entity.OriginId == null)
                {
                    entity.OriginId = NewOriginId();
                }
                foreach (Entity.Attribute attribute in entity.AttributeList)
                {
                    if (attribute.OriginId == null)
                    {
                        attribute.OriginId = NewOriginId();
                    }
                }
                foreach (Entity.Index index in entity.IndexList)
                {
                    if (index.OriginId == null)
                    {
                        index.OriginId = NewOriginId();
                    }
                }
            }
            foreach (Entity.Relation item2 in this.project.EntityRelationList)
            {
                if (item2.OriginId == null)
                {
                    item2.OriginId = NewOriginId();
                }
            }
            foreach (Context item3 in this.project.ContextClassList)
            {
                if (item3.OriginId == null)
                {
                    item3.OriginId = NewOriginId();
                }
                foreach (Context.Property item4 in item3.PropertyList)
                {
                    if (item4.Template == null)
                    {
                        item4.Template = NewOriginId();
                    }
                }
                foreach (FilterCondition item5 in item3.ConditionList)
                {
                    if (item5.OriginId == null)
                    {
                        item5.OriginId = NewOriginId();
                    }
                }
                foreach (EmphasizePropertyCondition item6 in item3.EmphasizeConditions)
                {
                    if (item6.Condition.OriginId == null)
                    {
                        item6.Condition.OriginId = NewOriginId();
                    }
                }
                foreach (ButtonEmphasizeConstraint item7 in item3.ButtonEmphasizeConstraints)
                {
                    if (item7.Condition.OriginId == null)
                    {
                        item7.Condition.OriginId = NewOriginId();
                    }
                }
            }
            foreach (Context.Relation item8 in this.project.contextRelations)
            {
                if (item8.PopupFormId == null)
                {
                    item8.PopupFormId = NewOriginId();
                }
            }
            foreach (Frame frame in this.project.FrameList)
            {
                if (frame.OriginId == null)
                {
                    frame.OriginId = NewOriginId();
                }
            }
            foreach (UserCommand item9 in this.project.userCommands)
            {
                if (item9.OriginId == null)
                {
                    item9.OriginId = NewOriginId();
                }
            }
        }

        /// <summary>
        /// Pulls template content into local objects that came from a template. For each kind of
        /// object it finds the template's counterpart by origin id; when found, the local object
        /// takes the counterpart's id unless another local object already holds it, in which case a
        /// unique id is built from options.prefix plus that id, and the counterpart's content is
        /// copied over. Objects without a template, or whose origin id the template does not know,
        /// are left as loaded.
        /// </summary>
        private void MergeTemplates()
        {
            if (this.project.AppTemplateList.Count == 0)
            {
                return;
            }
            // The same options, with overwrite set, go to every Copy or CopyFrom call that takes
            // options; prefix builds the replacement ids.
            CopyOptions options = new CopyOptions();
            options.overwrite = true;
            foreach (Enumeration enum2 in this.project.enumerations)
            {
                if (enum2.Template == null)
                {
                    continue;
                }
                Enumeration item = enum2.Template.GetValue<Enumeration>(enum2.OriginId);
                if (item != null)
                {
                    Enumeration item2 = this.project.GetEnumeration(item.Id);
                    // Three cases: the id is free and is taken as is; the id already belongs to
                    // this same object and is kept; or another object holds it and a prefixed
                    // unique id is generated instead.
                    if (item2 == null)
                    {
                        enum2.Id = item.Id;
                    }
                    else if (item2 != enum2)
                    {
                        enum2.Id = this.project.MakeUniqueEnumerationId(options.prefix + item.Id);
                    }
                    enum2.CopyFrom(item, options);
                }
            }
            foreach (Entity item3 in this.project.EntityList)
            {
                AppTemplate tmpl = item3.Template;
                if (tmpl == null)
                {
                    continue;
                }
                Entity item4 = tmpl.GetValue<Entity>(item3.OriginId);
                if (item4 == null)
                {
                    continue;
                }
                Entity item2 = this.project.GetEntity(item4.Id);
                if (item2 == null)
                {
                    item3.Id = item4.Id;
                }
                else if (item2 != item3)
                {
                    item3.Id = this.project.MakeUniqueEntityId(options.prefix + item4.Id);
                }
                // Attributes whose origin id the template no longer has lose it before Copy, so
                // they stay local rather than being matched.
                foreach (Entity.Attribute attribute in item3.AttributeList)
                {
                    if (attribute.OriginId != null && tmpl.GetValue<Entity.Attribute>(attribute.OriginId) == null)
                    {
                        attribute.OriginId = null;
                    }
                }
                item3.Copy(item4, options);
                foreach (Entity.Index item5 in item3.IndexList)
                {
                    if (item5.OriginId == null)
                    {
                        continue;
                    }
                    Entity.Index item6 = tmpl.GetValue<Entity.Index>(item5.OriginId);
                    if (item6 != null)
                    {
                        // An index takes the template's id only when no index of this entity
                        // already has the template index's display string.
                        if (item3.FindIndexByDisplayString(item6.DisplayString) == null)
                        {
                            item5.Id = item6.Id;
                        }
                        item5.CopyFrom(item6);
                    }
                }
            }
            foreach (Entity.Relation item7 in this.project.EntityRelationList)
            {
                // Entity relations are matched through the template of their home entity.
                AppTemplate tmpl = item7.HomeEntity.Template;
                if (tmpl == null)
                {
                    continue;
                }
                Entity.Relation item8 = tmpl.GetValue<Entity.Relation>(item7.OriginId);
                if (item8 != null)
                {
                    Entity.Relation item = this.project.FindEntityRelation(item8.Id);
                    if (item == null)
                    {
                        item7.Id = item8.Id;
                    }
                    else if (item != item7)
                    {
                        item7.Id = this.project.MakeUniqueRelationName(options.prefix + item8.Id);
                    }
                    item7.CopyFrom(item8);
                }
            }
            foreach (Context item9 in this.project.ContextClassList)
            {
                AppTemplate tmpl = item9.Template;
                if (tmpl == null)
                {
                    continue;
                }
                Context item10 = tmpl.GetValue<Context>(item9.OriginId);
                if (item10 == null)
                {
                    continue;
                }
                // Contexts are renamed through the project instead of by assigning Id, and follow
                // the same free, same-object or prefixed rule as the other kinds.
                Context item = this.project.GetContext(item10.Id);
                if (item == null)
                {
                    this.project.RenameContext(item9, item10.Id);
                }
                else if (item != item9)
                {
                    this.project.RenameContext(item9, this.project.MakeUniqueRelationName(options.prefix + item10.Id));
                }
                // As with attributes, properties whose Template id is unknown to the template are
                // cleared before Copy.
                foreach (Context.Property item11 in item9.PropertyList)
                {
                    if (item11.Template != null && tmpl.GetValue<Context.Property>(item11.Template) == null)
                    {
                        item11.Template = null;
                    }
                }
                item9.Copy(item10, options);
            }
            foreach (Context.Relation item12 in this.project.contextRelations)
            {
                // Context relations follow the template of their home context and are matched by
                // PopupFormId, which serves as their origin id.
                AppTemplate tmpl = item12.HomeContext.Template;
                if (tmpl == null)
                {
                    continue;
                }
                Context.Relation item13 = tmpl.GetValue<Context.Relation>(item12.PopupFormId);
                if (item13 == null)
                {
                    continue;
                }
                Context.Relation item = this.project.FindContextRelation(item13.Id);
                if (item == null)
                {
                    item12.Id = item13.Id;
                }
                else if (item != item12)
                {
                    item12.Id = this.project.MakeUniqueRelationName2(options.prefix + item13.Id);
                }
                item12.CopyFrom(item13);
            }
            foreach (Frame item14 in this.project.FrameList)
            {
                if (item14.Template == null)
                {
                    continue;
                }
                Frame item15 = item14.Template.GetValue<Frame>(item14.OriginId);
                if (item15 != null)
                {
                    Frame item = this.project.GetFrame(item15.Id);
                    if (item == null)
                    {
                        item14.Id = item15.Id;
                    }
                    else if (item != item14)
                    {
                        item14.Id = this.project.MakeUniqueRelationName2(options.prefix + item15.Id);
                    }
                    item14.CopyFrom(item15);
                }
            }
            foreach (UserCommand item16 in this.project.userCommands)
            {
                if (item16.Template == null)
                {
                    continue;
                }
                UserCommand item17 = item16.Template.GetValue<UserCommand>(item16.OriginId);
                if (item17 != null)
                {
                    UserCommand item = this.project.FindCommand(item17.Id);
                    if (item == null)
                    {
                        item16.Id = item17.Id;
                    }
                    else if (item != item16)
                    {
                        item16.Id = this.project.MakeUniqueCommandId(options.prefix + item17.Id);
                    }
                    item16.CopyFrom(item17);
                }
            }
        }

        /// <summary>
        /// Writes definitions to section 3 and, for enumerations without an EnumContext, their
        /// elements to section 4, one record per element under a running counter. Context-backed
        /// enumerations store no elements; LoadEnumerationContexts relinks them to their context.
        /// </summary>
        private void WriteEnumerations(FileStream fs)
        {
            int num = 0;
            const int kk = 3;
            foreach (Enumeration item in this.project.enumerations)
            {
                if (item.Template != null)
                {
                    this.Write(fs, kk, num, 5, item.Template);
                }
                this.WriteIfNotEmpty(fs, kk, num, 6, item.OriginId);
                this.Write(fs, kk, num, 1, item.Id);
                if (item.EnumContext != null)
                {
                    this.Write(fs, kk, num, 2, item.EnumContext);
                }
                // The data type is written as a keyword that LoadEnumerations turns back with
                // Model.GetDataTypeByName.
                this.Write(fs, kk, num, 4, Model.GetDataTypeKeyword(item.DataType));
                num++;
            }
            num = 0;
            const int kk2 = 4;
            foreach (Enumeration item2 in this.project.enumerations)
            {
                if (item2.EnumContext != null)
                {
                    continue;
                }
                foreach (Enumeration.Element item3 in item2.ElementList)
                {
                    this.Write(fs, kk2, num, 1, item2.Id);
                    this.Write(fs, kk2, num, 3, item3.Name);
                    // Element values are stored as strings; LoadEnumerations parses them back as
                    // int for Integer enumerations.
                    this.Write(fs, kk2, num, 2, Model.CastString(item3.Value));
                    num++;
                }
            }
        }

        /// <summary>
        /// Creates or reuses enumerations from section 3, then adds elements from section 4. Only
        /// enumerations registered in enumerationMap during this load receive elements, because
        /// FindEnumeration does not fall back to the project.
        /// </summary>
        internal void LoadEnumerations(SectionFile reader)
        {
            Section section = reader[3];
            foreach (Record item in section.records)
            {
                string text = item.GetString(1);
                // Definition records without an id are skipped.
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                Enumeration enum2 = this.FindEnumeration(text);
                if (enum2 == null)
                {
                    enum2 = this.project.AddEnumeration(text);
                    this.enumerationMap[text] = enum2;
                }
                enum2.DataType = Model.GetDataTypeByName(item.GetString(4));
                // Template number from column 5; in a nested template load the enumeration is also
                // registered under its origin id from column 6.
                enum2.Template = this.ReadTemplate(reader, item, 5);
                enum2.OriginId = item.GetString(6);
                if (this.template != null)
                {
                    this.template.SetValue(enum2.OriginId, enum2);
                }
            }
            Section section2 = reader[4];
            foreach (Record item2 in section2.records)
            {
                string text = item2.GetString(1);
                Enumeration enum2 = this.FindEnumeration(text);
                if (enum2 == null)
                {
                    continue;
                }
                string text2 = item2.GetString(3);
                string value = item2.GetString(2);
                // Integer enumerations drop elements whose stored value does not parse as an int,
                // such as "12a"; other types keep the string as written.
                if (enum2.DataType == Model.DataTypes.Integer)
                {
                    int value2;
                    if (int.TryParse(value, out value2))
                    {
                        enum2.AddValue(text2, value2);
                    }
                }
                else
                {
                    enum2.AddValue(text2, value);
                }
            }
        }

        /// <summary>
        /// Second pass over section 3, run after contexts are loaded, linking an enumeration and
        /// the context named in column 2 in both directions.
        /// </summary>
        private void LoadEnumerationContexts(SectionFile reader)
        {
            Section section = reader[3];
            foreach (Record item in section.records)
            {
                string text = item.GetString(1);
                if (text == null)
                {
                    continue;
                }
                Enumeration enum2 = this.FindEnumeration(text);
                if (enum2 == null)
                {
                    continue;
                }
                Context context = this.FindContext(item, 2);
                if (context != null)
                {
                    enum2.EnumContext = context;
                    context.ValueEnumeration = enum2;
                }
            }
        }

        /// <summary>
        /// Writes entities to section 5, attributes to section 8, index headers and keys to section
        /// 6 and entity relations to section 7. Entities marked IsExcludedFromSave are skipped in
        /// every section. In v4, attribute and index records refer to their entity by its index in
        /// EntityList, which the Write(Entity, int) overload checks.
        /// </summary>
        private void WriteEntities(FileStream fs)
        {
            List<Entity> list = this.project.EntityList;
            int num = 0;
            const int kk = 5;
            foreach (Entity entity in list)
            {
                if (entity.IsExcludedFromSave)
                {
                    continue;
                }
                if (entity.Template != null)
                {
                    this.Write(fs, kk, num, 5, entity.Template);
                }
                this.WriteIfNotEmpty(fs, kk, num, 11, entity.OriginId);
                // PrimaryKey.Id is read by the next Write, so a missing key is first passed
                // through SetPrimaryKey(null).
                if (entity.PrimaryKey == null)
                {
                    entity.SetPrimaryKey(null);
                }
                this.Write(fs, kk, num, 1, entity.Id);
                this.Write(fs, kk, num, 2, entity.PrimaryKey.Id);
                // Only a synchronised context is written, together with the id of its connection's
                // timestamp attribute in column 4.
                Context context = entity.FindSyncContext(true);
                if (context != null)
                {
                    this.Write(fs, kk, num, 3, context);
                    this.Write(fs, kk, num, 4, context.Connection.TimeStampField.Attribute.Id);
                }
                // A cleared auto-number stores 0, and LoadEntities loads 0 whenever column 9 is
                // true, whatever column 6 holds.
                this.Write(fs, kk, num, 6, entity.IsClearAutoNumber ? 0 : entity.AutoNumberValue);
                this.Write(fs, kk, num, 7, entity.AutoNumberFormat);
                this.Write(fs, kk, num, 9, entity.IsClearAutoNumber);
                if (!string.IsNullOrEmpty(entity.SpecType))
                {
                    this.Write(fs, kk, num, 10, entity.SpecType);
                }
                num++;
            }
            int count = list.Count;
            const int kk2 = 8;
            num = 0;
            for (int i = 0; i < count; i++)
            {
                Entity entity = list[i];
                if (entity.IsExcludedFromSave)
                {
                    continue;
                }
                foreach (Entity.Attribute att in entity.AttributeList)
                {
                    this.WriteIfNotEmpty(fs, kk2, num, 14, att.OriginId);
                    this.Write(fs, kk2, num, 1, att.Id);
                    // In v4 this writes i, the entity's position in EntityList, and throws if the
                    // list no longer holds this entity at i; in the legacy layout it writes the
                    // entity id.
                    this.Write(fs, kk2, num, 2, entity, i);
                    this.Write(fs, kk2, num, 3, Model.GetDataTypeKeyword(att.DataType));
                    if (att.LinkAttribute != null)
                    {
                        this.Write(fs, kk2, num, 5, att.LinkAttribute.Id);
                    }
                    if (att.Relation != null)
                    {
                        this.Write(fs, kk2, num, 4, att.Relation.Id);
                    }
                    this.Write(fs, kk2, num, 6, att.IsRelationEditable);
                    // Only true is written; a missing column reads back as false.
                    if (att.IsNotNull)
                    {
                        this.Write(fs, kk2, num, 13, att.IsNotNull);
                    }
                    num++;
                }
            }
            const int kk3 = 6;
            num = 0;
            for (int j = 0; j < count; j++)
            {
                Entity entity2 = list[j];
                if (entity2.IsExcludedFromSave)
                {
                    continue;
                }
                // Each index produces a header record without column 3 (unique flag and origin id)
                // followed by one record per key attribute with its id in column 3, so an index on
                // A and B takes three records. LoadEntities groups them by entity and column 1. An
                // index without keys is not written.
                foreach (Entity.Index index in entity2.IndexList)
                {
                    int count2 = index.Keys.Count;
                    if (count2 != 0)
                    {
                        this.Write(fs, kk3, num, 2, entity2, j);
                        this.Write(fs, kk3, num, 1, index.Id);
                        this.Write(fs, kk3, num, 5, index.IsUnique);
                        this.WriteIfNotEmpty(fs, kk3, num, 6, index.OriginId);
                        num++;
                        foreach (Entity.Attribute att2 in index.Keys)
                        {
                            // Null entries in the key list are skipped.
                            if (att2 != null)
                            {
                                this.Write(fs, kk3, num, 2, entity2, j);
                                this.Write(fs, kk3, num, 1, index.Id);
                                this.Write(fs, kk3, num, 3, att2.Id);
                                num++;
                            }
                        }
                    }
                }
            }
            const int kk4 = 7;
            num = 0;
            foreach (Entity.Relation item in this.project.EntityRelationList)
            {
                // Relations missing either attribute or the home entity are not saved.
                if (item.AwayAttribute != null && item.HomeAttribute != null && item.HomeEntity != null)
                {
                    this.Write(fs, kk4, num, 1, item.Id);
                    this.Write(fs, kk4, num, 2, item.HomeEntity.Id);
                    this.Write(fs, kk4, num, 3, item.AwayEntity.Id);
                    this.Write(fs, kk4, num, 4, item.HomeAttribute.Id);
                    this.Write(fs, kk4, num, 5, item.AwayAttribute.Id);
                    this.Write(fs, kk4, num, 7, item.AffectEdit);
                    this.Write(fs, kk4, num, 8, item.RestrictDelete);
                    this.Write(fs, kk4, num, 9, item.KeepChain);
                    this.WriteIfNotEmpty(fs, kk4, num, 10, item.OriginId);
                    num++;
                }
            }
        }

        /// <summary>
        /// Cache form of section 5: entity id and the current auto-number value, 0 when cleared;
        /// LoadCacheEntities restores only that counter.
        /// </summary>
        private void WriteCacheEntities(FileStream fs)
        {
            int num = 0;
            const int kk = 5;
            foreach (Entity item in this.project.EntityList)
            {
                if (item.IsExcludedFromSave)
                {
                    continue;
                }
                if (item.Template != null)
                {
                    this.Write(fs, kk, num, 5, item.Template);
                }
                this.Write(fs, kk, num, 1, item.Id);
                this.Write(fs, kk, num, 6, item.IsClearAutoNumber ? 0 : item.AutoNumberValue);
                num++;
            }
        }

        /// <summary>
        /// Loads entities in passes because of forward references: section 5 creates entities;
        /// section 8 creates attributes; section 5 again sets primary keys and auto-number
        /// settings, which need attributes; section 7 creates relations between attributes; section
        /// 8 again links attributes to relations, which need relations. Indexes from section 6 come
        /// last.
        /// </summary>
        internal void LoadEntities(SectionFile reader)
        {
            const int kk = 5;
            foreach (Record item in reader[kk].records)
            {
                string text = item.GetString(1);
                Entity entity = this.FindEntity(text);
                if (entity == null)
                {
                    string text2 = item.GetString(10);
                    // A spec type in column 10 creates the entity through
                    // DefEntity.CreateFromSpecType and adds it to EntityList directly; otherwise
                    // project.AddEntity creates it.
                    if (!string.IsNullOrEmpty(text2))
                    {
                        entity = DefEntity.CreateFromSpecType(this.project, text2);
                        entity.Id = text;
                        this.project.EntityList.Add(entity);
                    }
                    else
                    {
                        entity = this.project.AddEntity(text);
                    }
                    this.entityMap[text] = entity;
                }
                entity.Template = this.ReadTemplate(reader, item, 5);
                entity.OriginId = item.GetString(11);
                if (this.template != null)
                {
                    this.template.SetValue(entity.OriginId, entity);
                }
            }
            const int kk2 = 8;
            foreach (Record item2 in reader[kk2].records)
            {
                Entity entity2 = this.FindEntity(item2, 2);
                if (entity2 == null)
                {
                    continue;
                }
                string text3 = item2.GetString(1);
                // Attributes are reused by id; unknown ones are added and then given the id.
                Entity.Attribute att = entity2.GetAttribute(text3);
                if (att == null)
                {
                    att = entity2.AddAttribute();
                }
                att.Id = text3;
                string text4 = item2.GetString(3);
                att.DataType = Model.GetDataTypeByName(text4);
                att.IsNotNull = item2.GetBool(13);
                att.OriginId = item2.GetString(14);
                if (this.template != null)
                {
                    this.template.SetValue(att.OriginId, att);
                }
            }
            foreach (Record item3 in reader[kk].records)
            {
                string text = item3.GetString(1);
                Entity entity = this.FindEntity(text);
                if (entity == null)
                {
                    continue;
                }
                string text5 = item3.GetString(2);
                entity.SetPrimaryKey(entity.GetAttribute(text5));
                entity.AutoNumberFormat = item3.GetString(7);
                if (item3.HasValue(9))
                {
                    entity.IsClearAutoNumber = item3.GetBool(9);
                }
                // A cleared auto-number always loads as 0; column 9 is only applied when present,
                // so otherwise the entity keeps its current IsClearAutoNumber.
                entity.AutoNumberValue = (entity.IsClearAutoNumber ? 0 : item3.GetInt(6));
            }
            const int kk3 = 7;
            foreach (Record item4 in reader[kk3].records)
            {
                Entity entity3 = this.FindEntity(item4, 2);
                Entity entity4 = this.FindEntity(item4, 3);
                // Relations whose home or away entity cannot be found are dropped.
                if (entity3 == null || entity4 == null)
                {
                    continue;
                }
                string text6 = item4.GetString(1);
                Entity.Relation relation = this.project.FindEntityRelation(text6);
                if (relation == null)
                {
                    relation = this.project.AddEntityRelation(text6);
                }
                relation.OriginId = item4.GetString(10);
                if (this.template != null)
                {
                    this.template.SetValue(relation.OriginId, relation);
                }
                string text7 = item4.GetString(4);
                relation.HomeAttribute = entity3.GetAttribute(text7);
                string text8 = item4.GetString(5);
                relation.AwayAttribute = entity4.GetAttribute(text8);
                relation.AffectEdit = item4.GetBool(7);
                relation.RestrictDelete = item4.GetBool(8);
                relation.KeepChain = item4.GetBool(9);
            }
            const int kk4 = 8;
            foreach (Record item5 in reader[kk4].records)
            {
                Entity entity5 = this.FindEntity(item5, 2);
                if (entity5 == null)
                {
                    continue;
                }
                string text9 = item5.GetString(1);
                Entity.Attribute att2 = entity5.GetAttribute(text9);
                if (att2 == null)
                {
                    continue;
                }
                // Before 2.2.01 the auto-number counter and format lived on the primary-key
                // attribute record, in columns 8 and 9; they are moved onto the entity.
                if (this.IsOlderThan("2.2.01") && att2 == entity5.PrimaryKey && item5.HasValue(8))
                {
                    entity5.AutoNumberValue = item5.GetInt(8);
                    entity5.AutoNumberFormat = item5.GetString(9);
                }
                string id = item5.GetString(5);
                string id2 = item5.GetString(4);
                Entity.Relation relation2 = this.project.FindEntityRelation(id2);
                // The link applies only when the relation exists and has an away entity; the link
                // attribute is looked up on that away entity.
                if (relation2 != null && relation2.AwayEntity != null)
                {
                    att2.Relation = relation2;
                    att2.LinkAttribute = relation2.AwayEntity.GetAttribute(id);
                    att2.IsRelationEditable = item5.GetBool(6);
                }
            }
            Section section = reader[6];
            // Groups index records by entity id and the index number read with GetInt from column
            // 1, e.g. "Orders_2", so the header and key records of one index land on the same
            // object.
            Dictionary<string, Entity.Index> dictionary = new Dictionary<string, Entity.Index>();
            foreach (Record item6 in section.records)
            {
                Entity entity6 = this.FindEntity(item6, 2);
                if (entity6 == null)
                {
                    continue;
                }
                int num = item6.GetInt(1);
                string key = entity6.Id + "_" + num;
                Entity.Index index;
                if (!dictionary.TryGetValue(key, out index))
                {
                    index = entity6.NewIndex(num);
                    entity6.IndexList.Add(index);
                    dictionary.Add(key, index);
                }
                // A record without column 3 is the index header carrying the unique flag and
                // origin id.
                if (!item6.HasValue(3))
                {
                    index.IsUnique = item6.GetBool(5);
                    index.OriginId = item6.GetString(6);
                    if (this.template != null)
                    {
                        this.template.SetValue(index.OriginId, index);
                    }
                    continue;
                }
                string id3 = item6.GetString(3);
                Entity.Attribute att3 = entity6.GetAttribute(id3);
                // Unknown attribute ids and repeated key attributes are ignored.
                if (att3 != null && !index.Keys.Contains(att3))
                {
                    index.Keys.Add(att3);
                }
            }
        }

        /// <summary>
        /// Restores auto-number counters from the cache, except for entities whose numbering is
        /// cleared.
        /// </summary>
        private void LoadCacheEntities(SectionFile reader)
        {
            Section section = reader[5];
            foreach (Record item in section.records)
            {
                string text = item.GetString(1);
                Entity entity = this.FindEntity(text);
                if (entity != null && !entity.IsClearAutoNumber)
                {
                    entity.AutoNumberValue = item.GetInt(6);
                }
            }
        }

        /// <summary>
        /// Writes everything about contexts: definitions (section 10), period settings (11),
        /// extension settings (12), layouts (13), properties (17), form layout items (35) and
        /// connection mappings (18). Sections 11 to 18 and 35 walk ContextClassList by index so
        /// that v4 can store each context as its list position.
        /// </summary>
        private void WriteContexts(FileStream fs)
        {
            int num = 0;
            const int kk = 10;
            foreach (Context context in this.project.ContextClassList)
            {
                // Record-locked contexts get no section 10 record.
                if (context.IsRecordLocked)
                {
                    continue;
                }
                if (context.Template != null)
                {
                    this.Write(fs, kk, num, 17, context.Template);
                }
                this.WriteIfNotEmpty(fs, kk, num, 30, context.OriginId);
                this.Write(fs, kk, num, 5, context.EntityClass.Id);
                this.Write(fs, kk, num, 1, context.Id);
                this.Write(fs, kk, num, 2, context.Title);
                if (context.Frame != null)
                {
                    this.Write(fs, kk, num, 4, context.Frame.Id);
                }
                this.Write(fs, kk, num, 6, context.AllowInsert);
                this.Write(fs, kk, num, 18, context.AllowUpdate);
                this.Write(fs, kk, num, 19, context.AllowDelete);
                this.Write(fs, kk, num, 8, context.IsSelectFirstRecord);
                this.Write(fs, kk, num, 9, context.IsEnumerationContext);
                if (context.ReferenceProperty != null)
                {
                    this.Write(fs, kk, num, 10, context.ReferenceProperty);
                }
                if (context.LabelProperty != null)
                {
                    this.Write(fs, kk, num, 31, context.LabelProperty);
                }
                this.Write(fs, kk, num, 22, context.IsSelectLastRecord);
                this.Write(fs, kk, num, 12, context.IsSortable);
                this.Write(fs, kk, num, 13, context.IsFiltered);
                // Stored inverted: a missing column reads back false and so loads as
                // ExportExcelSheet = true.
                this.Write(fs, kk, num, 23, !context.ExportExcelSheet);
                // The export sub-options are only written, and only read back, while export is on.
                if (context.ExportExcelSheet)
                {
                    this.Write(fs, kk, num, 14, context.IsExportEnabled);
                    this.Write(fs, kk, num, 15, context.IsHeaderVisible);
                    this.Write(fs, kk, num, 16, context.IsFooterVisible);
                    this.Write(fs, kk, num, 32, context.IsTotalVisible);
                }
                this.Write(fs, kk, num, 7, context.IsDirty);
                this.Write(fs, kk, num, 3, Context.ToStorageName(context.ContextType));
                this.Write(fs, kk, num, 20, context.IsCalculated);
                this.Write(fs, kk, num, 21, context.IsParameterContext);
                this.Write(fs, kk, num, 24, ColorToString(context.PanelColor));
                this.Write(fs, kk, num, 25, ColorToString(context.FormBackColor));
                this.Write(fs, kk, num, 26, context.IsSorted);
                this.WriteIfNotEmpty(fs, kk, num, 27, context.Remark);
                this.Write(fs, kk, num, 28, context.IsUserStructureEdit);
                this.WriteIfNotEmpty(fs, kk, num, 29, context.Description);
                num++;
            }
            int count = this.project.ContextClassList.Count;
            const int kk2 = 11;
            num = 0;
            for (int i = 0; i < count; i++)
            {
                Context context = this.project.ContextClassList[i];
                // Contexts without period settings get no section 11 record.
                Context.PeriodClass period = context.PeriodInfo;
                if (period == null)
                {
                    continue;
                }
                this.Write(fs, kk2, num, 1, context, i);
                this.Write(fs, kk2, num, 2, Context.PeriodClass.FormatPeriodUnit(period.PeriodUnit));
                this.Write(fs, kk2, num, 3, period.Amount);
                this.Write(fs, kk2, num, 4, period.BaseTimeText);
                this.Write(fs, kk2, num, 5, period.IsRelative);
                this.Write(fs, kk2, num, 10, Context.PeriodClass.FormatOriginType(period.Origin));
                this.Write(fs, kk2, num, 7, Context.PeriodClass.FormatPeriodUnit(period.TermUnit));
                this.Write(fs, kk2, num, 6, period.Offset2);
                if (period.TimeProperty != null)
                {
                    this.Write(fs, kk2, num, 8, period.TimeProperty);
                }
                if (period.HolidayProperty != null)
                {
                    this.Write(fs, kk2, num, 9, period.HolidayProperty);
                }
                num++;
            }
            const int kk3 = 12;
            num = 0;
            for (int j = 0; j < count; j++)
            {
                Context context2 = this.project.ContextClassList[j];
                Context.ExtendClass extend = context2.ExtendInfo;
                if (extend == null)
                {
                    continue;
                }
                this.Write(fs, kk3, num, 1, context2, j);
                this.Write(fs, kk3, num, 2, extend.ContentContext);
                if (extend.AxisContext != null)
                {
                    this.Write(fs, kk3, num, 3, extend.AxisContext);
                }
                if (extend.BaseKey != null)
                {
                    this.Write(fs, kk3, num, 4, extend.BaseKey);
                }
                if (extend.AxisKey != null)
                {
                    this.Write(fs, kk3, num, 5, extend.AxisKey);
                }
                if (extend.FirstVisibleColumn != null)
                {
                    this.Write(fs, kk3, num, 6, extend.FirstVisibleColumn);
                }
                if (extend.TimeKey != null)
                {
                    this.Write(fs, kk3, num, 7, extend.TimeKey);
                }
                if (extend.ExtraPropertyList != null && extend.ExtraPropertyList.Count > 0)
                {
                    // Extra property ids are joined with newlines; LoadContexts splits them and
                    // looks each up on the axis context.
                    this.Write(fs, kk3, num, 12, this.JoinPropertyIds(extend.ExtraPropertyList));
                }
                if (extend.Relation != null)
                {
                    this.Write(fs, kk3, num, 8, extend.Relation.Id);
                }
                if (extend.BaseRelation != null)
                {
                    this.Write(fs, kk3, num, 10, extend.BaseRelation.Id);
                }
                if (extend.AxisRelation != null)
                {
                    this.Write(fs, kk3, num, 11, extend.AxisRelation.Id);
                }
                this.Write(fs, kk3, num, 9, extend.SkipColumns);
                if (extend.GanttContext != null)
                {
                    this.Write(fs, kk3, num, 13, extend.GanttContext);
                }
                num++;
            }
            const int kk4 = 13;
            num = 0;
            for (int k = 0; k < count; k++)
            {
                Context context3 = this.project.ContextClassList[k];
                // Connect contexts get no layout record; LoadContexts also skips them in section
                // 13.
                if (context3.ContextType == Context.UseType.Connect)
                {
                    continue;
                }
                ContextLayout layout = context3.StoreState;
                if (layout == null)
                {
                    continue;
                }
                this.Write(fs, kk4, num, 1, context3, k);
                this.WriteIfNotEmpty(fs, kk4, num, 2, layout.ExtraSettingsText);
                this.Write(fs, kk4, num, 28, layout.ShowFooter);
                this.Write(fs, kk4, num, 25, layout.IsEnabled);
                this.Write(fs, kk4, num, 27, layout.IsLocked);
                this.Write(fs, kk4, num, 8, layout.IsVisible);
                this.Write(fs, kk4, num, 9, layout.ShowHeader);
                this.Write(fs, kk4, num, 29, layout.ShowNames);
                Context.ExtendClass extend2 = context3.ExtendInfo;
                if (extend2 != null)
                {
                    // Stored inverted, like column 23 of section 10; LoadContexts holds it per
                    // context and applies it once section 12 has created the extension.
                    this.Write(fs, kk4, num, 10, !extend2.IsVisibleInView);
                    this.Write(fs, kk4, num, 26, extend2.SkipColumns);
                }
                this.Write(fs, kk4, num, 11, ContextLayout.EdgeToName(layout.AnchorSide));
                this.Write(fs, kk4, num, 12, ContextLayout.ViewModeToName(layout.ViewMode));
                this.Write(fs, kk4, num, 13, layout.ColumnCount);
                this.Write(fs, kk4, num, 30, layout.IsBusy);
                // Sizes pass through project.Unscale here and through project.Scale (ReadScaled)
                // when loaded.
                this.Write(fs, kk4, num, 14, this.project.Unscale(layout.DefaultWidth));
                this.Write(fs, kk4, num, 15, this.project.Unscale(layout.InnerWidth));
                this.Write(fs, kk4, num, 16, this.project.Unscale(layout.MinimumWidth));
                this.Write(fs, kk4, num, 17, layout.NamesText);
                this.Write(fs, kk4, num, 18, ContextLayout.SizeLevelToName(layout.SizeLevel));
                this.Write(fs, kk4, num, 19, layout.IsDirty);
                this.Write(fs, kk4, num, 31, layout.IsAutoSize);
                this.Write(fs, kk4, num, 20, this.project.Unscale(layout.GroupSize.Width));
                this.Write(fs, kk4, num, 21, this.project.Unscale(layout.GroupSize.Height));
                this.Write(fs, kk4, num, 22, this.project.Unscale(layout.ControlSize.Width));
                this.Write(fs, kk4, num, 23, this.project.Unscale(layout.ControlSize.Height));
                this.Write(fs, kk4, num, 32, this.project.Unscale(layout.CurrentIndex));
                num++;
            }
            const int kk5 = 17;
            num = 0;
            for (int l = 0; l < count; l++)
            {
                Context context4 = this.project.ContextClassList[l];
                // Column index and order (columns 28 and 30) are only written for panel contexts.
                bool flag = context4.ContextType == Context.UseType.Panel;
                foreach (Context.Property property in context4.PropertyList)
                {
                    // Column 45 holds the property's Template field, which serves as its origin id
                    // for template matching.
                    this.WriteIfNotEmpty(fs, kk5, num, 45, property.Template);
                    this.Write(fs, kk5, num, 1, property.Id);
                    this.Write(fs, kk5, num, 2, property.DisplayName);
                    this.Write(fs, kk5, num, 3, context4, l);
                    if (property.Attribute != null)
                    {
                        this.Write(fs, kk5, num, 4, property.Attribute.Id);
                    }
                    this.Write(fs, kk5, num, 6, Model.GetDataTypeKeyword(property.DataType));
                    this.Write(fs, kk5, num, 7, property.ExtendKeyName);
                    if (property.Enumeration != null)
                    {
                        this.Write(fs, kk5, num, 8, property.Enumeration.Id);
                    }
                    // For a time property the owning context goes into column 39; LoadContexts
                    // compares it with the property's context to restore PeriodInfo.TimeProperty.
                    if (property.IsTimeProperty)
                    {
                        this.Write(fs, kk5, num, 39, property.Context, l);
                    }
                    this.Write(fs, kk5, num, 9, this.project.Unscale(property.Width));
                    this.Write(fs, kk5, num, 11, property.Format);
                    this.Write(fs, kk5, num, 12, ContextLayout.KindToName(property.CellEditor));
                    this.Write(fs, kk5, num, 13, ContextLayout.AlignmentToName(property.CellStyle));
                    this.Write(fs, kk5, num, 14, AggregateCalculator.AggregateToCode(property.Alignment));
                    this.Write(fs, kk5, num, 15, property.ShowColumn);
                    this.Write(fs, kk5, num, 16, property.VisibleInList);
                    this.Write(fs, kk5, num, 37, property.HasFixedRelation);
                    this.Write(fs, kk5, num, 41, property.IsCustom);
                    this.Write(fs, kk5, num, 17, property.FormulaText);
                    this.Write(fs, kk5, num, 18, property.ConditionText);
                    this.Write(fs, kk5, num, 19, property.IsVisibleInList);
                    this.Write(fs, kk5, num, 20, property.Editable);
                    this.Write(fs, kk5, num, 38, property.IsInvisible);
                    // Stored inverted; LoadContexts applies it only when the column is present.
                    this.Write(fs, kk5, num, 40, !property.OffImeMode);
                    this.Write(fs, kk5, num, 22, property.IsFormItem);
                    this.Write(fs, kk5, num, 26, property.IsNullable);
                    this.Write(fs, kk5, num, 36, property.Precision);
                    this.WriteIfNotEmpty(fs, kk5, num, 43, property.Remark);
                    this.WriteIfNotEmpty(fs, kk5, num, 44, property.Description);
                    if (flag)
                    {
                        this.Write(fs, kk5, num, 28, property.ColumnIndex);
                        this.WriteIfNonZero(fs, kk5, num, 30, property.Order);
                    }
                    // Sequence is left out when its unscaled value is 0, and then loads as 0.
                    this.WriteIfNonZero(fs, kk5, num, 31, this.project.Unscale(property.Sequence));
                    num++;
                }
            }
            const int kk6 = 35;
            num = 0;
            for (int m = 0; m < count; m++)
            {
                Context context5 = this.project.ContextClassList[m];
                // Only contexts with a form have layout items, written from StoreState.Items in
                // list order under one running counter.
                if (!context5.HasForm)
                {
                    continue;
                }
                foreach (ContextLayout.LayoutItem layoutItem in context5.StoreState.Items)
                {
                    // Each item is written with the columns shared by all kinds plus kind-specific
                    // ones: the bound property in column 16, the command id in column 17.
                    ContextLayout.PropertyItem propertyItem = layoutItem as ContextLayout.PropertyItem;
                    ContextLayout.CommandButtonItem buttonItem = layoutItem as ContextLayout.CommandButtonItem;
                    this.Write(fs, kk6, num, 26, layoutItem.Sequence);
                    this.Write(fs, kk6, num, 1, context5, m);
                    this.Write(fs, kk6, num, 2, layoutItem.ContextKey);
                    this.Write(fs, kk6, num, 3, ContextLayout.LayoutItem.ItemKindToName(layoutItem.Kind));
                    if (propertyItem != null)
                    {
                        this.Write(fs, kk6, num, 16, propertyItem.BoundProperty);
                    }
                    if (buttonItem != null)
                    {
                        this.Write(fs, kk6, num, 17, buttonItem.Command.Id);
                    }
                    this.Write(fs, kk6, num, 5, ColorToString(layoutItem.ForeColor));
                    this.Write(fs, kk6, num, 6, ColorToString(layoutItem.BackColor));
                    this.Write(fs, kk6, num, 8, layoutItem.BorderWidth);
                    this.Write(fs, kk6, num, 7, layoutItem.FontSize);
                    this.Write(fs, kk6, num, 21, layoutItem.FontName);
                    this.Write(fs, kk6, num, 9, layoutItem.Caption);
                    this.Write(fs, kk6, num, 10, this.project.Unscale(layoutItem.Top));
                    this.Write(fs, kk6, num, 11, this.project.Unscale(layoutItem.Left));
                    this.Write(fs, kk6, num, 12, this.project.Unscale(layoutItem.Height));
                    this.Write(fs, kk6, num, 13, this.project.Unscale(layoutItem.Width));
                    this.Write(fs, kk6, num, 14, layoutItem.IsActive);
                    this.Write(fs, kk6, num, 15, layoutItem.SortKey);
                    this.Write(fs, kk6, num, 18, layoutItem.HasValue);
                    this.Write(fs, kk6, num, 19, ContextLayout.AlignmentToName(layoutItem.Alignment));
                    if (propertyItem != null)
                    {
                        this.Write(fs, kk6, num, 20, propertyItem.Order);
                        if (!string.IsNullOrEmpty(propertyItem.HintText))
                        {
                            this.Write(fs, kk6, num, 24, propertyItem.HintText);
                        }
                    }
                    this.Write(fs, kk6, num, 22, layoutItem.IsHidden);
                    // Top-left anchors are not written; LoadLayoutItems leaves Anchor untouched
                    // when the column is missing.
                    if (!ContextLayout.IsTopLeftAnchor(layoutItem.Anchor))
                    {
                        this.Write(fs, kk6, num, 23, ContextLayout.AnchorToString(layoutItem.Anchor));
                    }
                    this.Write(fs, kk6, num, 25, layoutItem.Depth);
                    if (buttonItem != null)
                    {
                        this.Write(fs, kk6, num, 27, layoutItem.ResourceName);
                    }
                    num++;
                }
            }
            const int kk7 = 18;
            num = 0;
            for (int n = 0; n < count; n++)
            {
                Context context6 = this.project.ContextClassList[n];
                // Mappings exist only for Connect contexts.
                if (context6.ContextType != Context.UseType.Connect)
                {
                    continue;
                }
                foreach (Context.Property property2 in context6.PropertyList)
                {
                    Context.Mapping mapping = property2.Mapping;
                    if (mapping == null)
                    {
                        continue;
                    }
                    // Column 1 is the property id; the loader resolves it on the context with
                    // ReadProperty.
                    this.Write(fs, kk7, num, 1, property2);
                    this.Write(fs, kk7, num, 2, context6, n);
                    this.Write(fs, kk7, num, 3, mapping.GetDataTypeString());
                    this.Write(fs, kk7, num, 4, mapping.UniqueKey);
                    this.Write(fs, kk7, num, 5, mapping.NotNull);
                    this.Write(fs, kk7, num, 6, mapping.Length);
                    this.Write(fs, kk7, num, 8, mapping.Extended);
                    if (mapping.ExtendContext != null)
                    {
                        this.Write(fs, kk7, num, 9, mapping.ExtendContext);
                    }
                    if (mapping.ExtendContentContext != null)
                    {
                        this.Write(fs, kk7, num, 10, mapping.ExtendContentContext);
                    }
                    num++;
                }
            }
        }

        /// <summary>
        /// Joins property ids with newline separators, e.g. ids a and b give "a\nb"; an empty list
        /// gives null.
        /// </summary>
        private string JoinPropertyIds(List<Context.Property> props)
        {
            if (props.Count == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (Context.Property item in props)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\n");
                }
                sb.Append(item.Id);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a new GUID as Base64 without the trailing '=' padding and with '/' replaced by
        /// '_': 16 bytes give 24 Base64 characters, of which 22 remain.
        /// </summary>
        internal static string NewOriginId()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd(new char[]
            {
                '='
            }).Replace('/', '_').Replace('\\', '_');
        }

        /// <summary>
        /// Cache form of sections 13 and 17: layout sizes per context, and per property its width
        /// plus, for panel contexts, its 1-based position in PropertyList (column 42) and its
        /// column index. Contexts are written by id, not list index, in either layout.
        /// </summary>
        private void WriteCacheContexts(FileStream fs)
        {
            const int kk = 13;
            int num = 0;
            int count = this.project.ContextClassList.Count;
            for (int i = 0; i < count; i++)
            {
                Context context = this.project.ContextClassList[i];
                if (context.ContextType == Context.UseType.Connect)
                {
                    continue;
                }
                ContextLayout layout = context.StoreState;
                if (layout == null)
                {
                    continue;
                }
                this.Write(fs, kk, num, 1, context.Id);
                this.Write(fs, kk, num, 14, this.project.Unscale(layout.DefaultWidth));
                this.Write(fs, kk, num, 15, this.project.Unscale(layout.InnerWidth));
                this.Write(fs, kk, num, 16, this.project.Unscale(layout.MinimumWidth));
                this.Write(fs, kk, num, 18, ContextLayout.SizeLevelToName(layout.SizeLevel));
                this.Write(fs, kk, num, 20, this.project.Unscale(layout.GroupSize.Width));
                this.Write(fs, kk, num, 21, this.project.Unscale(layout.GroupSize.Height));
                this.Write(fs, kk, num, 22, this.project.Unscale(layout.ControlSize.Width));
                this.Write(fs, kk, num, 23, this.project.Unscale(layout.ControlSize.Height));
                num++;
            }
            const int kk2 = 17;
            num = 0;
            for (int j = 0; j < count; j++)
            {
                Context context = this.project.ContextClassList[j];
                int num2 = 0;
                foreach (Context.Property item in context.PropertyList)
                {
                    this.Write(fs, kk2, num, 1, item.Id);
                    this.Write(fs, kk2, num, 3, context.Id);
                    this.Write(fs, kk2, num, 9, this.project.Unscale(item.Width));
                    // The position counter starts at 1 for each context; LoadCacheContexts stores
                    // it in Property.Scale and sorts the panel's properties by it.
                    num2++;
                    if (context.ContextType == Context.UseType.Panel)
                    {
                        this.Write(fs, kk2, num, 42, num2);
                        this.Write(fs, kk2, num, 28, item.ColumnIndex);
                    }
                    num++;
                }
            }
        }

        /// <summary>
        /// Writes a context reference: in v4 its index in ContextClassList, which is -1 when the
        /// context is not in the list and FindContext reads back as null; in the legacy layout its
        /// id.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, Context recordData)
        {
            if (this.v4Mode)
            {
                int value = this.project.ContextClassList.IndexOf(recordData);
                this.Write(fs, kk, nn, ku, value);
                return;
            }
            this.Write(fs, kk, nn, ku, recordData.Id);
        }

        /// <summary>
        /// Index-checked variant used while walking ContextClassList: throws if the list entry at
        /// num is not this context, then writes num in v4 or the id otherwise.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, Context recordData, int num)
        {
            if (this.v4Mode)
            {
                if (recordData != this.project.ContextClassList[num])
                {
                    throw new Exception();
                }
                this.Write(fs, kk, nn, ku, num);
                return;
            }
            this.Write(fs, kk, nn, ku, recordData.Id);
        }

        /// <summary>
        /// Same check for entities against EntityList.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, Entity recordData, int num)
        {
            if (this.v4Mode)
            {
                if (recordData != this.project.EntityList[num])
                {
                    throw new Exception();
                }
                this.Write(fs, kk, nn, ku, num);
                return;
            }
            this.Write(fs, kk, nn, ku, recordData.Id);
        }

        /// <summary>
        /// Property references are always written as ids; ReadProperty also accepts a load ordinal
        /// for v4 data.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, Context.Property proper)
        {
            this.Write(fs, kk, nn, ku, proper.Id);
        }

        /// <summary>
        /// Same check for commands against userCommands; LoadCommands resolves the index against
        /// its own list built in section 30 record order.
        /// </summary>
        private void Write(FileStream fs, int kk, int nn, int ku, UserCommand recordData, int num)
        {
            if (this.v4Mode)
            {
                if (recordData != this.project.userCommands[num])
                {
                    throw new Exception();
                }
                this.Write(fs, kk, nn, ku, num);
                return;
            }
            this.Write(fs, kk, nn, ku, recordData.Id);
        }

        /// <summary>
        /// Named colours are stored by name, e.g. "Red"; any other colour is stored as its signed
        /// ARGB integer, so an unnamed opaque white gives "-1".
        /// </summary>
        internal static string ColorToString(Color color)
        {
            if (color.IsNamedColor)
            {
                return color.Name;
            }
            return color.ToArgb().ToString();
        }

        /// <summary>
        /// Inverse of ColorToString: integer text goes through Color.FromArgb, so "-16777216" gives
        /// opaque black; any other text is treated as a colour name by Color.FromName.
        /// </summary>
        internal static Color ParseColor(string text)
        {
            int num;
            if (int.TryParse(text, out num))
            {
                return Color.FromArgb(num);
            }
            return Color.FromName(text);
        }

        /// <summary>
        /// Loads contexts and what hangs off them in passes: definitions (section 10), periods
        /// (11), layouts (13), properties (17), mappings (18), extensions (12), the period time and
        /// holiday properties (11 again) and reference and label properties (10 again); finally
        /// frames rebuild. The later passes need properties that only exist once section 17 is
        /// read.
        /// </summary>
        private void LoadContexts(SectionFile reader)
        {
            const int kk = 10;
            foreach (Record item in reader[kk].records)
            {
                string text = item.GetString(1);
                Context context = this.FindContext(text);
                if (context != null)
                {
                    // An id already known to this serializer or the project is not defined again.
                    continue;
                }
                // The context's entity comes from column 5; without it the context is dropped.
                Entity entity = this.FindEntity(item, 5);
                if (entity == null)
                {
                    continue;
                }
                Context.UseType useType = Context.ParseStorageName(item.GetString(3));
                Context context2 = this.project.AddContext(text, useType, entity);
                context2.Title = item.GetString(2);
                // Only panel contexts are attached to a frame.
                if (useType == Context.UseType.Panel)
                {
                    string text2 = item.GetString(4);
                    context2.Frame = this.FindFrame(text2);
                }
                context2.AllowInsert = item.GetBool(6);
                // Allow-update and allow-delete keep their current values when the columns are
                // absent.
                if (item.HasValue(18))
                {
                    context2.AllowUpdate = item.GetBool(18);
                }
                if (item.HasValue(19))
                {
                    context2.AllowDelete = item.GetBool(19);
                }
                context2.IsSelectFirstRecord = item.GetBool(8);
                context2.IsSelectLastRecord = item.GetBool(22);
                context2.IsSortable = item.GetBool(12);
                context2.IsFiltered = item.GetBool(13);
                context2.ExportExcelSheet = !item.GetBool(23);
                if (context2.ExportExcelSheet)
                {
                    context2.IsExportEnabled = item.GetBool(14);
                    context2.IsHeaderVisible = item.GetBool(15);
                    context2.IsFooterVisible = item.GetBool(16);
                    // Defaults to false when column 32 is absent.
                    context2.IsTotalVisible = item.GetBool(32, false);
                }
                context2.IsDirty = item.GetBool(7);
                context2.IsCalculated = item.GetBool(20);
                context2.IsParameterContext = item.GetBool(21);
                if (item.HasValue(24))
                {
                    context2.PanelColor = ParseColor(item.GetString(24));
                }
                if (item.HasValue(25))
                {
                    context2.FormBackColor = ParseColor(item.GetString(25));
                }
                context2.IsSorted = item.GetBool(26);
                context2.Remark = item.GetString(27);
                if (item.HasValue(28))
                {
                    context2.IsUserStructureEdit = item.GetBool(28);
                }
                context2.Description = item.GetString(29);
                context2.Template = this.ReadTemplate(reader, item, 17);
                context2.OriginId = item.GetString(30);
                if (this.template != null)
                {
                    this.template.SetValue(context2.OriginId, context2);
                }
                // Registered by id so later sections that store ids find it without searching the
                // project.
                this.contextMap[context2.Id] = context2;
            }
            const int kk2 = 11;
            foreach (Record item2 in reader[kk2].records)
            {
                Context context3 = this.FindContext(item2, 1);
                if (context3 == null)
                {
                    continue;
                }
                Context.PeriodClass period = context3.GetPeriodClass();
                string text3 = item2.GetString(2);
                period.PeriodUnit = Context.PeriodClass.ParsePeriodUnit(text3);
                period.Amount = item2.GetInt(3);
                string text4 = item2.GetString(4);
                if (!string.IsNullOrEmpty(text4))
                {
                    period.BaseTime = Model.CastDateTime(text4);
                }
                // Origin precedence: an explicit type in column 10, else the older IsRelative flag
                // in column 5 mapped to Relative or Absolute.
                Context.PeriodClass.OriginTypes origin;
                if (item2.HasValue(10))
                {
                    origin = Context.PeriodClass.ParseOriginType(item2.GetString(10));
                }
                else if (item2.GetBool(5))
                {
                    origin = Context.PeriodClass.OriginTypes.Relative;
                }
                else
                {
                    origin = Context.PeriodClass.OriginTypes.Absolute;
                }
                period.Origin = origin;
                string text5 = item2.GetString(7);
                period.TermUnit = Context.PeriodClass.ParsePeriodUnit(text5);
                period.Offset2 = item2.GetInt(6);
            }
            const int kk3 = 13;
            Section layoutSection = reader[kk3];
            // Hold the inverted visibility flag (column 10) and the skip-columns flag (column 26)
            // until section 12 creates the extension objects they belong to.
            Dictionary<Context, bool> dictionary = new Dictionary<Context, bool>();
            Dictionary<Context, bool> dictionary2 = new Dictionary<Context, bool>();
            foreach (Record item3 in layoutSection.records)
            {
                Context context4 = this.FindContext(item3, 1);
                if (context4 == null || context4.ContextType == Context.UseType.Connect)
                {
                    continue;
                }
                ContextLayout layout = context4.StoreState;
                layout.ExtraSettingsText = item3.GetString(2);
                layout.IsEnabled = item3.GetBool(25);
                // A missing footer flag defaults to IsEnabled, read just above; missing ShowNames
                // and IsBusy keep their current values; a missing IsAutoSize defaults to true.
                layout.ShowFooter = item3.GetBool(28, layout.IsEnabled);
                layout.ShowNames = item3.GetBool(29, layout.ShowNames);
                layout.IsLocked = item3.GetBool(27);
                layout.IsVisible = item3.GetBool(8);
                layout.ShowHeader = item3.GetBool(9);
                dictionary[context4] = !item3.GetBool(10);
                dictionary2[context4] = item3.GetBool(26);
                string text6 = item3.GetString(11);
                layout.AnchorSide = ContextLayout.ParseEdge(text6);
                string text7 = item3.GetString(12);
                layout.ViewMode = ContextLayout.ParseViewMode(text7);
                layout.ColumnCount = item3.GetInt(13);
                layout.IsBusy = item3.GetBool(30, layout.IsBusy);
                layout.DefaultWidth = this.ReadScaled(item3, 14);
                layout.InnerWidth = this.ReadScaled(item3, 15);
                layout.MinimumWidth = this.ReadScaled(item3, 16);
                layout.NamesText = item3.GetString(17);
                layout.SizeLevel = ContextLayout.ParseSizeLevel(item3.GetString(18));
                layout.IsDirty = item3.GetBool(19);
                layout.IsAutoSize = item3.GetBool(31, true);
                int width = this.ReadScaled(item3, 20);
                int height = this.ReadScaled(item3, 21);
                layout.GroupSize = new Size(width, height);
                int width2 = this.ReadScaled(item3, 22);
                int height2 = this.ReadScaled(item3, 23);
                layout.ControlSize = new Size(width2, height2);
                layout.CurrentIndex = this.ReadScaled(item3, 32);
            }
            // Properties created in this load get consecutive ordinals from 0; ReadProperty uses
            // them when a v4 column holds an integer instead of an id.
            this.indexPropertyMap.Clear();
            int num = 0;
            const int kk4 = 17;
            foreach (Record item4 in reader[kk4].records)
            {
                Context context5 = this.FindContext(item4, 3);
                if (context5 == null)
                {
                    continue;
                }
                string text8 = item4.GetString(1);
                Context.Property property = context5.GetProperty(text8);
                if (property == null)
                {
                    property = context5.CreateProperty();
                    property.Id = text8;
                    context5.PropertyList.Add(property);
                    this.indexPropertyMap.Add(num++, property);
                }
                property.Template = item4.GetString(45);
                if (this.template != null)
                {
                    this.template.SetValue(property.Template, property);
                }
                property.DisplayName = item4.GetString(2);
                string id = item4.GetString(4);
                property.Attribute = context5.EntityClass.GetAttribute(id);
                property.DataType = Model.GetDataTypeByName(item4.GetString(6));
                string enumId = item4.GetString(8);
                property.Enumeration = this.project.GetEnumeration(enumId);
                // Column 39 names a context; if it is this property's own context and that context
                // has period settings, the property becomes the period's time property.
                if (this.FindContext(item4, 39) == property.Context && property.Context.PeriodInfo != null)
                {
                    property.Context.PeriodInfo.TimeProperty = property;
                }
                property.Width = this.ReadScaled(item4, 9);
                property.Editable = item4.GetBool(20);
                // Every property of a Connect context gets a mapping; column 10 gives it a length
                // that section 18 may later replace.
                if (context5.ContextType == Context.UseType.Connect)
                {
                    Context.Mapping mapping = property.EnsureMapping();
                    if (item4.HasValue(10))
                    {
                        mapping.Length = item4.GetInt(10);
                    }
                    if (this.IsOlderThan("4.0.126.2") && Model.ReplaceInvalidChars(property.Id, false, "_") != property.DisplayName)
                    {
                        property.DisplayName = property.Id;
                        property.Editable = true;
                    }
                    if (this.IsOlderThan("4.0.130.2"))
                    {
                        property.Editable = true;
                    }
                }
                property.Format = item4.GetString(11);
                property.CellEditor = ContextLayout.ParseKind(item4.GetString(12));
                property.CellStyle = ContextLayout.ParseAlignment(item4.GetString(13));
                property.Alignment = AggregateCalculator.ParseAggregate(item4.GetString(14));
                property.ShowColumn = item4.GetBool(15);
                property.VisibleInList = item4.GetBool(16);
                // A true column 37 on any property sets IsSorted on the whole context.
                if (item4.GetBool(37))
                {
                    context5.IsSorted = true;
                }
                property.IsCustom = item4.GetBool(41);
                property.FormulaText = item4.GetString(17);
                property.ConditionText = item4.GetString(18);
                property.IsVisibleInList = item4.GetBool(19);
                property.IsInvisible = item4.GetBool(38);
                if (item4.HasValue(40))
                {
                    property.OffImeMode = !item4.GetBool(40);
                }
                property.IsNullable = item4.GetBool(26);
                property.Precision = item4.GetInt(36);
                property.Remark = item4.GetString(43);
                property.Description = item4.GetString(44);
                // Before 2.1.01 form placement was stored on the property record (columns 21 to
                // 34); it is converted into PropertyItem entries on the layout, forcing the
                // context to a panel. Column 22 asks for a separate label item whose caption is
                // column 23.
                if (this.IsOlderThan("2.1.01"))
                {
                    if (item4.GetBool(21))
                    {
                        bool hasLabel = item4.GetBool(22);
                        string labelText = item4.GetString(23);
                        if (context5.ContextType != Context.UseType.Panel)
                        {
                            context5.ContextType = Context.UseType.Panel;
                        }
                        ContextLayout.PropertyItem valueItem = new ContextLayout.PropertyItem(context5, property);
                        context5.StoreState.Items.Add(valueItem);
                        valueItem.ContextKey = item4.GetString(24);
                        if (string.IsNullOrEmpty(valueItem.ContextKey))
                        {
                            valueItem.ContextKey = null;
                        }
                        valueItem.Caption = property.Id;
                        valueItem.BackColor = SystemColors.Window;
                        valueItem.Top = this.ReadScaled(item4, 27);
                        valueItem.Left = this.ReadScaled(item4, 28);
                        valueItem.Height = this.ReadScaled(item4, 31);
                        valueItem.Width = this.ReadScaled(item4, 32);
                        valueItem.IsPlaced = true;
                        // A true column 25 turns the cell editor into a multi-line control.
                        if (item4.GetBool(25))
                        {
                            property.CellEditor = ContextLayout.ControlKind.Multi;
                        }
                        if (hasLabel)
                        {
                            if (context5.ContextType != Context.UseType.Panel)
                            {
                                context5.ContextType = Context.UseType.Panel;
                            }
                            ContextLayout.PropertyItem labelItem = new ContextLayout.PropertyItem(context5, property);
                            context5.StoreState.Items.Add(labelItem);
                            labelItem.isHiddenValue = true;
                            labelItem.ContextKey = item4.GetString(24);
                            labelItem.Caption = labelText;
                            labelItem.Top = this.ReadScaled(item4, 29);
                            labelItem.Left = this.ReadScaled(item4, 30);
                            labelItem.Height = this.ReadScaled(item4, 33);
                            labelItem.Width = this.ReadScaled(item4, 34);
                            labelItem.IsPlaced = true;
                        }
                    }
                }
                else
                {
                    if (context5.ContextType == Context.UseType.Panel && property.ShowColumn)
                    {
                        // Column 28 defaults to -1 and column 30 to 1 when absent; both are
                        // applied only to shown columns of panel contexts.
                        property.ColumnIndex = item4.GetInt(28, -1);
                        property.Order = item4.GetInt(30, 1);
                    }
                    property.Sequence = this.ReadScaled(item4, 31);
                }
                // Before 3.1.52 every property loads as custom.
                if (this.IsOlderThan("3.1.52"))
                {
                    property.IsCustom = true;
                }
                // Before 4.0.100, the extension key name in column 7 hides the column when it is
                // "Cross" or "Base", and when it is "None" on an extended context.
                if (this.IsOlderThan("4.0.100"))
                {
                    string text10 = item4.GetString(7);
                    if (text10 == "Cross" || text10 == "Base")
                    {
                        property.ShowColumn = false;
                    }
                    else if (text10 == "None" && context5.IsExtended)
                    {
                        property.ShowColumn = false;
                    }
                }
            }
            // After the pre-2.1.01 conversion each layout refreshes names and builds its preset
            // and command buttons.
            if (this.IsOlderThan("2.1.01"))
            {
                foreach (Context ctx in this.project.ContextClassList)
                {
                    ContextLayout ctxLayout = ctx.StoreState;
                    if (ctxLayout != null)
                    {
                        ctxLayout.RefreshNames();
                        ctxLayout.EnsurePresetButtons();
                        ctxLayout.SyncCommandButtons();
                    }
                }
            }
            const int kk5 = 18;
            foreach (Record item5 in reader[kk5].records)
            {
                Context context6 = this.FindContext(item5, 2);
                if (context6 == null)
                {
                    continue;
                }
                if (context6.ContextType != Context.UseType.Connect)
                {
                    continue;
                }
                // Mappings resolve their property through ReadProperty; a record whose property is
                // missing is dropped.
                Context.Property property2 = this.ReadProperty(context6, item5, 1);
                if (property2 == null)
                {
                    continue;
                }
                Context.Mapping mapping2 = property2.EnsureMapping();
                mapping2.DataTypeString = item5.GetString(3);
                mapping2.UniqueKey = item5.GetBool(4);
                mapping2.NotNull = item5.GetBool(5);
                mapping2.Length = item5.GetInt(6);
                mapping2.Extended = item5.GetInt(8);
                // Extension targets in columns 9 and 10 are read only when Extended is non-zero.
                if (mapping2.Extended == 0)
                {
                    continue;
                }
                mapping2.ExtendContext = this.FindContext(item5, 9);
                mapping2.ExtendContentContext = this.FindContext(item5, 10);
            }
            // Section 12 needs the owning context (column 1) and the content context (column 2);
            // the axis context in column 3 may be absent. An existing extension is updated,
            // otherwise SetExtendClass creates one.
            foreach (Record item6 in reader[12].records)
            {
                Context context7 = this.FindContext(item6, 1);
                if (context7 == null)
                {
                    continue;
                }
                Context context8 = this.FindContext(item6, 2);
                if (context8 == null)
                {
                    continue;
                }
                Context context9 = this.FindContext(item6, 3);
                Context.ExtendClass extendClass = context7.ExtendInfo;
                if (extendClass == null)
                {
                    extendClass = context7.SetExtendClass(context8, context9);
                }
                else
                {
                    extendClass.AxisContext = context9;
                    extendClass.ContentContext = context8;
                    context8.OwnerContext = context7;
                }
                // Base and axis keys are properties of the content context; the time key and extra
                // properties belong to the axis context, so they are read only when it exists.
                Context.Property property3 = this.ReadProperty(context8, item6, 4);
                if (property3 != null)
                {
                    extendClass.BaseKey = property3;
                }
                Context.Property property4 = this.ReadProperty(context8, item6, 5);
                if (property4 != null)
                {
                    extendClass.AxisKey = property4;
                }
                if (context9 != null)
                {
                    Context.Property property5 = this.ReadProperty(context9, item6, 7);
                    if (property5 != null)
                    {
                        extendClass.TimeKey = property5;
                    }
                    string s = item6.GetString(12);
                    if (s != null && !string.IsNullOrEmpty(s))
                    {
                        List<Context.Property> list = new List<Context.Property>();
                        string[] array = s.Split(new char[]
                        {
                            '\n'
                        });
                        string[] array2 = array;
                        foreach (string propertyId in array2)
                        {
                            Context.Property property6 = context9.GetProperty(propertyId);
                            list.Add(property6);
                        }
                        extendClass.ExtraPropertyList = list;
                    }
                }
                // Before 4.0.0, the time key of a timeline axis that has a format string is
                // switched to DateTime.
                if (extendClass.AxisHasTimeline && extendClass.TimeKey != null && this.IsOlderThan("4.0.0"))
                {
                    Context.Property timeKey = extendClass.TimeKey;
                    string format = timeKey.Format;
                    if (!string.IsNullOrEmpty(format))
                    {
                        timeKey.SetDataType(Model.DataTypes.DateTime);
                    }
                }
                // Column 9 is replaced by the layout record's column 26 when section 13 had a
                // record for this context, and the layout's visibility flag is applied the same
                // way.
                extendClass.SkipColumns = item6.GetBool(9);
                bool flag;
                if (dictionary.TryGetValue(context7, out flag))
                {
                    extendClass.IsVisibleInView = flag;
                }
                if (dictionary2.TryGetValue(context7, out flag))
                {
                    extendClass.SkipColumns = flag;
                }
                Context context10 = this.FindContext(item6, 13);
                extendClass.GanttContext = context10;
            }
            const int kk6 = 11;
            foreach (Record item7 in reader[kk6].records)
            {
                Context context11 = this.FindContext(item7, 1);
                if (context11 != null)
                {
                    Context.PeriodClass period2 = context11.PeriodInfo;
                    if (period2 != null)
                    {
                        // Second pass over section 11 once properties exist: the time property may
                        // become null, and a missing holiday property falls back to a property
                        // named "holiday".
                        period2.TimeProperty = this.ReadProperty(context11, item7, 8);
                        Context.Property property7 = this.ReadProperty(context11, item7, 9);
                        if (property7 == null)
                        {
                            property7 = context11.GetProperty("holiday");
                        }
                        period2.HolidayProperty = property7;
                    }
                }
            }
            // Final pass over section 10 for reference and label properties; the label is only
            // touched when column 31 is present.
            foreach (Record item8 in reader[kk].records)
            {
                Context context12 = this.FindContext(item8, 1);
                if (context12 != null)
                {
                    context12.IsEnumerationContext = item8.GetBool(9);
                    Context.Property property8 = this.ReadProperty(context12, item8, 10);
                    if (property8 != null)
                    {
                        context12.ReferenceProperty = property8;
                    }
                    if (item8.HasValue(31))
                    {
                        context12.LabelProperty = this.ReadProperty(context12, item8, 31);
                    }
                }
            }
            // Frames recompute their layout and context list once every context is attached.
            foreach (Frame frame in this.project.FrameList)
            {
                frame.RecalculateLayout();
                frame.RebuildContextList(false);
            }
        }

        /// <summary>
        /// Resolves a property reference in column col. In v4 the stored value is either an id
        /// looked up on ctx or an ordinal from indexPropertyMap, which must belong to ctx or an
        /// exception is thrown; in the legacy layout it is always an id. Anything else gives null.
        /// </summary>
        private Context.Property ReadProperty(Context ctx, Record i, int col)
        {
            if (v4Mode)
            {
                object value = i.GetRaw(col);
                if (value is string)
                {
                    return ctx.GetProperty((string)value);
                }
                Context.Property proper;
                if (value is int && indexPropertyMap.TryGetValue((int)value, out proper))
                {
                    if (proper.Context != ctx)
                    {
                        throw new Exception("項目とそのコンテキストが一致しません。");
                    }
                    return proper;
                }
            }
            else
            {
                string id = i.GetString(col);
                if (id != null)
                {
                    return ctx.GetProperty(id);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads an int column, 0 when missing, and converts it through project.Scale, the reverse
        /// of the Unscale calls made when writing.
        /// </summary>
        private int ReadScaled(Record i, int n)
        {
            return this.project.Scale(i.GetInt(n));
        }

        /// <summary>
        /// Applies cached layout sizes to contexts and cached widths, positions and column indexes
        /// to panel properties, then reorders each panel's properties by the cached positions.
        /// </summary>
        private void LoadCacheContexts(SectionFile reader)
        {
            const int kk = 13;
            foreach (Record item in reader[kk].records)
            {
                Context context = this.FindContext(item, 1);
                if (context == null)
                {
                    continue;
                }
                ContextLayout layout = context.StoreState;
                if (layout == null)
                {
                    continue;
                }
                layout.DefaultWidth = this.ReadScaled(item, 14);
                layout.InnerWidth = this.ReadScaled(item, 15);
                layout.MinimumWidth = this.ReadScaled(item, 16);
                layout.SizeLevel = ContextLayout.ParseSizeLevel(item.GetString(18));
                int width = this.ReadScaled(item, 20);
                int height = this.ReadScaled(item, 21);
                layout.GroupSize = new Size(width, height);
                int width2 = this.ReadScaled(item, 22);
                int height2 = this.ReadScaled(item, 23);
                // The previous ControlSize is kept as ButtonSize before the cached size replaces
                // it.
                layout.ButtonSize = layout.ControlSize;
                layout.ControlSize = new Size(width2, height2);
            }
            Dictionary<Context, int> dictionary = new Dictionary<Context, int>();
            const int kk2 = 17;
            foreach (Record item2 in reader[kk2].records)
            {
                Context context2 = this.FindContext(item2, 3);
                // Only panel contexts take property data from the cache.
                if (context2 == null || context2.ContextType != Context.UseType.Panel)
                {
                    continue;
                }
                Context.Property property = this.ReadProperty(context2, item2, 1);
                if (property != null)
                {
                    property.Width = this.ReadScaled(item2, 9);
                    property.Scale = item2.GetInt(42);
                    if (property.ShowColumn)
                    {
                        property.ColumnIndex = item2.GetInt(28, property.ColumnIndex);
                    }
                    int count;
                    // Counts cached properties per context; TryGetValue leaves count at 0 for a
                    // context seen for the first time.
                    dictionary.TryGetValue(context2, out count);
                    dictionary[context2] = count + 1;
                }
            }
            foreach (Context context3 in this.project.ContextClassList)
            {
                if (context3.ContextType != Context.UseType.Panel)
                {
                    continue;
                }
                List<Context.Property> propertyList = context3.PropertyList;
                int num;
                // Reordering happens when the cache covers exactly the panel's property count, or
                // when it has no entries for this context, in which case the current Scale values
                // decide the order.
                if (!dictionary.TryGetValue(context3, out num) || num == propertyList.Count)
                {
                    SortedList<int, Context.Property> sortedList = new SortedList<int, Context.Property>();
                    foreach (Context.Property item3 in propertyList)
                    {
                        // Duplicate positions are bumped until free: two properties at 1 become 1
                        // and 2, and a third at 2 then moves to 3.
                        while (sortedList.ContainsKey(item3.Scale))
                        {
                            item3.Scale++;
                        }
                        sortedList.Add(item3.Scale, item3);
                    }
                    // The list is refilled in ascending Scale order from the SortedList.
                    propertyList.Clear();
                    foreach (Context.Property item4 in sortedList.Values)
                    {
                        propertyList.Add(item4);
                    }
                }
            }
        }

        /// <summary>
        /// Writes context relations to section 15 and their key and value correspondences to
        /// section 16. Relations with a missing or record-locked home or away context are skipped
        /// in both sections. Type-specific flags go to columns that depend on whether the relation
        /// is Assist, Selection or Transcription.
        /// </summary>
        private void WriteRelations(FileStream fs)
        {
            int num = 0;
            const int kk = 15;
            foreach (Context.Relation relation in this.project.contextRelations)
            {
                if (relation.HomeContext == null || relation.AwayContext == null || relation.HomeContext.IsRecordLocked || relation.AwayContext.IsRecordLocked)
                {
                    continue;
                }
                this.Write(fs, kk, num, 1, relation.Id);
                this.WriteIfNotEmpty(fs, kk, num, 38, relation.PopupFormId);
                this.Write(fs, kk, num, 2, relation.PopupFormName);
                this.Write(fs, kk, num, 3, relation.HomeContext);
                this.Write(fs, kk, num, 4, relation.AwayContext);
                this.Write(fs, kk, num, 5, Context.Relation.RelationTypeName(relation.RelationType));
                this.Write(fs, kk, num, 10, relation.IsOptional);
                Context.Relation.RelationTypes relationType = relation.RelationType;
                if (relationType == Context.Relation.RelationTypes.Assist)
                {
                    Context.AssistRelation assistRelation = relation as Context.AssistRelation;
                    this.Write(fs, kk, num, 8, assistRelation.FlagE);
                    this.Write(fs, kk, num, 6, assistRelation.FlagA);
                    this.Write(fs, kk, num, 7, assistRelation.FlagB);
                    this.Write(fs, kk, num, 19, relation.IsDetail);
                    this.Write(fs, kk, num, 21, relation.IsLocked);
                    // Assist relations also store their diagram size and position, unscaled; the
                    // cache repeats these columns.
                    this.Write(fs, kk, num, 22, this.project.Unscale(relation.Size2D.Width));
                    this.Write(fs, kk, num, 23, this.project.Unscale(relation.Size2D.Height));
                    this.Write(fs, kk, num, 24, this.project.Unscale(relation.Location2D.X));
                    this.Write(fs, kk, num, 25, this.project.Unscale(relation.Location2D.Y));
                    this.Write(fs, kk, num, 35, assistRelation.FlagD);
                    this.Write(fs, kk, num, 36, assistRelation.FlagC);
                }
                else if (relationType == Context.Relation.RelationTypes.Selection)
                {
                    Context.SelectRelation selectRelation = relation as Context.SelectRelation;
                    this.Write(fs, kk, num, 11, selectRelation.IsInclusive);
                    this.Write(fs, kk, num, 12, selectRelation.IsExclusive);
                    this.Write(fs, kk, num, 13, selectRelation.SelectForSelection);
                    this.Write(fs, kk, num, 20, selectRelation.SelectAllOnNoSelection);
                    this.Write(fs, kk, num, 29, selectRelation.IsStructureEdit);
                    this.Write(fs, kk, num, 30, selectRelation.IsSyncSelection);
                    this.Write(fs, kk, num, 34, selectRelation.IsCascadStructure);
                    this.Write(fs, kk, num, 37, relation.IgnoreNullValue);
                    this.Write(fs, kk, num, 39, relation.OrConstraint);
                }
                else if (relationType == Context.Relation.RelationTypes.Transcription)
                {
                    Context.TranscriptRelation transcriptRelation = relation as Context.TranscriptRelation;
                    this.Write(fs, kk, num, 9, transcriptRelation.FlagC);
                    this.Write(fs, kk, num, 16, transcriptRelation.FlagA);
                    this.Write(fs, kk, num, 17, transcriptRelation.FlagD);
                    this.Write(fs, kk, num, 37, relation.IgnoreNullValue);
                    this.Write(fs, kk, num, 39, relation.OrConstraint);
                }
                this.Write(fs, kk, num, 15, relation.IsCopied);
                this.Write(fs, kk, num, 26, relation.IsFiltered);
                this.Write(fs, kk, num, 27, relation.IsRequired);
                this.Write(fs, kk, num, 31, relation.Remark);
                this.Write(fs, kk, num, 32, relation.IsCleared);
                this.Write(fs, kk, num, 33, relation.IsSelectable);
                num++;
            }
            // Key correspondences are tagged "Key" and value correspondences "Property" in column
            // 2, with the relation id in column 1; LoadRelations matches on those strings.
            const int kk2 = 16;
            num = 0;
            foreach (Context.Relation relation2 in this.project.contextRelations)
            {
                if (relation2.HomeContext == null || relation2.AwayContext == null || relation2.HomeContext.IsRecordLocked || relation2.AwayContext.IsRecordLocked)
                {
                    continue;
                }
                foreach (Context.Relation.Correspondence correspondence in relation2.KeyCorrespondences)
                {
                    this.Write(fs, kk2, num, 1, relation2.Id);
                    this.Write(fs, kk2, num, 2, "Key");
                    if (correspondence.Home != null)
                    {
                        this.Write(fs, kk2, num, 3, correspondence.Home);
                    }
                    if (correspondence.Away != null)
                    {
                        this.Write(fs, kk2, num, 4, correspondence.Away);
                    }
                    this.Write(fs, kk2, num, 9, correspondence.IsConst);
                    this.Write(fs, kk2, num, 5, correspondence.ValueExpr);
                    this.Write(fs, kk2, num, 7, FilterCondition.GetConditionTypeStringNormal(correspondence.Operator));
                    this.Write(fs, kk2, num, 10, Context.Relation.ValueTypeName(correspondence.AwayValueType));
                    this.Write(fs, kk2, num, 11, correspondence.IgnoreCase);
                    num++;
                }
                foreach (Context.Relation.Correspondence correspondence2 in relation2.ValueCorrespondences)
                {
                    this.Write(fs, kk2, num, 1, relation2.Id);
                    this.Write(fs, kk2, num, 2, "Property");
                    if (correspondence2.Home != null)
                    {
                        this.Write(fs, kk2, num, 3, correspondence2.Home);
                    }
                    if (correspondence2.Away != null)
                    {
                        this.Write(fs, kk2, num, 4, correspondence2.Away);
                    }
                    this.Write(fs, kk2, num, 9, correspondence2.IsConst);
                    this.Write(fs, kk2, num, 5, correspondence2.ValueExpr);
                    this.Write(fs, kk2, num, 7, FilterCondition.GetConditionTypeStringNormal(correspondence2.Operator));
                    this.Write(fs, kk2, num, 8, correspondence2.Tracking);
                    this.Write(fs, kk2, num, 10, Context.Relation.ValueTypeName(correspondence2.AwayValueType));
                    num++;
                }
            }
        }

        /// <summary>
        /// Creates context relations from section 15, adds correspondences from section 16, applies
        /// version conversions and then attaches extension relations from section 12. Only
        /// relations created in this load can receive correspondences, because they are found
        /// through a local dictionary.
        /// </summary>
        private void LoadRelations(SectionFile reader)
        {
            Dictionary<string, Context.Relation> dictionary = new Dictionary<string, Context.Relation>();
            const int kk = 15;
            foreach (Record item in reader[kk].records)
            {
                Context context = this.FindContext(item, 3);
                Context context2 = this.FindContext(item, 4);
                if (context == null || context2 == null)
                {
                    continue;
                }
                string text = item.GetString(1);
                Context.Relation.RelationTypes relationTypes = Context.Relation.ParseRelationType(item.GetString(5));
                // Create picks the relation subclass from the type, and the casts below depend on
                // that.
                Context.Relation relation = Context.Relation.Create(context, context2, text, relationTypes);
                relation.PopupFormName = item.GetString(2);
                this.project.AddContextRelation(relation);
                // Remembered by id so correspondences and extension records attach only to
                // relations created in this load.
                dictionary[relation.Id] = relation;
                relation.PopupFormId = item.GetString(38);
                if (this.template != null)
                {
                    this.template.SetValue(relation.PopupFormId, relation);
                }
                relation.IsOptional = item.GetBool(10);
                Context.Relation.RelationTypes relationType = relation.RelationType;
                if (relationType == Context.Relation.RelationTypes.Assist)
                {
                    Context.AssistRelation assistRelation = relation as Context.AssistRelation;
                    assistRelation.FlagA = item.GetBool(6);
                    assistRelation.FlagB = item.GetBool(7);
                    assistRelation.FlagE = item.GetBool(8);
                    relation.IsDetail = item.GetBool(19);
                    relation.IsLocked = item.GetBool(21);
                    int width = this.ReadScaled(item, 22);
                    int height = this.ReadScaled(item, 23);
                    relation.Size2D = new Size(width, height);
                    int x = this.ReadScaled(item, 24);
                    int y = this.ReadScaled(item, 25);
                    relation.Location2D = new Point(x, y);
                    if (item.HasValue(35))
                    {
                        assistRelation.FlagD = item.GetBool(35);
                    }
                    if (item.HasValue(36))
                    {
                        assistRelation.FlagC = item.GetBool(36);
                    }
                }
                else if (relationType == Context.Relation.RelationTypes.Selection)
                {
                    Context.SelectRelation selectRelation = relation as Context.SelectRelation;
                    // Inclusive wins when both columns 11 and 12 are true; with neither,
                    // Conjunction keeps its initial value.
                    if (item.GetBool(11))
                    {
                        selectRelation.Conjunction = Context.SelectRelation.ConjunctiveMode.Inclusive;
                    }
                    else if (item.GetBool(12))
                    {
                        selectRelation.Conjunction = Context.SelectRelation.ConjunctiveMode.Exclusive;
                    }
                    selectRelation.SelectForSelection = item.GetBool(13);
                    selectRelation.SelectAllOnNoSelection = item.GetBool(20);
                    if (item.HasValue(29))
                    {
                        selectRelation.IsStructureEdit = item.GetBool(29);
                    }
                    if (item.HasValue(34))
                    {
                        selectRelation.IsCascadStructure = item.GetBool(34);
                    }
                    if (item.HasValue(30))
                    {
                        selectRelation.IsSyncSelection = item.GetBool(30);
                    }
                    if (item.HasValue(37))
                    {
                        relation.IgnoreNullValue = item.GetBool(37);
                    }
                    else
                    {
                        // Without column 37, null values are ignored only when the away context is
                        // a parameter context and an empty selection selects all.
                        relation.IgnoreNullValue = (context2.IsParameterContext && selectRelation.SelectAllOnNoSelection);
                    }
                    relation.OrConstraint = item.GetBool(39, false);
                    if (this.IsOlderThan("4.0.128.2") && selectRelation.Conjunction != Context.SelectRelation.ConjunctiveMode.Simple)
                    {
                        selectRelation.SelectForSelection = true;
                    }
                }
                else if (relationType == Context.Relation.RelationTypes.Transcription)
                {
                    Context.TranscriptRelation transcriptRelation = relation as Context.TranscriptRelation;
                    transcriptRelation.FlagC = item.GetBool(9);
                    transcriptRelation.FlagA = item.GetBool(16);
                    // Transcriptions from before 3.1.59, or from 3.2.1 to 3.2.32, get FlagA when
                    // their home context is owned by another context.
                    if (this.IsOlderThan("3.1.59") || this.IsVersionBetween("3.2.1", "3.2.32"))
                    {
                        if (context.OwnerContext != null)
                        {
                            transcriptRelation.FlagA = true;
                        }
                    }
                    transcriptRelation.FlagD = item.GetBool(17);
                    relation.IsFiltered = item.GetBool(26);
                    // Without column 32, a relation with FlagA that was filtered is converted to
                    // cleared instead.
                    if (item.HasValue(32))
                    {
                        relation.IsCleared = item.GetBool(32);
                    }
                    else if (transcriptRelation.FlagA && relation.IsFiltered)
                    {
                        relation.IsFiltered = false;
                        relation.IsCleared = true;
                    }
                    // When absent, IgnoreNullValue defaults to true and OrConstraint to false.
                    relation.IgnoreNullValue = item.GetBool(37, true);
                    relation.OrConstraint = item.GetBool(39, false);
                }
                relation.IsCopied = item.GetBool(15);
                relation.IsRequired = item.GetBool(27);
                relation.IsSelectable = item.GetBool(33);
                relation.Remark = item.GetString(31);
            }
            const int kk2 = 16;
            foreach (Record item2 in reader[kk2].records)
            {
                string relationId = item2.GetString(1);
                Context.Relation relation;
                if (!dictionary.TryGetValue(relationId, out relation))
                {
                    continue;
                }
                string kind = item2.GetString(2);
                Context.Relation.Correspondence correspondence = new Context.Relation.Correspondence();
                correspondence.Home = this.ReadProperty(relation.HomeContext, item2, 3);
                correspondence.Away = this.ReadProperty(relation.AwayContext, item2, 4);
                string text = item2.GetString(10);
                // Without column 10 the correspondence is constant when it has no away property;
                // with it, the away value type is parsed instead.
                if (text == null)
                {
                    correspondence.IsConst = (correspondence.Away == null);
                }
                else
                {
                    correspondence.AwayValueType = Context.Relation.ParseValueType(text);
                }
                string text2 = item2.GetString(5);
                if (!string.IsNullOrEmpty(text2))
                {
                    // The value expression is bound to the away context when there is no away
                    // property, otherwise to the home context.
                    Context argContext = (correspondence.Away == null) ? relation.AwayContext : relation.HomeContext;
                    correspondence.SetValueExpr(text2, argContext);
                }
                correspondence.Operator = FilterCondition.ParseConditionOper(item2.GetString(7));
                if (kind == "Key")
                {
                    relation.KeyCorrespondences.Add(correspondence);
                    correspondence.IgnoreCase = item2.GetBool(11);
                }
                else
                {
                    // For value correspondences in data without column 10, the explicit constant
                    // flag in column 9 replaces the one derived above.
                    if (!item2.HasValue(10))
                    {
                        correspondence.IsConst = item2.GetBool(9);
                    }
                    correspondence.Tracking = item2.GetBool(8);
                    // A value correspondence with neither an away property nor a constant value is
                    // dropped.
                    if (correspondence.Away != null || correspondence.IsConst)
                    {
                        relation.ValueCorrespondences.Add(correspondence);
                    }
                }
            }
            if (this.IsOlderThan("4.0.108.21"))
            {
                foreach (Context.Relation relation2 in this.project.contextRelations)
                {
                    if (relation2.RelationType == Context.Relation.RelationTypes.Transcription && relation2.KeyCorrespondences.Count == 0 && relation2.HomeContext.IsParameterContext)
                    {
                        relation2.IsFiltered = true;
                    }
                }
            }
            // Second pass over section 12, after relations exist, to attach the extension's
            // context relation and entity relations.
            const int kk3 = 12;
            foreach (Record item3 in reader[kk3].records)
            {
                Context context3 = this.FindContext(item3, 1);
                if (context3 == null)
                {
                    continue;
                }
                Context.ExtendClass extend = context3.ExtendInfo;
                if (extend == null)
                {
                    continue;
                }
                string text3 = item3.GetString(8);
                if (!string.IsNullOrEmpty(text3))
                {
                    Context.Relation extendRelation;
                    // An unknown relation id ends this record, so the entity relations in columns
                    // 10 and 11 are not read for it.
                    if (!dictionary.TryGetValue(text3, out extendRelation))
                    {
                        continue;
                    }
                    extend.Relation = extendRelation;
                }
                string id = item3.GetString(10);
                if (id != null)
                {
                    extend.BaseRelation = this.project.FindEntityRelation(id);
                }
                string id2 = item3.GetString(11);
                if (id2 != null)
                {
                    extend.AxisRelation = this.project.FindEntityRelation(id2);
                }
            }
        }

        /// <summary>
        /// Cache form of section 15: only Assist relations, with their lock flag and diagram size
        /// and position; other relations produce no record and no index.
        /// </summary>
        private void WriteCacheRelations(FileStream fs)
        {
            int num = 0;
            const int kk = 15;
            foreach (Context.Relation relation in this.project.contextRelations)
            {
                if (relation.HomeContext == null || relation.AwayContext == null || relation.HomeContext.IsRecordLocked || relation.AwayContext.IsRecordLocked)
                {
                    continue;
                }
                bool flag = false;
                if (relation.RelationType == Context.Relation.RelationTypes.Assist)
                {
                    this.Write(fs, kk, num, 21, relation.IsLocked);
                    this.Write(fs, kk, num, 22, this.project.Unscale(relation.Size2D.Width));
                    this.Write(fs, kk, num, 23, this.project.Unscale(relation.Size2D.Height));
                    this.Write(fs, kk, num, 24, this.project.Unscale(relation.Location2D.X));
                    this.Write(fs, kk, num, 25, this.project.Unscale(relation.Location2D.Y));
                    flag = true;
                }
                if (flag)
                {
                    this.Write(fs, kk, num, 1, relation.Id);
                    num++;
                }
            }
        }

        /// <summary>
        /// Restores lock flag, size and position of assist relations found by id; ids that no
        /// longer exist or are not assist relations are ignored.
        /// </summary>
        private void LoadCacheRelations(SectionFile reader)
        {
            const int kk = 15;
            foreach (Record item in reader[kk].records)
            {
                string text = item.GetString(1);
                Context.Relation relation = this.project.FindContextRelation(text);
                if (relation != null && relation.RelationType == Context.Relation.RelationTypes.Assist)
                {
                    relation.IsLocked = item.GetBool(21);
                    int width = this.ReadScaled(item, 22);
                    int height = this.ReadScaled(item, 23);
                    relation.Size2D = new Size(width, height);
                    int x = this.ReadScaled(item, 24);
                    int y = this.ReadScaled(item, 25);
                    relation.Location2D = new Point(x, y);
                }
            }
        }

        /// <summary>
        /// Per context, writes section 22 records for fixed filter conditions, emphasis conditions
        /// and button-activation constraints, and section 21 records for sort and group bindings.
        /// Each section has its own running record counter across contexts (num and num2), while
        /// num3 numbers items of one kind within a context and is stored as a priority or position.
        /// </summary>
        private void WriteConditions(FileStream fs)
        {
            int num = 0;
            int num2 = 0;
            int count = this.project.ContextClassList.Count;
            for (int i = 0; i < count; i++)
            {
                Context context = this.project.ContextClassList[i];
                int kk = 22;
                int num3 = 0;
                foreach (FilterCondition member in context.ConditionList)
                {
                    // Only fixed-occasion conditions are saved.
                    if (member.Occation != FilterCondition.Occasion.Fixed)
                    {
                        continue;
                    }
                    this.Write(fs, kk, num, 1, context, i);
                    this.Write(fs, kk, num, 2, "Condition");
                    this.Write(fs, kk, num, 7, num3++);
                    this.Write(fs, kk, num, 10, member.ErrorMessage);
                    this.WriteFilterCondition(fs, kk, num, member);
                    num++;
                }

                num3 = 0;
                foreach (EmphasizePropertyCondition aepc in context.EmphasizeConditions)
                {
                    FilterCondition fc = aepc.Condition;
                    // Emphasis conditions without a target property are skipped, since
                    // WriteFilterCondition writes that property's id.
                    if (fc.TargetProperty == null)
                    {
                        continue;
                    }
                    this.Write(fs, kk, num, 1, context, i);
                    this.Write(fs, kk, num, 2, "Emphasize");
                    this.Write(fs, kk, num, 7, num3++);
                    this.WriteFilterCondition(fs, kk, num, fc);
                    this.Write(fs, kk, num, 8, aepc.BackColorNumber);
                    if (aepc.EmphasizeProperty != null)
                    {
                        this.Write(fs, kk, num, 11, aepc.EmphasizeProperty.Id);
                    }

                    this.Write(fs, kk, num, 12, aepc.FullLine);
                    // -1 means no text colour and is not written; LoadConditions defaults column
                    // 15 back to -1.
                    if (aepc.TextColorNumber != -1)
                    {
                        this.Write(fs, kk, num, 15, aepc.TextColorNumber);
                    }
                    if (aepc.IsBold)
                    {
                        this.Write(fs, kk, num, 16, aepc.IsBold);
                    }
                    if (!string.IsNullOrEmpty(aepc.Icon))
                    {
                        this.Write(fs, kk, num, 17, aepc.Icon);
                    }
                    num++;
                }
                // Button constraints write no column 7, so they load with priority -1.
                foreach (ButtonEmphasizeConstraint abec in context.ButtonEmphasizeConstraints)
                {
                    FilterCondition fc = abec.Condition;
                    if (fc.TargetProperty != null)
                    {
                        this.Write(fs, kk, num, 1, context, i);
                        this.Write(fs, kk, num, 2, "ButtonActivation");
                        this.WriteFilterCondition(fs, kk, num, fc);
                        this.Write(fs, kk, num, 8, abec.BackColorNumber);
                        if (abec.UserCommand != null)
                        {
                            this.Write(fs, kk, num, 11, abec.UserCommand.Id);
                        }
                        if (abec.TextColorNumber != -1)
                        {
                            this.Write(fs, kk, num, 15, abec.TextColorNumber);
                        }
                        if (abec.IsBold)
                        {
                            this.Write(fs, kk, num, 16, abec.IsBold);
                        }
                        if (!string.IsNullOrEmpty(abec.Icon))
                        {
                            this.Write(fs, kk, num, 17, abec.Icon);
                        }
                        if (abec.Disabled)
                        {
                            this.Write(fs, kk, num, 18, abec.Disabled);
                        }
                        num++;
                    }
                }

                kk = 21;
                num3 = 0;
                // Commit bindings become "Sort" records with a display mode; commit sort bindings
                // become "Group" records without one. LoadConditions feeds them back through
                // AddPendingInsert and AddPendingDelete.
                foreach (PropertyBinding binding in context.CommitBindings())
                {
                    if (binding.Template != null)
                    {
                        this.Write(fs, kk, num2, 6, binding.Template);
                    }
                    this.Write(fs, kk, num2, 1, context, i);
                    this.Write(fs, kk, num2, 2, binding.Property);
                    this.Write(fs, kk, num2, 3, "Sort");
                    this.Write(fs, kk, num2, 4, ContextLayout.SortOrderToName(binding.DisplayMode));
                    this.Write(fs, kk, num2, 5, num3++);
                    num2++;
                }
                num3 = 0;
                foreach (PropertyBinding binding in context.CommitSortBindings())
                {
                    if (binding.Template != null)
                    {
                        this.Write(fs, kk, num2, 6, binding.Template);
                    }
                    this.Write(fs, kk, num2, 1, context, i);
                    this.Write(fs, kk, num2, 2, binding.Property);
                    this.Write(fs, kk, num2, 3, "Group");
                    this.Write(fs, kk, num2, 5, num3++);
                    num2++;
                }
            }
        }

        /// <summary>
        /// Columns shared by every condition kind: target property id, operator, occasion,
        /// constraint text, template, origin id and case flag.
        /// </summary>
        private void WriteFilterCondition(FileStream fs, int kk, int nn, FilterCondition fc)
        {
            this.Write(fs, kk, nn, 4, fc.TargetProperty.Id);
            this.Write(fs, kk, nn, 5, FilterCondition.GetConditionTypeStringNormal(fc.Operator));
            this.Write(fs, kk, nn, 3, fc.OccasionString);
            this.Write(fs, kk, nn, 6, fc.ConstraintString);
            if (fc.Template != null)
            {
                this.Write(fs, kk, nn, 9, fc.Template);
            }
            this.WriteIfNotEmpty(fs, kk, nn, 13, fc.OriginId);
            this.Write(fs, kk, nn, 14, fc.IgnoreCase);
        }

        /// <summary>
        /// Rebuilds conditions from section 22 by kind in column 2, then sort and group bindings
        /// from section 21. Records whose context or target property cannot be found are dropped.
        /// </summary>
        private void LoadConditions(SectionFile reader)
        {
            const int kk = 22;
            foreach (Record item in reader[kk].records)
            {
                Context context = this.FindContext(item, 1);
                if (context == null)
                {
                    continue;
                }
                string id = item.GetString(4);
                Context.Property property = context.FindPropertyInScope(id);
                if (property == null)
                {
                    continue;
                }
                ConditionOper cnd = FilterCondition.ParseConditionOper(item.GetString(5));
                string text = item.GetString(6);
                if (this.IsOlderThan("3.1.60"))
                {
                    // Before 3.1.60 a constraint wrapped in asterisks becomes a Like condition
                    // with the asterisks stripped: "*abc*" gives Like "abc".
                    if (text.StartsWith("*") && text.EndsWith("*"))
                    {
                        cnd = ConditionOper.Like;
                        text = text.Substring(1, text.Length - 2);
                    }
                }
                // Before 3.2.0, "equals false" on a boolean property is rewritten as "not equal to
                // True".
                if (this.IsOlderThan("3.2.0") && cnd == ConditionOper.EQ && property.DataType == Model.DataTypes.Boolean)
                {
                    object castValue;
                    Model.TryCastObject(property, text, out castValue);
                    if (castValue is bool && !(bool)castValue)
                    {
                        text = "True";
                        cnd = ConditionOper.NE;
                    }
                }
                FilterCondition fc;
                // The condition subclass follows the operator: ranges, IN lists, or a single
                // value.
                if (cnd == ConditionOper.Range || cnd == ConditionOper.RangeET)
                {
                    fc = new RangeFilterCondition(context);
                }
                else if (cnd == ConditionOper.IN || cnd == ConditionOper.NotIN)
                {
                    fc = new InFilterCondition(context);
                }
                else
                {
                    fc = new ValueFilterCondition(context);
                }

                fc.OccasionString = item.GetString(3);
                fc.TargetProperty = property;
                fc.Operator = cnd;
                fc.ConstraintString = text;
                fc.ErrorMessage = item.GetString(10);
                fc.IgnoreCase = item.GetBool(14);
                // Priority defaults to -1 when column 7 is missing.
                int num = item.GetInt(7, -1);
                fc.Priority = num;
                fc.Template = this.ReadTemplate(reader, item, 9);
                fc.OriginId = item.GetString(13);
                string text2 = item.GetString(2);
                if (text2 == "Condition")
                {
                    context.ConditionList.Add(fc);
                    if (this.template != null)
                    {
                        this.template.SetValue(fc.OriginId, fc);
                    }
                }
                else if (text2 == "Emphasize" || text2 == "ButtonActivation")
                {
                    string id2 = item.GetString(11);
                    if (text2 == "Emphasize")
                    {
                        EmphasizePropertyCondition aepc = new EmphasizePropertyCondition(fc);
                        aepc.BackColorNumber = item.GetInt(8, 0);
                        aepc.TextColorNumber = item.GetInt(15, -1);
                        aepc.FullLine = item.GetBool(12);
                        aepc.IsBold = item.GetBool(16);
                        aepc.Icon = item.GetString(17);
                        // The emphasised property falls back to the condition's target when column
                        // 11 is missing or names no property in scope.
                        Context.Property emphasizeProperty = (context.FindPropertyInScope(id2) ?? property);
                        aepc.EmphasizeProperty = emphasizeProperty;
                        context.EmphasizeConditions.Add(aepc);
                        if (this.template != null)
                        {
                            this.template.SetValue(fc.OriginId, aepc);
                        }
                    }
                    else if (text2 == "ButtonActivation")
                    {
                        ButtonEmphasizeConstraint abec = new ButtonEmphasizeConstraint(fc);
                        abec.BackColorNumber = item.GetInt(8, 0);
                        abec.TextColorNumber = item.GetInt(15, -1);
                        abec.IsBold = item.GetBool(16);
                        abec.Icon = item.GetString(17);
                        abec.Disabled = item.GetBool(18);
                        // Resolved through the project, so commands must already be loaded;
                        // LoadAll runs LoadCommands before LoadConditions.
                        UserCommand userCommand = this.project.FindCommand(id2);
                        abec.UserCommand = userCommand;
                        context.ButtonEmphasizeConstraints.Add(abec);
                        if (this.template != null)
                        {
                            this.template.SetValue(fc.OriginId, abec);
                        }
                    }
                }
            }
            const int kk2 = 21;
            foreach (Record item2 in reader[kk2].records)
            {
                Context context2 = this.FindContext(item2, 1);
                if (context2 == null)
                {
                    continue;
                }
                string text3 = item2.GetString(3);
                string exp = item2.GetString(4);
                Context.Property property2 = this.ReadProperty(context2, item2, 2);
                if (property2 == null)
                {
                    continue;
                }
                // Sort bindings restore their display mode; group bindings have none.
                if (text3 == "Sort")
                {
                    PropertyBinding binding = new PropertyBinding(property2);
                    binding.DisplayMode = ContextLayout.ParseSortOrder(exp);
                    context2.AddPendingInsert(binding);
                    binding.Template = this.ReadTemplate(reader, item2, 6);
                }
                else if (text3 == "Group")
                {
                    PropertyBinding groupBinding = new PropertyBinding(property2);
                    context2.AddPendingDelete(groupBinding);
                    groupBinding.Template = this.ReadTemplate(reader, item2, 6);
                }
            }
        }

        /// <summary>
        /// Writes section 20, one record per data source; a DataBase adds its sync flag and key
        /// table, a WebDataSource its authentication type.
        /// </summary>
        private void WriteDataSources(FileStream fs)
        {
            int num = 0;
            const int kk = 20;
            foreach (DataSource item in this.project.DataSourceList)
            {
                this.Write(fs, kk, num, 1, item.Name);
                this.Write(fs, kk, num, 2, item.Id);
                this.Write(fs, kk, num, 3, item.Location);
                this.Write(fs, kk, num, 4, item.ConnectionString);
                this.Write(fs, kk, num, 5, item.UserName);
                this.Write(fs, kk, num, 6, item.Password);
                this.Write(fs, kk, num, 9, item.ConnectionCaption);
                if (item is DataBase)
                {
                    DataBase dataBase = item as DataBase;
                    this.Write(fs, kk, num, 8, dataBase.IsSyncId);
                    this.WriteIfNotEmpty(fs, kk, num, 7, dataBase.KeyTableName);
                }
                else if (item is WebDataSource)
                {
                    WebDataSource webDataSource = item as WebDataSource;
                    this.Write(fs, kk, num, 10, webDataSource.AuthType);
                }
                num++;
            }
        }

        /// <summary>
        /// Column 9 chooses the kind: "web", "awclouddb", or anything else for a DataBase, each
        /// constructed with column 2. Cloud sources are looked up by the name in column 1, and an
        /// existing one is updated in place instead of being added again.
        /// </summary>
        private void LoadDataSources(SectionFile reader)
        {
            const int kk = 20;
            foreach (Record item in reader[kk].records)
            {
                string id = item.GetString(4);
                string text = item.GetString(2);
                string text2 = item.GetString(9);
                string text3 = item.GetString(1);
                bool flag = true;
                DataSource dataSource;
                if (text2 == "web")
                {
                    dataSource = new WebDataSource(text);
                }
                else if (text2 == "awclouddb")
                {
                    dataSource = this.project.FindCloudDbSource(text3);
                    flag = (dataSource == null);
                    if (flag)
                    {
                        dataSource = new CloudDbDataSource(text);
                    }
                }
                else
                {
                    dataSource = new DataBase(text);
                }
                dataSource.Name = text3;
                dataSource.Location = item.GetString(3);
                dataSource.UserName = item.GetString(5);
                dataSource.Password = item.GetString(6);
                if (dataSource is DataBase)
                {
                    DataBase dataBase = dataSource as DataBase;
                    dataBase.IsSyncId = item.GetBool(8);
                    dataBase.KeyTableName = item.GetString(7);
                    // The engine is chosen from the text in column 4.
                    dataBase.SetEngine(id);
                    if (this.IsOlderThan("4.0.109.1") && (dataBase.Engine is StandardSqlEngine))
                    {
                        dataSource.Location = "";
                        dataBase.Engine.SetConnectionString(dataBase);
                    }
                }
                else if (dataSource is WebDataSource)
                {
                    (dataSource as WebDataSource).AuthType = item.GetString(10);
                }
                if (flag)
                {
                    this.project.DataSourceList.Add(dataSource);
                }
            }
        }

        /// <summary>
        /// Writes section 14 for each Connect context, referring to the context by list index in
        /// v4; the timestamp field in column 13 is written only for data-sync connections.
        /// </summary>
        private void WriteConnections(FileStream fs)
        {
            int num = 0;
            const int kk = 14;
            int count = this.project.ContextClassList.Count;
            for (int i = 0; i < count; i++)
            {
                Context context = this.project.ContextClassList[i];
                if (context.ContextType != Context.UseType.Connect)
                {
                    continue;
                }
                Context.ConnectionClass connection = context.Connection;
                this.Write(fs, kk, num, 4, connection.Persistence.Name);
                this.Write(fs, kk, num, 3, context, i);
                this.Write(fs, kk, num, 2, connection.Name);
                this.Write(fs, kk, num, 5, connection.FolderTypeName);
                this.Write(fs, kk, num, 7, connection.FileName);
                this.Write(fs, kk, num, 8, connection.HasReadTimeStampFileName);
                this.Write(fs, kk, num, 9, connection.HasWriteTimeStampFileName);
                this.Write(fs, kk, num, 10, connection.UsesSharedFolder);
                this.Write(fs, kk, num, 15, connection.IsPermissionRead);
                this.Write(fs, kk, num, 16, connection.IsPermissionWrite);
                this.Write(fs, kk, num, 17, connection.Offset);
                this.Write(fs, kk, num, 18, connection.OverWrite);
                this.Write(fs, kk, num, 20, connection.IsTransfer);
                this.Write(fs, kk, num, 24, connection.IsReadRelated);
                this.Write(fs, kk, num, 27, connection.RefreshRead);
                this.Write(fs, kk, num, 21, connection.ManualRead);
                if (connection.DataSource != null)
                {
                    this.Write(fs, kk, num, 11, connection.DataSource.Id);
                }
                if (connection.PrimaryKey != null)
                {
                    this.Write(fs, kk, num, 12, connection.PrimaryKey.IdsByLine);
                }
                if (connection.IsDataSync)
                {
                    this.Write(fs, kk, num, 13, connection.TimeStampField);
                }
                this.Write(fs, kk, num, 22, connection.ParameterString);
                this.Write(fs, kk, num, 23, connection.PageSize);
                this.Write(fs, kk, num, 25, connection.ConditionSet);
                this.Write(fs, kk, num, 26, connection.RenumberingPrimary);
                num++;
            }
        }

        /// <summary>
        /// Creates a connection for each section 14 record whose context exists, applies its
        /// settings, runs version conversions and finally hands it to its persistence.
        /// </summary>
        private void LoadConnections(SectionFile reader)
        {
            const int kk = 14;
            foreach (Record item in reader[kk].records)
            {
                Context context = this.FindContext(item, 3);
                if (context == null)
                {
                    continue;
                }

                // Column 4 names the persistence used to create the connection.
                Context.ConnectionClass connection = context.CreateConnection(item.GetString(4));
                if (item.HasValue(11))
                {
                    string text = item.GetString(11);
                    connection.DataSource = this.project.GetDataSource(text);
                }
                connection.Name = item.GetString(2);
                connection.FolderType = connection.ParseFolderType(item.GetString(5));

                // Before 2.2.01, column 6 could name a folder that becomes the project's custom
                // directory.
                if (this.IsOlderThan("2.2.01"))
                {
                    string newFolderToCreate = item.GetString(6);
                    if (!string.IsNullOrEmpty(newFolderToCreate))
                    {
                        this.project.CustomDirectory = newFolderToCreate;
                    }
                }
                string fileName = item.GetString(7);
                connection.FileName = fileName;
                // Before 2.1.21, non-absolute connections kept a path in Name: it moves to
                // FileName and Name keeps only the file part, so "data/list.csv" gives Name
                // "list.csv".
                if (this.IsOlderThan("2.1.21") && connection.FolderType != Context.ConnectionClass.FolderTypeType.Absolute)
                {
                    connection.FileName = connection.Name;
                    connection.Name = Path.GetFileName(connection.Name);
                }
                connection.HasReadTimeStampFileName = item.GetBool(8);
                connection.HasWriteTimeStampFileName = item.GetBool(9);
                connection.UsesSharedFolder = item.GetBool(10);
                connection.IsPermissionRead = item.GetBool(15);
                connection.IsPermissionWrite = item.GetBool(16);
                connection.Offset = item.GetInt(17);
                connection.OverWrite = item.GetBool(18);
                connection.IsTransfer = item.GetBool(20);
                connection.IsReadRelated = item.GetBool(24);
                connection.RefreshRead = item.GetBool(27);
                connection.ManualRead = item.GetBool(21);

                if (item.HasValue(12))
                {
                    string text3 = item.GetString(12);
                    connection.PrimaryKey = context.CreatePropertyKey(text3);
                }
                if (item.HasValue(13))
                {
                    Context.Property timeStampField = this.ReadProperty(context, item, 13);
                    connection.TimeStampField = timeStampField;
                }

                connection.ParameterString = item.GetString(22);
                connection.PageSize = item.GetInt(23);
                // Missing columns keep the values the connection had after CreateConnection.
                connection.ConditionSet = item.GetBool(25, connection.ConditionSet);
                connection.RenumberingPrimary = item.GetBool(26, connection.RenumberingPrimary);

                // Mappings are extended after the settings are read and before the version fixes
                // below, which touch property mappings.
                connection.ExtendMappings();

                // For the listed versions, Awkvs connections copy NotNull from each non-key
                // property's attribute into its mapping.
                if (this.IsVersionBetween("4.0.0", "4.0.50") || this.IsOlderThan("3.4.40"))
                {
                    if (connection.PersistenceInputType == Context.ConnectionClass.InputType.Awkvs)
                    {
                        foreach (Context.Property property2 in context.PropertyList)
                        {
                            if (!property2.IsKey && property2.Mapping != null && property2.Attribute != null)
                            {
                                property2.Mapping.NotNull = property2.Attribute.IsNotNull;
                            }
                        }
                    }
                }
                if (this.IsOlderThan("4.0.113.2") && connection.PersistenceInputType == Context.ConnectionClass.InputType.CSV && connection.Offset == 1
                    && connection.GetParameter("HasHeaderLine", "None") == "None")
                {
                    connection.SetParameter("HasHeaderLine", true);
                }

                // Called last so the persistence sees the fully loaded connection.
                connection.Persistence.SetConnection(connection);
            }
        }

        /// <summary>
        /// Removes hidden frames from the project itself, then writes non-virtual frames to section
        /// 25 and the relations of every frame to section 26.
        /// </summary>
        private void WriteFrames(FileStream fs)
        {
            int num = 0;
            const int kk = 25;
            this.project.RemoveHiddenFrames();
            foreach (Frame frame in this.project.FrameList)
            {
                if (frame.IsVirtual)
                {
                    continue;
                }
                this.Write(fs, kk, num, 1, frame.Id);
                this.Write(fs, kk, num, 2, frame.Title);
                this.Write(fs, kk, num, 3, frame.GroupName);
                this.Write(fs, kk, num, 4, frame.Index);
                this.Write(fs, kk, num, 5, frame.SortOrder);
                if (project.HomeFrame == frame)
                {
                    // Only the home frame gets column 10, set to true.
                    this.Write(fs, kk, num, 10, true);
                }
                // Leaf count, layout structure and offsets are stored separately; LoadFrames
                // applies the structure, then the offsets, then the leaf counts.
                this.Write(fs, kk, num, 6, frame.Layout.FormatLeafCount());
                this.Write(fs, kk, num, 7, frame.NaviMessage);
                this.Write(fs, kk, num, 8, frame.Layout.Serialize());
                this.Write(fs, kk, num, 9, frame.Layout.SaveOffsets());
                this.Write(fs, kk, num, 11, ColorToString(frame.BackColor));
                this.Write(fs, kk, num, 12, Model.SizeToString(project.Unscale(frame.CellSize)));
                if (frame.Template != null)
                {
                    this.Write(fs, kk, num, 13, frame.Template);
                }
                this.WriteIfNotEmpty(fs, kk, num, 14, frame.OriginId);
                this.Write(fs, kk, num, 15, frame.isPinned);
                this.Write(fs, kk, num, 16, frame.ResourcePath);
                num++;
            }
            num = 0;
            const int kk2 = 26;
            foreach (Frame frame2 in this.project.FrameList)
            {
                foreach (Frame.Relation current in frame2.Relations)
                {
                    this.Write(fs, kk2, num, 1, current.Parent.Id);
                    // A relation without a target stores an empty id, which FindFrame resolves to
                    // null.
                    this.Write(fs, kk2, num, 2, (current.Target == null) ? "" : current.Target.Id);
                    this.Write(fs, kk2, num, 3, current.Label);
                    this.Write(fs, kk2, num, 4, current.Kind);
                    num++;
                }
            }
        }

        /// <summary>
        /// Cache form of section 25: frame id, layout structure and offsets. The structure is
        /// stored so LoadCacheFrames can tell whether the cached offsets still fit.
        /// </summary>
        private void WriteCacheFrames(FileStream fs)
        {
            int num = 0;
            const int kk = 25;
            foreach (Frame frame in this.project.FrameList)
            {
                if (frame.IsVirtual)
                {
                    continue;
                }
                this.Write(fs, kk, num, 1, frame.Id);
                this.Write(fs, kk, num, 8, frame.Layout.Serialize());
                this.Write(fs, kk, num, 9, frame.Layout.SaveOffsets());
                num++;
            }
        }

        /// <summary>
        /// Creates or reuses frames from section 25 and adds frame relations from section 26;
        /// relations whose parent frame is unknown are dropped, while an unknown target is kept as
        /// null.
        /// </summary>
        private void LoadFrames(SectionFile reader)
        {
            const int kk = 25;
            foreach (Record item in reader[kk].records)
            {
                string text = item.GetString(1);
                Frame frame = this.FindFrame(text);
                if (frame == null)
                {
                    // New frames are registered in frameMap under their Id.
                    frame = this.project.AddFrameUnique(text);
                    this.frameMap[frame.Id] = frame;
                }
                frame.Template = this.ReadTemplate(reader, item, 13);
                frame.OriginId = item.GetString(14);
                if (this.template != null)
                {
                    this.template.SetValue(frame.OriginId, frame);
                }
                frame.Title = item.GetString(2);
                string key = item.GetString(3);
                if (key != null)
                {
                    // A group name creates or finds its category, and only then is the index from
                    // column 4 applied.
                    Category scrollMemo = project.GetOrAddScript(key);
                    frame.Group = scrollMemo;
                    frame.Index = item.GetInt(4);
                }
                frame.SortOrder = item.GetInt(5);
                if (item.GetBool(10))
                {
                    project.HomeFrame = frame;
                }
                frame.NaviMessage = item.GetString(7);
                string layoutKey = item.GetString(8);
                string layoutValue = item.GetString(9);
                frame.Layout.Deserialize(layoutKey);
                frame.Layout.LoadOffsets(layoutValue);
                string layoutExtra = item.GetString(6);
                if (layoutExtra != null)
                {
                    frame.Layout.ApplyLeafCount(layoutExtra);
                }
                if (item.HasValue(11))
                {
                    frame.BackColor = ParseColor(item.GetString(11));
                }
                if (item.HasValue(12))
                {
                    // Cell size is stored as unscaled text and scaled on load.
                    frame.CellSize = this.project.Scale(Model.ParseSize(item.GetString(12)));
                }
                frame.isPinned = item.GetBool(15);
                if (item.HasValue(16))
                {
                    frame.ResourcePath = item.GetString(16);
                }
            }
            const int kk2 = 26;
            foreach (Record item2 in reader[kk2].records)
            {
                string text2 = item2.GetString(1);
                string text3 = item2.GetString(2);
                Frame frame2 = this.FindFrame(text2);
                if (frame2 != null)
                {
                    Frame frame3 = this.FindFrame(text3);
                    Frame.Relation relation = new Frame.Relation(frame2);
                    relation.Target = frame3;
                    relation.Label = item2.GetString(3);
                    relation.Kind = item2.GetInt(4);
                    frame2.Relations.Add(relation);
                }
            }
        }

        /// <summary>
        /// Applies cached offsets only to frames whose current layout serialises to the same text
        /// as the cached one; any other frame gets its sizes reset. Every frame recalculates its
        /// layout afterwards.
        /// </summary>
        private void LoadCacheFrames(SectionFile reader)
        {
            const int kk = 25;
            foreach (Record item in reader[kk].records)
            {
                string text = item.GetString(1);
                Frame frame = this.FindFrame(text);
                if (frame != null)
                {
                    string a = item.GetString(8);
                    if (frame.Layout.Serialize() == a)
                    {
                        string layoutValue = item.GetString(9);
                        frame.Layout.LoadOffsets(layoutValue);
                    }
                    else
                    {
                        frame.ResetSizes();
                    }
                }
            }
            foreach (Frame frame2 in this.project.FrameList)
            {
                frame2.RecalculateLayout();
            }
        }

        /// <summary>
        /// Writes section 30 for each command and section 31 for each action; actions refer to
        /// their command by index in userCommands in v4 or by id otherwise.
        /// </summary>
        private void WriteCommands(FileStream fs)
        {
            int num = 0;
            const int kk = 30;
            foreach (UserCommand userCommand in this.project.userCommands)
            {
                if (userCommand.Template != null)
                {
                    this.Write(fs, kk, num, 14, userCommand.Template);
                }
                this.WriteIfNotEmpty(fs, kk, num, 19, userCommand.OriginId);
                this.Write(fs, kk, num, 1, userCommand.Id);
                this.Write(fs, kk, num, 2, userCommand.Description);
                if (userCommand.TargetContext != null)
                {
                    this.Write(fs, kk, num, 3, userCommand.TargetContext);
                }
                if (userCommand.TargetSheet != null)
                {
                    this.Write(fs, kk, num, 4, userCommand.TargetSheet.Id);
                }
                this.Write(fs, kk, num, 13, userCommand.IsVisible);
                this.Write(fs, kk, num, 5, userCommand.ButtonText);
                this.Write(fs, kk, num, 7, this.project.Unscale(userCommand.ButtonWidth));
                this.Write(fs, kk, num, 6, userCommand.SortOrder);
                this.Write(fs, kk, num, 10, userCommand.ShowButton);
                this.Write(fs, kk, num, 8, userCommand.TriggerName);
                this.Write(fs, kk, num, 9, userCommand.PlaceTypeName);
                this.Write(fs, kk, num, 15, userCommand.PresetName);
                this.Write(fs, kk, num, 16, userCommand.IsEditable);
                this.Write(fs, kk, num, 17, userCommand.Remark);
                // The activation mode is written as its integer value; ReadCommandSettings also
                // accepts a boolean there.
                this.Write(fs, kk, num, 18, (int)userCommand.ActivationMode);
                this.Write(fs, kk, num, 20, userCommand.IsMarked);
                // Function-button details are written only for that preset type, with the function
                // type stored by name.
                if (userCommand.PresetType == UserCommand.PresetButtonType.FuncButton)
                {
                    this.WriteIfNotEmpty(fs, kk, num, 21, EnumNamesAttribute.GetNameOf<UserCommand.FuncButtonType>(userCommand.FuncType));
                    if (userCommand.FuncTarget != null)
                    {
                        this.WriteIfNotEmpty(fs, kk, num, 22, userCommand.FuncTarget.Id);
                    }
                }
                if (userCommand.BelongsContext != null)
                {
                    this.Write(fs, kk, num, 23, userCommand.BelongsContext);
                }
                num++;
            }
            num = 0;
            const int kk2 = 31;
            List<UserCommand> list = this.project.userCommands;
            {
                int count = list.Count;
                for (int i = 0; i < count; i++)
                {
                    UserCommand userCommand = list[i];
                    foreach (UserAction userAction in userCommand.ActionList)
                    {
                        this.Write(fs, kk2, num, 1, userCommand, i);
                        this.Write(fs, kk2, num, 2, userAction.Info.Name);
                        this.Write(fs, kk2, num, 3, userAction.Modifier);
                        this.Write(fs, kk2, num, 4, userAction.GetParameterString(0));
                        this.Write(fs, kk2, num, 5, userAction.GetParameterString(1));
                        this.Write(fs, kk2, num, 8, userAction.GetParameterString(2));
                        this.Write(fs, kk2, num, 6, userAction.Comment);
                        this.Write(fs, kk2, num, 9, userAction.Skip);
                        num++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads section 30 in two passes. The first creates or reuses a command for every record,
        /// keeps them in record order in list for v4 action references, and configures all but
        /// those with place type "Default". The second handles "Default" records as preset buttons
        /// of their target context. Actions from section 31 are attached last.
        /// </summary>
        private void LoadCommands(SectionFile reader)
        {
            List<UserCommand> list = new List<UserCommand>();
            Section section = reader[30];
            foreach (Record item in section.records)
            {
                string text = item.GetString(9);
                // "Default" commands are added to list but not to commandMap, and skip the first
                // pass's settings.
                bool flag = text == "Default";
                string text2 = item.GetString(1);
                UserCommand userCommand;
                if (!this.commandMap.TryGetValue(text2, out userCommand))
                {
                    userCommand = this.project.GetOrAddCommand(text2);
                    if (!flag)
                    {
                        this.commandMap[text2] = userCommand;
                    }
                }
                list.Add(userCommand);
                if (flag)
                {
                    continue;
                }
                userCommand.PlaceTypeName = text;
                Context targetContextInEdit = this.FindContext(item, 3);
                userCommand.TargetContext = targetContextInEdit;
                Context belongsContext = this.FindContext(item, 23);
                if (belongsContext != null)
                {
                    userCommand.BelongsContext = belongsContext;
                }
                string id = item.GetString(4);
                if (id != null)
                {
                    userCommand.TargetSheet = this.FindFrame(id);
                }
                this.ReadCommandSettings(item, userCommand);
                // Before 2.1.01, panel commands carried their own button position in columns 11
                // and 12 and get a placed button on the target context's layout.
                if (this.IsOlderThan("2.1.01") && userCommand.PlaceType == UserCommand.CommandButtonPlaceType.Panel)
                {
                    if (targetContextInEdit == null)
                    {
                        // Without a target context the record ends here, before its template and
                        // origin id are read.
                        continue;
                    }
                    ContextLayout layout = targetContextInEdit.StoreState;
                    int top = this.ReadScaled(item, 11);
                    int left = this.ReadScaled(item, 12);
                    ContextLayout.CommandButtonItem buttonItem = layout.AddCommandButton(userCommand, layout.FirstName, true);
                    buttonItem.Location = new Point(left, top);
                    buttonItem.IsPlaced = true;
                    layout.ShowCommandButton(userCommand);
                }
                userCommand.Template = this.ReadTemplate(reader, item, 14);
                userCommand.OriginId = item.GetString(19);
                if (this.template != null)
                {
                    this.template.SetValue(userCommand.OriginId, userCommand);
                }
            }

            foreach (Record item2 in section.records)
            {
                int count = item2.GetInt(14);
                string a = item2.GetString(9);
                if (a == "Default")
                {
                    Context targetContextInEdit = this.FindContext(item2, 3);
                    if (targetContextInEdit != null)
                    {
                        string text = item2.GetString(1);
                        if (!string.IsNullOrEmpty(text))
                        {
                            ContextLayout layout = targetContextInEdit.StoreState;
                            UserCommand userCommand = null;
                            // Before 2.1.01, a preset id ending in Register, Cancel, New or Delete
                            // is matched to the layout's preset command, whose button takes the
                            // stored position.
                            if (this.IsOlderThan("2.1.01") && layout != null)
                            {
                                if (text.EndsWith("Register"))
                                {
                                    userCommand = layout.FindPresetCommand(UserCommand.PresetButtonType.Register);
                                }
                                else if (text.EndsWith("Cancel"))
                                {
                                    userCommand = layout.FindPresetCommand(UserCommand.PresetButtonType.Cancel);
                                }
                                else if (text.EndsWith("New"))
                                {
                                    userCommand = layout.FindPresetCommand(UserCommand.PresetButtonType.New);
                                }
                                else if (text.EndsWith("Delete"))
                                {
                                    userCommand = layout.FindPresetCommand(UserCommand.PresetButtonType.Delete);
                                }
                                if (userCommand != null)
                                {
                                    ContextLayout.CommandButtonItem buttonItem = layout.FindButtonFor(userCommand, null);
                                    if (buttonItem != null)
                                    {
                                        buttonItem.Left = item2.GetInt(12);
                                        buttonItem.Top = item2.GetInt(11);
                                        buttonItem.IsPlaced = true;
                                    }
                                }
                            }
                            if (userCommand == null)
                            {
                                if (text == "Register" || text == "Cancel" || text == "New" || text == "Delete")
                                {
                                    userCommand = this.project.CreateUserCommand(text);
                                }
                                else if (this.commandMap.TryGetValue(text, out userCommand))
                                {
                                    if (!this.IsVersionBetween("4.0.112.1", "4.0.113.8"))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    userCommand = this.project.GetOrAddCommand(text);
                                    this.commandMap[text] = userCommand;
                                }
                            }
                            userCommand.PlaceTypeName = a;
                            userCommand.TargetContext = targetContextInEdit;
                            if (item2.HasValue(15))
                            {
                                userCommand.PresetName = item2.GetString(15);
                            }
                            else
                            {
                                // Without column 15 the preset name is the record's id.
                                userCommand.PresetName = text;
                            }
                            this.ReadCommandSettings(item2, userCommand);
                            this.presetCommands.Add(userCommand);
                        }
                    }
                }
            }
            // Button order is assigned after both passes and before actions are read.
            this.project.AssignButtonOrder();
            Section section2 = reader[31];
            foreach (Record item3 in section2.records)
            {
                UserCommand userCommand = this.FindCommand(item3, 1, list);
                if (userCommand == null)
                {
                    continue;
                }
                CtActionAttribute ctActionAttribute = UserAction.FindActionInfoByName(item3.GetString(2));
                // Redraw and Register actions are not recreated.
                if (ctActionAttribute.Type != UserAction.ActionTypes.Redraw && ctActionAttribute.Type != UserAction.ActionTypes.Register)
                {
                    UserAction userAction = UserAction.Create(userCommand, ctActionAttribute);
                    userCommand.ActionList.Add(userAction);
                    // Line numbers are 1-based positions in the command's action list.
                    userAction.LineNo = userCommand.ActionList.Count;
                    userAction.Modifier = item3.GetString(3);
                    userAction.SetParameters(new string[]
                    {
                        item3.GetString(4),
                        item3.GetString(5),
                        item3.GetString(8)
                    });
                    userAction.Comment = item3.GetString(6);
                    userAction.Skip = item3.GetBool(9);
                }
            }
        }

        /// <summary>
        /// Applies the display and behaviour columns shared by both passes of LoadCommands. Sort
        /// order keeps its current value when column 6 is missing.
        /// </summary>
        private void ReadCommandSettings(Record i, UserCommand cmd)
        {
            cmd.ButtonText = i.GetString(5);
            cmd.ButtonWidth = this.ReadScaled(i, 7);
            if (i.HasValue(6))
            {
                cmd.SortOrder = i.GetInt(6);
            }
            cmd.ShowButton = i.GetBool(10);
            cmd.TriggerName = i.GetString(8);
            cmd.Description = i.GetString(2);
            cmd.Remark = i.GetString(17);
            cmd.IsVisible = i.GetBool(13);
            cmd.IsEditable = i.GetBool(16);
            cmd.IsMarked = i.GetBool(20);
            if (i.HasValue(18))
            {
                object value = i.GetRaw(18);
                // A boolean here means Selection when true and None when false; an integer is cast
                // straight to the enum.
                if (value is bool)
                {
                    cmd.ActivationMode = ((bool)value) ? UserCommand.ActivationType.Selection : UserCommand.ActivationType.None;
                }
                else if (value is int)
                {
                    cmd.ActivationMode = (UserCommand.ActivationType)value;
                }
            }

            // Column 21 marks a function button; its type name and the target id in column 22 go
            // to SetFuncButton.
            if (i.HasValue(21))
            {
                cmd.PresetType = UserCommand.PresetButtonType.FuncButton;
                cmd.SetFuncButton(i.GetString(21), i.GetString(22));
            }
        }

        /// <summary>
        /// Reads a template number; 0 or a missing column means no template, which is why template
        /// numbering starts at 1.
        /// </summary>
        private AppTemplate ReadTemplate(SectionFile reader, Record i, int col)
        {
            int num = i.GetInt(col);
            if (num == 0)
            {
                return null;
            }
            return this.project.FindTemplate(num);
        }

        /// <summary>
        /// Rebuilds form layout items from section 35 for non-Connect contexts, then adjusts
        /// command triggers for older data and splits preset commands that carry actions.
        /// </summary>
        private void LoadLayoutItems(SectionFile reader)
        {
            Dictionary<string, ContextLayout.LayoutItem> dictionary = new Dictionary<string, ContextLayout.LayoutItem>();
            const int kk = 35;
            foreach (Record item in reader[kk].records)
            {
                Context context = this.FindContext(item, 1);
                if (context == null)
                {
                    continue;
                }
                if (context.ContextType == Context.UseType.Connect)
                {
                    continue;
                }
                string text = item.GetString(3);
                ContextLayout.LayoutItem.ItemKind kind = ContextLayout.LayoutItem.ParseItemKind(text);
                Context.Property property = null;
                UserCommand userCommand = null;
                // An item's target can come from three places: column 4 in older data (a property
                // for controls and labels, a command for buttons), column 16 for a bound property,
                // or column 17 for a command key.
                if (item.HasValue(4))
                {
                    string id = item.GetString(4);
                    if (text == "Control" || kind == ContextLayout.LayoutItem.ItemKind.Label)
                    {
                        property = context.GetProperty(id);
                    }
                    else if (kind == ContextLayout.LayoutItem.ItemKind.Button)
                    {
                        userCommand = context.FindUserCommandById(id);
                        if (userCommand == null)
                        {
                            userCommand = this.FindCommand(id);
                        }
                    }
                }
                else if (item.HasValue(16))
                {
                    property = this.ReadProperty(context, item, 16);
                }
                else if (item.HasValue(17))
                {
                    string commandKey = item.GetString(17);
                    // A preset key gives the context's preset command, created if needed; any
                    // other key is a command id looked up on the context, then in commandMap. An
                    // unresolved command drops the record.
                    UserCommand.PresetButtonType presetButtonType = UserCommand.StringToPresetButton(commandKey);
                    if (presetButtonType == UserCommand.PresetButtonType.None)
                    {
                        userCommand = context.FindUserCommandById(commandKey);
                        if (userCommand == null)
                        {
                            userCommand = this.FindCommand(commandKey);
                        }
                    }
                    else
                    {
                        userCommand = context.StoreState.GetOrCreatePreset(presetButtonType);
                    }
                    if (userCommand == null)
                    {
                        continue;
                    }
                }
                ContextLayout.LayoutItem layoutItem = null;
                bool flag = false;
                ContextLayout.PropertyItem propertyItem = null;
                if (property != null)
                {
                    // Enum value items keep their order from column 20; label items are property
                    // items flagged as hidden values.
                    if (kind == ContextLayout.LayoutItem.ItemKind.EnumValue)
                    {
                        propertyItem = new ContextLayout.EnumValueItem(context, property);
                        propertyItem.Order = item.GetInt(20);
                    }
                    else
                    {
                        propertyItem = new ContextLayout.PropertyItem(context, property);
                    }
                    propertyItem.isHiddenValue = (kind == ContextLayout.LayoutItem.ItemKind.Label);
                    propertyItem.HintText = item.GetString(24);
                    layoutItem = propertyItem;
                }
                else if (userCommand != null)
                {
                    // Panel commands always get a new button item. Preset commands share one item
                    // per command, context and context key: a repeated record reuses the first
                    // item only when its column 14 is true and is skipped otherwise. Any other
                    // place type is skipped.
                    if (userCommand.PlaceType == UserCommand.CommandButtonPlaceType.Panel)
                    {
                        layoutItem = new ContextLayout.CommandButtonItem(context, userCommand);
                    }
                    else
                    {
                        if (userCommand.PlaceType != UserCommand.CommandButtonPlaceType.Preset)
                        {
                            continue;
                        }
                        string id2 = item.GetString(2);
                        string key = userCommand.Id + "@" + context.Id + "." + id2;
                        ContextLayout.LayoutItem cmd;
                        if (dictionary.TryGetValue(key, out cmd))
                        {
                            if (!item.GetBool(14))
                            {
                                continue;
                            }
                            layoutItem = cmd;
                            flag = true;
                        }
                        else
                        {
                            layoutItem = new ContextLayout.CommandButtonItem(context, userCommand);
                            dictionary[key] = layoutItem;
                        }
                    }
                }
                else
                {
                    layoutItem = new ContextLayout.GraphicItem(context, kind);
                }
                layoutItem.Sequence = item.GetInt(26);
                // A reused item is already in the layout and must not be added twice.
                if (!flag)
                {
                    context.StoreState.AddItem(layoutItem);
                }
                layoutItem.ContextKey = item.GetString(2);
                if (string.IsNullOrEmpty(layoutItem.ContextKey))
                {
                    layoutItem.ContextKey = null;
                }

                this.ReadLayoutItem(item, layoutItem);
                // Alignment from column 19 applies to every item except visible property items.
                if (propertyItem == null || propertyItem.isHiddenValue)
                {
                    layoutItem.Alignment = ContextLayout.ParseAlignment(item.GetString(19));
                }

                layoutItem.IsPlaced = true;
                layoutItem.IsHidden = item.GetBool(22);
                if (item.HasValue(23))
                {
                    System.Windows.Forms.AnchorStyles anchor = ContextLayout.ParseAnchor(item.GetString(23));
                    if (!this.IsOlderThan("4.0.40.9") || anchor != System.Windows.Forms.AnchorStyles.None)
                    {
                        layoutItem.Anchor = anchor;
                    }
                }
                layoutItem.Depth = item.GetInt(25);
                if (userCommand != null)
                {
                    layoutItem.ResourceName = item.GetString(27);
                }
            }
            // Before 3.2.0, non-system commands triggered by a button that has no button on their
            // target layout lose the button trigger.
            if (this.IsOlderThan("3.2.0"))
            {
                foreach (UserCommand userCommand in this.project.userCommands)
                {
                    if (userCommand.IsSystemCommand)
                    {
                        continue;
                    }
                    Context context = userCommand.TargetContext;
                    if (context != null && context.StoreState != null && userCommand.Trigger == UserCommand.TriggerType.Button
                        && context.StoreState.FindButtonFor(userCommand, null) == null)
                    {
                        userCommand.Trigger = UserCommand.TriggerType.None;
                    }
                }
            }
            // Preset commands carrying actions are split: ImportCommand makes a copy that takes
            // over the actions with no trigger and no preset type, and the preset itself is left
            // with none.
            foreach (UserCommand userCommand2 in this.presetCommands)
            {
                userCommand2.UpdatePresetId();
                if (userCommand2.ActionList.Count > 0)
                {
                    CopyOptions options = new CopyOptions();
                    UserCommand userCommand3 = this.project.ImportCommand(userCommand2, options);
                    userCommand3.CopyActions(userCommand2);
                    userCommand3.Trigger = UserCommand.TriggerType.None;
                    userCommand3.PresetType = UserCommand.PresetButtonType.None;
                    userCommand2.ActionList.Clear();
                }
            }
        }

        /// <summary>
        /// Applies the appearance and position columns shared by every layout item; positions and
        /// sizes go through ReadScaled.
        /// </summary>
        private void ReadLayoutItem(Record i, ContextLayout.LayoutItem item)
        {
            item.ForeColor = ParseColor(i.GetString(5));
            item.BackColor = ParseColor(i.GetString(6));
            item.BorderWidth = i.GetInt(8);
            item.FontSize = i.GetInt(7);
            item.FontName = i.GetString(21);
            item.Caption = i.GetString(9);
            item.Top = this.ReadScaled(i, 10);
            item.Left = this.ReadScaled(i, 11);
            item.Height = this.ReadScaled(i, 12);
            item.Width = this.ReadScaled(i, 13);
            item.IsActive = i.GetBool(14);
            item.SortKey = i.GetInt(15);
        }

        /// <summary>
        /// Writes user groups to section 32 and their permissions to section 33. Sheet and
        /// navigation permissions store an allow flag; property permissions read and write flags;
        /// connection permissions also create, delete, execute and an optional data source id.
        /// </summary>
        private void WriteUserGroups(FileStream fs)
        {
            int num = 0;
            const int kk = 32;
            foreach (UserGroup userGroup in this.project.userGroups)
            {
                this.Write(fs, kk, num, 1, userGroup.Id);
                this.Write(fs, kk, num, 2, userGroup.Name);
                this.Write(fs, kk, num, 3, userGroup.IsEnabled);
                this.Write(fs, kk, num, 4, (userGroup.InitialSheet != null) ? userGroup.InitialSheet.Id : null);
                num++;
            }
            num = 0;
            const int kk2 = 33;
            foreach (UserGroup userGroup2 in this.project.userGroups)
            {
                foreach (UserGroup.Permission permission in userGroup2.Permissions)
                {
                    this.Write(fs, kk2, num, 1, userGroup2.Id);
                    this.Write(fs, kk2, num, 2, permission.TypeName);
                    this.Write(fs, kk2, num, 3, permission.Key);
                    UserGroup.CategoryType category = permission.CategoryType2;
                    switch (category)
                    {
                        case UserGroup.CategoryType.Sheet:
                        case UserGroup.CategoryType.Navigation:
                            this.Write(fs, kk2, num, 4, permission.IsAllowed);
                            break;
                        case UserGroup.CategoryType.Connection:
                            {
                                UserGroup.ConnectionPermission cp = permission as UserGroup.ConnectionPermission;
                                this.Write(fs, kk2, num, 5, permission.IsReadAllowed);
                                this.Write(fs, kk2, num, 6, permission.IsWriteAllowed);
                                this.Write(fs, kk2, num, 7, cp.canCreate);
                                this.Write(fs, kk2, num, 8, cp.canDelete);
                                this.Write(fs, kk2, num, 9, cp.canExecute);
                                if (cp.dataSource != null)
                                {
                                    this.Write(fs, kk2, num, 10, cp.dataSource.Id);
                                }
                                break;
                            }
                        case UserGroup.CategoryType.Property:
                            this.Write(fs, kk2, num, 5, permission.IsReadAllowed);
                            this.Write(fs, kk2, num, 6, permission.IsWriteAllowed);
                            break;
                    }
                    num++;
                }
            }
        }

        /// <summary>
        /// Creates or updates user groups from section 32, then rebuilds permissions from section
        /// 33. Permissions whose group, key or target cannot be resolved are skipped.
        /// </summary>
        private void LoadUserGroups(SectionFile reader)
        {
            const int kk = 32;
            foreach (Record item in reader[kk].records)
            {
                string key = item.GetString(1);
                UserGroup userGroup = this.project.GetOrAddUserGroup(key);
                userGroup.Name = item.GetString(2);
                userGroup.IsEnabled = item.GetBool(3);
                userGroup.InitialSheet = this.FindFrame(item.GetString(4));
            }
            const int kk2 = 33;
            foreach (Record i in reader[kk2].records)
            {
                string id = i.GetString(1);
                UserGroup userGroup2 = this.project.FindUserGroup(id);
                if (userGroup2 == null)
                {
                    continue;
                }
                UserGroup.CategoryType category = UserGroup.ParseCategory(i.GetString(2));
                string value = i.GetString(3);
                // Permissions without a key are skipped.
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }

                UserGroup.Permission permissionToAdd;
                switch (category)
                {
                    case UserGroup.CategoryType.Sheet:
                        Frame frame2 = this.FindFrame(value);
                        if (frame2 == null)
                        {
                            continue;
                        }
                        permissionToAdd = new UserGroup.SheetPermission(frame2);
                        userGroup2.Permissions.Add(permissionToAdd);
                        break;
                    case UserGroup.CategoryType.Navigation:
                        Navigation navigation = this.project.FindNavigation(value);
                        if (navigation == null)
                        {
                            continue;
                        }
                        permissionToAdd = new UserGroup.NavigationPermission(navigation);
                        userGroup2.Permissions.Add(permissionToAdd);
                        break;
                    case UserGroup.CategoryType.Connection:
                        Context context = this.FindContext(value);
                        if (context == null)
                        {
                            continue;
                        }
                        // Connection and property permissions come from GetOrCreate calls and are
                        // not added to Permissions here as sheet and navigation permissions are; a
                        // property permission hangs off its context's connection permission.
                        permissionToAdd = userGroup2.GetOrCreateConnectionPermission(context.Connection);
                        break;
                    case UserGroup.CategoryType.Property:
                        Context.Property property = this.project.GetProperty(value);
                        if (property == null)
                        {
                            continue;
                        }
                        permissionToAdd = userGroup2.GetOrCreateConnectionPermission(property.Context.Connection).GetOrCreatePropertyPermission(property);
                        break;
                    default:
                        continue;
                }
                // Sheet and navigation permissions take only the allow flag; the other two take
                // read and write flags, and connection permissions also create, delete, execute
                // and data source.
                if (category == UserGroup.CategoryType.Navigation || category == UserGroup.CategoryType.Sheet)
                {
                    permissionToAdd.IsAllowed = i.GetBool(4);
                    continue;
                }
                if (category != UserGroup.CategoryType.Connection && category != UserGroup.CategoryType.Property)
                {
                    continue;
                }

                permissionToAdd.IsReadAllowed = i.GetBool(5);
                permissionToAdd.IsWriteAllowed = i.GetBool(6);
                if (category == UserGroup.CategoryType.Connection)
                {
                    (permissionToAdd as UserGroup.ConnectionPermission).canCreate = i.GetBool(7);
                    (permissionToAdd as UserGroup.ConnectionPermission).canDelete = i.GetBool(8);
                    (permissionToAdd as UserGroup.ConnectionPermission).canExecute = i.GetBool(9);
                    (permissionToAdd as UserGroup.ConnectionPermission).dataSource = this.project.GetDataSource(i.GetString(10));
                }
            }
        }

        /// <summary>
        /// Writes categories with their frame titles to section 27, navigations to section 23 and
        /// navigation items to section 24.
        /// </summary>
        private void WriteNavigations(FileStream fs)
        {
            int num = 0;
            const int kk = 27;
            // One record per frame in each category; LoadNavigations only recreates categories
            // from column 1, while frame membership comes from each frame's own group column.
            foreach (Category scrollMemo in this.project.scripts)
            {
                foreach (Frame frame in scrollMemo.Frames)
                {
                    this.Write(fs, kk, num, 1, scrollMemo.Name);
                    this.Write(fs, kk, num, 2, frame.Title);
                    num++;
                }
            }
            num = 0;
            const int kk2 = 23;
            foreach (Navigation navigation in this.project.navigations)
            {
                this.Write(fs, kk2, num, 1, navigation.Id);
                this.Write(fs, kk2, num, 2, navigation.Name);
                this.Write(fs, kk2, num, 3, this.project.Unscale(navigation.Width));
                this.Write(fs, kk2, num, 5, navigation.Style);
                this.Write(fs, kk2, num, 4, navigation.ColorNo);
                this.Write(fs, kk2, num, 6, this.project.Unscale(navigation.MenuWidth));
                num++;
            }
            num = 0;
            const int kk3 = 24;
            foreach (Navigation navigation2 in this.project.navigations)
            {
                foreach (Navigation.Item item in navigation2.ItemList)
                {
                    // Items without a frame are not saved.
                    if (item.Frame == null)
                    {
                        continue;
                    }
                    this.Write(fs, kk3, num, 1, navigation2.Id);
                    this.Write(fs, kk3, num, 3, item.Name);
                    this.Write(fs, kk3, num, 2, item.Frame.Id);
                    this.Write(fs, kk3, num, 4, item.Description);
                    this.WriteIfNotEmpty(fs, kk3, num, 5, item.Icon);
                    num++;
                }
            }
        }

        /// <summary>
        /// Recreates categories, navigations and their items; items whose navigation or frame
        /// cannot be found are dropped.
        /// </summary>
        private void LoadNavigations(SectionFile reader)
        {
            const int kk = 27;
            foreach (Record item in reader[kk].records)
            {
                string id = item.GetString(1);
                project.GetOrAddScript(id);
            }
            const int kk2 = 23;
            foreach (Record item2 in reader[kk2].records)
            {
                // Navigations are always created and added, never looked up, so reading the same
                // section twice would duplicate them.
                Navigation navigation = new Navigation(this.project);
                this.project.navigations.Add(navigation);
                navigation.Id = item2.GetString(1);
                navigation.Name = item2.GetString(2);
                navigation.Width = this.ReadScaled(item2, 3);
                navigation.Style = item2.GetBool(5);
                navigation.ColorNo = item2.GetInt(4);
                navigation.MenuWidth = this.ReadScaled(item2, 6);
            }
            const int kk3 = 24;
            foreach (Record item3 in reader[kk3].records)
            {
                string id2 = item3.GetString(1);
                Navigation navigation2 = this.project.FindNavigation(id2);
                if (navigation2 == null)
                {
                    continue;
                }
                string id3 = item3.GetString(2);
                Frame frame = this.FindFrame(id3);
                if (frame == null)
                {
                    continue;
                }
                string name = item3.GetString(3);

                Navigation.Item item4 = new Navigation.Item(frame, name);
                item4.Description = item3.GetString(4);
                item4.Icon = item3.GetString(5);
                navigation2.ItemList.Add(item4);
            }
        }

        /// <summary>
        /// Writes section 36, one record per attached resource with its file name and bytes.
        /// </summary>
        private void WriteResources(FileStream fs)
        {
            int num = 0;
            const int kk = 36;
            foreach (AttachedResource tools in this.project.attachedResources.Values)
            {
                this.Write(fs, kk, num, 1, tools.FileName);
                this.Write(fs, kk, num, 2, tools.Body);
                num++;
            }
        }

        /// <summary>
        /// Looks in contexts registered during this load first, then in the project; null or empty
        /// ids give null.
        /// </summary>
        private Context FindContext(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            Context context;
            if (!this.contextMap.TryGetValue(id, out context))
            {
                return this.project.GetContext(id);
            }
            return context;
        }

        /// <summary>
        /// Resolves a context reference in column col. In v4 the value is either an id or a list
        /// index, where -1 or an index past the end gives null; in the legacy layout it is always
        /// an id.
        /// </summary>
        private Context FindContext(Record i, int col)
        {
            if (this.v4Mode)
            {
                object value = i.GetRaw(col);
                if (value is string)
                {
                    return this.FindContext((string)value);
                }
                if (value is int)
                {
                    int num = (int)value;
                    if (num == -1)
                    {
                        return null;
                    }
                    if (num < this.project.ContextClassList.Count)
                    {
                        return this.project.ContextClassList[num];
                    }
                }
            }
            else
            {
                return this.FindContext(i.GetString(col));
            }
            return null;
        }

        /// <summary>
        /// Looks in entities registered during this load first, then in the project; null or empty
        /// ids give null.
        /// </summary>
        private Entity FindEntity(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            Entity result;
            if (!this.entityMap.TryGetValue(id, out result))
            {
                return this.project.GetEntity(id);
            }
            return result;
        }

        /// <summary>
        /// Same as the context resolver for entities, with an index into EntityList.
        /// </summary>
        private Entity FindEntity(Record i, int col)
        {
            if (this.v4Mode)
            {
                object value = i.GetRaw(col);
                if (value is string)
                {
                    return this.FindEntity((string)value);
                }
                if (value is int)
                {
                    int num = (int)value;
                    if (num < this.project.EntityList.Count)
                    {
                        return this.project.EntityList[num];
                    }
                }
            }
            else
            {
                return this.FindEntity(i.GetString(col));
            }
            return null;
        }

        /// <summary>
        /// Looks only in commandMap, so commands are found only once LoadCommands has registered
        /// them.
        /// </summary>
        private UserCommand FindCommand(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            UserCommand command;
            this.commandMap.TryGetValue(id, out command);
            return command;
        }

        /// <summary>
        /// Same as the other resolvers, with an index into the caller's record-ordered command
        /// list.
        /// </summary>
        private UserCommand FindCommand(Record i, int col, List<UserCommand> list)
        {
            if (this.v4Mode)
            {
                object value = i.GetRaw(col);
                if (value is string)
                {
                    return this.FindCommand((string)value);
                }
                if (value is int)
                {
                    int num = (int)value;
                    if (num < list.Count)
                    {
                        return list[num];
                    }
                }
            }
            else
            {
                return this.FindCommand(i.GetString(col));
            }
            return null;
        }

        /// <summary>
        /// Looks in frames registered during this load first, then in the project; null or empty
        /// ids give null.
        /// </summary>
        private Frame FindFrame(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            Frame frame;
            if (!this.frameMap.TryGetValue(id, out frame))
            {
                return this.project.GetFrame(id);
            }
            return frame;
        }

        /// <summary>
        /// Looks only in enumerations registered during this load.
        /// </summary>
        private Enumeration FindEnumeration(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            Enumeration result;
            this.enumerationMap.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Parsed form of the stream: 36 sections addressed 1 to 36, each a list of records indexed
        /// by record number. IsV4Mode records whether any variable-length record was seen.
        /// </summary>
        internal class SectionFile
        {
            internal string FilePath;

            private Section[] sections;

            private bool v4Mode = false;

            internal SectionFile(int count)
            {
                this.sections = new Section[count];
                for (int i = 0; i < count; i++)
                {
                    this.sections[i] = new Section();
                }
            }

            /// <summary>
            /// Sections are numbered from 1, so reader[34] is sections[33]; 0 or a number above the
            /// count throws.
            /// </summary>
            internal Section this[int n]
            {
                get
                {
                    return this.sections[n - 1];
                }
            }

            /// <summary>
            /// Parses the whole file into memory and remembers its path, which LoadTemplates uses
            /// to resolve template locations.
            /// </summary>
            internal static SectionFile Load(string fileName)
            {
                SectionFile result = SectionFile.ParseStream(new FileStream(fileName, FileMode.Open, FileAccess.Read));
                result.FilePath = fileName;
                return result;
            }

            /// <summary>
            /// Reads records until the stream is exhausted. Each record starts with a 2-byte length
            /// (or an escaped longer one), then section and column, record index and field type;
            /// then either |length| variable bytes or 8 fixed data bytes. Values are stored in the
            /// addressed record column, and the stream is closed on success and before each
            /// exception.
            /// </summary>
            internal static SectionFile ParseStream(Stream fs)
            {
                SectionFile result = new SectionFile(36);
                long length = fs.Length;
                byte[] header = new byte[8];
                byte[] data = new byte[8];
                int count;
                int remaining = (int)length;
                StringBuilder stringBuilder = new StringBuilder();
                int[] decimalBits = new int[4];
                int charsRead = 0;
                int charsTotal = 0;
                int decimalIndex = 0;
                byte[] inflateBuffer = new byte[256];
                bool isExtended = false;
                while (remaining > 0)
                {
                    count = fs.Read(header, 0, 2);
                    remaining -= count;
                    int size = 0;
                    short shortSize = BitConverter.ToInt16(header, 0);
                    // -32768 escapes a longer length: 2 bytes of type code, then the length as a
                    // 4-byte int, or as a long when the type code is 3.
                    if (shortSize == -32768)
                    {
                        count = fs.Read(header, 0, 6);
                        remaining -= count;
                        if (BitConverter.ToInt16(header, 0) == 3)
                        {
                            size = (int)BitConverter.ToInt64(header, 2);
                        }
                        else
                        {
                            size = BitConverter.ToInt32(header, 2);
                        }
                    }
                    else
                    {
                        size = shortSize;
                    }
                    count = fs.Read(header, 0, 6);
                    remaining -= count;
                    // Splits the combined code back into section and column, e.g. 4517 gives
                    // section 17 and column 45.
                    ushort code = BitConverter.ToUInt16(header, 0);
                    int kk = code % 100;
                    int ku = code / 100;
                    ushort nn = BitConverter.ToUInt16(header, 2);
                    ushort fieldType = BitConverter.ToUInt16(header, 4);
                    // A section number outside 1 to 36 means the stream is not in this format; an
                    // exception is thrown.
                    if (kk < 1 || kk > result.sections.Length)
                    {
                        fs.Dispose();
                        throw new Exception("ctpファイル形式でないか、破損しています。");
                    }
                    int dataLength;
                    // A negative length, or any escaped one, announces a variable payload of
                    // |size| bytes; otherwise 8 fixed data bytes follow.
                    if (size < 0 || shortSize == -32768)
                    {
                        dataLength = Math.Abs(size);
                        if (dataLength > remaining)
                        {
                            fs.Dispose();
                            throw new Exception("ctpファイル形式でないか、破損しています。");
                        }
                        // The buffer only grows and is reused, so it may be longer than the
                        // current payload.
                        if (data.Length < dataLength)
                        {
                            data = new byte[dataLength];
                        }
                        count = fs.Read(data, 0, Math.Min(dataLength, remaining));
                        remaining -= count;
                        // One variable-length record is enough to mark the whole stream as v4.
                        isExtended = true;
                    }
                    else
                    {
                        // Fixed records need exactly 8 bytes, so a larger buffer from a previous
                        // record is replaced.
                        if (data.Length != 8)
                        {
                            data = new byte[8];
                        }
                        count = fs.Read(data, 0, 8);
                        remaining -= count;
                    }
                    switch ((FieldType2)((short)fieldType))
                    {
                        case FieldType2.Bool:
                            {
                                bool v = BitConverter.ToBoolean(data, 0);
                                result.SetRecordValue(kk, ku, nn, v);
                                break;
                            }
                        case FieldType2.Int:
                            {
                                int v2 = BitConverter.ToInt32(data, 0);
                                result.SetRecordValue(kk, ku, nn, v2);
                                break;
                            }
                        case FieldType2.Long:
                            {
                                long v3 = BitConverter.ToInt64(data, 0);
                                result.SetRecordValue(kk, ku, nn, v3);
                                break;
                            }
                        case FieldType2.Double:
                            {
                                double v4 = BitConverter.ToDouble(data, 0);
                                result.SetRecordValue(kk, ku, nn, v4);
                                break;
                            }
                        case FieldType2.Float:
                            {
                                float v5 = BitConverter.ToSingle(data, 0);
                                result.SetRecordValue(kk, ku, nn, v5);
                                break;
                            }
                        case FieldType2.Decimal:
                            {
                                // A v4 record holds all four 32-bit parts of the decimal at once.
                                // Legacy data spreads them over records: a positive length starts
                                // a new value and each record supplies one part from its first 4
                                // bytes; the value is stored once four parts have arrived.
                                if (size < 0)
                                {
                                    decimalIndex = 0;
                                    while (decimalIndex < 4)
                                    {
                                        decimalBits[decimalIndex] = BitConverter.ToInt32(data, decimalIndex * 4);
                                        decimalIndex++;
                                    }
                                }
                                else
                                {
                                    if (size > 0)
                                    {
                                        decimalIndex = 0;
                                    }
                                    if (decimalIndex < 4)
                                    {
                                        decimalBits[decimalIndex] = BitConverter.ToInt32(data, 0);
                                        decimalIndex++;
                                    }
                                }
                                if (decimalIndex == 4)
                                {
                                    decimal v6 = new decimal(decimalBits);
                                    result.SetRecordValue(kk, ku, nn, v6);
                                }
                                break;
                            }
                        case FieldType2.String:
                            {
                                // A negative length holds the whole UTF-16 text of |size| bytes.
                                if (size < 0)
                                {
                                    string v7 = Encoding.Unicode.GetString(data, 0, -size);
                                    result.SetRecordValue(kk, ku, nn, v7);
                                }
                                else
                                {
                                    // A positive length starts a new legacy string of that many
                                    // characters; each record appends up to 4 characters from its
                                    // 8 data bytes. With 10 characters the three records add 4, 4
                                    // and 2, and the value is stored after the third.
                                    if (size > 0)
                                    {
                                        charsTotal = size;
                                        charsRead = 0;
                                        stringBuilder.Clear();
                                    }
                                    if (charsRead < charsTotal)
                                    {
                                        int chunk = charsTotal - charsRead;
                                        chunk = Math.Min(chunk, 4);
                                        byte[] chunkBytes = new byte[chunk * 2];
                                        for (int b = 0; b < chunk * 2; b++)
                                        {
                                            chunkBytes[b] = data[b];
                                        }
                                        string value = Encoding.Unicode.GetString(chunkBytes);
                                        stringBuilder.Append(value);
                                        charsRead += chunk;
                                    }
                                    // A zero-length record that arrives when no string is in
                                    // progress also reaches this point and stores an empty string.
                                    if (charsRead == charsTotal)
                                    {
                                        result.SetRecordValue(kk, ku, nn, stringBuilder.ToString());
                                        stringBuilder.Clear();
                                    }
                                }
                                break;
                            }
                        // The payload is deflated UTF-16 text; it is inflated in 256-byte steps
                        // into a memory stream before decoding.
                        case FieldType2.CompressedString:
                            {
                                MemoryStream memoryStream = new MemoryStream();
                                using (MemoryStream memoryStream2 = new MemoryStream(data, 0, -size))
                                {
                                    using (DeflateStream deflateStream = new DeflateStream(memoryStream2, CompressionMode.Decompress))
                                    {
                                        int read;
                                        do
                                        {
                                            read = deflateStream.Read(inflateBuffer, 0, inflateBuffer.Length);
                                            if (read == 0)
                                            {
                                                break;
                                            }
                                            memoryStream.Write(inflateBuffer, 0, read);
                                        }
                                        while (read > 0);
                                    }
                                }
                                string v8 = Encoding.Unicode.GetString(memoryStream.ToArray(), 0, (int)memoryStream.Length);
                                result.SetRecordValue(kk, ku, nn, v8);
                                break;
                            }
                        case FieldType2.DateTime:
                            {
                                long fileTime = BitConverter.ToInt64(data, 0);
                                // File time 0 or less stands for DateTime.MinValue, matching the
                                // writer.
                                DateTime v9 = (fileTime > 0L) ? DateTime.FromFileTime(fileTime) : DateTime.MinValue;
                                result.SetRecordValue(kk, ku, nn, v9);
                                break;
                            }
                        case FieldType2.TimeSpan:
                            {
                                TimeSpan v10 = TimeSpan.FromMilliseconds(BitConverter.ToDouble(data, 0));
                                result.SetRecordValue(kk, ku, nn, v10);
                                break;
                            }
                        case FieldType2.Bytes:
                            {
                                // Byte payloads must fit the buffer that was read; a zero length
                                // gives an empty array.
                                if (size < 0 || size > data.Length)
                                {
                                    fs.Dispose();
                                    throw new Exception("ctpファイル形式でないか、破損しています。");
                                }
                                byte[] bytes = new byte[size];
                                Array.Copy(data, bytes, size);
                                result.SetRecordValue(kk, ku, nn, bytes);
                                break;
                            }
                        case FieldType2.StringArray:
                            {
                                // Only v4 string arrays carry data; a zero-length record stores
                                // nothing, so the column stays absent.
                                if (size < 0)
                                {
                                    int startIndex = 0;
                                    int itemCount = BitConverter.ToInt32(data, 0);
                                    // Rejects negative counts and counts that could not fit their
                                    // 4-byte length prefixes in the buffer.
                                    if (itemCount < 0 || itemCount > (data.Length - 4) / 4)
                                    {
                                        fs.Dispose();
                                        throw new Exception("ctpファイル形式でないか、破損しています。");
                                    }
                                    startIndex += 4;
                                    string[] strings = new string[itemCount];
                                    for (int s = 0; s < itemCount; s++)
                                    {
                                        int itemLength = BitConverter.ToInt32(data, startIndex);
                                        startIndex += 4;
                                        strings[s] = Encoding.Unicode.GetString(data, startIndex, itemLength);
                                        startIndex += itemLength;
                                    }
                                    result.SetRecordValue(kk, ku, nn, strings);
                                }
                                break;
                            }
                        // An unknown field type means the stream is not in this format; an
                        // exception is thrown.
                        default:
                            fs.Dispose();
                            throw new Exception("ctpファイル形式でないか、破損しています。");
                    }
                }
                fs.Dispose();
                // Set after the whole stream is read, from whether any record used the
                // variable-length form.
                result.IsV4Mode = isExtended;
                return result;
            }

            /// <summary>
            /// Stores a value in column gp of record idx in section seq, creating records up to idx
            /// as needed; a later value for the same column replaces the earlier one.
            /// </summary>
            internal void SetRecordValue(int seq, int gp, int idx, object recordData)
            {
                this[seq].GetRecord(idx).SetValue(gp, recordData);
            }

            public bool IsV4Mode
            {
                get
                {
                    return this.v4Mode;
                }
                set
                {
                    this.v4Mode = value;
                }
            }
        }

        internal class Section
        {
            internal List<Record> records = new List<Record>();

            /// <summary>
            /// Grows the list so index n exists: asking for record 3 in an empty section adds four
            /// records, so gaps in record numbers become empty records that every getter reads as
            /// defaults.
            /// </summary>
            internal Record GetRecord(int n)
            {
                if (n + 1 > this.records.Count)
                {
                    int num = n + 1 - this.records.Count;
                    for (int i = 0; i < num; i++)
                    {
                        this.records.Add(new Record());
                    }
                }
                return this.records[n];
            }
        }

        /// <summary>
        /// Column values keyed by column number, holding the parsed objects; typed getters convert
        /// them through the Model casts and return a default when the column is missing.
        /// </summary>
        internal class Record
        {
            private Dictionary<int, object> values = new Dictionary<int, object>();

            public void SetValue(int n, object recordData)
            {
                this.values[n] = recordData;
            }

            /// <summary>
            /// Returns the stored object unconverted, which the reference resolvers use to tell an
            /// id string from a v4 list index.
            /// </summary>
            public object GetRaw(int n)
            {
                object result;
                if (!this.values.TryGetValue(n, out result))
                {
                    return null;
                }
                return result;
            }

            /// <summary>
            /// A missing column reads as false, so flags written only when true round-trip
            /// correctly.
            /// </summary>
            public bool GetBool(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return false;
                }
                return Model.CastBoolean(value);
            }

            /// <summary>
            /// Lets callers choose the value for a missing column, e.g. IsAutoSize defaults to
            /// true.
            /// </summary>
            public bool GetBool(int n, bool def)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return def;
                }
                return Model.CastBoolean(value);
            }

            /// <summary>
            /// A missing column reads as 0, which ReadTemplate treats as no template.
            /// </summary>
            public int GetInt(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return 0;
                }
                return Model.CastInt(value);
            }

            /// <summary>
            /// Lets callers choose the value for a missing column, e.g. text colour defaults to -1.
            /// </summary>
            public int GetInt(int n, int def)
            {
                object obj;
                if (!this.values.TryGetValue(n, out obj))
                {
                    return def;
                }
                return Model.CastInt(obj);
            }

            public long GetLong(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return 0L;
                }
                return Model.CastLong(value);
            }

            public double GetDouble(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return 0.0;
                }
                return Model.CastDouble(value);
            }

            public float GetFloat(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return 0f;
                }
                return Model.CastFloat(value);
            }

            public decimal GetDecimal(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return decimal.Zero;
                }
                return Model.CastDecimal(value);
            }

            /// <summary>
            /// A missing column gives null, while an empty string written by the writers loads back
            /// as an empty string.
            /// </summary>
            public string GetString(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return null;
                }
                return Model.CastString(value);
            }

            /// <summary>
            /// Cast directly, so the column must hold a string array.
            /// </summary>
            public string[] GetStringArray(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return null;
                }
                return (string[])value;
            }

            public DateTime GetDateTime(int n)
            {
                object date;
                if (!this.values.TryGetValue(n, out date))
                {
                    return DateTime.MinValue;
                }
                return Model.CastDateTime(date);
            }

            /// <summary>
            /// A missing column gives TimeSpan.MinValue, not zero.
            /// </summary>
            public TimeSpan GetTimeSpan(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return TimeSpan.MinValue;
                }
                return Model.CastTimeSpan(value);
            }

            /// <summary>
            /// Cast directly, so the column must hold a byte array.
            /// </summary>
            public byte[] GetBytes(int n)
            {
                object value;
                if (!this.values.TryGetValue(n, out value))
                {
                    return null;
                }
                return (byte[])value;
            }

            /// <summary>
            /// Tells a missing column apart from a stored default, such as a false written on
            /// purpose.
            /// </summary>
            internal bool HasValue(int n)
            {
                return this.values.ContainsKey(n);
            }
        }

        /// <summary>
        /// Field type codes stored in the last 2 bytes of each header; the numeric values, Bool = 1
        /// up to StringArray = 12, are part of the format, so members must keep their positions.
        /// </summary>
        private enum FieldType2 : short
        {
            Bool = 1,
            Int,
            Long,
            Double,
            Float,
            Decimal,
            String,
            DateTime,
            TimeSpan,
            CompressedString,
            Bytes,
            StringArray
        }
    }
}
