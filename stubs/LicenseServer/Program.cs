// Stand-in for the licence server that LicenseManager talks to (LicenseManager.ServerUrl, set by
// <LicenseUri value="…"/> in the ini next to Contexer.exe). It refuses every request: each reply is the
// <error> refusal that LicenseManager.RequestServer reads, whatever key, site or file is sent.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Web;

namespace LicenseServerStandIn
{
	/// <summary>
	/// ライセンスサーバーの代わりに、127.0.0.1 の指定ポートで要求を受け、すべてを拒否します。
	/// 使い方: LicenseServer.exe ポート番号
	/// </summary>
	static class Program
	{
		/// <summary>BOM なしの UTF-8（応答は "&lt;?xml " で始めます）</summary>
		static readonly Encoding Utf8 = new UTF8Encoding(false);

		static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: LicenseServer.exe <port>");
				return 2;
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("License server stand-in (refuses every request) on http://127.0.0.1:" + port + "/");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		/// <summary>
		/// 要求（mode などのフォーム）を読み、その種類に合った拒否の応答を返します。
		/// </summary>
		static void Handle(HttpListenerContext context)
		{
			NameValueCollection form = ReadForm(context.Request);
			string mode = form["mode"] ?? "";
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " mode=" + mode + " -> refused");

			string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<license><error>"
				+ SecurityElement.Escape(GetRefusal(mode)) + "</error></license>\n";
			byte[] body = Utf8.GetBytes(xml);
			context.Response.StatusCode = 200;
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		/// <summary>
		/// 要求の種類ごとの拒否の理由を返します（LicenseManager はこれを LastMessage として表示します）。
		/// </summary>
		static string GetRefusal(string mode)
		{
			switch (mode)
			{
				case "request":
				case "activate":
				case "renew":
					return "このライセンスサーバーはライセンスを発行しません。";
				case "release":
					return "このライセンスサーバーはライセンスの解除を受け付けません。";
				case "sublicense":
					return "このライセンスサーバーはサブライセンスを発行しません。";
				case "productinfo":
					return "このライセンスサーバーは製品のお知らせを提供しません。";
				default:
					return "要求の種類が正しくありません。";
			}
		}

		/// <summary>
		/// application/x-www-form-urlencoded の本文（WebClient.UploadValues が送るもの）とクエリ文字列を読みます。
		/// </summary>
		static NameValueCollection ReadForm(HttpListenerRequest request)
		{
			NameValueCollection form = new NameValueCollection(request.QueryString);
			if (request.HasEntityBody)
			{
				string text;
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
				form.Add(HttpUtility.ParseQueryString(text, Encoding.UTF8));
			}
			return form;
		}
	}
}
