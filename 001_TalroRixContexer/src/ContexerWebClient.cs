using System;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using System.Drawing;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Linq;
using System.Threading;

namespace TalroRix.Contexer
{
	//-------------------------------------------------------------------------

	class ContexerWebClient : WebClient
	{

		//--------------------------------------------------------------------------

		private string overrideUrl;
		/// <summary>
		/// Candidate server base addresses in the order they are tried. AddUrl skips duplicates, so
		/// the first one added is index 0 and is always tried first.
		/// </summary>
		private List<string> urls = new List<string>();
		/// <summary>
		/// Index into urls of the server that last answered. -1 means none is confirmed, which
		/// makes the upload methods walk urls again from the start.
		/// </summary>
		private int activeUrlIndex = -1;
		/// <summary>
		/// Shared with Startup.Cookies, so a session cookie set through one client is sent by any
		/// other client using the same container.
		/// </summary>
		private CookieContainer cookies;
		private int timeoutMs = 5000;
		/// <summary>
		/// DateTime.MinValue means no conditional header. Any other value is sent once by
		/// GetWebRequest and then cleared.
		/// </summary>
		private DateTime ifModifiedSince;

		//--------------------------------------------------------------------------

		internal ContexerWebClient()
		{
			// May be null here. GetWebRequest then creates a container and keeps it for later
			// requests.
			cookies = Startup.Cookies;
		}

		//--------------------------------------------------------------------------

		protected override WebRequest GetWebRequest(Uri address)
		{
			// The cast assumes HTTP or HTTPS addresses. The cookie, agent and timeout settings
			// below are applied to every request this client makes.
			HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;

			// Cookie設定
			if (cookies == null)
			{
				cookies = new CookieContainer();
			}
			request.CookieContainer = cookies;

			request.UserAgent = Startup.UserAgent;

			// タイムアウト設定
			request.Timeout = timeoutMs;
			request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

			// The value is consumed by the next request and reset, so a later unrelated request
			// does not carry a stale If-Modified-Since.
			if (ifModifiedSince != DateTime.MinValue)
			{
				request.IfModifiedSince = ifModifiedSince;
				ifModifiedSince = DateTime.MinValue;
			}

			return request;
		}

		internal byte[] UploadBytes(NameValueCollection values)
		{
			return UploadBytesWithFallback(values, false, false);
		}

		/// <summary>
		/// With allowEmptyResult false, an empty or null body counts as a failed server: the active
		/// index is dropped and the next candidate is tried. Example with urls [A, B] and no active
		/// server: A throws, so its error is kept and the index moves to 1; B returns 10 bytes, so
		/// activeUrlIndex becomes 1, the error is cleared and the bytes are returned.
		/// </summary>
		internal byte[] UploadBytesWithFallback(NameValueCollection values, bool showProgress, bool allowEmptyResult)
		{
			byte[] result = null;
			WebException lastError = null;
			// 接続済みのサーバへ
			try
			{
				string serverUrl = GetConnectedUrl();
				if (!string.IsNullOrEmpty(serverUrl))
				{
					result = SendValues(serverUrl, values, showProgress);
					if (!allowEmptyResult)
					{
						if (result == null || result.Length == 0)
						{
							activeUrlIndex = -1;
						}
					}
				}

			}

			// 接続できなかった場合はメインサーバーへ
			catch (WebException ex)
			{
				// 認証エラーの場合はレスポンスを返し、再接続しない
				bool resetConnection = true;
				// On a 401 the response body is returned as the result. activeUrlIndex keeps its
				// value, so the fallback loop below is skipped and nothing is thrown.
				bool unauthorized = ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized;
				if (unauthorized)
				{
					Stream responseStream = ex.Response.GetResponseStream();
					// Reads the body by its stream Length, which the stream must be able to
					// report.
					result = new BinaryReader(responseStream, Encoding.UTF8).ReadBytes((int)responseStream.Length);
					resetConnection = false;
				}
				if (resetConnection)
				{
					activeUrlIndex = -1;
					lastError = ex;
				}
			}

			// メインサーバーへ接続
			if (string.IsNullOrEmpty(OverrideUrl))
			{
				// Only runs when no override is set and no server is marked active, either from
				// the start or because the step above reset it.
				if (activeUrlIndex == -1)
				{
					int index = 0;
					while (index < urls.Count)
					{
						// メインサーバへ
						try
						{
							result = SendValues(urls[index], values, showProgress);
						}
						catch (WebException serverError)   // メインサーバが落ちてる
						{
							// Only the first failure is kept, so the caller sees why the earliest
							// server failed rather than the last.
							if (lastError == null)
							{
								lastError = serverError;
							}
							index++;
							continue;
						}

						if (!allowEmptyResult)
						{
							if (result != null && result.Length > 0)
							{
								activeUrlIndex = index;
								if (lastError == null)
								{
									break;
								}
								// A successful server clears any earlier failure so it is not
								// thrown below.
								lastError = null;
								break;
							}
						}
						else
						{
							activeUrlIndex = index;
							if (lastError == null)
							{
								break;
							}
							lastError = null;
							break;
						}

						// Reached when a server answered with an empty body and empty bodies are
						// not accepted. If every server does this, the last empty result is
						// returned and activeUrlIndex stays -1.
						index++;
					}
				}
			}

			if (lastError != null)
			{
				throw lastError;
			}

			return result;
		}

