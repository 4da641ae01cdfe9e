/*
 * Wraps a parent AppRuntime and passes Open, DisplayName and Location straight to it. Configure
 * runs the user commands named on the command line against the loaded project, then closes the
 * application. It asks the form's confirmClose before starting and again before closing, and on a
 * trial licence it shows a warning and runs nothing.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	///     コマンドラインで指定されたコマンドを実行します。
	/// </summary>
	internal class CommandLineContext : AppRuntime
	{
		private AppRuntime ourParent;
		private string[] args;

		internal CommandLineContext(AppRuntime parent, string[] args)
		{
			ourParent = parent;
			this.args = args;
		}

		#region AppRuntime メンバ

		internal override ProjectSerializer.SectionFile Open()
		{
			return ourParent.Open();
		}

		internal override void Configure(MainForm applicationService)
		{
			if (!applicationService.confirmClose())
			{
				return;
			}
			if (Startup.LicenseService.isTrial)
			{
				Startup.ShowWarning((LocalizedMessage)"フリーコースではコマンドラインからのコマンド実行は無効です。スタートアップコース以上をご契約ください。");
				return;
			}

			var cmdServ = applicationService.GetService<UserCommandService>();
			var collector = new MemoryLogSink();
			// Commands run in argument order. An unknown name is logged and skipped, while a
			// command whose execution returns false stops all the remaining ones.
			foreach (string commandName in args)
			{
				UserCommand userCommand = applicationService.Project.FindCommand(commandName);
				if (userCommand == null)
				{
					applicationService.GetService<LoggingService>().Fail("CTB-01E", commandName + "というコマンドが定義されていません。");
					continue;
				}
				if (!cmdServ.ExecuteCommand(userCommand))
				{
					break;
				}
			}

			// The second check can still keep the window open after the commands have run.
			if (!applicationService.confirmClose())
			{
				return;
			}

			applicationService.Close();
		}

		public override string DisplayName
		{
			get
			{
				return ourParent.DisplayName;
			}
		}

		public override string Location
		{
			get
			{
				return ourParent.Location;
			}
		}

		#endregion

	}
}
