/*
 * A WebClient that sends a User-Agent header, accepts gzip and deflate responses, and can add a
 * one-shot If-Modified-Since header. The blocking upload and download calls start the async
 * WebClient operation with a DownloadState as user state. They then poll until the completion
 * override sets isCompleted, pumping UI messages on foreground threads while a small topmost
 * progress dialog is shown; closing that dialog cancels the transfer. DownloadFileIfModified
 * downloads into a temp file, copies it over the target and stamps it with the server's
 * Last-Modified time. It treats a 304 answer as success when a local copy exists.
 */
using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.IO;

namespace TalroRix.Contexer
{
	internal class ProgressWebClient : WebClient
	{
		/// <summary>
		/// Pending If-Modified-Since value; DateTime.MinValue means none. GetWebRequest uses it for
		/// the next HTTP request only.
		/// </summary>
		private DateTime lastModified;

		internal ProgressWebClient()
		{
			Headers.Add("User-Agent", Startup.UserAgent);
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			var request = base.GetWebRequest(address);
			if (request is HttpWebRequest)
			{
				var httpReq = (request as HttpWebRequest);
				if (lastModified != DateTime.MinValue)
				{
					httpReq.IfModifiedSince = lastModified;
					// Reset here, so later requests from this client are unconditional unless the
					// value is set again.
					lastModified = DateTime.MinValue;
				}
				httpReq.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			}
			return request;
		}

		/// <summary>
		/// Builds the dialog without showing it. The dialog holds only a docked progress bar, and
		/// closing it calls CancelAsync through FormClosing.
		/// </summary>
		private DownloadState createDownloadState()
		{
			var state = new DownloadState();
			var form = new Form();
			form.AutoScaleDimensions = new SizeF(96, 96);
			form.AutoScaleMode = AutoScaleMode.Dpi;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.TopMost = true;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ClientSize = new System.Drawing.Size(300, 30);
            form.Text = "ダウンロードしています...";
			form.FormClosing += new FormClosingEventHandler(FormClosing);
			form.Cursor = Cursors.WaitCursor;

			var progressBar = new ProgressBar();
			progressBar.Dock = DockStyle.Fill;
			form.Controls.Add(progressBar);

			state.dialog = form;
			state.progressBar = progressBar;
			return state;
		}

		internal byte[] UploadValuesWithProgress(string address, NameValueCollection data)
		{
			var state = createDownloadState();
			state.dialog.Show();
			try
			{
				// OnUploadValuesCompleted fills the state and sets isCompleted, which is the only
				// exit of the loop below.
				UploadValuesAsync(new Uri(address), null, data, state);
				var thread = Thread.CurrentThread;
				while (!state.isCompleted)
				{
					// A disposed dialog, for example one the user closed, cancels the transfer.
					// The completion override still runs, which ends the loop.
					if (state.dialog.IsDisposed)
					{
						CancelAsync();
					}
                    // Joining the current thread with a timeout simply waits 100 ms between
                    // checks.
                    thread.Join(100);
					// Pumping messages on foreground threads lets the dialog repaint and lets
					// events posted to the UI thread, such as completion, run while this method
					// blocks.
					if (!thread.IsBackground)
					{
						Application.DoEvents();
					}
				}
			}
			finally
			{
				state.dialog.Hide();
			}
			// An error captured by the completion override is rethrown here, on the calling
			// thread.
			if (state.error != null) throw state.error;
			return state.result;
		}

		internal byte[] DownloadDataWithProgress(string address)
		{
			var state = createDownloadState();
			state.dialog.Show();
			try
			{
				// Same polling scheme as the upload call, with the loop ended by
				// OnDownloadDataCompleted.
				DownloadDataAsync(new Uri(address), state);
				var thread = Thread.CurrentThread;
                while (!state.isCompleted)
				{
					if (state.dialog.IsDisposed)
					{
						CancelAsync();
					}
					thread.Join(100);
					if (!thread.IsBackground)
					{
						Application.DoEvents();
					}
				}
			}
			finally
			{
				state.dialog.Hide();
			}
			if (state.error != null) throw state.error;
			return state.result;
		}

