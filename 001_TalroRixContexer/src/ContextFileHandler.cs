/*
 * Reads a context's records from a local text file or an HTTP resource and writes them back to a
 * file, while subclasses define the line format through the abstract hooks. Read resolves the file
 * name, asking for a folder or file when needed, then loads all bytes and counts lines. It lets
 * the subclass initialize its reader and loops over HasMoreRecords and ReadRecordValues, matching
 * each row to an existing record by primary key or creating a new one. Write emits an optional
 * header block and one line per record into a temporary file through WriteHeaderCell and
 * WriteDataCell, moves that file over the target and clears change flags. InitializeReader has to
 * run before HasMoreRecords and the other read hooks, and the credential cache is static, so every
 * instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 区切りの設定が不要なファイルタイプのデータ永続化を扱うクラス
    /// </summary>
    abstract class ContextFileHandler : DataPersistence
	{
		#region パラメータの名前

		// パラメータ用の定数
		internal const string OptionHasHeaderLine = "HasHeaderLine";
		/// <summary>
		/// Read in Write with a default of true; when false, the offset lines are still written but
		/// left empty.
		/// </summary>
		internal const string OptionWriteHeaderLine = "WriteHeaderLine";
		/// <summary>
		/// Default false; passed as forceQuote to both WriteHeaderCell and WriteDataCell.
		/// </summary>
		internal const string OptionForceDoubleQuote = "ForceDoubleQuote";
		/// <summary>
		/// Default false; when true, a missing local file is logged and Read returns true instead
		/// of reporting a failure.
		/// </summary>
		internal const string OptionIgnoreNotExist = "IgnoreNotExist";
		/// <summary>
		/// Default true; when false, only ViewRecordList is written, yet change flags are still
		/// cleared on every record in DataList afterward.
		/// </summary>
		internal const string OptionWriteAllRecord = "WriteAllRecord";
		internal const string OptionRotateDateTimeFormat = "RotateDateTimeFormat";
		/// <summary>
		/// Default false; when true, header reading keeps calling ReadHeaderProperties until it
		/// returns a non-null list, instead of making a single attempt.
		/// </summary>
		internal const string OptionStartReadFromFilledLine = "StartReadFromFilledLine";
		internal const string OptionTextEncoding = "TextEncoding";
        #endregion

        internal static string currentFileName;

		#region スタティックメンバ
		/// <summary>
		/// 文字コードを取得します。
		/// </summary>
		internal static Encoding ShiftJisEncoding = FileUtils.GetShiftJISEncoding();
        #endregion

        #region データメンバ

        /// <summary>
        /// ストリームを保持します。
        /// </summary>
        protected Stream contentStream;

        /// <summary>
        /// ネットワーク接続時の認証情報を保持します。
        /// </summary>
        private static System.Net.NetworkCredential cachedCredential;

        /// <summary>
        /// 認証情報を保持している接続先を保持します。
        /// </summary>
        private static string cachedCredentialHost;

        #endregion

        #region オーバーライドメンバ

        /// <summary>
        /// オーバーライドされたとき、コンテキストのプロパティリストを取得します。
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected abstract List<Context.Property> ReadHeaderProperties(Context context);

        /// <summary>
        /// オーバーライドされたとき、プロパティと値の対応テーブルを読み込みます。
        /// </summary>
        /// <param name="context"></param>
        /// <param name="map"></param>
        /// <param name="propertyList"></param>
        protected abstract void ReadRecordValues(Context context, Dictionary<Context.Property, string> map, List<Context.Property> propertyList);

		/// <summary>
		/// オーバーライドされたとき、拡張部分の読み込みを行います。
		/// </summary>
		/// <param name="context"></param>
		/// <param name="data"></param>
		protected abstract void ReadExtendedData(Context context, ContextData data);

        /// <summary>
        /// オーバーライドされたとき、プロパティの名前を書き出します。
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="line"></param>
        /// <param name="p"></param>
        /// <param name="value"></param>
        /// <param name="forceQuote"></param>
        protected abstract void WriteHeaderCell(StreamWriter writer, ref string line, Context.Property p, string value, bool forceQuote);

        /// <summary>
        /// オーバーライドされたとき、指定されたプロパティと、データ対応表より、指定値を書き出します。
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="property"></param>
        /// <param name="source"></param>
        /// <param name="line"></param>
        /// <param name="forceQuote"></param>
        protected abstract void WriteDataCell(StreamWriter writer, Context.Property property, ContextData source, ref string line, bool forceQuote);

		/// <summary>
		/// オーバーライドされたとき、指定したバイトデータを読み込みます。
		/// </summary>
		/// <param name="source"></param>
		protected abstract void InitializeReader(byte[] source, Encoding encoding);

        /// <summary>
        /// オーバーライドされたとき、読み込むレコードが残っているかどうかを取得します。
        /// </summary>
        /// <returns></returns>
        protected abstract bool HasMoreRecords();

        #endregion

        #region 初期化

        /// <summary>
        /// 指定したマネージャを使用して、「ContextFileHandler」クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="manager">この永続オブジェクトを保持するデータ管理者</param>
        internal ContextFileHandler(DataManager manager)
			: base(manager)
		{
		}
		#endregion

		#region プロパティ

		/// <summary>
		/// ファイルシステムへの読み書きが必要かどうかを表す値を取得します。
		/// </summary>
		public override bool IsFileSystem
		{
			get { return true; }
		}

		/// <summary>
		/// 読み書き時にメインスレッドが必要かどうかを表す値を取得します。
		/// </summary>
		public override bool RequireMainThread
		{
			// Reads and writes run off the UI thread; every dialog in this class is marshalled
			// explicitly through UIInvokeService or asked for through DialogService.
			get{ return false; }
		}
        #endregion

		#region インターフェースの実装

		/// <summary>
		/// 読み書きするファイルタイプを表す文字列を取得します。
		/// </summary>
		/// <returns></returns>
		public override string[] GetDataTypeList()
		{
			return new[] { "文字列" };
		}
		#endregion

		#region ファイルからの読込

		/// <summary>
		/// コンテキストからの設定に基づき読み込みを行います。
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public override bool Read(Context.ConnectionClass connection)
		{

			// ファイル名を取得する
			var fi = connection.GetRotatedFileName(false);

			// With a time-stamped read file name, a missing file is logged and skipped instead of
			// reported as a failure.
			var canSkip = connection.HasReadTimeStampFileName;
			return Read(connection.Context, fi, canSkip, connection.OverWrite);
		}

		/// <summary>
		/// 指定したコンテキストからの設定に基づき読み込みを行います。
		/// </summary>
		/// <param name="context"></param>
		/// <param name="fileName"></param>
		/// <param name="canSkip"></param>
		/// <param name="isOverWrite"></param>
		/// <returns></returns>
		internal bool Read(Context context, string fileName, bool canSkip, bool isOverWrite)
		{
			var connection = context.Connection;

			// 共通フォルダが無い場合は、フォルダ選択ダイアログを呼び出す
			if (connection.FolderType == Context.ConnectionClass.FolderTypeType.CommonPath
				&& !System.IO.Directory.Exists(context.Project.GetDefaultPath()) && errorCount == 0)
			{
				// The folder dialog runs on the UI thread through the service, and it is offered
				// only while errorCount is zero.
				UIInvokeService uiService = manager.GetService<UIInvokeService>();
				uiService.InvokeUI(delegate
				{
					// 共通フォルダが見つかりません
					var dialog = new FolderBrowserDialog();
					dialog.Description = "共通フォルダが見つかりませんでした。\n" 
                        + context.Project.GetDefaultPath();

                    // A chosen folder becomes the project's CustomDirectory, and the rotated name
                    // is then computed against it.
                    if (dialog.ShowDialog(uiService.Main) == DialogResult.OK)
                    {
                        context.Project.CustomDirectory = dialog.SelectedPath;

					}
					// This runs whether or not a folder was chosen, so the fileName handed to this
					// overload is replaced by the connection's rotated name whenever the prompt is
					// shown.
					fileName = connection.GetRotatedFileName(false);
				});
			}

			// ファイル名が空の場合
			if (string.IsNullOrEmpty(fileName))
			{
                NotifyWarning("CTD-01W", "ファイル名が指定されていません。", context);
                return false;
            }

			// 指定したファイル名がディレクトリの場合
			if (!FileUtils.IsHttpUrl(fileName))
			{
				// A name ending in '*' stands for a directory, and the user picks a concrete file
				// in it; for example, C:\data\* opens the dialog in C:\data.
				if (fileName.EndsWith("*"))
				{
					// ダイアログでファイルを指定してもらう
					fileName = ShowOpenFileDialog(Path.GetDirectoryName(fileName), context.DisplayName);

					// ファイル名が空の場合
					if (string.IsNullOrEmpty(fileName))
					{
                        NotifyWarning("CTD-02W", "読込み元のファイルを選択してください。", context);
                        return false;
					}
				}

				// ファイルが存在しない場合
				else if (!File.Exists(fileName))
				{
					// ファイルが存在しない場合は存在しないファイルを飛ばすオプションが付いている場合は
					bool ignoreNotExist = connection.GetParameterBool(OptionIgnoreNotExist, false);
					// Skipping returns true before ResetRecords, so the context keeps whatever
					// records it already had.
					if (canSkip || ignoreNotExist)
					{
						WriteLog("ファイルが存在しないため読み込まれませんでした。ファイル名:" + fileName);
						return true;
					}

					// すでに同様のファイルが存在しない旨のエラーを報告している場合は
					if (!connection.HasError)
					{
                        // HasError keeps the same connection from reporting the failure again; it
                        // is cleared only at the end of a successful read.
                        NotifyFail(LocalizedMessage.CreateWithCode("CTD-07F", "ファイルが存在しません。ファイル名:{0}", fileName), context);
                        connection.HasError = true;
					}
					return false;
				}
			}

			// ファイルを読み込む
			byte[] source;

			try
			{
				// An HTTP URL is downloaded and a local path is read from disk. A null result
				// means the credential prompt was cancelled, and the check below turns that into a
				// plain false with no report.
				source = ReadAllBytesFromSource(fileName);
			}
			catch (Exception ex)
			{
				// すでに同様のファイルが存在しない旨のエラーを報告している場合は
				if (!connection.HasError)
				{
                    NotifyFail(LocalizedMessage.CreateWithCode("CTD-10X", "ファイルが開けません。ファイル名:{0}", fileName), context, ex);
                    connection.HasError = true;
				}
				return false;
			}

			//キャンセル処理
			if (source == null)
			{
				return false;
			}

			// Every earlier failure path returns before this point, so records are reset only once
			// a source has actually been loaded.
			ResetRecords(connection);

			// 読込み開始位置
			int offset = connection.Offset;

			// ヘッダを含んでいるかどうか
			bool hasHeader = offset > 0 && connection.GetParameterBool(OptionHasHeaderLine, false);

			// 行数取得
			int dataLength = CountLines(source);

			// 主キー
			Context.Property keyProperty = context.GetKeyProperty();

			ResetErrorCounter();

			// 有効な行数を算定する
			int length = dataLength - offset;

			// 有効な行数が負の場合
			if (length <= -1)
			{
				// The length is the line count minus the offset, so it is negative only when the
				// file has fewer lines than the offset. For example, 2 lines with offset 3 gives
				// -1, while exactly as many lines as the offset gives 0 and the read goes on with
				// no records.
				NotifyFail(LocalizedMessage.CreateWithCode("CTD-08F", "有効なレコードがありません。ファイル名:{0}", fileName), context);
				connection.HasError = true;
				return false;
			}

			// 進捗状況の表示
			WriteProgress((string)LocalizedMessage.CreateSystemMessage(7007, "コンテキスト({place})へ読み込んでいます...ファイル名:{0}", fileName), context);

			// The record count and the progress range both use length, which is the lines after
			// the offset, whether or not a header line is part of that offset.
			var notifyAdapter = manager.GetService<NotificationService>();
			notifyAdapter.SetRecordCount(length);
			var progress = notifyAdapter.CreateReporter();
			progress.StartProgress(length);

			// 記録先の配列
			if (context.ViewRecordList.Capacity < dataLength)
			{
				// Capacity is raised to the total line count up front and never lowered here.
				context.ViewRecordList.Capacity = dataLength;
			}

			Encoding encoding = connection.TextEncoding;
			// A configured encoding takes precedence. Otherwise the encoding is detected from the
			// bytes, and a failed detection leaves it null, which is still passed to
			// InitializeReader and stored in RawEncoding.
			if (encoding == null)
			{
				try
				{
					encoding = FileUtils.DetectEncoding(source);
				}
				catch (Exception)
				{
				}
			}

			connection.RawEncoding = encoding;

			// Both counters feed NotifyResults at the end; rows that are ignored or fail go to the
			// inherited ignoreRows instead.
			int overWriteRows = 0;
			int recordsLoaded = 0;

			// ファイルの内容を調べる
			InitializeReader(source, encoding);

			// ひらめきが必要な拡張部分のために読込みが終わったら処理を行う機構を構築しておく
			bool hasPostProcess = PrepareExtendedContexts(context);

			// タイムスタンプの自動認識の値を取得します
			bool doRotateDateTimeFormat = connection.ConditionSet;

			// プロパティと値の対応テーブルを作る
			Dictionary<Context.Property, string> map = new Dictionary<Context.Property, string>();

			// 有効な行を検知するフラグを取得する
			bool startReadFromFilledLine = connection.GetParameterBool(OptionStartReadFromFilledLine, false);

			// ヘッダがある場合は最初の行はプロパティ行
			// マップもヘッダから作る
			List<Context.Property> propertyList;
			// hasHeader needs a positive offset. If StartReadFromFilledLine is off, only one
			// header attempt is made, so propertyList stays null when that attempt returns null.
			if (hasHeader)
			{
				List<Context.Property> header = null;

				// ヘッダの行を読込む
				while (HasMoreRecords())
				{
					// ヘッダを読む
					header = ReadHeaderProperties(context);

					if (header != null)
					{
						break;
					}

					// メソッドが有効なヘッダ行を検知するフラグを持っている場合は
					// ループを継続する
					if (!startReadFromFilledLine)
					{
						break;
					}
				}

				// The header line was counted in the offset, so the offset drops by one; for
				// example, offset 2 with a header leaves one more line to skip in the data loop.
				propertyList = header;

				// ヘッダが存在するときはオフセットを補正する
				offset--;

			}
			// ヘッダがない場合はコンテキストのプロパティリストから作る
			else
			{
				// Without a header, ReadRecordValues receives the context's own PropertyList.
				propertyList = context.PropertyList;
			}

			// 行の番号を取る
			int linePosition = 0;

			// 読込む
			while (HasMoreRecords())
			{
				// linePosition starts at 1 and counts every record fetched in this loop, including
				// skipped offset rows, but not lines consumed by the header read; it appears only
				// in messages.
				linePosition++;

				// オフセットの解消
				if (offset-- > 0)
				{
					// This is a post-decrement. With offset 1, the first record is skipped and
					// offset becomes 0; on the next pass the test sees 0, and that row and every
					// later one are read.
					continue;
				}

				// 進捗状況の表示
				progress.AdvanceProgress();

				// リストをクリアする
				map.Clear();

				// 読込む
				try
				{
					// A row whose values cannot be read is reported with its line number and
					// skipped. Any partial values left in map are cleared at the top of the next
					// pass.
					ReadRecordValues(context, map, propertyList);
				}
				catch (Exception ex)
				{
					NotifyFail(LocalizedMessage.CreateWithCode("CTD-11X", "コンテキスト({0})へのデータの読み込みに失敗しました。 場所:{1} {2}行目", context.Id, fileName, linePosition), context, ex);
					continue;
				}

				// プロパティが主キーの場合は、値を確認する
				object keyObject = null;
				string svalue;
				// Only a key value present in the row is converted. A failed conversion is
				// reported but does not skip the row.
				if (keyProperty != null)
				{
					if (map.TryGetValue(keyProperty, out svalue))
					{
						// 値を変換する
						if (!Model.TryCastObject(keyProperty, svalue, out keyObject))
						{
							// 変換できない場合
							NotifyFail(LocalizedMessage.CreateWithCode("CTD-12F", "コンテキスト({place})の「{0}」の値を読み込めませんでした。\n" + linePosition + "行目:{1}", keyProperty.Id, "\"" + svalue + "\"を" + Model.GetDataTypeDisplayName(keyProperty.DataType) + "型に変換できません。"), context);
						}
					}
				}

				ContextData data = null;
				// キーが存在する場合はキーから探し、なければ新規に作る
				if (!Model.IsNullOrEmpty(keyObject))
				{
					// The context indexer looks up an existing record with the same key; a null
					// result falls through to creating a new record.
					data = context[keyObject];
				}

				// レコードの存在を確認する
				if (data == null)
				{
					// 新規
					if (Model.IsNullOrEmpty(keyObject))
					{
						// データからキーを作成するモデルに従います
						keyObject = context.EntityClass.GenerateUniqueKey();
					}

					// A row without a usable key gets a key generated by the entity class before
					// the record is created.
					try
					{
						data = context.CreateData(true);
						data.SetKeyValue(keyObject);

						// 値を書き込む
						ApplyValues(data, map, linePosition);

						// 行に追加する
						context.AddDataReading(data);

						// Only records actually added count toward recordsLoaded. An exception
						// while creating, filling or adding a record raises ignoreRows instead.
						recordsLoaded++;

						// 日付フォーマットの永続化方式の切り替えの自動判断
						// 文字のフォーマットかどうかの正確な認識ができないため
						// 判断の正確さはユーザーの運用に依存します
						if (doRotateDateTimeFormat)
						{
							// With ConditionSet on, new records are detached from their element,
							// and overwritten records are refreshed instead.
							data.DetachFromElement();
						}
					}
					catch (Exception ex)
					{
						NotifyFail(LocalizedMessage.CreateWithCode("CTD-13X", "行の追加に失敗しました。"), context, ex);
						ignoreRows++;
					}
				}
				// 同じキーのデータが存在する場合
				else
				{
					// A duplicate key is either overwritten in place when OverWrite is set or
					// ignored; both cases are logged with the line number.
					if (isOverWrite)
					{
						ApplyValues(data, map, linePosition);

						// A record was found by keyObject, so keyObject is not null here and the
						// "ID:" prefix is always added.
						string keyid = keyObject != null ? "ID:" + keyObject : "";
						WriteLog("コンテキスト(" + context.Id + ")に既に同じ主キーのレコードが存在するため、上書きしました。(" + linePosition + "行目)" + context.GetKeyProperty().Id + "=" + keyid);
						overWriteRows++;

						if (doRotateDateTimeFormat)
						{
							data.RefreshElement();
						}
					}
					else
					{
						string keyid = keyObject != null ? "ID:" + keyObject : "";
						WriteLog("コンテキスト(" + context.Id + ")に既に同じ主キーのレコードが存在するため、無視しました。(" + linePosition + "行目)" + context.GetKeyProperty().Id + "=" + keyid);
						ignoreRows++;
					}
				}

				// The extended hook runs for new, overwritten and ignored rows alike, and a
				// failure in it is reported without ending the loop.
				if (hasPostProcess)
				{
					try
					{
						ReadExtendedData(context, data);
					}
					catch (Exception ex)
					{
						NotifyFail("CTD-14X", "コンテキスト({place})への拡張部分のデータの読み込みに失敗しました。 場所:" + fileName + " " + linePosition + "行目", context, ex);
					}
				}
			}

			// 読込みを終了する
			CloseStream();

			progress.EndProgress();				

			// IsFilled is checked by Write before it overwrites an existing file with a connection
			// that was never read.
			connection.IsFilled = true;

			ClearProgress();
			NotifyResults(context, recordsLoaded, 0, overWriteRows, 0);

			// Indexes and the increment counter are rebuilt once for the whole batch, after every
			// record has been added.
			context.EntityClass.UpdateIndexes();
			context.EntityClass.RecalculateIncrement();

			context.Touch();

			// An extended context also touches the content context in its ExtendInfo.
			if (context.IsExtended)
			{
				context.ExtendInfo.ContentContext.Touch();
			}

			connection.HasError = false;

			return true;
		}

		/// <summary>
		/// 指定したコンテキストデータに対し、配列に基づいた値を書き込みます。
		/// </summary>
		/// <param name="data"></param>
		/// <param name="map"></param>
		/// <param name="junk"></param>
		private void ApplyValues(ContextData data, Dictionary<Context.Property, string> map, int junk)
		{
			// Each mapped cell is converted and stored by SetPropertyFromText; junk carries the
			// line number for its error messages.
			foreach (var kvp in map)
			{
				SetPropertyFromText(data, kvp.Key, kvp.Value, junk);
			}
		}

		/// <summary>
		/// 読み込み元のファイルを選択します。
		/// </summary>
		/// <param name="install"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
		internal string ShowOpenFileDialog(string install, string fileName)
		{
            var service = manager.GetService<UIInvokeService>();

			// Off the UI thread, the method calls itself on the UI thread and returns fileNameNew
			// afterward, so it relies on InvokeUI running the delegate before returning.
			if (service.InvokeRequired)
			{
				string fileNameNew = null;
				service.InvokeUI(delegate
				{
					fileNameNew = ShowOpenFileDialog(install, fileName);
				});
				return fileNameNew;
			}

			var ofd = new OpenFileDialog();
			if (!string.IsNullOrEmpty(fileName))
			{
				// fileName here carries the caller's display name and only serves as a title
				// prefix followed by a space.
				fileName += " ";
			}

			ofd.Title = fileName + "読込み元ファイルの選択";

			ofd.Filter = BuildFileFilter();
			ofd.RestoreDirectory = true;
			if (!string.IsNullOrEmpty(install))
			{
				ofd.InitialDirectory = install;
			}

			// Cancel returns null, which Read reports as CTD-02W.
			return ofd.ShowDialog() == DialogResult.OK ? ofd.FileName : null;
		}

		/// <summary>
		/// 指定された読込み元ファイルを読み込みます。
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		protected static byte[] ReadAllBytesFromSource(string source)
		{
            byte[] buf;
			if (FileUtils.IsHttpUrl(source))
			{
				var wc = new System.Net.WebClient();
				wc.Headers.Add("User-Agent", Startup.UserAgent);
				var url = new Uri(source);
				if (!string.IsNullOrEmpty(url.UserInfo))
				{
					int separator = url.UserInfo.IndexOf(':');
					if (separator > 0)
					{
						wc.Credentials = new System.Net.NetworkCredential(url.UserInfo.Substring(0, separator), url.UserInfo.Substring(separator + 1));
						source = url.GetLeftPart(UriPartial.Scheme) + url.Authority + url.PathAndQuery;
					}
					else
					{
						wc.Credentials = new System.Net.NetworkCredential(url.UserInfo, "");
					}
				}

				Stream stream = null;

				// t counts only successful credential prompts, up to three. A successful open
				// breaks out at the bottom, and web errors other than ProtocolError are rethrown
				// to Read.
				for (int t = 0; t < 3; )
				{
					try
					{
						stream = wc.OpenRead(source);
					}
					catch (System.Net.WebException wex)
					{
						// ProtocolError means the server answered with an error status; that is
						// the only case that leads to asking for credentials.
						if (wex.Status == System.Net.WebExceptionStatus.ProtocolError)
						{
							// キャッシュされたパスワードが無効だとOpenReadに失敗するようなので、
							// 明示的にパスワードの確認処理を行う

							if (cachedCredentialHost != url.Authority)
							{
								cachedCredential = null;
								cachedCredentialHost = url.Authority;
							}

							// 認証情報
							var credentials = wc.Credentials as System.Net.NetworkCredential;

							if (credentials == null)
							{
								if (cachedCredential == null)
								{
									cachedCredential = new System.Net.NetworkCredential();
								}
								// One static credential object is kept for the last host, and the
								// prompt writes into it. A login entered for a host is reused only
								// for later URLs on the same host.
								credentials = cachedCredential;
							}
							// パスワードが空
							else if (string.IsNullOrEmpty(credentials.Password))
							{
								// 既に接続していた場合は、すでに保存されたパスワードを使用する
								if (cachedCredential != null && !string.IsNullOrEmpty(cachedCredential.Password))
								{
									// A URL that carried a user name but no password reuses the
									// password saved from an earlier prompt for this host. This
									// retry does not use up one of the three attempts.
									wc.Credentials = cachedCredential;
									continue;
								}
								// 初回はキャッシュに保存
								if (cachedCredential == null)
								{
									// On the first such failure, the URL's own credential object
									// becomes the cache, so the prompt below fills it in place.
									cachedCredential = credentials;
								}
							}

							string name = credentials.UserName;
							string password = credentials.Password;
							// The prompt opens with the current user name and password filled in;
							// cancelling aborts the download with null.
							if (AuthenticationHelper.PromptCredentials(url.Host, ref name, ref password))
							{
								credentials.UserName = name;
								credentials.Password = password;
								wc.Credentials = credentials;
								t++;
								continue;
							}
							else
							{
								return null;
							}
						}
						else
						{
							throw;
						}
					}

					break;
				}

				// The response is copied into memory in 1 KB chunks so the whole body comes back
				// as one array.
				var stream2 = new MemoryStream();
				var buffer = new byte[1024];
				int count;
				while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
				{
					stream2.Write(buffer, 0, count);
				}

				stream2.Close();
				stream.Close();

				buf = stream2.ToArray();
			}
			else
			{
				// FileShare.ReadWrite lets the file be opened even while another process holds it
				// open for writing.
				buf = new byte[0];
				using (var fs = new FileStream(source, FileMode.Open
					, FileAccess.Read, FileShare.ReadWrite))
				{
					// Each call reads at most 1024 bytes into the preallocated buffer until Read
					// returns 0. A 2500-byte file takes reads of 1024, 1024 and 452, then a
					// zero-size read that returns 0.
					long length = fs.Length;
					buf = new byte[fs.Length];

					int size;
					int position = 0;

					while (true)
					{
						if (length - position < 1024)
						{
							size = (int)(length - position);
						}
						else
						{
							size = 1024;
						}
						int read = fs.Read(buf, position, size);
						if (read == 0)
						{
							break;
						}

						position += read;
					}
					fs.Close();
				}
			}

			return buf;
		}

		/// <summary>
		/// 指定したバイト配列より、行数をカウントします。
		/// </summary>
		protected static int CountLines(byte[] buf)
		{
			// Lines are counted over characters decoded as UTF-8 unless a byte-order mark says
			// otherwise. CR, LF and CRLF each count once, and a non-empty buffer starts at 1, so
			// "a\r\nb\n" gives 3 and an empty buffer gives 0.
			using (var sr = new StreamReader(new MemoryStream(buf)))
			{
				int c = sr.EndOfStream ? 0 : 1;
				while (!sr.EndOfStream)
				{
					var ch = (char)sr.Peek();
					sr.Read();
					if (ch == '\r')
					{
						c++;
						ch = (char)sr.Peek();
						if (ch == '\n') sr.Read();
					}
					else if (ch == '\n')
					{
						c++;
					}
				}
				return c;
			}
		}
		#endregion
		#region ファイルへの書込

		/// <summary>
		/// 指定コンテキストのデータを、指定したファイルへ書き出します。
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public override bool Write(Context.ConnectionClass connection)
		{
			Context context = connection.Context;

			context.ReleaseUserFilters();

			// ファイル名
			var fi = connection.GetRotatedFileName(true);
			return Write(context, fi);
		}

		/// <summary>
		/// 指定したファイルへ、コンテキスト内のデータを書出します。
		/// </summary>
		/// <param name="context"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
		internal bool Write(Context context, string fileName)
		{
			Context.ConnectionClass cc = context.Connection;

			WriteProgress((string)LocalizedMessage.CreateSystemMessage(7006, "コンテキスト({place})の内容を書出しています..."), context);

			// オフセット
			int offset = cc.Offset;

			// ヘッダ有無
			bool writeHeader = cc.GetParameterBool(OptionWriteHeaderLine, true);

            // ファイル名がディレクトリの場合
            if (fileName.EndsWith("*"))
			{
				// A target ending in '*' asks for a save location in that directory; cancel ends
				// the write with CTD-03W.
				fileName = ShowSaveFileDialog(Path.GetDirectoryName(fileName), context.DisplayName);
				if (string.IsNullOrEmpty(fileName))
				{
                    NotifyWarning("CTD-03W", "書出し先のファイルを選択してください。", context);
                    return false;
				}
			}
			// ファイルが空の場合で、読み込んだファイルが存在する場合を提示する
			else if (!cc.IsFilled && !cc.ManualRead && File.Exists(fileName)
				&& !manager.GetService<DialogService>().ShowI18Dialog(
					(LocalizedMessage)("コンテキスト[" + context.Id + "]は、読み込まれていないため、新しい内容で上書き保存されます。よろしいですか?")
					, fileName, "データ書出し", true, "書き出し"))
            {
                // Writing over an existing file for a connection that was neither read nor marked
                // ManualRead needs confirmation; declining skips the write with CTD-04W.
                NotifyWarning("CTD-04W", "コンテキスト[" + context.Id + "]は、ファイルから読み込まれていないため、書き出されませんでした。", context);
                return false;
			}

			// フォルダの確認
			string folder = Path.GetDirectoryName(fileName);

			// ネットワークドライブの場合
			if (folder.StartsWith(@"\\"))
			{
				// 指定したサーバが起動していない場合
				if (!Directory.Exists(Path.GetDirectoryName(folder)))
				{
					// For a UNC path, the folder's parent is checked; for example, \\server\share
					// is checked for \\server\share\out. The user may choose another folder, and a
					// chosen one replaces the directory of fileName while keeping its file name.
					if (manager.GetService<DialogService>().ShowI18Dialog(
						(LocalizedMessage)("書出し先のネットワークドライブが存在しません。\n別の場所を選択しますか?")
						, folder, "データ書出し", false, "選択"))
					{
						// 別のフォルダを選択する
						folder = SelectAlternativeFolder(context.DisplayName);
						if (folder != null)
						{
							fileName = Path.Combine(folder, Path.GetFileName(fileName));
						}
					}
					else
					{
                        NotifyWarning("CTD-06W", "書出し先のネットワークドライブが存在しません。" + folder, context);
                        return false;
					}
				}
			}

			if (!Directory.Exists(folder))
			{
				// A missing folder is created only after the user agrees; this also covers a
				// folder chosen in the step above.
				if (manager.GetService<DialogService>().ShowI18Dialog(
					(LocalizedMessage)("書出し先のフォルダが存在しません。\n次の場所にフォルダを作成しますか?")
					, folder, "データ書出し", false, "作成"))
				{
					try
					{
						Directory.CreateDirectory(folder);
					}
					catch (Exception ex)
					{
                        NotifyFail(LocalizedMessage.CreateWithCode("CTD-15X", "書出し先のフォルダが作成できません。\n{0}", folder), context, ex);

                        return false;
					}
				}
				else
				{
					NotifyWarning(LocalizedMessage.CreateWithCode("CTD-05W", "書出し先のフォルダが存在しません。\n{0}", folder), context);
                    return false;
				}
			}

			// 書込み対象
            bool writeAllRecord = cc.GetParameterBool(OptionWriteAllRecord, true);

			// データマーク
			ContextData[] dataList;
			if ( writeAllRecord)
			{
				// DataList is every record. ViewRecordList is used only when WriteAllRecord is
				// false.
				dataList = context.DataList.ToArray();
			}
			else
			{
				dataList = context.ViewRecordList.ToArray();
			}

			// データ修正で利用不可の番号
			uint mark = Startup.NextSequenceId;

			// データ数
			int c = dataList.Length;

			var progress = manager.GetService<NotificationService>().CreateReporter();
			progress.StartProgress(c);

			// 強制ダブルクォート
			bool doubleQuote = cc.GetParameterBool(OptionForceDoubleQuote, false);

			//一時ファイル名の取得
			string tmpName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".tmp";
			string outFile;

			//書込み先がネットワークパスの場合
			if (folder.StartsWith(@"\\"))
			{
                // For a network target, the temporary file goes to the local cache folder;
                // otherwise it goes next to the target. Either way, the target name is touched
                // only after all the content has been written.
                outFile = Path.Combine(Startup.GetCacheFolder(), tmpName);
			}
			else
			{
				outFile = Path.Combine(folder, tmpName);
			}

			try
			{
				// ResolvedEncoding sets the bytes and the context's NewLine ends every line,
				// including the last one.
				using (var writer = new StreamWriter(outFile, false, cc.ResolvedEncoding))
				{
					// レコードの区切り文字
					writer.NewLine = context.TextParam.NewLine;

					// オフセット
					for (int i = 0; i < offset; i++)
					{
						if (writeHeader)
						{
							string line = "";
							if (i == 0)
							{
								foreach (Context.Property p in context.PropertyList)
								{
                                    if (cc.IsWritePermitted(p))
                                    {
                                        // line is passed by ref so the subclass can build up one
                                        // row's text across successive cells.
                                        WriteHeaderCell(writer, ref line, p, p.DisplayName, doubleQuote);
                                    }
								}
							}
							else if (i == 1)
							{
								foreach (Context.Property p in context.PropertyList)
								{
                                    if (cc.IsWritePermitted(p))
                                    {
                                        WriteHeaderCell(writer, ref line, p, p.Id, doubleQuote);
                                    }
								}
							}
						}
						writer.WriteLine();
					}

					// データ
					for (int i = 0; i < c; i++)
					{
						ContextData data = dataList[i];
						string line = "";
						foreach (Context.Property p in context.PropertyList)
						{
                            // Only properties the connection permits are written, in PropertyList
                            // order, so data cells line up with the header cells.
                            if (cc.IsWritePermitted(p))
                            {
                                WriteDataCell(writer, p, data, ref line, doubleQuote);
                            }
						}
						writer.WriteLine();

						// 進捗状況の表示
						progress.AdvanceProgress();
					}
				}

				// The old file is deleted first because File.Move does not replace an existing
				// destination.
				if (File.Exists(fileName))
				{
					// ファイルを削除する
					File.Delete(fileName);
				}

				// 一時ファイルに出力したファイルのパスを変更した新しいファイルに変更する
				File.Move(outFile, fileName);

				ClearProgress();
			}
			catch (Exception ex)
			{
                // On any failure, the temporary file is removed if it exists and false is
                // returned.
                if (File.Exists(outFile))
				{
					File.Delete(outFile);
				}
                NotifyFail(LocalizedMessage.CreateWithCode("CTD-16X", "コンテキスト({place})の内容を「{0}」へ書き出せませんでした。", fileName), context, ex);
                return false;
			}
			finally
			{
				// Progress ends on both the success and the failure paths.
				progress.EndProgress();
			}

			// すべて書き出していない場合
			if (!writeAllRecord)
			{
				// 読み込んだレコードをもう一度取る
				dataList = context.DataList.ToArray();
			}

			// Every record in DataList has its flag cleared with mark, even those outside a
			// partial view, and RemovedList is then emptied.
			for (int i = 0; i < dataList.Length; i++)
			{
				cc.ClearFlag(dataList[i], mark);
			}
			cc.RemovedList.Clear();

			return true;
		}

        /// <summary>
        /// ネットワークドライブのフォルダを再選択します。
        /// </summary>
        /// <returns></returns>
        private string SelectAlternativeFolder(string displayName)
        {
            var service = manager.GetService<UIInvokeService>();
            if (service.InvokeRequired)
            {
                string result = null;
                service.InvokeUI(delegate
                {
                    result = SelectAlternativeFolder(displayName);
                });
                return result;
            }

            // The dialog starts at DataManager.ReservedTextThree when that value is not empty.
            string startupPath = DataManager.ReservedTextThree;
            var dialog = new FolderBrowserDialog();
            dialog.Description = "フォルダを選択してください。" + displayName;
            if (!string.IsNullOrEmpty(startupPath))
            {
                dialog.SelectedPath = startupPath;
            }

            return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
        }

        #endregion

        #region ファイルパス選択

        /// <summary>
        /// 書出し先のファイル名を選択させます。
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected string ShowSaveFileDialog(string folder, string fileName)
        {
            var service = manager.GetService<UIInvokeService>();

            // This uses the same UI-thread re-entry as ShowOpenFileDialog, and fileName is
            // likewise only a title prefix.
            if (service.InvokeRequired)
            {
                string fileNameNew = null;
                service.InvokeUI(delegate
                {
                    fileNameNew = ShowSaveFileDialog(folder, fileName);
                });
                return fileNameNew;
            }

            // ファイル名をダイアログで指定
            var dialog = new SaveFileDialog();
            if (!string.IsNullOrEmpty(fileName))
            {
                fileName += " ";
            }

            dialog.Title = fileName + "書出し先ファイルの選択";

            dialog.Filter = BuildFileFilter();

            dialog.RestoreDirectory = true;

            if (!string.IsNullOrEmpty(folder))
            {
                dialog.InitialDirectory = folder;
            }

            // Cancel returns null, which Write reports as CTD-03W.
            return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }

        #endregion

        /// <summary>
        /// ストリームを閉じ、ファイルをフラッシュします。
        /// </summary>
        protected void CloseStream()
        {
            try
            {
                // Any exception from closing is swallowed, including the one a null contentStream
                // would raise, so the read still finishes.
                contentStream.Close();
            }
            catch
            {
            }
        }

		/// <summary>
		/// 拡張されているかどうかを確認します。
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		private static bool PrepareExtendedContexts(Context context)
		{
			// Every property mapping is scanned without stopping at the first hit. Any non-zero
			// Extended makes Read call ReadExtendedData after each row, and every extended mapping
			// has its helper contexts reset.
			bool isExtended = false;
			foreach (var property in context.PropertyList)
			{
				var m = property.Mapping;
				if (m != null)
				{
                    if (m.Extended != 0)
                    {
                        isExtended = true;

                        // 補助1
                        var c = m.ExtendContext;
                        if (c != null)
                        {
                            // The first helper context is emptied and its auto-number restarted at
                            // 0 before the read fills it again.
                            c.ClearAllData();
                            c.EntityClass.AutoNumberValue = 0;
                        }

                        // 補助2
                        var ccc = m.ExtendContentContext;

                        if (ccc != null && ccc.ExtendInfo.AxisContext != null)
                        {
                            var exi = ccc.ExtendInfo;

                            // The axis context of the content context is reset in the same way.
                            exi.AxisContext.ClearAllData();
                            exi.AxisContext.EntityClass.AutoNumberValue = 0;

                            var baseKey = exi.BaseKey;
                            var subKey = exi.AxisKey;

                            // The composite key is set only when the first helper exists and both
                            // the base key and the axis key are defined.
                            if (c != null && baseKey != null && subKey != null)
                            {
                                var keyList = new List<Entity.Attribute>();
                                keyList.Add(baseKey.Attribute);
                                keyList.Add(subKey.Attribute);

                                // The composite key is made of the base key first, then the
                                // axis key.
                                c.EntityClass.SetKeyAttributes(keyList, true);
                            }
                        }
                    }
				}
			}
			return isExtended;
		}

		/// <summary>
		/// 指定したコンテキストデータに対し、プロパティの配列を指定してデータを書き込みます。
		/// </summary>
		/// <param name="data"></param>
		/// <param name="property"></param>
		/// <param name="svalue"></param>
		/// <param name="junk"></param>
		protected void SetPropertyFromText(ContextData data, Context.Property property, string svalue, int junk)
		{
			object value;
			// Null text gives null. An empty string gives null only for a DateTime property; an
			// empty cell of any other type still goes through TryCastObject.
			if (svalue == null)
			{
				value = null;
			}
			else if (svalue.Length == 0 && property.DataType == Model.DataTypes.DateTime)
			{
				value = null;
			}
			else if (!Model.TryCastObject(property, svalue, out value))
			{
				// 変換できない場合
				value = System.DBNull.Value;
				// A failed conversion stores DBNull.Value, which differs from the null of an empty
				// cell, and the report cites junk as the line number.
				NotifyFail(LocalizedMessage.CreateWithCode("CTD-17F",
					    "コンテキスト({place})の「{0}」の値を読み込めませんでした。\n" + junk + "行目:{1}"
						, property.Id
						, "\"" + svalue + "\"を" + Model.GetDataTypeDisplayName(property.DataType) + "型に変換できません。"
					), property.Context);
			}
			else
			{
				// On success, the original text is stored rather than the converted object, so
				// TryCastObject serves only as a check here.
				value = svalue;
			}

            data.SetPropertyValue(property, value, true);
		}


		/// <summary>
		/// 指定した値を書き出します。
		/// </summary>
		/// <param name="property"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected static string FormatValue(Context.Property property, object value)
		{
			string s;

			// A property Format, when set, drives the string conversion; otherwise the default
			// conversion is used.
			if (!string.IsNullOrEmpty(property.Format))
			{
				s = Model.CastString(value, property.Format);
			}
			else
			{
				s = Model.CastString(value);
			}

			return s;
		}
	}
}
