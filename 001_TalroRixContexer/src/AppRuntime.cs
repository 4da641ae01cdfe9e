using System;
using System.IO;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Contains a link to any data source.
	/// </summary>
	abstract class AppRuntime
	{
		internal abstract ProjectSerializer.SectionFile Open();
		public abstract string DisplayName { get; }
		public abstract string Location { get; }

		/// <summary>
		/// Creates a link instance based on the saved value.
		/// </summary>
		/// <param name="saveValue">Saved value.</param>
		/// <returns>A link based on the saved value.</returns>
		internal static AppRuntime FromPath(string saveValue)
		{
			if (FileUtils.IsHttpUrl(saveValue))
			{
				if (saveValue.IndexOf("<key>") != -1)
				{
					saveValue = saveValue.Replace("<key>", "LicenseKey");
				}
				return new LicenseFile(saveValue);
			}
			else if (FileUtils.EndsWithIgnoreCase(saveValue, ".ctplnk"))
			{
				return new ContextLinkFile(saveValue);
			}
			else if (saveValue.StartsWith("site:", StringComparison.CurrentCultureIgnoreCase))
			{
				return ContextFile.OpenById(saveValue.Substring(5));
			}
			else
			{
				return new TextSource(saveValue);
			}
		}

		/// <summary>
		/// Loads data from a source.
		/// </summary>
		internal virtual void Configure(MainForm f)
		{
		}

		/// <summary>
		/// Removes invalid characters from a file name.
		/// </summary>
		/// <param name="s">File name.</param>
		/// <returns>File name without invalid characters.</returns>
		protected static string MakeSafeFileName(string s)
		{
			while (true)
			{
				int i = s.IndexOfAny(Path.GetInvalidFileNameChars());
				if (i == -1)
					break;
				else
					s = s.Substring(0, i) + s.Substring(i + 1);
			}

			if (!FileUtils.EndsWithIgnoreCase(s, ".ctp"))
			{
				s += ".ctp";
			}

			return s;
		}

		public virtual bool IsCacheable
		{
			get
			{
				return false;
			}
		}
	}
}
