using System;
using System.IO;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Contains information about a file in the web site.
	/// </summary>
	class ProjectFile
	{
		/// <summary>
		/// File name.
		/// </summary>
		internal string Name;

		/// <summary>
		/// File folder on site.
		/// </summary>
		internal string Folder;

		/// <summary>
		/// File name on local disk.
		/// </summary>
		internal string FullPath;

		/// <summary>
		/// File modification date.
		/// </summary>
		internal DateTime Modified = DateTime.MinValue;

		/// <summary>
		/// File size.
		/// </summary>
		internal long Size = -1;

		/// <summary>
		/// Initializes an instance of the ProjectFile class.
		/// </summary>
		public ProjectFile()
		{
		}

		/// <summary>
		/// Initializes an instance of the ProjectFile class.
		/// </summary>
		/// <param name="info">String that contains information about the file.</param>
		public ProjectFile(string info)
		{
			string[] parts = info.Split('|');

			if (parts.Length > 0)
			{
				this.Name = parts[0];

				if (parts.Length > 1)
				{
					long.TryParse(parts[1], out this.Size);
				}

				if (parts.Length > 2)
				{
					DateTime.TryParse(parts[2], out this.Modified);
				}

				this.FullPath = Path.Combine(ContextFile.EnsureFilesDirectory(), this.Name);
			}
		}

		/// <summary>
		/// Loads the file in another folder.
		/// </summary>
		/// <param name="folder">Path to the folder where the file will be loaded.</param>
		internal void Save(string folder)
		{
			SiteContext.DownloadSetting(Path.Combine(folder, Path.Combine(this.Folder, this.Name)), this.Name, this.Modified, this.Size);
		}

		/// <summary>
		/// Loads the file in the working folder.
		/// </summary>
		internal void Save()
		{
			SiteContext.DownloadSetting(this.FullPath, this.Name, this.Modified, this.Size);
		}
	}
}
