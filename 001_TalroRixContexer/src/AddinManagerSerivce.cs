/*
 * Finds plugin DLLs in a plugins folder beside the running assembly, loads them, and turns their
 * public concrete classes into add-ins, data persistence handlers or database engines.
 * SearchPlugin walks the folder tree recursively and records each DLL as an AddinInfo carrying
 * either its types or a failure. InitializeAddins creates instances of the matching types, logs
 * failures, keeps the add-ins in an instance array and appends the contributing files to a static
 * list. StartAddins and StopAddins then call each add-in in turn. InitializeAddins must run first,
 * since the lookup methods read the array without a null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Policy;
using System.Security;

namespace TalroRix.Contexer
{
    /// <summary>
    /// Base for services whose host property and method hooks do nothing: the get and invoke calls
    /// return null and SetProperty discards the value.
    /// </summary>
    public abstract class EmptyService : IAddinHost , IAddinBase
    {
        public object GetProperty(IContexerAddin addin, string name)
        {
            return null;
        }

        public object InvokeMethod(IContexerAddin addin, string methodName, object[] values)
        {
            return null;
        }

        public void SetProperty(IContexerAddin addin, string name, object value)
        {
        }

    }


	/// <summary>
	/// アドインを管理するサービスです
	/// </summary>
	public class AddinManagerSerivce : EmptyService
    {
        #region Fields
        /// <summary>
        /// Host form, which is also given to each add-in as its Host and supplies the logger.
        /// </summary>
        MainForm mainForm;
		/// <summary>
		/// Add-ins created by InitializeAddins; null until it runs, which StartAddins and
		/// StopAddins check for.
		/// </summary>
		IContexerAddin[] addins;
		#endregion

		#region NormalField
		/// <summary>
		/// Static, so it is shared by all instances, and each InitializeAddins call appends to it
		/// again.
		/// </summary>
		private static List<AddinInfo> _AddinFiles = new List<AddinInfo>();
        #endregion

		/// <summary>コンストラクタ</summary>
		public AddinManagerSerivce(MainForm mainForm)
        {
			this.mainForm = mainForm;
		}

        #region AddinFileManager
        /// <summary>
        /// Returns an empty list rather than throwing when the plugins folder is missing.
        /// </summary>
        private static List<AddinInfo> GetAddins()
		{
			List<AddinInfo> dlls = new List<AddinInfo>();

			string pluginsDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "plugins");
			if (!Directory.Exists(pluginsDirectory))
			{
				return dlls;
			}
			SearchPlugin(dlls, pluginsDirectory);
            
			return dlls;
		}

		private static void SearchPlugin(List<AddinInfo> dlls, string pluginsDirectory)
		{
			string[] files = Directory.GetFiles(pluginsDirectory, "*.dll");

			for (int sI = 0; sI < files.Length; sI++)
			{
				// A *.dll search pattern can also match longer extensions, so the suffix is
				// checked again before loading.
				if (FileUtils.EndsWithIgnoreCase(files[sI], ".dll"))
                {
					AddinInfo dllFile = new AddinInfo(files[sI]);
					Type[] types;
                    Assembly asm;
					try
					{
						// The entry is added only after a successful load; each catch below
						// decides for itself whether the file is listed.
						asm = Assembly.LoadFrom(files[sI]);
						dlls.Add(dllFile);
                    }
                    catch (BadImageFormatException)
                    {
                        // Files that are not .NET assemblies, such as native DLLs, are skipped
                        // without being listed or logged.
                        continue;
                    }
                    catch (FileLoadException ex)
                    {
                        string exString;
                        // A file whose zone resolves to Internet is reported as blocked and the
                        // user is asked to unblock it; otherwise an outdated version is suggested.
                        if (Zone.CreateFromUrl(files[sI]).SecurityZone == SecurityZone.Internet)
                        {
                            exString = "DLLファイルがブロックされているため、DLLファイルを読み込むことができません。DLLファイルのブロックを解除して下さい。";
                        }
                        else
                        {
                            exString = "バージョンが古い可能性があります。";
                        }
                        // The inner exception usually holds the underlying cause, so its message
                        // is preferred for the detail text.
                        if (ex.InnerException != null)
                        {
                            exString += "\n詳細:" + ex.InnerException.Message;
                        }
                        else
                        {
                            exString += "\n詳細:" + ex.Message;
                        }
                        exString = "DLLファイルの読み込みに失敗しました。" + "\n" + exString + "\nファイル名:" + files[sI];
                        dllFile.Fail(new System.IO.FileLoadException(exString));
                        dlls.Add(dllFile);
                        continue;
                    }
					catch (Exception ex)
					{
						dllFile.Fail(ex);
						dlls.Add(dllFile);
						continue;
					}
					try
					{
						// GetTypes can throw when a referenced assembly cannot be resolved; the
						// entry is then marked failed but is not added to dlls, so
						// InitializeAddins never sees it.
						types = asm.GetTypes();
					}
					catch (Exception ex)
					{
						dllFile.Fail(ex);
						continue;
					}
					dllFile.Types = types;
					// Only assemblies whose types could all be read are registered with MainForm.
					MainForm.RegisterAssembly(asm);
				}
			}
			// Subfolders are searched after the current folder's files, which gives a depth-first
			// order.
			foreach (string directory in Directory.GetDirectories(pluginsDirectory))
			{
				SearchPlugin(dlls, directory);
			}
		}

		/// <summary>
		/// アドイン情報リスト
		/// </summary>
		internal static List<AddinInfo> AddinInfos
		{
			get{ return AddinManagerSerivce._AddinFiles; }
		}
        #endregion

        #region Methods
        /// <summary>
        /// 初期化
        /// </summary>
        internal void InitializeAddins()
		{
			LoggingService logger = mainForm.GetService<LoggingService>();

			List<AddinInfo> dlls;

			try
			{
				dlls = GetAddins();
			}
			catch (Exception e)
			{
                // When enumeration fails, addins stays null, so StartAddins and StopAddins do
                // nothing.
                logger.Fail("CTA-01X", "アドイン一覧が取得できませんでした。", null, e);
                return;
            }

			DataManager dataManager = this.mainForm.DataManager;
			List<IContexerAddin> iAddins = new List<IContexerAddin>();
			foreach (AddinInfo zAddin in dlls.ToArray())
			{
				// Unavailable entries are only logged and are never added to AddinInfos.
				if (!zAddin.IsAvailable)
				{
					logger.Fail("CTA-02X", "アドイン(" + Path.GetFileName(zAddin.FilePath) + ")が読み込めませんでした。原因:" + zAddin.StatusText, null, null);
					continue;
				}

				if (zAddin.Types != null)
				{
					bool isAddin = false;
					foreach (Type type in zAddin.Types)
					{
						// The checks below are exclusive, so a class that matches several base
						// types is handled only as its first match.
						if (type.IsClass && type.IsPublic && !type.IsAbstract) //クラスの場合
						{
							if (typeof(IContexerAddin).IsAssignableFrom(type))
							{
								try
								{
									// Needs a public parameterless constructor; if creation fails,
									// the error is logged and recorded on the file, yet the file
									// still counts as an add-in.
									IContexerAddin addin = Activator.CreateInstance(type) as IContexerAddin;
									addin.Host = this.mainForm;
									iAddins.Add(addin);
								}
								catch (Exception e)
								{
									logger.Fail("CTA-03X", "アドイン(" + type.Name + ")が読み込めませんでした。", null, e);
									zAddin.Fail(e);
								}
								isAddin = true;
							}
							else if (typeof(AddinDataPersistence).IsAssignableFrom(type))
							{
								try
								{
									// Persistence types receive the DataManager as their only
									// constructor argument; failures are recorded on the file but
									// not logged.
									dataManager.RegisterPersistence(Activator.CreateInstance(type, new object[] { dataManager }) as AddinDataPersistence);
								}
								catch (Exception e)
								{
									zAddin.Fail(e);
								}
								isAddin = true;
							}
							else if (typeof(DataBaseEngine).IsAssignableFrom(type))
							{
								try
								{
									// Engines are registered by type here, not instantiated.
									DataBaseEngine.RegisteredEngines.Add(new DataBaseEngine.RdbEngineInfo(type));
								}
								catch (Exception e)
								{
									zAddin.Fail(e);
								}
								isAddin = true;
							}
						}
                        
					}
					// A file is listed when it held at least one recognised type, even if creating
					// that type failed.
					if (isAddin) { AddinManagerSerivce.AddinInfos.Add(zAddin); }
				}
			}
			
			this.addins = iAddins.ToArray();
        }

		/// <summary>
		/// アドインを起動
		/// </summary>
		internal void StartAddins()
		{
            if (this.addins == null) { return; }
			foreach (IContexerAddin addin in this.addins)
			{
				try
				{
					// Each add-in starts independently; one that throws is logged as a warning
					// with only its message, and the rest still start.
					addin.Start();
				}
				catch (Exception ex)
				{
                    mainForm.GetService<LoggingService>().Warn("CTA-04X", "アドインが開始できませんでした。(" + addin.Name + ")\n" + ex.Message);
				}
            }
        }

		/// <summary>
		/// アドインを終了
		/// </summary>
		internal void StopAddins()
		{
            if (this.addins == null) { return; }
			foreach (IContexerAddin addin in this.addins)
			{
				try
				{
					// Stop failures are logged with the full exception and do not keep later
					// add-ins from stopping.
					addin.Stop();
				}
				catch (Exception ex)
				{
                    mainForm.GetService<LoggingService>().Fail("CTA-05X", "アドインが終了できませんでした。(" + addin.Name + ")", null, ex);
                }
            }
        }

        /// <summary>
        /// アクション可能なアドイン名一覧
        /// </summary>
        internal string[] GetActionNames()
        {
            List<string> tmp = new List<string>();
            for (int i = 0; i < this.addins.Length; i++)
            {
                IContexerAddin method = this.addins[i];
                var pInfo = method.GetType().GetProperty("ActionNames");
                // An add-in is listed when it has no ActionNames property or when that property
                // returns a non-null array. For example, of three add-ins where one returns null,
                // two names are returned.
                if (pInfo == null || ((string[])pInfo.GetValue(method, null)) != null)
                {
                    tmp.Add(method.Name);
                }
            }
            return tmp.ToArray();
        }

		/// <summary>
		/// アドイン一覧
		/// </summary>
		internal IContexerAddin[] Addins
		{
			get { return this.addins; }
        }
		/// <summary>
		/// アドイン名を指定して、アドインを取得する
		/// </summary>
		public IContexerAddin GetAddin(string name)
		{
			// Returns the first add-in whose Name matches exactly, or null when none does.
			for (int i = 0; i < this.addins.Length; i++)
			{
				IContexerAddin addin = this.addins[i];
				if (addin.Name == name)
				{
					return addin;
				}
			}
			return null;
		}

		/// <summary>
		/// 型を指定して、アドインを取得する
		/// </summary>
		public T GetAddin<T>() where T : IContexerAddin
		{
			// Returns the first add-in of type T in load order, or default(T) when none matches.
			for (int i = 0; i < this.addins.Length; i++)
			{
				IContexerAddin addin = this.addins[i];
				if (addin is T)
				{
					return (T)addin;
				}
			}
			return default;
		}
		#endregion

	}
}