		/// <summary>
		/// Prefers the confirmed server over the override. It returns null when neither exists,
		/// which makes callers skip straight to the fallback loop.
		/// </summary>
		string GetConnectedUrl()
		{
			if (activeUrlIndex != -1)
			{
				return urls[activeUrlIndex];
			}
			else if (!string.IsNullOrEmpty(overrideUrl))
			{
				return overrideUrl;
			}

			return null;
		}

		//--------------------------------------------------------------------------

		byte[] SendValues(string address, NameValueCollection values, bool showProgress)
		{
			// The progress path shows a modal-looking dialog and pumps messages. The plain path
			// blocks in WebClient.UploadValues.
			if (showProgress)
			{
				return UploadValuesSynchronously(address, values);
			}
			return UploadValues(address, values);
		}

		//--------------------------------------------------------------------------

		internal new string UploadString(string path, string data)
		{
			return UploadStringWithProgress(path, data, null);
		}

		/// <summary>
		/// Unlike UploadBytesWithFallback, path is appended to the server base address. Failures
		/// may end up reported through notifier instead of thrown.
		/// </summary>
		internal string UploadStringWithProgress(string path, string data, IProgressNotifier notifier)
		{
			string result = null;
			WebException lastError = null;

			// 接続済みのサーバへ
			try
			{
				string serverUrl = GetConnectedUrl();
				if (!string.IsNullOrEmpty(serverUrl))
				{
					result = UploadStringSynchronously(serverUrl + path, data, notifier);
				}
			}
			// 接続できなかった場合はメインサーバーへ
			catch (WebException ex)
			{
				// A failure with a server response keeps the active server, so the fallback loop
				// is skipped and the response is handled below. Only failures with no response,
				// such as timeouts, trigger the fallback loop.
				if (ex.Response == null)
				{
					activeUrlIndex = -1;
				}
				lastError = ex;
			}

			// メインサーバーへ接続
			if (string.IsNullOrEmpty(OverrideUrl))
			{
				if (activeUrlIndex == -1)
				{
					int index = 0;
					while (index < urls.Count)
					{
						// メインサーバへ
						try
						{
							result = UploadStringSynchronously(urls[index] + path, data, notifier);
						}
						catch (WebException serverError)   // メインサーバが落ちてる
						{
							if (lastError == null)
							{
								lastError = serverError;
							}
							index++;
							continue;
						}
						activeUrlIndex = index;
						if (lastError == null)
						{
							break;
						}
						lastError = null;
						break;
					}
				}
			}

			// 接続サーバが落ちていても取得したい処理があるので
			if (lastError != null)
			{
				// サーバーエラーの場合はサーバーのメッセージを返す
				HttpWebResponse errorResponse = lastError.Response as HttpWebResponse;
				if (errorResponse != null)
				{
					// An XML error body from the server is handed back as the normal result so the
					// caller can read the server's message.
					if (errorResponse.ContentType.StartsWith("text/xml", StringComparison.CurrentCultureIgnoreCase))
					{
						Stream responseStream = errorResponse.GetResponseStream();
						StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);
						result = reader.ReadToEnd();
						reader.Close();
						responseStream.Close();
						return result;
					}
				}

				// 処理を継続させるためにエラーとしない
				string url = GetConnectedUrl();
				if (lastError.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse response = lastError.Response as HttpWebResponse;
					if (response != null)
					{
						// A protocol error whose status has no message from
						// WebRequestException.GetStatusMessage is neither reported nor thrown, and
						// result, null here, is returned.
						if (WebRequestException.GetStatusMessage(lastError) != null)
						{
							WebRequestException exception = new WebRequestException(lastError, url);
							if (notifier != null)
							{
								notifier.SetErrorMessage("サーバへ接続できません。", exception);
							}
							else
							{
								throw exception;
							}
						}
					}
				}
				else if (lastError.Status == WebExceptionStatus.ConnectFailure
					|| lastError.Status == WebExceptionStatus.NameResolutionFailure)
				{
					// Connection and DNS failures go to the notifier when there is one, so the
					// caller carries on with a null result. Without a notifier they are thrown.
					WebRequestException exception = new WebRequestException(lastError, url);
					if (notifier != null)
					{
						notifier.SetErrorMessage("サーバへ接続できません。", exception);
					}
					else
					{
						throw exception;
					}
				}
				else
				{
					throw lastError;
				}
			}

