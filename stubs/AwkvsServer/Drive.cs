// Stand-in for the AWKVS drive behind CloudDbConnector.UploadFile (mode=drive-upload, multipart from
// SiteContext.PostMultipartFile with key, entity, attribute, filedate, filename and the file in "upfile") and
// CloudDbConnector.DownloadFile (mode=drive-download, entity and filename, saved by ContexerWebClient.UploadToFile
// with If-Modified-Since / Last-Modified). Files are kept in <data set>/drive/ under the name the upload hands out.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace AwkvsServerStandIn
{
	static class Drive
	{
		static readonly Encoding Utf8 = new UTF8Encoding(false);

		/// <summary>
		/// ファイルを保存して、ファイル参照の値 "ファイル名|awkvs:保存名*更新日時" を返します。
		/// 行（key が主キーの値、主キーがなければ行ID）が見つかれば、その項目（attribute）にも入れます。
		/// </summary>
		internal static string Upload(DataSet ds, string contentType, byte[] body)
		{
			NameValueCollection form = new NameValueCollection();
			int boundary = (contentType ?? "").IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			byte[] data = boundary < 0 ? null : ReadMultipart(body, "--" + contentType.Substring(boundary + 9).Trim('"', ' '), form);
			if (data == null)
			{
				return UploadError("アップロードするファイル（upfile）がありません。");
			}
			Entity entity = ds.Find(form["entity"] ?? "");
			if (entity == null)
			{
				return UploadError("エンティティ「" + form["entity"] + "」はデータセット「" + ds.Name + "」にありません。");
			}
			string fileName = string.IsNullOrEmpty(form["filename"]) ? "file" : form["filename"];
			// filedate はクライアントの DateTime.ToString()（その地域の書式）
			DateTime fileDate;
			if (!DateTime.TryParse(form["filedate"], CultureInfo.CurrentCulture, DateTimeStyles.None, out fileDate)
				&& !DateTime.TryParse(form["filedate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out fileDate))
			{
				fileDate = DateTime.Now;
			}
			string extension = Path.GetExtension(fileName);
			if (extension.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || extension.IndexOfAny(new[] { '*', '|' }) >= 0)
			{
				extension = "";
			}
			string storedName = Guid.NewGuid().ToString("N") + extension;
			Directory.CreateDirectory(ds.DriveFolder);
			string path = Path.Combine(ds.DriveFolder, storedName);
			File.WriteAllBytes(path, data);
			File.SetLastWriteTime(path, fileDate);
			string value = fileName + "|awkvs:" + storedName + "*" + fileDate.ToString("s", CultureInfo.InvariantCulture);

			string key = form["key"], attribute = form["attribute"];
			int rowId;
			Row row = entity.KeyField != null ? entity.FindByValue(entity.KeyField, key, null)
				: int.TryParse(key, out rowId) ? entity.Rows.Find(r => r.RowId == rowId) : null;
			if (row != null && !string.IsNullOrEmpty(attribute))
			{
				// 更新日時は変えません（クライアントの次の修正が衝突にならないように）
				row.Values[attribute] = value;
				row.Revision = ++entity.Revision;
				ds.Save();
			}
			Console.WriteLine("  stored " + path + " (" + data.Length + " bytes) as " + value);
			return "<AWKVS><File result=\"true\" value=\"" + SecurityElement.Escape(value) + "\"/></AWKVS>";
		}

		/// <summary>
		/// 保存名（filename）のファイルを送ります。If-Modified-Since 以降に更新されていなければ 304 です。
		/// </summary>
		internal static void Download(DataSet ds, HttpListenerRequest request, HttpListenerResponse response, NameValueCollection form)
		{
			string name = form["filename"];
			string path = string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains("/") || name.Contains("\\") || name.StartsWith(".")
				? null : Path.Combine(ds.DriveFolder, name);
			if (path == null || !File.Exists(path))
			{
				response.StatusCode = 404;
				return;
			}
			DateTime modified = File.GetLastWriteTimeUtc(path);
			modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
			response.AppendHeader("Last-Modified", modified.ToString("r", CultureInfo.InvariantCulture));
			DateTime since;
			string header = request.Headers["If-Modified-Since"];
			if (header != null && DateTime.TryParse(header, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since) && modified <= since)
			{
				response.StatusCode = 304;
				return;
			}
			byte[] data = File.ReadAllBytes(path);
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
		}

		static string UploadError(string message)
		{
			return "<AWKVS><error>" + SecurityElement.Escape(message) + "</error></AWKVS>";
		}

		/// <summary>
		/// multipart/form-data の値を form に入れ、upfile の中身を返します。
		/// 行の区切りは CRLF でも LF でも（PostMultipartFile は AppendLine を使います）受け付けます。
		/// </summary>
		static byte[] ReadMultipart(byte[] body, string boundary, NameValueCollection form)
		{
			// Latin-1 ならバイトと文字が１対１なので、文字の位置をそのままバイトの位置に使えます
			string text = Encoding.GetEncoding("iso-8859-1").GetString(body);
			string[] parts = text.Split(new[] { boundary }, StringSplitOptions.None);
			byte[] file = null;
			int offset = parts[0].Length + boundary.Length;
			for (int i = 1; i < parts.Length && !parts[i].StartsWith("--", StringComparison.Ordinal); offset += parts[i].Length + boundary.Length, i++)
			{
				string part = parts[i];
				int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal), skip = 4;
				int lfEnd = part.IndexOf("\n\n", StringComparison.Ordinal);
				if (headerEnd < 0 || (lfEnd >= 0 && lfEnd < headerEnd))
				{
					headerEnd = lfEnd;
					skip = 2;
				}
				if (headerEnd < 0)
				{
					continue;
				}
				string headers = Utf8.GetString(body, offset, headerEnd);
				int start = headerEnd + skip, end = part.Length;
				if (end > start && part[end - 1] == '\n') end--;
				if (end > start && part[end - 1] == '\r') end--;
				string name = HeaderParameter(headers, "name");
				if (name == "upfile" && HeaderParameter(headers, "filename") != null)
				{
					file = new byte[end - start];
					Array.Copy(body, offset + start, file, 0, file.Length);
				}
				else if (name != null)
				{
					form[name] = Utf8.GetString(body, offset + start, end - start);
				}
			}
			return file;
		}

		/// <summary>
		/// Content-Disposition の name="…" や filename="…" の値
		/// </summary>
		static string HeaderParameter(string headers, string parameter)
		{
			foreach (string prefix in new[] { " ", ";" })
			{
				int index = headers.IndexOf(prefix + parameter + "=\"", StringComparison.OrdinalIgnoreCase);
				if (index >= 0)
				{
					int start = index + prefix.Length + parameter.Length + 2;
					int end = headers.IndexOf('"', start);
					return end < 0 ? null : headers.Substring(start, end - start);
				}
			}
			return null;
		}
	}
}
