/*
 * Moves project data between the application and Microsoft Excel through COM automation. Exports
 * write each exported context of a frame into its own worksheet of a workbook found under the
 * project's Excel folder, with ClearData, MakeData and ShowData macros run around the writes. An
 * options array then decides whether the sheet is printed, previewed, exported to PDF or saved,
 * and ExportContexts repeats the whole export once per record. Imports either build a new frame
 * from a workbook's sheets or refill an existing frame's contexts from matching sheets, taking row
 * 1 as column names. Definition export writes enumerations, entities, contexts, relations,
 * commands and frames into one workbook or six. Every path shares one Excel instance kept in a
 * field: EnsureExcel must succeed first, and FinishWorkbook quits and drops it once no workbook is
 * left open.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    
    /// <summary>
    /// One instance serves one project. The Excel application it attaches to outlives a single
    /// call, so consecutive exports reuse the same Excel process and the workbooks already open in
    /// it.
    /// </summary>
    class ExcelBookService
    {
        /// <summary>
        /// Null until EnsureExcel attaches to a running Excel or starts one. FinishWorkbook sets it
        /// back to null after quitting, so the next call attaches anew. Other methods dereference
        /// it directly and rely on EnsureExcel having been called first.
        /// </summary>
        private Excel.Application excelApp;
        
        private LoggingService logger;
        
        private IProgressNotifier progress;
        
        private Project project;
        
        /// <summary>
        /// Filter string for a Windows Forms file dialog, made of caption and pattern pairs
        /// separated by '|'. The patterns inside a pair are separated by ';'. Here the pairs are
        /// Excel workbooks (.xlsx, .xls, .xlsm) and all files.
        /// </summary>
        public const string ExcelFileFilter = "Excelブック|*.xlsx;*.xls;*.xlsm|すべてのファイル|*.*";
        
        internal const string ExcelTag = "excel";
        
        /// <summary>
        /// Resolves the logging and progress services from the project's DataHub once. Every later
        /// method reports through these two instances.
        /// </summary>
        internal ExcelBookService(Project project)
        {
            this.project = project;
            this.logger = project.DataHub.GetService<LoggingService>();
            this.progress = project.DataHub.GetService<IProgressNotifier>();
        }
        
        /// <summary>
        /// Exports one frame into the workbook named bookName and returns whether the write
        /// succeeded. A null or empty bookName falls back to the frame Id, and ResolveFilePath then
        /// gives it a folder and an extension. sheetName picks the sheet to recalculate and print.
        /// When it is absent or not found, FindSheet yields null and the workbook's active sheet is
        /// used. FinishWorkbook runs whether or not the write succeeded.
        /// </summary>
        internal bool ExportFrame(Frame frame, string bookName, string sheetName, TaskWorld world, string[] options)
        {
            if ((this.EnsureExcel() == false))
            {
                Startup.ShowError("CTX-18E", "Excelが利用できません。", "Excel出力");
                return false;
            }
            if (string.IsNullOrEmpty(bookName))
            {
                bookName = frame.Id;
            }
            this.progress.SetWating(true);
            // There are two outer steps: opening the workbook and writing it.
            // ExportFrameToWorkbook starts its own inner progress range for the individual
            // contexts.
            this.progress.SetProgressStart(2);
            Excel._Workbook workbook;
            bool exists;
            string path;
            workbook = this.OpenOrCreateWorkbook(bookName, out exists, out path);
            bool result = false;
            this.progress.SetProgressAdd();
            if ((workbook != null))
            {
                this.progress.SetWating(true);
                Excel.Worksheet sheet = this.FindSheet(workbook, sheetName);
                if (this.ExportFrameToWorkbook(frame, workbook, sheet, world, options, exists, path))
                {
                    this.progress.SetProgressAdd();
                    result = true;
                }
                this.FinishWorkbook(workbook, options);
                this.progress.SetWating(false);
            }
            this.progress.SetProgressMessage("");
            this.progress.SetProgressEnd();
            this.progress.SetWating(false);
            return result;
        }
        
        /// <summary>
        /// Exports the frame once per record, selecting each record in state first, into the same
        /// workbook and target sheet. Returns the number of successful exports. Returns -1 if Excel
        /// is unavailable, if the workbook cannot be opened, or if any single export fails. A
        /// cancel request stops the loop and returns the count so far: with five records and a
        /// cancel seen after the second, the result is 2.
        /// </summary>
        internal int ExportContexts(Frame frame, string bookName, string sheetName, TaskWorld world, ContextState state, ContextData[] records, string[] options)
        {
            if ((this.EnsureExcel() == false))
            {
                Startup.ShowError("CTX-25E", "Excelが利用できません。", "Excel出力");
                return -1;
            }
            if (string.IsNullOrEmpty(bookName))
            {
                bookName = frame.Id;
            }
            this.progress.SetWating(true);
            // One progress step for opening the workbook plus one per record.
            this.progress.SetProgressStart((1 + records.Length));
            Excel._Workbook workbook;
            bool exists;
            string path;
            workbook = this.OpenOrCreateWorkbook(bookName, out exists, out path);
            int count = 0;
            this.progress.SetProgressAdd();
            if ((workbook != null))
            {
                UserCommandService commandService = this.project.DataHub.GetService<UserCommandService>();
                this.progress.SetWating(true);
                Excel.Worksheet sheet = this.FindSheet(workbook, sheetName);
                foreach (ContextData record in records)
                {
                    // Every pass rewrites the same sheets, and WriteContextSheet clears them
                    // first. A record's output therefore survives only through what options[0]
                    // does with it during that pass, such as printing it or saving it to
                    // options[1].
                    state.Select(record);
                    bool succeeded = this.ExportFrameToWorkbook(frame, workbook, sheet, world, options, exists, path);
                    this.progress.SetProgressAdd();
                    if (succeeded)
                    {
                        count = (count + 1);
                    }
                    else
                    {
                        count = -1;
                        break;
                    }
                    // Pumps pending window messages so the UI stays responsive between records,
                    // and so that a cancel issued there can be seen by the check below.
                    System.Windows.Forms.Application.DoEvents();
                    if (commandService.cancelRequested)
                    {
                        this.logger.Warn("CTU-07W", "連続印刷が中止されました。");
                        break;
                    }
                }
                this.FinishWorkbook(workbook, options);
                this.progress.SetWating(false);
            }
            else
            {
                count = -1;
            }
            this.progress.SetProgressMessage("");
            this.progress.SetProgressEnd();
            this.progress.SetWating(false);
            return count;
        }
        
        /// <summary>
        /// Saves in place when path is null or empty. Otherwise saves as path, with the file format
        /// chosen from its extension and with exclusive access. Returns false instead of throwing
        /// on any failure. Example: ResolveOutputPath returns "" for an empty options[1], which
        /// arrives here and saves the book under its current name.
        /// </summary>
        private bool SaveWorkbook(string path, Excel._Workbook workbook)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    workbook.Save();
                }
                else
                {
                    // This is the default format, used for any extension other than .xls and
                    // .xlsm, including .xlsx. The extension tests ignore case, so "BOOK.XLS" gets
                    // the .xls format.
                    int format = 51;
                    if (path.EndsWith(".xls", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        format = 56;
                    }
                    else
                    {
                        if (path.EndsWith(".xlsm", System.StringComparison.CurrentCultureIgnoreCase))
                        {
                            format = 52;
                        }
                    }
                    workbook.SaveAs(path, format, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, Excel.XlSaveAsAccessMode.xlExclusive, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                }
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // These three codes are logged with Alart, not shown in a dialog. The log text is
                // the COM explanation plus the failing method and HRESULT. BuildComErrorMessage
                // has dedicated text for two of these codes.
                if ((((ex.ErrorCode == -2147417848) 
                            || (ex.ErrorCode == -2146777998)) 
                            || (ex.ErrorCode == -2147221080)))
                {
                    string message = ExcelBookService.BuildComErrorMessage("", ex);
                    string detail = ExcelBookService.BuildErrorDetail(ex);
                    this.logger.Alart("CTX-30X", (message + detail), "Excel", null, ex);
                }
                else
                {
                    // One further code is swallowed with no log at all. Every other COM error is
                    // logged with the generic save-failure text.
                    if ((ex.ErrorCode != -2146827284))
                    {
                        this.logger.Alart("CTX-29X", "Excelブックが保存できませんでした。", "Excel", null, ex);
                    }
                }
                return false;
            }
            catch (System.Exception ex)
            {
                this.logger.Fail("CTX-10X", "Excelブックが保存できませんでした。", null, ex);
                return false;
            }
        }
        
        /// <summary>
        /// Returns an open workbook for bookName, or null after reporting why not. exists tells the
        /// caller whether the file was already on disk, and path tells it where the book will be
        /// saved. An existing file is reused if this Excel already has it open (FullName compared
        /// case-insensitively), otherwise it is opened. A missing file yields a new unsaved
        /// workbook, which ExportFrameToWorkbook saves to path at the end.
        /// </summary>
        private Excel._Workbook OpenOrCreateWorkbook(string bookName, out bool exists, out string path)
        {
            path = this.ResolveFilePath(bookName);
            exists = System.IO.File.Exists(path);
            string folder = System.IO.Path.GetDirectoryName(path);
            Excel._Workbook workbook;
            // The folder is created only for a new book, since an existing file implies its folder
            // exists. A folder that cannot be created ends the call with null before Excel is
            // touched.
            if (((exists == false) 
                        && (System.IO.Directory.Exists(folder) == false)))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(folder);
                    this.logger.Success("Excel出力用フォルダを作成しました。");
                }
                catch (System.Exception ex)
                {
                    this.logger.Fail("CTX-03X", "Excel出力用フォルダが作成できませんでした。", null, ex);
                    return null;
                }
            }
            this.progress.SetProgressMessage("データをExcelに送信しています...");
            workbook = null;
            try
            {
                this.progress.SetWating(true);
                if ((exists == true))
                {
                    foreach (Excel._Workbook openBook in this.excelApp.Workbooks)
                    {
                        if ((string.Compare(openBook.FullName, path, true) == 0))
                        {
                            workbook = openBook;
                            break;
                        }
                    }
                    if ((workbook == null))
                    {
                        workbook = this.excelApp.Workbooks.Open(path, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                    }
                    workbook.Activate();
                }
                else
                {
                    // A folder that is still missing at this point is reported as a missing book.
                    // The method then returns null without adding a workbook.
                    if ((System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)) == false))
                    {
                        this.logger.Fail("CTX-01F", ("Excelブック(" 
                                        + (path + ")が見つかりません。")));
                        return null;
                    }
                    workbook = this.excelApp.Workbooks.Add(System.Reflection.Missing.Value);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                this.progress.SetProgressMessage("");
                this.ReportComError("CTX-26X", "Excelの起動", ex);
                return null;
            }
            catch (System.Exception ex)
            {
                // Unlike the COM branch, this path also quits the Excel instance after showing the
                // error.
                Startup.ShowError("CTX-12X", "Excelの起動", ex);
                this.progress.SetProgressMessage("");
                this.excelApp.Quit();
                return null;
            }
            finally
            {
                this.progress.SetWating(false);
            }
            return workbook;
        }
        
        /// <summary>
        /// Builds a user message: action, then "が実行できません。", then a hint chosen by the COM error
        /// code. Two codes get specific text; every other code gets the advice to close all Excel
        /// windows and retry. With an empty action, as SaveWorkbook passes, the message begins
        /// directly with "が実行できません。".
        /// </summary>
        internal static string BuildComErrorMessage(string action, System.Runtime.InteropServices.COMException ex)
        {
            string message = (action + "が実行できません。");
            if ((ex.ErrorCode == -2146777998))
            {
                message = (message + "Excelが使用中です。操作を終わらせてから再度試してください。");
            }
            else
            {
                if ((ex.ErrorCode == -2147221080))
                {
                    message = (message + "閉じられたワークシートを操作しました。");
                }
                else
                {
                    message = (message + "操作中のExcelをすべて閉じてから再度試してください。");
                }
            }
            return message;
        }
        
        /// <summary>
        /// Formats the name of the failing method, when TargetSite is known, followed by the
        /// HRESULT in uppercase hexadecimal. ToString("X") on a negative int prints its 32-bit
        /// two's-complement form as eight hex digits.
        /// </summary>
        internal static string BuildErrorDetail(System.Runtime.InteropServices.COMException ex)
        {
            string detail = "中断した処理:\n";
            if ((ex.TargetSite != null))
            {
                detail = (detail + (ex.TargetSite.Name + "メソッド\n"));
            }
            detail = (detail + ("HRESULT値 0x" + ex.HResult.ToString("X")));
            return detail;
        }
        
        /// <summary>
        /// Turns a workbook name into a full path. A rooted name keeps its own directory. A name
        /// starting with a backslash is taken relative to the project folder, with the backslash
        /// removed. Any other name goes under the Excel folder. A name without an extension gets
        /// the first of .xlsm, .xlsx and .xls that exists there. Example: "Report", with only
        /// Report.xlsx present, becomes the Excel folder plus "Report.xlsx".
        /// </summary>
        internal string ResolveFilePath(string fileName)
        {
            string folder;
            if (FileUtils.IsRootedPath(fileName))
            {
                folder = System.IO.Path.GetDirectoryName(fileName);
            }
            else
            {
                if ((fileName.StartsWith("\\") == true))
                {
                    folder = this.project.GetProjectFolder();
                    fileName = fileName.Substring(1);
                }
                else
                {
                    folder = this.project.GetExcelFolder();
                }
            }
            if ((string.IsNullOrEmpty(System.IO.Path.GetExtension(fileName)) == true))
            {
                bool found = false;
                if (System.IO.Directory.Exists(folder))
                {
                    string[] extensions = new string[] {
                            ".xlsm",
                            ".xlsx",
                            ".xls"};
                    for (int i = 0; (i < extensions.Length); i = (i + 1))
                    {
                        if (System.IO.File.Exists(System.IO.Path.Combine(folder, (fileName + extensions[i]))))
                        {
                            fileName = (fileName + extensions[i]);
                            found = true;
                            break;
                        }
                    }
                }
                // When no existing file matched, the extension follows the Excel version: a
                // Version that parses to 12 or above gives .xlsx. If Excel cannot be started or
                // its version string does not parse, version stays 0 and the name gets .xls. This
                // step may start Excel as a side effect.
                if ((found == false))
                {
                    if ((this.excelApp == null))
                    {
                        this.EnsureExcel();
                    }
                    float version = 0;
                    if ((this.excelApp != null))
                    {
                        float.TryParse(this.excelApp.Version, out version);
                    }
                    bool isNewFormat = (version >= 12f);
                    fileName = (fileName + (isNewFormat ? ".xlsx" : ".xls"));
                }
            }
            if (FileUtils.IsRootedPath(fileName))
            {
                return fileName;
            }
            return System.IO.Path.Combine(folder, fileName);
        }
        
        /// <summary>
        /// Writes every exported context of the frame into its own worksheet, then performs the
        /// action in options. A book that did not exist before is then saved to path. options[0]
        /// selects "none", "printout", "preview" or "exportpdf"; any other value shows the data.
        /// The optional options[1] is an output path expression. Returns false after reporting any
        /// exception; COM errors get the detailed report. RunMacro returns false rather than
        /// failing, so a macro that cannot run never stops the export.
        /// </summary>
        private bool ExportFrameToWorkbook(Frame frame, Excel._Workbook workbook, Excel._Worksheet targetSheet, TaskWorld world, string[] options, bool exists, string path)
        {
            System.Collections.Generic.List<Context> contexts;
            bool exportAll = frame.IsExportAll;
            // Unless the frame exports all contexts, its context list is rebuilt first. In that
            // mode only contexts flagged ExportExcelSheet are written below.
            if ((exportAll == false))
            {
                frame.RebuildContextList(false);
            }
            contexts = frame.ContextList;
            // One progress step per context, plus steps for ClearData, MakeData and the final
            // action.
            this.progress.SetProgressStart((contexts.Count + 3));
            try
            {
                if (this.RunMacro("ClearData"))
                {
                    this.progress.SetLogMessage("マクロ(ClearData)が実行されました。");
                }
                this.progress.SetProgressAdd();
                int sheetIndex = 0;
                int skipped = 0;
                foreach (Context context in contexts)
                {
                    if (((exportAll == true) 
                                || context.ExportExcelSheet))
                    {
                        context.GenerateData();
                        ContextState state = world.GetState(context);
                        // A context writes only its selected record when three conditions hold:
                        // the frame is not exporting all, the context's footer is visible, and its
                        // state has a selection. Otherwise all of its view records are written.
                        bool selectedOnly = ((exportAll == false) 
                                    && ((context.IsFooterVisible && (state.SelectedRecord != null)) == true));
                        // sheetIndex counts contexts handled, not sheets, so the Nth exported
                        // context may reuse a default sheet named DataN or SheetN. The index
                        // advances even when no sheet could be made for the context.
                        Excel.Worksheet sheet = this.GetOrAddSheet(sheetIndex, workbook, context.Id);
                        sheetIndex = (sheetIndex + 1);
                        if ((sheet == null))
                        {
                            // GetOrAddSheet returns null only for a name longer than 31 characters
                            // that matches no existing sheet. Such a context is skipped, and the
                            // skips are reported once after the loop.
                            skipped = (skipped + 1);
                        }
                        else
                        {
                            this.WriteContextSheet(sheet, context, world, selectedOnly, true);
                        }
                        this.progress.SetProgressAdd();
                    }
                }
                if ((skipped > 0))
                {
                    Startup.ShowError("CTX-19E", "一部のシートは名称が31文字を超えているために生成できませんでした。", "Excel出力");
                }
                if (this.RunMacro("MakeData"))
                {
                    this.progress.SetLogMessage("マクロ(MakeData)が実行されました。");
                }
                this.progress.SetProgressAdd();
                // Excel becomes visible here whatever option follows, including "none".
                this.excelApp.Visible = true;
                if ((targetSheet == null))
                {
                    // Falls back to the workbook's active sheet when no target sheet was named or
                    // found.
                    targetSheet = ((Excel.Worksheet)(workbook.ActiveSheet));
                }
                if ((targetSheet != null))
                {
                    // Recalculates the target sheet so that formulas over the freshly written data
                    // are current before printing, preview or PDF export.
                    targetSheet.Calculate();
                }
                // Without options the data is only shown through the ShowData macro. Nothing is
                // saved in that case except a newly created book at the end.
                if (((options != null) 
                            && (options.Length > 0)))
                {
                    System.Type sheetType = targetSheet.GetType();
                    string outputPath = null;
                    bool saveAfter;
                    // A second option is an output path expression, evaluated against the frame's
                    // project and world. If evaluation fails, an error is shown and outputPath
                    // stays null. That disables saving, but the action itself still runs.
                    if ((options.Length > 1))
                    {
                        ExpressionEvaluator evaluator = new ProjectTaskWorld(frame.Project, world);
                        outputPath = this.ResolveOutputPath(options[1], frame, evaluator);
                        if ((outputPath == null))
                        {
                            Startup.ShowError("CTX-31E", "出力先の式が無効です。", options[1], "Excel出力");
                        }
                    }
                    // The book is saved only when a path was requested and resolved. The "none"
                    // and "exportpdf" branches clear this flag again below.
                    saveAfter = ((options.Length > 1) 
                                && (outputPath != null));
                    // The value "export" has no case here, so it takes the default branch and runs
                    // ShowData. FinishWorkbook later closes the book for that value.
                    switch (options[0])
                    {
                        case "none":
                            // なにもしない
                            saveAfter = false;
                            break;
                        case "printout":
                            // 直接印刷
                            targetSheet.PrintOut(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                            break;
                        case "preview":
                            // 印刷プレビュー
                            targetSheet.PrintPreview(System.Type.Missing);
                            break;
                        case "exportpdf":
                            // PDFファイル
                            if ((string.IsNullOrEmpty(outputPath) == true))
                            {
                                ExpressionEvaluator pdfEvaluator = new ProjectTaskWorld(frame.Project, world);
                                outputPath = this.ResolveOutputPath((frame.Id + ".pdf"), frame, pdfEvaluator);
                            }
                            // Called late-bound through reflection on the sheet's runtime type.
                            // After the type and file name come: quality 0, IncludeDocProperties
                            // true, IgnorePrintAreas false so that print areas apply, no From/To
                            // page range, and then OpenAfterPublish false.
                            try
                            {
                                // ExportAsFixedFormatメソッド
                                // ExportAsFixedFormat Type
                                // 0=PDF file format type
                                // 1=XPS file format type
                                // ExportAsFixedFormat OpenAfterPublish
                                // False to publish the workbook without opening.
                                // True to open the published output in the default PDF or XPS viewer applications after the operation has been completed. 
                                // ExportAsFixedFormat FixedFormatExtClassPtr
                                // A FixedFormatExt object that specifies the options for the method
                                sheetType.InvokeMember("ExportAsFixedFormat", (BindingFlags.InvokeMethod), null, targetSheet, new object[] {
                                                0,
                                                outputPath,
                                                0,
                                                true,
                                                false,
                                                System.Type.Missing,
                                                System.Type.Missing,
                                                false,
                                                System.Type.Missing});
                            }
                            catch (TargetInvocationException ex)
                            {
                                // Reflection wraps the COM failure. Rethrowing the inner exception
                                // lets the COMException handler below report it with the detailed
                                // COM message.
                                throw ex.InnerException;
                            }
                            // The PDF takes the place of saving the workbook, so saveAfter is
                            // cleared even when options[1] gave a path.
                            saveAfter = false;
                            this.progress.SetLogMessage("PDFとして保存しました。" + outputPath);
                            break;
                        default:
                            // 表示する
                            if (this.RunMacro("ShowData"))
                            {
                                this.progress.SetLogMessage("マクロ(ShowData)が実行されました。");
                            }
                            break;
                    }
                    if (saveAfter)
                    {
                        this.SaveWorkbook(outputPath, workbook);
                    }
                }
                else
                {
                    if (this.RunMacro("ShowData"))
                    {
                        this.progress.SetLogMessage("マクロ(ShowData)が実行されました。");
                    }
                }
                this.progress.SetProgressAdd();
                // A workbook created in this call is saved to the resolved path, and the save
                // result becomes the return value. An existing book is not saved here; only
                // saveAfter above saves it.
                if (((exists == false) 
                            && (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)) == true)))
                {
                    this.progress.SetLogMessage(("Excelエクスポートしました。" + path));
                    return this.SaveWorkbook(path, workbook);
                }
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                this.progress.SetProgressMessage("");
                this.ReportComError("CTX-27X", "Excelの起動", ex);
                return false;
            }
            catch (System.Exception ex)
            {
                Startup.ShowError("CTX-13X", "Excel処理", ex);
                return false;
            }
            finally
            {
                this.progress.SetProgressEnd();
            }
        }
        
        /// <summary>
        /// Closes the workbook without saving when the action is done with it. That is always for
        /// "export" and "exportpdf", never for "none", and for printing, preview or any other value
        /// only when options[1] was given. With no options the book stays open. Afterwards, if this
        /// Excel has no workbook left, it is hidden, quit and released, so the next EnsureExcel
        /// attaches to or starts a fresh instance.
        /// </summary>
        private void FinishWorkbook(Excel._Workbook workbook, string[] options)
        {
            bool close = false;
            if (((options != null) 
                        && (options.Length > 0)))
            {
                switch (options[0])
                {
                    case "none":
                        // なにもしない
                        close = false;
                        break;
                    case "export":
                        // 自動エクスポート
                        close = true;
                        break;
                    case "exportpdf":
                        // PDFファイル
                        close = true;
                        break;
                    case "printout":
                    case "preview":
                    default:
                        // 表示する
                        close = (options.Length > 1);
                        break;
                }
            }
            if (((close == true) 
                        && (workbook != null)))
            {
                workbook.Close(false, System.Type.Missing, System.Type.Missing);
            }
            int count = 0;
            foreach (object openBook in this.excelApp.Workbooks)
            {
                count = (count + 1);
            }
            if ((count == 0))
            {
                this.excelApp.Visible = false;
                this.excelApp.Quit();
                this.excelApp = null;
            }
        }
        
        /// <summary>
        /// Turns an output option into a full file path. Empty text returns "". Text that
        /// FormulaParameter.BuildFormula turns into a formula is evaluated as a string expression,
        /// and a failed evaluation returns null. A rooted result is returned untouched. Otherwise
        /// '/' and ':' become '-', so "a/b:c.pdf" becomes "a-b-c.pdf". The name is then placed
        /// under the project folder when it starts with a backslash, else under the Excel folder.
        /// </summary>
        private string ResolveOutputPath(string text, Frame frame, ExpressionEvaluator evaluator)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            string formula = FormulaParameter.BuildFormula(text);
            string fileName;
            if ((formula != null))
            {
                ExpressionSet expression = new ExpressionSet(formula, evaluator, Model.DataTypes.String);
                CellValue value = evaluator.Evaluate(expression);
                if (value.Succeeded)
                {
                    fileName = Model.CastString(value.Value);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                fileName = text;
            }
            string folder;
            if (FileUtils.IsRootedPath(fileName))
            {
                return fileName;
            }
            fileName = fileName.Replace('/', '-');
            fileName = fileName.Replace(':', '-');
            if ((fileName.StartsWith("\\") == true))
            {
                folder = this.project.GetProjectFolder();
                fileName = fileName.Substring(1);
            }
            else
            {
                folder = this.project.GetExcelFolder();
            }
            return System.IO.Path.Combine(folder, fileName);
        }
        
        /// <summary>
        /// Returns true when an Excel instance is available. It reuses excelApp if set, then tries
        /// to attach to a running Excel registered in the running object table, then starts a new
        /// instance. A failed attach is silent. A failed start is logged, and a
        /// FileNotFoundException is reported as Excel not being installed.
        /// </summary>
        private bool EnsureExcel()
        {
            if ((this.excelApp != null))
            {
                return true;
            }
            // Excel アプリケーションの初期化
            this.progress.SetProgressMessage("Excelを準備しています...");
            try
            {
                // すでにExcelが起動していたら、そのExcelアプリケーションを取得
                this.excelApp = ((Excel.Application)(System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application")));
            }
            catch
            {
                this.excelApp = null;
            }
            if ((this.excelApp == null))
            {
                try
                {
                    // Excel アプリケーションの生成
                    this.excelApp = new Excel.ApplicationClass();
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    this.logger.Fail("CTX-32X", "Excelがインストールされていません。", null, ex);
                    this.excelApp = null;
                }
                catch (System.Exception ex)
                {
                    this.logger.Fail("CTX-04X", "Excelが利用できません。", null, ex);
                    this.excelApp = null;
                }
            }
            return (this.excelApp != null);
        }
        
        /// <summary>
        /// Creates a new frame in targetProject from the workbook at path, with one panel context
        /// per worksheet. Returns null when Excel is unavailable, opening fails, or the file does
        /// not exist (the workbook then stays null). Every column becomes a String property: row 1
        /// supplies the names and later rows the data. A book opened here is closed afterwards
        /// without saving; a book that was already open is left as it is.
        /// </summary>
        public Frame ImportFrameFromFile(Project targetProject, string path)
        {
            if ((this.EnsureExcel() == false))
            {
                Startup.ShowError("CTX-20E", "Excelが利用できません。", "Excel入力");
                return null;
            }
            this.progress.SetProgressMessage("Excelからデータを取り込んでいます...");
            bool alreadyOpen = false;
            Excel._Workbook workbook = null;
            Frame frame;
            try
            {
                this.progress.SetWating(true);
                if (System.IO.File.Exists(path))
                {
                    // FindOpenWorkbook compares FullName with path case-sensitively, unlike the
                    // lookup in OpenOrCreateWorkbook.
                    workbook = this.FindOpenWorkbook(path);
                    alreadyOpen = (workbook != null);
                    if (alreadyOpen)
                    {
                        workbook.Activate();
                    }
                    else
                    {
                        workbook = this.excelApp.Workbooks.Open(path, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                this.progress.SetProgressMessage("");
                this.ReportComError("CTX-28X", "Excelの起動", ex);
                return null;
            }
            catch (System.Exception ex)
            {
                this.progress.SetProgressMessage("");
                Startup.ShowError("CTX-14X", "Excelの起動", ex);
                return null;
            }
            finally
            {
                this.progress.SetWating(false);
            }
            if ((workbook != null))
            {
                // The frame is named after the book's file name without its extension. Context Ids
                // are derived from the sheet names.
                frame = targetProject.AddFrameUnique(System.IO.Path.GetFileNameWithoutExtension(workbook.Name));
                int order = 1;
                Excel.Sheets sheets = workbook.Worksheets;
                this.progress.SetProgressStart(sheets.Count);
                foreach (Excel._Worksheet sheet in sheets)
                {
                    LayoutTree layout = frame.Layout;
                    string contextId = targetProject.MakeUniqueContextId(sheet.Name);
                    Context context = targetProject.AddContext(contextId, Context.UseType.Panel);
                    context.Title = sheet.Name;
                    context.Frame = frame;
                    // order numbers the sheets from 1 and is stored as FrameIndex. Every sheet
                    // after the first splits the layout horizontally once, so three sheets give
                    // two splits.
                    context.StoreState.FrameIndex = order;
                    if ((order > 1))
                    {
                        layout.Split(LayoutTree.NodeKind.Horizontal);
                    }
                    order = (order + 1);
                    // Whatever cell the used range starts at, its values are indexed from [1,1].
                    // The used range's first row is taken as the header row.
                    Excel.Range range = sheet.UsedRange;
                    object[,] values = this.GetRangeValues(range);
                    int columnCount = range.Columns.Count;
                    Context.Property[] properties = new Context.Property[columnCount];
                    {
                        int column = 1;
                        while ((column <= columnCount))
                        {
                            object header = values[1, column];
                            string name;
                            // Header naming works as follows. An empty cell (null) is named by its
                            // column number, for example "3". An empty string gets an Id from
                            // GetUniquePropertyAlphabetsId. A header equal to ID or KEY, in any
                            // case, also marks its property as primary key.
                            if ((header == null))
                            {
                                name = column.ToString();
                            }
                            else
                            {
                                name = header.ToString();
                                if ((name == ""))
                                {
                                    name = context.GetUniquePropertyAlphabetsId("");
                                }
                            }
                            Context.Property property = context.AddProperty(name, Model.DataTypes.String);
                            property.DisplayName = name;
                            properties[(column - 1)] = property;
                            if ((name.Equals("ID", System.StringComparison.CurrentCultureIgnoreCase) 
                                        || name.Equals("KEY", System.StringComparison.CurrentCultureIgnoreCase)))
                            {
                                property.SetAsPrimaryKey();
                            }
                            column = (column + 1);
                        }
                    }
                    // The context class is finalised with MakeContextClass after all properties
                    // exist and before the first CreateData below.
                    context.MakeContextClass();
                    int rowCount = range.Rows.Count;
                    this.progress.SetProgressStart(rowCount);
                    {
                        // Data rows start at row 2, below the header, so a used range with a
                        // single row yields no records. Each non-null cell is stored as its
                        // ToString text.
                        int row = 2;
                        while ((row <= rowCount))
                        {
                            ContextData data = context.CreateData();
                            {
                                int column = 1;
                                while ((column <= columnCount))
                                {
                                    object cell = values[row, column];
                                    if ((cell != null))
                                    {
                                        data[properties[(column - 1)]] = cell.ToString();
                                    }
                                    column = (column + 1);
                                }
                            }
                            // A row that AddDataReading rejects is logged against the context and
                            // skipped. The import continues with the next row.
                            try
                            {
                                context.AddDataReading(data);
                            }
                            catch (System.Exception ex)
                            {
                                this.logger.Fail("CTX-06X", "行の追加に失敗しました。", context, ex);
                            }
                            this.progress.SetProgressAdd();
                            row = (row + 1);
                        }
                    }
                    this.progress.SetProgressEnd();
                    context.Touch();
                    this.progress.SetProgressAdd();
                }
                frame.SourcePath = path;
            }
            else
            {
                frame = null;
            }
            // Only a workbook this call opened is closed, without saving. Excel quits when that
            // leaves no workbook open.
            if (((this.excelApp != null) 
                        && (alreadyOpen == false)))
            {
                if ((workbook != null))
                {
                    workbook.Close(false, System.Type.Missing, System.Type.Missing);
                }
                if ((this.excelApp.Workbooks.Count == 0))
                {
                    this.excelApp.Quit();
                }
            }
            this.progress.SetProgressMessage("");
            this.progress.SetProgressEnd();
            return frame;
        }
        
        /// <summary>
        /// Shows the COM error in a dialog with the detailed method and HRESULT text. It also
        /// publishes an Alert entry carrying the same code and the short message.
        /// </summary>
        private void ReportComError(string code, string action, System.Runtime.InteropServices.COMException ex)
        {
            string message = ExcelBookService.BuildComErrorMessage(action, ex);
            string detail = ExcelBookService.BuildErrorDetail(ex);
            Startup.ShowError(code, message, detail, action);
            LogEntry entry = new LogEntry(message, LogType.Alert);
            entry.Code = code;
            this.logger.Publish(entry);
        }
        
        /// <summary>
        /// Returns the first workbook open in this Excel instance whose FullName equals path
        /// exactly, or null.
        /// </summary>
        private Excel._Workbook FindOpenWorkbook(string path)
        {
            Excel._Workbook workbook = null;
            foreach (Excel._Workbook openBook in this.excelApp.Workbooks)
            {
                if ((openBook.FullName == path))
                {
                    workbook = openBook;
                    break;
                }
            }
            return workbook;
        }
        
        /// <summary>
        /// Refills the contexts of an existing frame from a workbook. An empty fileName uses
        /// Excel's active workbook and treats it as already open. Otherwise the name goes through
        /// ResolveFilePath, and the book is reused if open or else opened. A CSV book feeds its
        /// first worksheet into the first of the project's contexts that belongs to the frame;
        /// other books match each worksheet by name to one of the frame's contexts. Returns false,
        /// after logging, when nothing could be opened or no sheet matched.
        /// </summary>
        internal bool ImportSheetsIntoFrame(Frame frame, Project targetProject, string fileName)
        {
            if ((this.EnsureExcel() == false))
            {
                this.logger.Fail("CTX-21E", "Excelが利用できません", frame);
                return false;
            }
            this.progress.SetProgressMessage("Excelからデータを取り込んでいます...");
            bool alreadyOpen = false;
            Excel._Workbook workbook = null;
            if (string.IsNullOrEmpty(fileName))
            {
                workbook = this.excelApp.ActiveWorkbook;
                alreadyOpen = true;
            }
            else
            {
                string path = this.ResolveFilePath(fileName);
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        this.progress.SetWating(true);
                        // 自分のinstanceで開いているものでファイル名が同じものを探す
                        foreach (Excel._Workbook openBook in this.excelApp.Workbooks)
                        {
                            if ((openBook.FullName == path))
                            {
                                workbook = openBook;
                                alreadyOpen = true;
                                workbook.Activate();
                                break;
                            }
                        }
                        if ((alreadyOpen == false))
                        {
                            workbook = this.excelApp.Workbooks.Open(path, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        this.logger.Fail("CTX-15X", ("Excelブックを開けませんでした。\n" 
                                        + path), frame, ex);
                        return false;
                    }
                    finally
                    {
                        this.progress.SetWating(false);
                    }
                }
                else
                {
                    this.logger.Fail("CTX-23E", ("Excelブックが見つかりません。\n" 
                                    + path), frame);
                    return false;
                }
            }
            int imported = 0;
            if ((workbook == null))
            {
                this.logger.Fail("CTX-24E", "取り込む対象のExcelブックが見つかりません。", frame);
                return false;
            }
            Excel.Sheets sheets = workbook.Worksheets;
            // A CSV file counts as imported before any context is looked up. The zero-match check
            // below therefore never applies to CSV.
            if ((System.IO.Path.GetExtension(workbook.FullName).ToLower() == ".csv"))
            {
                imported = (imported + 1);
                if ((sheets.Count > 0))
                {
                    foreach (Context context in targetProject.ContextClassList)
                    {
                        if ((context.Frame == frame))
                        {
                            Excel._Worksheet sheet = (sheets.get_Item(1) as Excel._Worksheet);
                            this.ImportSheet(targetProject, sheet, context);
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (Excel._Worksheet sheet in sheets)
                {
                    Context context = targetProject.GetContext(sheet.Name);
                    if (((context != null) 
                                && (context.Frame == frame)))
                    {
                        imported = (imported + 1);
                        this.ImportSheet(targetProject, sheet, context);
                    }
                }
            }
            this.logger.Success(("Excelブック「" 
                            + (workbook.Name + ("」をシート「" 
                            + (frame.Id + "」へインポートしました。")))), frame);
            // Books this call opened are closed without saving. The active workbook and books
            // found already open stay open.
            if ((alreadyOpen == false))
            {
                if ((workbook != null))
                {
                    workbook.Close(false, System.Type.Missing, System.Type.Missing);
                }
                if ((this.excelApp.Workbooks.Count == 0))
                {
                    this.excelApp.Quit();
                }
            }
            if ((imported == 0))
            {
                this.logger.Fail("CTX-02F", (frame.Title + "のコンテキストに対応するシートが一つもありません。"), frame);
                return false;
            }
            this.progress.SetProgressMessage("");
            return true;
        }
        
        /// <summary>
        /// Merges one worksheet into an existing context. Row 1 headers are matched to existing
        /// properties by name, and empty header cells are named by their column number. Columns
        /// whose header matches no property are ignored. Each later row becomes a record, with
        /// cells converted to the property's type. The record then either updates a matching
        /// existing record through Copy or is added as new.
        /// </summary>
        private void ImportSheet(Project targetProject, Excel._Worksheet sheet, Context context)
        {
            this.progress.SetProgressMessage((("Excelシート「" 
                            + (sheet.Name + "」をパネル「")) 
                            + (context.Id + "」へ取り込んでいます...")));
            Excel.Range range = sheet.UsedRange;
            object[,] values = this.GetRangeValues(range);
            int columnCount = range.Columns.Count;
            Context.Property[] properties = new Context.Property[columnCount];
            {
                int column = 1;
                while ((column <= columnCount))
                {
                    object header = values[1, column];
                    string name;
                    if ((header == null))
                    {
                        name = column.ToString();
                    }
                    else
                    {
                        name = Model.CastString(header);
                    }
                    Context.Property property = context.GetProperty(name);
                    if ((property != null))
                    {
                        property.DisplayName = name;
                        properties[(column - 1)] = property;
                    }
                    column = (column + 1);
                }
            }
            {
                int row = 2;
                while ((row <= range.Rows.Count))
                {
                    ContextData data = context.CreateData();
                    {
                        int column = 1;
                        while ((column <= columnCount))
                        {
                            Context.Property property = properties[(column - 1)];
                            if ((property != null))
                            {
                                object cell = values[row, column];
                                object converted;
                                Model.TryCastObject(property, cell, out converted);
                                // Only non-null cells are stored. A key property takes its value
                                // through SetKeyValue rather than the indexer.
                                if ((cell != null))
                                {
                                    if ((property.IsKey == true))
                                    {
                                        data.SetKeyValue(converted);
                                    }
                                    else
                                    {
                                        data[property] = converted;
                                    }
                                }
                            }
                            column = (column + 1);
                        }
                    }
                    // context[data] returns an existing record for this row, or null when there is
                    // none. An existing record takes the new values through Copy, so importing the
                    // same sheet twice updates those records instead of adding them again.
                    ContextData existing = context[data];
                    if ((existing != null))
                    {
                        existing.Copy(data);
                    }
                    else
                    {
                        try
                        {
                            // An add that throws is logged against the context, and the import
                            // moves on to the next row.
                            context.AddData(data);
                        }
                        catch (System.Exception ex)
                        {
                            this.logger.Fail("CTX-07X", "行の追加に失敗しました。", context, ex);
                        }
                    }
                    row = (row + 1);
                }
            }
            context.Touch();
        }
        
        /// <summary>
        /// Calls Application.Run late-bound with args as given, the first being the macro name, and
        /// reports whether it ran. Errors whose inner HRESULT equals one particular code, or whose
        /// message begins with "HRESULT", return false silently. Other failures are logged. Callers
        /// use the result only to decide whether to log that the macro ran.
        /// </summary>
        internal bool RunMacro(params object[] args)
        {
            try
            {
                this.excelApp.GetType().InvokeMember("Run", (System.Reflection.BindingFlags.InvokeMethod), null, this.excelApp, args);
                return true;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                if ((ex.InnerException != null))
                {
                    if ((ex.InnerException.HResult == -2146827284))
                    {
                        return false;
                    }
                    else
                    {
                        if (ex.InnerException.Message.StartsWith("HRESULT"))
                        {
                            return false;
                        }
                    }
                }
                this.logger.Fail("CTX-18X", "Excelでマクロが実行できませんでした。", null, ex);
                return false;
            }
            catch (System.Exception ex)
            {
                this.logger.Fail("CTX-09X", "Excelでマクロが実行できませんでした。", null, ex);
                return false;
            }
        }
        
        /// <summary>
        /// Two sheet names count as equal when they are identical, or when both strings match after
        /// conversion with StrConvType.半角.
        /// </summary>
        internal static bool IsSameSheetName(string name1, string name2)
        {
            if ((name1 == name2))
            {
                return true;
            }
            string narrow1 = Model.ConvertStringCase(name1, Model.StrConvType.半角);
            string narrow2 = Model.ConvertStringCase(name2, Model.StrConvType.半角);
            if ((narrow1 == narrow2))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Picks the sheet for the context at zero-based index. First choice is a sheet whose name
        /// matches the context name. Next comes a default sheet named Data{index+1}, then
        /// Sheet{index+1}. Otherwise a new sheet is appended after the last one and named after the
        /// context. Example: the first context "Orders" in a new book holding only "Sheet1" reuses
        /// Sheet1, which WriteContextSheet then renames to "Orders". Returns null when a new sheet
        /// would be needed for a name longer than 31 characters.
        /// </summary>
        private Excel.Worksheet GetOrAddSheet(int index, Excel._Workbook workbook, string name)
        {
            Excel.Worksheet found = this.FindSheet(workbook, name);
            if ((found != null))
            {
                return found;
            }
            Excel.Sheets sheets = workbook.Worksheets;
            index = (index + 1);
            string defaultName = ("Data" + index.ToString());
            {
                int i = 0;
                while ((i < sheets.Count))
                {
                    Excel.Worksheet sheet = ((Excel.Worksheet)(sheets.get_Item((i + 1))));
                    // Data-named sheets win over Sheet-named ones. They also keep their name after
                    // writing, because WriteContextSheet renames only sheets whose name does not
                    // start with "Data".
                    if (ExcelBookService.IsSameSheetName(sheet.Name, defaultName))
                    {
                        return sheet;
                    }
                    i = (i + 1);
                }
            }
            defaultName = ("Sheet" + index.ToString());
            {
                int i = 0;
                while ((i < sheets.Count))
                {
                    Excel.Worksheet sheet = ((Excel.Worksheet)(sheets.get_Item((i + 1))));
                    if (ExcelBookService.IsSameSheetName(sheet.Name, defaultName))
                    {
                        return sheet;
                    }
                    i = (i + 1);
                }
            }
            // The length is checked on the raw name. SanitizeSheetName replaces one character with
            // one character, so the sanitized name has the same length.
            if ((name.Length > 31))
            {
                return null;
            }
            object after;
            if ((sheets.Count > 0))
            {
                // Appending after the last sheet keeps the new sheets in export order. Sheets are
                // indexed from 1.
                after = sheets.get_Item(sheets.Count);
            }
            else
            {
                after = System.Type.Missing;
            }
            Excel.Worksheet added = ((Excel.Worksheet)(sheets.Add(System.Type.Missing, after, System.Type.Missing, System.Type.Missing)));
            added.Name = this.SanitizeSheetName(name);
            return added;
        }
        
        /// <summary>
        /// Returns the first worksheet whose name matches under IsSameSheetName. Returns null for a
        /// null or empty name, or when nothing matches.
        /// </summary>
        private Excel.Worksheet FindSheet(Excel._Workbook workbook, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Excel.Sheets sheets = workbook.Worksheets;
            {
                int i = 0;
                while ((i < sheets.Count))
                {
                    Excel.Worksheet sheet = ((Excel.Worksheet)(sheets.get_Item((i + 1))));
                    if (ExcelBookService.IsSameSheetName(sheet.Name, name))
                    {
                        return sheet;
                    }
                    i = (i + 1);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Works on app.Worksheets, which belong to Excel's active workbook, so the book to be
        /// written must be active when a definition sheet is fetched. Names must match exactly. A
        /// missing sheet whose name is longer than 31 characters yields null. Otherwise a new sheet
        /// is added at Excel's default position and given the name unchanged.
        /// </summary>
        private Excel.Worksheet GetOrAddDefinitionSheet(int index, Excel.Application app, string name)
        {
            {
                int i = 0;
                while ((i < app.Worksheets.Count))
                {
                    Excel.Worksheet sheet = ((Excel.Worksheet)(app.Worksheets.get_Item((i + 1))));
                    if ((sheet.Name == name))
                    {
                        return sheet;
                    }
                    i = (i + 1);
                }
            }
            if ((name.Length > 31))
            {
                return null;
            }
            Excel.Worksheet added = ((Excel.Worksheet)(app.Worksheets.Add(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing)));
            added.Name = name;
            return added;
        }
        
        /// <summary>
        /// Counts the columns of a context sheet. Each property counts when the context shows its
        /// header or the property is a shown column. Such a property adds one more when export is
        /// enabled and it has an enumeration. Each Extend field of the view adds one. Example:
        /// three counted properties, one with an enumeration, export enabled and two Extend fields
        /// give 3 + 1 + 2 = 6.
        /// </summary>
        private static int CountColumns(Context context, TableView view)
        {
            int count = 0;
            foreach (Context.Property property in context.PropertyList)
            {
                if ((context.IsHeaderVisible || property.ShowColumn))
                {
                    count = (count + 1);
                    if (((context.IsExportEnabled && (property.Enumeration != null)) == true))
                    {
                        count = (count + 1);
                    }
                }
            }
            foreach (FieldData field in view.FieldList)
            {
                if ((field.FieldType == FieldData.FieldTypes.Extend))
                {
                    count = (count + 1);
                }
            }
            return count;
        }
        
        /// <summary>
        /// Clears the sheet and writes a context's records as one block assigned to Value2 at once.
        /// The rows are: an optional row of property Ids when AppConstants.UseCache is set, and an
        /// optional caption row when withHeader is set. Then come either the selected record alone
        /// or every view record. Each record takes one row, or one row per extend property when the
        /// context has extend fields.
        /// </summary>
        private void WriteContextSheet(Excel._Worksheet sheet, Context context, TaskWorld world, bool selectedOnly, bool withHeader)
        {
            // ClearContents removes values and formulas but keeps the formatting of the previous
            // contents.
            sheet.UsedRange.ClearContents();
            ContextData[] records = new ContextData[context.ViewRecordList.Count];
            context.ViewRecordList.CopyTo(records, 0);
            TableView view = context.CreateTableView();
            int extendedCount = context.GetExtendedCount();
            // The row count is records times the extended count, or just the extended count for a
            // selection. It gains one row for the Id row and one for the caption row; the caption
            // row also reserves an extra column. Example: 3 records, extended count 2, UseCache
            // off and a header give 3*2+1 = 7 rows.
            int rowCount = (records.Length * extendedCount);
            int columnCount = ExcelBookService.CountColumns(context, view);
            if ((((selectedOnly == true) 
                        && (context.SelectedRecord != null)) == true))
            {
                rowCount = extendedCount;
            }
            if (AppConstants.UseCache)
            {
                rowCount = (rowCount + 1);
            }
            if (withHeader)
            {
                rowCount = (rowCount + 1);
                columnCount = (columnCount + 1);
            }
            // Nothing is written, not even headers, when either dimension is zero. This happens,
            // for example, with no header, no Id row and no records.
            if (((rowCount <= 0) 
                        || (columnCount <= 0)))
            {
                return;
            }
            object[,] cells = new object[rowCount, columnCount];
            // Visible columns come ordered by key. Every row below walks them in this same order,
            // so each value lands under its own caption.
            System.Collections.Generic.SortedDictionary<int, Context.Property> columns = context.GetVisibleColumnsByOrder();
            // For export-enabled contexts, each enumerated property gets a following column for
            // the element's display name. useFormat follows IsTotalVisible and makes ToCellText
            // apply each property's Format.
            bool withEnumName = context.IsExportEnabled;
            bool useFormat = context.IsTotalVisible;
            int rowIndex = 0;
            ContextData selected;
            // The Id row holds property Ids and "<Id>_表示名" captions. It takes the first row, so
            // the caption row and the data move down by one.
            if ((AppConstants.UseCache == true))
            {
                int col = 0;
                foreach (System.Collections.Generic.KeyValuePair<int, Context.Property> pair in columns)
                {
                    Context.Property property = pair.Value;
                    cells[rowIndex, col++] = property.Id;
                    if (((withEnumName == true) 
                                && (property.Enumeration != null)))
                    {
                        cells[rowIndex, col++] = (property.Id + "_表示名");
                    }
                }
                foreach (FieldData field in view.FieldList)
                {
                    if ((field.FieldType == FieldData.FieldTypes.Extend))
                    {
                        cells[rowIndex, col++] = field.Text;
                    }
                }
                rowIndex = (rowIndex + 1);
            }
            if (withHeader)
            {
                int col = 0;
                foreach (System.Collections.Generic.KeyValuePair<int, Context.Property> pair in columns)
                {
                    Context.Property property = pair.Value;
                    cells[rowIndex, col++] = property.DisplayName;
                    if (((withEnumName == true) 
                                && (property.Enumeration != null)))
                    {
                        cells[rowIndex, col++] = (property.DisplayName + "_表示名");
                    }
                }
                // One column is skipped before the extend captions, so they start one column to
                // the right of the property captions. The extra column added to columnCount for
                // withHeader gives room for this skip.
                if ((withHeader == true))
                {
                    col = (col + 1);
                }
                // With a timeline axis, the extend captions get a leading apostrophe so Excel
                // stores them as text instead of converting them.
                string prefix = ((context.IsExtended && context.ExtendInfo.AxisHasTimeline) ? "\'" : "");
                foreach (FieldData field in view.FieldList)
                {
                    // Only top-level Extend fields, those with Level 0 or less, get captions.
                    if (((field.FieldType == FieldData.FieldTypes.Extend) 
                                && (field.Level <= 0)))
                    {
                        cells[rowIndex, col++] = (prefix + field.Text);
                    }
                }
                rowIndex = (rowIndex + 1);
            }
            // The selected record is read from world. The selected-only layout is used only when
            // world reports a record; otherwise every record is written.
            selected = world.GetSelectedRecord(context);
            if (((selectedOnly == true) 
                        && (selected != null)))
            {
                int col = 0;
                foreach (System.Collections.Generic.KeyValuePair<int, Context.Property> pair in columns)
                {
                    Context.Property property = pair.Value;
                    object value = selected[property];
                    cells[rowIndex, col++] = this.ToCellText(value, property, useFormat);
                    if (((withEnumName == true) 
                                && (property.Enumeration != null)))
                    {
                        string elementName = property.Enumeration.GetDisplayText(value);
                        cells[rowIndex, col++] = this.ToCellText(elementName);
                    }
                }
                {
                    Context.ExtendClass extend = context.ExtendInfo;
                    foreach (FieldData field in view.FieldList)
                    {
                        if ((field.FieldType == FieldData.FieldTypes.Extend))
                        {
                            // Each Extend field reads its values from one source row of the
                            // record. Extend property k goes k rows below the record's row, in
                            // this field's column.
                            int sourceRow = ((ExtendField)field).SourceRowIndex;
                            Context.Property[] extendProperties = extend.GetPropertyArray(true);
                            {
                                int k = 0;
                                while ((k < extendProperties.Length))
                                {
                                    cells[(k + rowIndex), col] = this.ToCellText(selected[extendProperties[k], sourceRow], extendProperties[k], useFormat);
                                    k = (k + 1);
                                }
                            }
                            col = (col + 1);
                        }
                        else
                        {
                            if (((field.FieldType == FieldData.FieldTypes.Header) 
                                        && ((extend != null) 
                                        && (extend.ContentContext != null))))
                            {
                                // A Header field column receives the extend property labels, one
                                // per row, capped at extendedCount rows.
                                this.WriteExtendLabels(cells, rowIndex, col, extend.GetPropertyArray(true), extendedCount);
                                col = (col + 1);
                            }
                        }
                    }
                    // A selected record spans extendedCount rows, whatever was written into them.
                    rowIndex = (rowIndex + extendedCount);
                }
            }
            else
            {
                // Progress for the record loop goes through a separate tracker from
                // NotificationService, one step per record.
                ProgressTracker tracker = this.project.DataHub.GetService<NotificationService>().CreateReporter();
                tracker.StartProgress(records.Length);
                foreach (ContextData record in records)
                {
                    // rowSpan stays 1 unless the context has Extend fields; then it equals the
                    // number of extend properties, so the next record starts below all of them.
                    // Example: extend properties Qty and Price make each record take two rows,
                    // with Qty values in the first and Price values in the second.
                    int rowSpan = 1;
                    int col = 0;
                    foreach (System.Collections.Generic.KeyValuePair<int, Context.Property> pair in columns)
                    {
                        Context.Property property = pair.Value;
                        object value = record[property];
                        cells[rowIndex, col++] = this.ToCellText(value, property, useFormat);
                        if (((withEnumName == true) 
                                    && (property.Enumeration != null)))
                        {
                            string elementName = property.Enumeration.GetDisplayText(value);
                            cells[rowIndex, col++] = this.ToCellText(elementName);
                        }
                    }
                    {
                        Context.ExtendClass extend = context.ExtendInfo;
                        if ((extend != null))
                        {
                            Context.Property[] extendProperties = extend.GetPropertyArray(true);
                            foreach (FieldData field in view.FieldList)
                            {
                                if ((field.FieldType == FieldData.FieldTypes.Extend))
                                {
                                    int sourceRow = ((ExtendField)field).SourceRowIndex;
                                    {
                                        int k = 0;
                                        while ((k < extendProperties.Length))
                                        {
                                            cells[(k + rowIndex), col] = this.ToCellText(record[extendProperties[k], sourceRow], extendProperties[k], useFormat);
                                            k = (k + 1);
                                        }
                                    }
                                    rowSpan = extendProperties.Length;
                                    col = (col + 1);
                                }
                                else
                                {
                                    if (((field.FieldType == FieldData.FieldTypes.Header) 
                                                && ((context.ExtendInfo != null) 
                                                && (context.ExtendInfo.ContentContext != null))))
                                    {
                                        this.WriteExtendLabels(cells, rowIndex, col, extendProperties, extendedCount);
                                        col = (col + 1);
                                    }
                                }
                            }
                        }
                        tracker.AdvanceProgress();
                        rowIndex = (rowIndex + rowSpan);
                    }
                }
                tracker.EndProgress();
            }
            // Column formats are set before the values are written. Integer properties get the
            // text format "@", so Excel keeps the written values as text. Other properties get the
            // locale's general format, and enumeration display-name columns get text. Each range
            // runs from row 2 to the last row written. formatColumn advances in step with the
            // columns filled above.
            int formatColumn = 1;
            foreach (System.Collections.Generic.KeyValuePair<int, Context.Property> pair in columns)
            {
                Context.Property property = pair.Value;
                string letters = this.ToColumnLetters(formatColumn);
                Excel.Range range = sheet.get_Range((letters + "2"), (letters + rowIndex.ToString()));
                if ((property.DataType == Model.DataTypes.Integer))
                {
                    range.NumberFormatLocal = "@";
                }
                else
                {
                    range.NumberFormatLocal = "G/標準";
                }
                formatColumn = (formatColumn + 1);
                if (((withEnumName == true) 
                            && (property.Enumeration != null)))
                {
                    letters = this.ToColumnLetters(formatColumn);
                    range = sheet.get_Range((letters + "2"), (letters + rowIndex.ToString()));
                    range.NumberFormatLocal = "@";
                    formatColumn = (formatColumn + 1);
                }
            }
            // The target range starts at A1 and spans columnCount columns and exactly the rowIndex
            // rows that were filled. Cells left null in the array arrive in Excel as empty cells.
            string lastCell = (this.ToColumnLetters(columnCount) + rowIndex.ToString());
            sheet.get_Range("A1", lastCell).Value2 = cells;
            // Sheets whose name starts with "Data" keep their name. All other sheets take the
            // sanitized context Id.
            if ((sheet.Name.IndexOf("Data") != 0))
            {
                sheet.Name = this.SanitizeSheetName(context.Id);
            }
        }
        
        // 展開の項目名を、レコードの行から下へ最大count行まで列colに書く
        private void WriteExtendLabels(object[,] cells, int rowIndex, int col, Context.Property[] properties, int count)
        {
            int labelRow = 0;
            foreach (Context.Property labelProperty in properties)
            {
                if ((labelRow < count))
                {
                    cells[(labelRow + rowIndex), col] = labelProperty.DisplayName;
                    labelRow = (labelRow + 1);
                }
            }
        }
        
        // 範囲の値を1から始まる2次元配列で返す。1つのセルだけの範囲(空のシートを含む)は配列でなくそのセルの値を返すので、1行1列の配列にする
        private object[,] GetRangeValues(Excel.Range range)
        {
            object[,] values = (range.Value as object[,]);
            if ((values == null))
            {
                // Array.CreateInstance with lower bounds 1,1 gives the same 1-based indexing that
                // Range.Value uses for multi-cell ranges. Callers can therefore index [1,1] either
                // way.
                values = ((object[,])(System.Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 })));
                values[1, 1] = range.Value;
            }
            return values;
        }
        
        /// <summary>
        /// A null display name becomes a lone apostrophe, which Excel shows as an empty text cell.
        /// </summary>
        private string ToCellText(string text)
        {
            if ((text == null))
            {
                text = "\'";
            }
            return text;
        }
        
        /// <summary>
        /// Converts a value for a cell. Null becomes a lone apostrophe. With useFormat and a
        /// property format, the formatted string gets a leading apostrophe so Excel keeps it as
        /// text. Without a format, the value is converted by Model.CastString and left for Excel to
        /// interpret.
        /// </summary>
        private string ToCellText(object value, Context.Property property, bool useFormat)
        {
            string text;
            if ((value == null))
            {
                text = "\'";
            }
            else
            {
                if (((useFormat && !string.IsNullOrEmpty(property.Format)) == true))
                {
                    text = ("\'" + Model.CastString(value, property.Format));
                }
                else
                {
                    text = Model.CastString(value);
                }
            }
            return text;
        }
        
        /// <summary>
        /// Replaces each listed character with an underscore; the list holds half-width and
        /// full-width forms plus '/'. One character is replaced by one, so "A:B/C" becomes "A_B_C"
        /// and the length is kept.
        /// </summary>
        private string SanitizeSheetName(string name)
        {
            string[] invalidChars = new string[] {
                    ":",
                    "\\",
                    "?",
                    "*",
                    "[",
                    "]",
                    "：",
                    "￥",
                    "？",
                    "＊",
                    "[",
                    "]",
                    "/"};
            string replacement = "_";
            foreach (string invalid in invalidChars)
            {
                name = name.Replace(invalid, replacement);
            }
            return name;
        }
        
        /// <summary>
        /// Converts a 1-based column number to Excel letters using bijective base 26. Subtracting
        /// one before each step maps 1 to A and 26 to Z without a zero digit. Example: 28 gives
        /// remainder 1 ('B') and quotient 1, which gives 'A', so "AB". 26 gives 'Z' with quotient
        /// 0, so "Z".
        /// </summary>
        private string ToColumnLetters(int column)
        {
            // 26進数で
            char baseLetter = 'A';
            string letters = "";
            do
            {
                letters = ((char)((((column - 1) % 26) + baseLetter))).ToString() + letters;
                column = ((column - 1) 
                            / 26);
            }
            while ((column != 0));
            return letters;
        }
        
        /// <summary>
        /// Writes the sheet "区分": one row per enumeration, followed by one row per element with its
        /// name, value and data type. Throws when the sheet cannot be obtained. The table holds a
        /// header plus one row per enumeration and per element, and ten columns. Example: two
        /// enumerations of 3 and 2 elements give 1 + 2 + 5 = 8 rows, written as A1:J8.
        /// </summary>
        private void WriteEnumerationSheet(Excel.Application app, int index)
        {
            Excel._Worksheet sheet = this.GetOrAddDefinitionSheet(index, app, "区分");
            if ((sheet == null))
            {
                // シートが作れない（同名のみが存在するなど）ので制御を戻す
                throw new System.Exception("シートを生成できません。");
            }
            sheet.Activate();
            sheet.UsedRange.ClearContents();
            int rowCount = 0;
            // 列数
            int columnCount = 10;
            foreach (Enumeration enumeration in this.project.enumerations)
            {
                rowCount = (rowCount + enumeration.ElementList.Count);
            }
            rowCount = (rowCount + this.project.enumerations.Count);
            object[,] table = new object[(rowCount + 1), columnCount];
            int row = 0;
            // 見出し
            table[row, 0] = "区分";
            table[row, 1] = "表示名";
            table[row, 2] = "値";
            table[row, 3] = "データ型";
            row = (row + 1);
            foreach (Enumeration enumeration in this.project.enumerations)
            {
                table[row, 0] = enumeration.Id;
                row = (row + 1);
                foreach (Enumeration.Element element in enumeration.ElementList)
                {
                    table[row, 1] = element.Name;
                    table[row, 2] = Model.CastString(element.Value);
                    table[row, 3] = Model.GetDataTypeKeyword(enumeration.DataType);
                    row = (row + 1);
                }
            }
            string lastCell = (this.ToColumnLetters(columnCount) + row.ToString());
            sheet.get_Range("A1", lastCell).Value2 = table;
        }
        
        /// <summary>
        /// Uses the same layout for entities: an entity row, then one row per attribute with its
        /// data type. When the attribute has a relation, the row also holds the relation Id, the
        /// other entity and that entity's attribute.
        /// </summary>
        private void WriteEntitySheet(Excel.Application app, int index)
        {
            Excel._Worksheet sheet = this.GetOrAddDefinitionSheet(index, app, "エンティティ");
            if ((sheet == null))
            {
                // シートが作れない（同名のみが存在するなど）ので制御を戻す
                throw new System.Exception("シートを生成できません。");
            }
            sheet.Activate();
            sheet.UsedRange.ClearContents();
            int rowCount = 0;
            // 列数
            int columnCount = 10;
            foreach (Entity entity in this.project.EntityList)
            {
                rowCount = (rowCount + entity.AttributeList.Count);
            }
            rowCount = (rowCount + this.project.EntityList.Count);
            object[,] table = new object[(rowCount + 1), columnCount];
            int row = 0;
            // 見出し
            table[row, 0] = "エンティティ";
            table[row, 1] = "属性名";
            table[row, 2] = "データ型";
            table[row, 3] = "連結ID";
            table[row, 4] = "連結先";
            table[row, 5] = "連結属性";
            row = (row + 1);
            foreach (Entity entity in this.project.EntityList)
            {
                table[row, 0] = entity.Id;
                row = (row + 1);
                foreach (Entity.Attribute attribute in entity.AttributeList)
                {
                    table[row, 1] = attribute.Id;
                    table[row, 2] = Model.GetDataTypeKeyword(attribute.DataType);
                    Entity.Relation relation = attribute.Relation;
                    if ((relation != null))
                    {
                        table[row, 3] = relation.Id;
                        table[row, 4] = relation.AwayEntity.Id;
                        table[row, 5] = relation.AwayAttribute.Id;
                    }
                    row = (row + 1);
                }
            }
            string lastCell = (this.ToColumnLetters(columnCount) + row.ToString());
            sheet.get_Range("A1", lastCell).Value2 = table;
        }
        
        /// <summary>
        /// Writes "コンテキスト" in three groups from GetSortedContextList: panel contexts, then
        /// connection contexts, then intermediary contexts. Each context row is followed by its
        /// property rows. The table is sized from ContextClassList, one row per context plus one
        /// per property. Panel rows name the first frame containing the context and its group, and
        /// connection rows name the connection. Extended contexts also describe their axis and
        /// content contexts.
        /// </summary>
        private void WriteContextDefinitionSheet(Excel.Application app, int index)
        {
            Excel._Worksheet sheet = this.GetOrAddDefinitionSheet(index++, app, "コンテキスト");
            if ((sheet == null))
            {
                // シートが作れない（同名のみが存在するなど）ので制御を戻す
                throw new System.Exception("シートを生成できません。");
            }
            sheet.Activate();
            sheet.UsedRange.ClearContents();
            int rowCount = 0;
            // 列数
            int columnCount = 14;
            foreach (Context context in this.project.ContextClassList)
            {
                rowCount = (rowCount + context.PropertyList.Count);
            }
            rowCount = (rowCount + this.project.ContextClassList.Count);
            object[,] table = new object[(rowCount + 1), columnCount];
            int row = 0;
            // 見出し
            table[row, 0] = "コンテキスト";
            table[row, 1] = "種別";
            table[row, 2] = "情報1";
            table[row, 3] = "情報2";
            table[row, 4] = "展開内容";
            table[row, 5] = "項目名";
            table[row, 6] = "表示名";
            table[row, 7] = "エンティティ";
            table[row, 8] = "属性名";
            table[row, 9] = "データ型";
            table[row, 10] = "区分名";
            table[row, 11] = "計算式";
            table[row, 12] = "初期値";
            table[row, 13] = "フォーマット";
            row = (row + 1);
            foreach (Context context in this.project.GetSortedContextList(Context.UseType.Panel))
            {
                table[row, 0] = context.Id;
                table[row, 1] = Context.ToDisplayName(context.ContextType);
                if ((context.ContextType == Context.UseType.Panel))
                {
                    foreach (Frame frame in this.project.FrameList)
                    {
                        if (frame.Contains(context))
                        {
                            table[row, 2] = frame.Id;
                            table[row, 3] = frame.GroupName;
                            break;
                        }
                    }
                }
                if (context.IsExtended)
                {
                    string extendText = ("展開軸:" + context.ExtendInfo.AxisContext.Id);
                    extendText = (extendText + (", 展開内容:" + context.ExtendInfo.ContentContext.Id));
                    table[row, 4] = extendText;
                }
                row = (row + 1);
                this.WritePropertyRows(table, ref row, context);
            }
            foreach (Context context in this.project.GetSortedContextList(Context.UseType.Connect))
            {
                table[row, 0] = context.Id;
                table[row, 1] = Context.ToDisplayName(context.ContextType);
                if ((context.Connection != null))
                {
                    table[row, 2] = context.Connection.Name;
                    table[row, 3] = context.Connection.PersistenceName;
                }
                row = (row + 1);
                this.WritePropertyRows(table, ref row, context);
            }
            foreach (Context context in this.project.GetSortedContextList(Context.UseType.Intermediary))
            {
                table[row, 0] = context.Id;
                table[row, 1] = Context.ToDisplayName(context.ContextType);
                row = (row + 1);
                this.WritePropertyRows(table, ref row, context);
            }
            this.WriteRows(sheet, table);
        }
        
        /// <summary>
        /// Writes the table one row at a time. Array.Copy treats the 2-D array as row-major, so
        /// offset row * columnCount is the start of that row. Example: with 14 columns, table row 2
        /// starts at element 28 and lands in A3:N3. A row whose write throws is skipped without
        /// notice, and each range COM object is released right after use.
        /// </summary>
        private void WriteRows(Excel._Worksheet sheet, object[,] table)
        {
            int columnCount = table.GetLength(1);
            int rowCount = table.GetLength(0);
            object[,] rowBuffer = new object[1, columnCount];
            for (int row = 0; (row < rowCount); row = (row + 1))
            {
                System.Array.Copy(table, (row * columnCount), rowBuffer, 0, columnCount);
                string rowNumber = (row + 1).ToString();
                string lastCell = (this.ToColumnLetters(columnCount) + rowNumber);
                Excel.Range range = sheet.get_Range(("A" + rowNumber), lastCell);
                try
                {
                    range.Value2 = rowBuffer;
                }
                catch (System.Exception)
                {
                }
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(range);
            }
        }
        
        /// <summary>
        /// Fills columns 5 to 13 of one row per property and advances the caller's row through ref,
        /// so the next context starts below the last property. Reads context.EntityClass.Id for
        /// every property.
        /// </summary>
        private void WritePropertyRows(object[,] table, ref int row, Context context)
        {
            foreach (Context.Property property in context.PropertyList)
            {
                table[row, 5] = property.Id;
                table[row, 6] = property.DisplayName;
                table[row, 7] = context.EntityClass.Id;
                table[row, 8] = ((property.Attribute == null) ? null : property.Attribute.Id);
                table[row, 9] = Model.GetDataTypeKeyword(property.DataType);
                table[row, 10] = ((property.Enumeration == null) ? null : property.Enumeration.Id);
                table[row, 11] = property.FormulaText;
                table[row, 12] = property.ConditionText;
                table[row, 13] = property.Format;
                row = (row + 1);
            }
        }
        
        /// <summary>
        /// Writes "連携": a row per relation with its type and its home and away contexts. Key
        /// correspondences follow, labelled 条件1, 条件2 and so on, then value correspondences with
        /// their default expression. The table reserves three rows per relation beyond its
        /// correspondences, plus the header row.
        /// </summary>
        private void WriteRelationSheet(Excel.Application app, int index)
        {
            Excel._Worksheet sheet = this.GetOrAddDefinitionSheet(index++, app, "連携");
            if ((sheet == null))
            {
                // シートが作れない（同名のみが存在するなど）ので制御を戻す
                throw new System.Exception("シートを生成できません。");
            }
            sheet.Activate();
            sheet.UsedRange.ClearContents();
            int rowCount = 0;
            // 列数
            int columnCount = 10;
            foreach (Context.Relation relation in this.project.contextRelations)
            {
                rowCount = (rowCount + (relation.KeyCorrespondences.Count + relation.ValueCorrespondences.Count));
            }
            rowCount = (rowCount + (this.project.contextRelations.Count * 3));
            object[,] table = new object[(rowCount + 1), columnCount];
            int row = 0;
            // 見出し
            table[row, 0] = "連携ID";
            table[row, 1] = "連携種別";
            table[row, 2] = "連携元コンテキスト";
            table[row, 3] = "連携先コンテキスト";
            table[row, 4] = "項目名";
            table[row, 5] = "連携元項目";
            table[row, 6] = "連携先項目";
            table[row, 7] = "既定値";
            row = (row + 1);
            foreach (Context.Relation relation in this.project.contextRelations)
            {
                table[row, 0] = relation.Id;
                table[row, 1] = Context.Relation.RelationTypeLabel(relation.RelationType);
                table[row, 2] = ((relation.HomeContext == null) ? null : relation.HomeContext.Id);
                table[row, 3] = ((relation.AwayContext == null) ? null : relation.AwayContext.Id);
                row = (row + 1);
                int conditionNumber = 0;
                foreach (Context.Relation.Correspondence key in relation.KeyCorrespondences)
                {
                    conditionNumber = (conditionNumber + 1);
                    table[row, 4] = ("条件" + conditionNumber);
                    table[row, 5] = ((key.Home == null) ? null : key.Home.Id);
                    table[row, 6] = ((key.Away == null) ? null : key.Away.Id);
                    row = (row + 1);
                }
                foreach (Context.Relation.Correspondence value in relation.ValueCorrespondences)
                {
                    table[row, 4] = "転記内容";
                    table[row, 5] = ((value.Home == null) ? null : value.Home.Id);
                    table[row, 6] = ((value.Away == null) ? null : value.Away.Id);
                    table[row, 7] = value.ValueExpr;
                    row = (row + 1);
                }
            }
            this.WriteRows(sheet, table);
        }
        
        /// <summary>
        /// Writes "コマンド". Each user command that is not a system command gets a row with its target
        /// sheet and panel, using empty text when absent. One row per action follows, with the
        /// action's display name, modifier and first three parameters. Rows are reserved for every
        /// command, system ones included.
        /// </summary>
        private void WriteCommandSheet(Excel.Application app, int index)
        {
            Excel._Worksheet sheet = this.GetOrAddDefinitionSheet(index++, app, "コマンド");
            if ((sheet == null))
            {
                // シートが作れない（同名のみが存在するなど）ので制御を戻す
                throw new System.Exception("シートを生成できません。");
            }
            sheet.Activate();
            sheet.UsedRange.ClearContents();
            int rowCount = 0;
            // 列数
            int columnCount = 10;
            int commandRows = 0;
            foreach (UserCommand command in this.project.userCommands)
            {
                commandRows = (commandRows + (command.ActionList.Count + 1));
            }
            rowCount = (rowCount + commandRows);
            object[,] table = new object[(rowCount + 1), columnCount];
            int row = 0;
            // 見出し
            table[row, 0] = "コマンドID";
            table[row, 1] = "シート";
            table[row, 2] = "パネル";
            table[row, 3] = "種別";
            table[row, 4] = "指定内容";
            table[row, 5] = "引数1";
            table[row, 6] = "引数2";
            table[row, 7] = "引数3";
            row = (row + 1);
            foreach (UserCommand command in this.project.userCommands)
            {
                if ((command.IsSystemCommand == false))
                {
                    table[row, 0] = command.Id;
                    table[row, 1] = ((command.TargetSheet == null) ? "" : command.TargetSheet.Id);
                    table[row, 2] = ((command.TargetContext == null) ? "" : command.TargetContext.Id);
                    row = (row + 1);
                    foreach (UserAction action in command.ActionList)
                    {
                        table[row, 3] = action.Info.DisplayName;
                        table[row, 4] = action.Modifier;
                        table[row, 5] = action.GetParameterString(0);
                        table[row, 6] = action.GetParameterString(1);
                        table[row, 7] = action.GetParameterString(2);
                        row = (row + 1);
                    }
                }
            }
            this.WriteRows(sheet, table);
        }
        
        /// <summary>
        /// Writes "シート": a row per frame with its title and menu group, then one row per context in
        /// its context list. RebuildContextList(false) runs on every frame here, so exporting
        /// definitions also rebuilds those lists.
        /// </summary>
        private void WriteFrameSheet(Excel.Application app, int index)
        {
            Excel._Worksheet sheet = this.GetOrAddDefinitionSheet(index++, app, "シート");
            if ((sheet == null))
            {
                // シートが作れない（同名のみが存在するなど）ので制御を戻す
                throw new System.Exception("シートを生成できません。");
            }
            sheet.Activate();
            sheet.UsedRange.ClearContents();
            int rowCount = 0;
            // 列数
            int columnCount = 10;
            foreach (Frame frame in this.project.FrameList)
            {
                rowCount = (rowCount + frame.ContextCount);
            }
            rowCount = (rowCount + this.project.FrameList.Count);
            object[,] table = new object[(rowCount + 1), columnCount];
            int row = 0;
            // 見出し
            table[row, 0] = "シートID";
            table[row, 1] = "タイトル";
            table[row, 2] = "メニュー";
            table[row, 3] = "パネル";
            row = (row + 1);
            foreach (Frame frame in this.project.FrameList)
            {
                table[row, 0] = frame.Id;
                table[row, 1] = frame.Title;
                table[row, 2] = frame.GroupName;
                row = (row + 1);
                frame.RebuildContextList(false);
                foreach (Context context in frame.ContextList)
                {
                    table[row, 3] = context.Id;
                    row = (row + 1);
                }
            }
            this.WriteRows(sheet, table);
        }
        
        /// <summary>
        /// Exports the project definitions into workbooks in the project folder, named after the
        /// project; a name is asked for first when none is set. Returns false when Excel is
        /// unavailable or the name dialog is cancelled. With separateBooks, each of the six sheets
        /// goes into its own book, such as "&lt;name&gt;_区分.xlsx"; otherwise all six go into
        /// "&lt;name&gt;.xlsx". Each Write*Sheet writes into Excel's active workbook, so its book
        /// must be opened or created right before the sheet is written.
        /// </summary>
        public bool ExportDefinitions(bool separateBooks)
        {
            if ((this.EnsureExcel() == false))
            {
                Startup.ShowError("CTX-22E", "Excelが利用できません。", "Excel入力");
                return false;
            }
            string name = this.EnsureProjectName();
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            this.progress.SetProgressMessage("データをExcelに送信しています...");
            string folder = this.project.GetProjectFolder();
            if ((separateBooks == true))
            {
                this.progress.SetWating(true);
                string path = System.IO.Path.Combine(folder, (name + "_区分.xlsx"));
                Excel._Workbook enumerationBook = this.OpenOrCreateDefinitionBook(this.excelApp, path);
                this.WriteEnumerationSheet(this.excelApp, 0);
                enumerationBook.Save();
                path = System.IO.Path.Combine(folder, (name + "_エンティティ.xlsx"));
                Excel._Workbook entityBook = this.OpenOrCreateDefinitionBook(this.excelApp, path);
                this.WriteEntitySheet(this.excelApp, 0);
                entityBook.Save();
                path = System.IO.Path.Combine(folder, (name + "_連携.xlsx"));
                Excel._Workbook relationBook = this.OpenOrCreateDefinitionBook(this.excelApp, path);
                this.WriteRelationSheet(this.excelApp, 0);
                relationBook.Save();
                path = System.IO.Path.Combine(folder, (name + "_コマンド.xlsx"));
                Excel._Workbook commandBook = this.OpenOrCreateDefinitionBook(this.excelApp, path);
                this.WriteCommandSheet(this.excelApp, 0);
                commandBook.Save();
                path = System.IO.Path.Combine(folder, (name + "_コンテキスト.xlsx"));
                Excel._Workbook contextBook = this.OpenOrCreateDefinitionBook(this.excelApp, path);
                this.WriteContextDefinitionSheet(this.excelApp, 0);
                contextBook.Save();
                path = System.IO.Path.Combine(folder, (name + "_シート.xlsx"));
                Excel._Workbook frameBook = this.OpenOrCreateDefinitionBook(this.excelApp, path);
                this.WriteFrameSheet(this.excelApp, 0);
                frameBook.Save();
                this.excelApp.Visible = true;
                this.logger.Success("定義内容をExcelに出力しました。" + path);
                this.progress.SetWating(false);
            }
            else
            {
                string path = System.IO.Path.Combine(folder, (name + ".xlsx"));
                Excel._Workbook book = this.OpenOrCreateDefinitionBook(this.excelApp, path);
                try
                {
                    this.progress.SetWating(true);
                    // Seven steps: one per sheet for six sheets, plus one for the save.
                    this.progress.SetProgressStart(7);
                    this.excelApp.Visible = true;
                    int sheetIndex = 0;
                    this.WriteEnumerationSheet(this.excelApp, sheetIndex++);
                    this.progress.SetProgressAdd();
                    this.WriteEntitySheet(this.excelApp, sheetIndex++);
                    this.progress.SetProgressAdd();
                    this.WriteContextDefinitionSheet(this.excelApp, sheetIndex++);
                    this.progress.SetProgressAdd();
                    this.WriteRelationSheet(this.excelApp, sheetIndex++);
                    this.progress.SetProgressAdd();
                    this.WriteCommandSheet(this.excelApp, sheetIndex++);
                    this.progress.SetProgressAdd();
                    this.WriteFrameSheet(this.excelApp, sheetIndex++);
                    this.progress.SetProgressAdd();
                    book.Save();
                    this.progress.SetProgressAdd();
                    this.logger.Success("定義内容をExcelに出力しました。" + path);
                }
                finally
                {
                    this.progress.SetWating(false);
                    this.progress.SetProgressEnd();
                }
            }
            return true;
        }
        
        /// <summary>
        /// Asks for the application name until a non-empty one is entered; OK with empty input asks
        /// again. Cancel sets the project name to null and returns null, which makes
        /// ExportDefinitions stop.
        /// </summary>
        internal string EnsureProjectName()
        {
            while ((string.IsNullOrEmpty(this.project.Name) == true))
            {
                InputDialog dialog = new InputDialog("業務アプリ名の入力");
                if ((dialog.ShowDialog() == DialogResult.OK))
                {
                    this.project.Name = dialog.InputText;
                }
                else
                {
                    this.project.Name = null;
                    break;
                }
            }
            return this.project.Name;
        }
        
        /// <summary>
        /// Opens the book at path, or creates one and saves it there at once, so the caller's later
        /// Save writes to that file. Opening or adding a book also makes it active for the
        /// Write*Sheet calls that follow. The file format comes from SaveWorkbook, which gives the
        /// .xlsx names used here the default format. Returns null after showing an error.
        /// </summary>
        private Excel._Workbook OpenOrCreateDefinitionBook(Excel.Application app, string path)
        {
            Excel._Workbook workbook = null;
            try
            {
                if (System.IO.File.Exists(path))
                {
                    workbook = app.Workbooks.Open(path, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                }
                else
                {
                    workbook = app.Workbooks.Add(System.Reflection.Missing.Value);
                    this.SaveWorkbook(path, workbook);
                }
            }
            catch (System.Exception ex)
            {
                Startup.ShowError("CTX-17X", "Excelの起動", ex);
                this.progress.SetProgressMessage("");
                return null;
            }
            finally
            {
                this.progress.SetWating(false);
            }
            return workbook;
        }
    }
}