			return result;
		}

		//--------------------------------------------------------------------------

		internal bool DownloadToFile(NameValueCollection values, string path)
		{
			// if-modified-sinceのため
			if (File.Exists(path))
			{
				// The local copy's write time becomes the If-Modified-Since value, so an unchanged
				// file is not downloaded again.
				ifModifiedSince = File.GetLastWriteTime(path);
			}

			byte[] data = UploadBytesWithFallback(values, true, true);
			if (data != null)
			{
				File.WriteAllBytes(path, data);
				PermissionHelper.GrantUserModifyFileAccess(path);

				string lastModified = ResponseHeaders.Get("Last-Modified");
				if (!string.IsNullOrEmpty(lastModified))
				{
					// Stamping the file with the server's Last-Modified makes the next conditional
					// request send the server's own time back.
					File.SetLastWriteTime(path, DateTime.Parse(lastModified));
				}
			}

			// Cleared in case no request consumed the value.
			ifModifiedSince = DateTime.MinValue;

			// The result is true when a copy exists. When no server answered, the first error (a
			// 304 included) is thrown to the caller instead.
			return File.Exists(path);
		}

		//--------------------------------------------------------------------------

		internal bool UploadToFile(string address, NameValueCollection values, string path)
		{
			bool exists;
			// if-modified-sinceのため
			try
			{
				if (File.Exists(path))
				{
					ifModifiedSince = File.GetLastWriteTime(path);
				}

				byte[] data = UploadValues(address, values);
				if (data != null)
				{
					File.WriteAllBytes(path, data);
					PermissionHelper.GrantUserModifyFileAccess(path);

					string lastModified = ResponseHeaders.Get("Last-Modified");
					if (!string.IsNullOrEmpty(lastModified))
					{
						File.SetLastWriteTime(path, DateTime.Parse(lastModified));
					}
				}
				exists = File.Exists(path);
			}
			catch (WebException ex)
			{
				// if-modified-sinceの場合は304のWebExceptionが発生します
				HttpWebResponse response = ex.Response as HttpWebResponse;
				// A 304 means the server confirmed the local copy is current, so that counts as
				// success. Any other WebException counts as failure, even if a file exists.
				exists = response != null && response.StatusCode == HttpStatusCode.NotModified;
			}
			catch (Exception)
			{
				// 一部、ネットワークの速度が遅いクライアントの環境で ConnectFailure が発生することがあったため
				exists = File.Exists(path);
			}

			return exists;
		}

		//--------------------------------------------------------------------------

		private abstract class ProgressHandlerBase
		{
			internal abstract void ReportProgress(UploadProgressChangedEventArgs args);

			internal abstract void Start();

			internal abstract void Complete();
		}

		//--------------------------------------------------------------------------