		protected override void OnUploadValuesCompleted(UploadValuesCompletedEventArgs e)
		{
			var state = (DownloadState)e.UserState;
			if (e.Cancelled || e.Error != null)
			{
				state.result = null;
				state.error = e.Error;
			}
			else
			{
				state.result = e.Result;
			}
			// The bar is set to 100 on every completion, including failure and cancellation.
			state.progressBar.Value = 100;
			state.isCompleted = true;
		}

		protected override void OnUploadProgressChanged(UploadProgressChangedEventArgs e)
		{
			// Reports of zero percent are ignored, so the bar keeps its last value.
			if (e.ProgressPercentage > 0)
			{
				var state = (DownloadState)e.UserState;
				state.progressBar.Value = e.ProgressPercentage;
			}
		}

		protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
		{
			var state = (DownloadState)e.UserState;
			if (e.Cancelled || e.Error != null)
			{
				state.result = null;
				state.error = e.Error;
			}
			else
			{
				state.result = e.Result;
			}
			state.progressBar.Value = 100;
			state.isCompleted = true;
		}

		protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
		{
			if (e.ProgressPercentage > 0)
			{
				var state = e.UserState as DownloadState;
				state.progressBar.Value = e.ProgressPercentage;
			}
		}

		private void FormClosing(object sender, FormClosingEventArgs e)
		{
			CancelAsync();
		}

		/// <summary>
		/// Returns true when a new copy was written, or when the server answered 304 and a local
		/// copy exists. Other HTTP failures throw.
		/// </summary>
		internal bool DownloadFileIfModified(string address, string fileName)
		{
			bool res;
			// Downloading into a temp file first leaves the existing target untouched if the
			// transfer fails, and the finally block deletes the temp file in every case.
			string tempFile = Path.GetTempFileName();
			try
			{
				if (File.Exists(fileName))
				{
					// The local write time, earlier stamped from the server's Last-Modified,
					// becomes the If-Modified-Since value.
					lastModified = File.GetLastWriteTime(fileName);
				}
				DownloadFile(address, tempFile);
				File.Copy(tempFile, fileName, true);
				res = true;
				string value = ResponseHeaders.Get("Last-Modified");
				if (!string.IsNullOrEmpty(value))
				{
					// Stamping the server time keeps the next conditional request matched to the
					// server copy.
					File.SetLastWriteTime(fileName, DateTime.Parse(value));
				}
			}
			catch (WebException x)
			{
				var res2 = x.Response as HttpWebResponse;
				if (res2 != null && res2.StatusCode == HttpStatusCode.NotModified)
				{
					res = File.Exists(fileName);
				}
				else
				{
					if (res2 != null && res2.StatusCode == HttpStatusCode.NotFound)
					{
						// A 404 is rethrown as a plain Exception whose message includes the
						// requested URI. Other failures propagate unchanged.
						throw new Exception(x.Message + ":" + res2.ResponseUri.ToString());
					}
					throw;
				}
			}
			finally
			{
				File.Delete(tempFile);
			}
			lastModified = DateTime.MinValue;
			return res;
		}

		/// <summary>
		/// Lets callers set the one-shot If-Modified-Since value for the next request this client
		/// makes.
		/// </summary>
		public DateTime IfModifiedSince
		{
			get
			{
				return lastModified;
			}
			set
			{
				lastModified = value;
			}
		}

		/// <summary>
		/// Per-call state passed as the async user state. The completion overrides fill result or
		/// error and set isCompleted, which the polling loop reads.
		/// </summary>
		private class DownloadState
		{
			internal ProgressBar progressBar;
			internal Form dialog;
			internal byte[] result;
			internal Exception error;
			public bool isCompleted;
		}
	}
}
