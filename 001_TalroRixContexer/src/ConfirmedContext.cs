/*
 * Passes Open, DisplayName and Location to the parent runtime. On non-trial licences, Configure
 * calls checkUpdatedLibrary on the form once confirmClose agrees; otherwise it does nothing.
 */
namespace TalroRix.Contexer
{
	internal class ConfirmedContext : AppRuntime
	{
		private AppRuntime ourParent;

		internal ConfirmedContext(AppRuntime parent)
		{
			ourParent = parent;
		}

		#region AppRuntime メンバ

		internal override ProjectSerializer.SectionFile Open()
		{
			return ourParent.Open();
		}

		internal override void Configure(MainForm applicationService)
		{
			if (Startup.LicenseService.isTrial)
			{
				return;
			}
			if (!applicationService.confirmClose())
			{
				return;
			}
			applicationService.checkUpdatedLibrary();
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