		private class AsyncOperation<T> : ProgressHandlerBase
		{
			/// <summary>
			/// Set by Complete from the completion callback. The polling loops in the Synchronously
			/// methods wait on this flag.
			/// </summary>
			internal bool IsCompleted;
			internal T Result;
			internal Exception Error;

			internal override void ReportProgress(UploadProgressChangedEventArgs args)
			{
			}

			internal override void Start()
			{
			}

			internal override void Complete()
			{
				IsCompleted = true;
			}
		}

		//--------------------------------------------------------------------------

		private class ProgressDialogOperation<T> : AsyncOperation<T>
		{
			internal ProgressBar ProgressControl;
			internal Form ProgressDialog;

			internal override void Start()
			{
				// 100 matches the range of ProgressPercentage reported by WebClient.
				ProgressControl.Maximum = 100;
				ProgressDialog.Show();
			}

			internal override void ReportProgress(UploadProgressChangedEventArgs args)
			{
				ProgressControl.Value = args.ProgressPercentage;
			}

			internal override void Complete()
			{
				base.Complete();
				// Closing the dialog fires FormClosing, which calls CancelAsync. Complete
				// therefore closes only a dialog that still exists.
				if (!ProgressDialog.IsDisposed)
				{
					ProgressDialog.Close();
				}
			}
		}

		//--------------------------------------------------------------------------

		private class NotifierOperation<T> : AsyncOperation<T>
		{
			private IProgressNotifier notifier;

			public NotifierOperation(IProgressNotifier progressNotifier)
			{
				notifier = progressNotifier;
			}

			internal override void Start()
			{
				notifier.SetProgressStart(100);
			}

			internal override void ReportProgress(UploadProgressChangedEventArgs args)
			{
				notifier.SetProgressValue(args.ProgressPercentage);

				// BytesSent、TotalBytesToSend及びProgressPercentageに同じ値が渡ってきている場合は受信しています。
				if (args.BytesSent < args.TotalBytesToSend)
				{
					notifier.SetProgressMessage("サーバーへ送信中です...");
				}
			}

			internal override void Complete()
			{
				base.Complete();
				notifier.SetProgressMessage("");
				notifier.SetProgressEnd();
			}
		}

		//--------------------------------------------------------------------------

		private AsyncOperation<T> CreateProgressOperation<T>()
		{
			ProgressDialogOperation<T> operation = new ProgressDialogOperation<T>();
			Form dialog = new Form();
			dialog.StartPosition = FormStartPosition.CenterScreen;
			dialog.MinimizeBox = false;
			dialog.MaximizeBox = false;
			dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
			dialog.ClientSize = new Size(300, 24);
			dialog.Text = "ダウンロードしています...";
			dialog.Cursor = Cursors.WaitCursor;
			// Closing the dialog by hand cancels the pending upload, which then finishes through
			// OnUploadValuesCompleted.
			dialog.FormClosing += new FormClosingEventHandler(ProgressDialog_FormClosing);

			ProgressBar progressBar = new ProgressBar();
			progressBar.Dock = DockStyle.Fill;
			dialog.Controls.Add(progressBar);
			operation.ProgressDialog = dialog;
			operation.ProgressControl = progressBar;

			return operation;
		}

