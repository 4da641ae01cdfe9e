/*
 * Starts a stub server from stubs/ under mono on a free loopback port, giving it a fresh temporary
 * data folder that the caller can fill first. The constructor returns only once the port accepts a
 * TCP connection. Dispose kills the process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// stubs/ の代替サーバーを 127.0.0.1 の空きポートで起動し、テストの終わりに止めます。
	/// </summary>
	internal sealed class StubServer : IDisposable
	{
		private readonly Process process;

		/// <summary>サーバーの URL (末尾は /)</summary>
		internal string Url { get; }

		/// <summary>サーバーのデータフォルダ</summary>
		internal string Folder { get; }

		/// <param name="name">stubs/ 以下のプロジェクト名</param>
		/// <param name="prepare">起動前にデータフォルダへファイルを置く処理</param>
		/// <param name="withFolder">コマンドラインにデータフォルダを渡すか</param>
		/// <param name="extraArgs">ポートとフォルダの後に渡す引数</param>
		internal StubServer(string name, Action<string> prepare = null, bool withFolder = true, params string[] extraArgs)
		{
			// The GUID in "N" form (32 hex digits) gives each server its own folder, so servers
			// started side by side do not share files.
			Folder = Path.Combine(Path.GetTempPath(), "ctx-" + name + "-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			prepare?.Invoke(Folder);
			// Binding port 0 lets the OS pick a free port. The listener is stopped at once so the
			// child process can bind that port itself.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			string exe = Path.Combine(RepositoryRoot, "stubs", name, "bin", "Debug", "net48", name + ".exe");
			// The result is the quoted exe path, the port and, if requested, the quoted folder,
			// e.g. "…/name.exe" 5123 "/tmp/ctx-name-…".
			string args = "\"" + exe + "\" " + port + (withFolder ? " \"" + Folder + "\"" : "");
			foreach (string arg in extraArgs)
			{
				args += " \"" + arg + "\"";
			}
			process = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			// Both pipes are redirected and read asynchronously with empty handlers, so the child
			// never blocks on a full output buffer.
			process.OutputDataReceived += (s, e) => { };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			Url = "http://127.0.0.1:" + port + "/";
			// There are up to 100 tries 100 ms apart, about ten seconds. The first successful
			// connection returns from the constructor.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (var client = new TcpClient("127.0.0.1", port))
					{
						return;
					}
				}
				catch (SocketException)
				{
					// If the process has already exited, the loop stops waiting and falls through
					// to the failure below.
					if (process.HasExited)
					{
						break;
					}
					Thread.Sleep(100);
				}
			}
			// The caller gets no object to dispose when the constructor throws, so the process and
			// folder are cleaned up here.
			Dispose();
			throw new InvalidOperationException(name + " did not start");
		}

		/// <summary>リポジトリのルート (Contexer.slnx のあるフォルダ)</summary>
		internal static string RepositoryRoot
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (dir != null && !File.Exists(Path.Combine(dir, "Contexer.slnx")))
				{
					// Trimming the trailing separator makes GetDirectoryName return the parent
					// rather than the same folder. The walk ends with null at the root if no
					// Contexer.slnx is found.
					dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
				}
				return dir;
			}
		}

		public void Dispose()
		{
			try
			{
				// HasExited and Kill throw InvalidOperationException when no process is
				// associated, and that case is ignored.
				if (!process.HasExited)
				{
					process.Kill();
					process.WaitForExit(5000);
				}
			}
			catch (InvalidOperationException)
			{
			}
			try
			{
				// The folder is deleted recursively. An IOException, such as a file still in use,
				// is ignored.
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