		private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			CancelAsync();
		}

		//--------------------------------------------------------------------------

		internal byte[] UploadValuesSynchronously(string address, NameValueCollection values)
		{
			// The operation object travels as UserState, so the completion and progress overrides
			// can find it.
			AsyncOperation<byte[]> operation = CreateProgressOperation<byte[]>();
			UploadValuesAsync(new Uri(address), null, values, operation);
			operation.Start();

			Thread currentThread = Thread.CurrentThread;
			// On a UI thread WebClient posts its progress and completion events through the
			// message queue. DoEvents lets them run, along with the dialog repaint; without it
			// IsCompleted would not turn true. Background threads only sleep between checks.
			currentThread.Join(50);
			if (!currentThread.IsBackground)
			{
				Application.DoEvents();
			}
			while (!operation.IsCompleted)
			{
				currentThread.Join(50);
				if (!currentThread.IsBackground)
				{
					Application.DoEvents();
				}
			}
			if (operation.Error != null)
			{
				throw operation.Error;
			}
			return operation.Result;
		}

		protected override void OnUploadValuesCompleted(UploadValuesCompletedEventArgs e)
		{
			AsyncOperation<byte[]> operation = (AsyncOperation<byte[]>)e.UserState;
			// A cancelled or failed upload leaves Result null and copies e.Error. The polling loop
			// then throws that error if it is not null.
			if (e.Cancelled || e.Error != null)
			{
				operation.Result = null;
				operation.Error = e.Error;
			}
			else
			{
				operation.Result = e.Result;
			}
			operation.Complete();
		}

		protected override void OnUploadProgressChanged(UploadProgressChangedEventArgs e)
		{
			// Zero-percent reports are skipped, and so is any UserState that is not one of these
			// handlers.
			if (e.ProgressPercentage > 0 && e.UserState is ProgressHandlerBase)
			{
				((ProgressHandlerBase)e.UserState).ReportProgress(e);
			}
		}

		//--------------------------------------------------------------------------

		internal string UploadStringSynchronously(string address, string data, IProgressNotifier notifier)
		{
			// Without a notifier a plain AsyncOperation is used, so no progress is shown.
			AsyncOperation<string> operation = notifier != null ? new NotifierOperation<string>(notifier) : new AsyncOperation<string>();
			UploadStringAsync(new Uri(address), "POST", data, operation);
			operation.Start();

			Thread currentThread = Thread.CurrentThread;
			currentThread.Join(50);
			if (!currentThread.IsBackground)
			{
				Application.DoEvents();
			}
			while (!operation.IsCompleted)
			{
				// If the notifier's UI is disposed, the upload is cancelled and the loop exits at
				// once. Result and Error then hold whatever the callback has set so far, usually
				// nothing.
				if (notifier != null && notifier.IsDisposed)
				{
					CancelAsync();
					break;
				}
				currentThread.Join(100);
				// バックグラウンド処理中はUIが生きているみたいだから
				// 何かしらの影響が起こるかもしれない
				if (!currentThread.IsBackground)
				{
					Application.DoEvents();
				}
			}
			if (operation.Error != null)
			{
				throw operation.Error;
			}

			return operation.Result;
		}

		protected override void OnUploadStringCompleted(UploadStringCompletedEventArgs e)
		{
			AsyncOperation<string> operation = (AsyncOperation<string>)e.UserState;
			if (e.Cancelled || e.Error != null)
			{
				operation.Result = null;
				operation.Error = e.Error;
			}
			else
			{
				operation.Result = e.Result;
			}
			operation.Complete();
		}

		//--------------------------------------------------------------------------

		internal void AddUrl(string url)
		{
			if (!urls.Contains(url))
			{
				urls.Add(url);
			}
		}

		//-----------------------------------------------------------------

		internal string CurrentUrl
		{
			get
            {
				// Unlike GetConnectedUrl, this falls back to the first candidate when nothing is
				// active and no override is set, so it needs at least one added url.
				if (activeUrlIndex != -1)
				{
					return urls[activeUrlIndex];
				}
				else if (string.IsNullOrEmpty(OverrideUrl))
				{
					return urls[0];
				}
				return OverrideUrl;
			}
		}

		internal int ActiveUrlIndex
		{
			get
            {
				return activeUrlIndex;
			}
			set
            {
				activeUrlIndex = value;
			}
		}

		internal int TimeoutMs
		{
			get
            {
				return timeoutMs;
			}
			set
            {
				timeoutMs = value;
			}
		}

		public CookieContainer Cookies
		{
			get
            {
				return cookies;
			}
			set
            {
				cookies = value;
			}
		}

		public DateTime IfModifiedSince
		{
			get
			{
				return ifModifiedSince;
			}
			set
            {
				ifModifiedSince = value;
			}
		}

		internal string OverrideUrl
		{
			get
			{
				return overrideUrl;
			}
			set
			{
				overrideUrl = value;
				// Changing the override drops the confirmed server, so the next call goes to the
				// override. While an override is set, the fallback loops over urls are skipped
				// entirely.
				activeUrlIndex = -1;
			}
		}
	}

	//-------------------------------------------------------------------------
}
