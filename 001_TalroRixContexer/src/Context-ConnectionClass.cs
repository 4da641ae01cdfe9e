/*
 * Holds the connection settings that tie a context to one data source and one persistence handler
 * within a project, and works out where the connection's file lives. A file location is stored as
 * a folder type plus a path. SetFromFilePath picks the folder type by testing the directory
 * against the data folder, then the project default path, then the application directory, and
 * stores the path relative to that folder. FullPath converts back and forth through the same
 * folder type. CopySettingsFrom clones another connection's settings by looking persistence, data
 * source and properties up again through this connection's own project and context, instead of
 * reusing the source's objects.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Text;

namespace TalroRix.Contexer
{
	partial class Context
	{
		/// <summary>構成要素間の接続環境の情報です。データソース・タスク・コンテキストを繋げます。 一つのタスクには唯一つのデータソースが利用されます。</summary>
		public partial class ConnectionClass
		{
			/// <summary>
			/// Setting codes, each with a distinct value.
			/// </summary>
			internal const int MaxSetting = 0x0E;
			internal const int SettingFileName = 0x01;
			internal const int SettingFolder = 0x02;
			internal const int SettingPersistence = 0x03;
			internal const int SettingDataSource = 0x04;
			internal const int SettingKey = 0x05;
			internal const int SettingTimeStamp = 0x06;
			internal const int SettingEncoding = 0x07;
			internal const int SettingParameters = 0x08;
			internal const int SettingPrimaryKey = 0x09;
			internal const int SettingName = 0x0A;
			internal const int SettingFolderType = 0x0B;
			internal const int SettingReadStamp = 0x0C;
			internal const int SettingWriteStamp = 0x0D;
			internal const int SettingRowLimit = 0x0F;
			internal const int SettingRowOffset = 0x10;
			internal const int SettingPageSize = 0x11;
			internal const int SettingTimeout = 0x12;
			internal const int SettingCache = 0x14;
			internal const int SettingTrust = 0x15;
			internal const int SettingEnabled = 0x16;
			internal const int SettingLock = 0x17;
			internal const int SettingExpanded = 0x18;
			internal const int SettingAutoOpen = 0x19;
			internal const int SettingAutoClose = 0x1A;
			internal const int SettingOption = 0x1B;
			/// <summary>
			/// Fixed at construction. They are used to look up persistences, data sources, default
			/// paths and properties, including in CopySettingsFrom.
			/// </summary>
			readonly Project project;
			readonly Context context;
			/// <summary>
			/// A connection holds at most one data source. DataBaseSource exposes it only when it
			/// is a DataBase.
			/// </summary>
			DataSource dataSource;
			DataPersistence persistence;

			FolderTypeType folderType;
			string fileName;
			bool hasReadTimeStamp;
			bool hasWriteTimeStamp;
			/// <summary>
			/// Exposed through UsesSharedFolder and copied as-is by CopySettingsFrom.
			/// </summary>
			bool rotateOnRead;
			PropertyKey keyProperty;
			Property baseProperty;
			uint readTick;
			uint rowLimit;
			bool isLoaded;
			bool isConnected;
			bool isDirty;
			bool isReadRelated;
			bool hasError;
			bool isCached;
			bool conditionSet;
			bool isExpanded;
			int offset;
			bool autoOpen;
			bool autoClose;
			int pageSize;
			int commandTimeout;
			string parameterText;

			/// <summary>
			/// The source may belong to another context or project. Objects are therefore resolved
			/// again here: persistence by name through GetOrAddPersistence, the data source by id,
			/// and the key and base properties by id in this context. Plain flags, the offset and
			/// the file settings are copied as values.
			/// </summary>
			internal void CopySettingsFrom(ConnectionClass source)
			{
				label = source.label;
				// A null source persistence leaves this connection's persistence unchanged instead
				// of clearing it. The same holds for the data source below.
				if (source.persistence != null)
				{
					persistence = project.DataHub.GetOrAddPersistence(source.PersistenceName);
				}
				if (source.dataSource != null)
				{
					dataSource = project.GetDataBase(source.dataSource.Id);
					// When this project has no data source with that id, the source's data source
					// is cloned into this project so the connection still gets one.
					if (dataSource == null)
					{
						dataSource = project.CloneDataSource(source.dataSource);
					}
				}
				ParameterString = source.ParameterString;
				folderType = source.folderType;
				fileName = source.fileName;
				hasReadTimeStamp = source.hasReadTimeStamp;
				hasWriteTimeStamp = source.hasWriteTimeStamp;
				rotateOnRead = source.rotateOnRead;
				// The key is rebuilt from the source key's ids so that it refers to this context's
				// properties. A null key stays null.
				keyProperty = source.keyProperty == null ? null : context.CreatePropertyKey(source.keyProperty.IdsByLine);
				baseProperty = source.baseProperty == null ? null : context.GetProperty(source.baseProperty.Id);
				hasPrimaryKey = source.hasPrimaryKey;
				hasSortKey = source.hasSortKey;
				isLoaded = source.isLoaded;
				isReadRelated = source.isReadRelated;
				isConnected = source.isConnected;
				isCached = source.isCached;
				offset = source.offset;
			}

			public Project Project
			{
				get { return project; }
			}

			public Context Context
			{
				get { return context; }
			}

			private Dictionary<string, string> parameterMap;
			private Encoding rawEncoding;
			private Encoding textEncodingCache;

			public string Name
			{
				get { return label; }
				set { label = value; }
			}

			/// <summary>
			/// The setter passes the current folderType to GetRelativePath, so the stored name
			/// depends on FolderType at the moment of assignment.
			/// </summary>
			internal string FullPath
			{
				get { return ResolveFolderPath(fileName); }
				set { fileName = GetRelativePath(folderType, value); }
			}

			public string FileName
			{
				get { return fileName; }
				set { fileName = value; }
			}

			/// <summary>
			/// Gives the base folder for a folder type: the data folder, the project default path,
			/// or the application's directory (empty when the project has no application path). Any
			/// other type, such as Absolute, cuts the given path at its last backslash. For
			/// example, "C:\data\a.csv" gives "C:\data". A null path gives empty, and a path with
			/// no backslash after its first character is returned whole.
			/// </summary>
			private string ResolveFolder(FolderTypeType type, string path)
			{
				switch (type)
				{
					case ConnectionClass.FolderTypeType.DataFolder:
						return Startup.DataFolder;
					case ConnectionClass.FolderTypeType.CommonPath:
						return project.GetDefaultPath();
					case ConnectionClass.FolderTypeType.AppDir:
						if (string.IsNullOrEmpty(project.AppFullPath))
						{
							return "";
						}
						else
						{
							return System.IO.Path.GetDirectoryName(project.AppFullPath);
						}
					default:
						{
							if (path == null)
							{
								return "";
							}
							string str = path;
							int index = path.LastIndexOf("\\");
							if (index > 0)
							{
								str = path.Substring(0, index);
							}
							return str;
						}
				}
			}

			/// <summary>
			/// The tests run in a fixed order, so a directory under both the data folder and the
			/// common path is classed as DataFolder. Anything that matches none of the roots
			/// becomes Absolute.
			/// </summary>
			internal void SetFromFilePath(string path)
			{
				string directory = System.IO.Path.GetDirectoryName(path);
				if (!directory.EndsWith("\\"))
				{
					directory += "\\";
				}
				string commonPath = project.GetDefaultPath();
				// StartsWith(string) is case- and culture-sensitive, so a path that differs only
				// in letter case from a root falls through to a later test.
				if (directory.StartsWith(Startup.DataFolder))
				{
					folderType = FolderTypeType.DataFolder;
				}
				else if (!string.IsNullOrEmpty(commonPath) && directory.StartsWith(commonPath))
				{
					folderType = FolderTypeType.CommonPath;
				}
				else if (
					!string.IsNullOrEmpty(project.AppFullPath)
					&& directory.StartsWith(System.IO.Path.GetDirectoryName(project.AppFullPath)))
				{
					folderType = FolderTypeType.AppDir;
				}
				else
				{
					folderType = FolderTypeType.Absolute;
				}
				// Name is replaced by the file name with its extension.
				label = System.IO.Path.GetFileName(path);
				fileName = GetRelativePath(folderType, path);
			}

			internal InputType PersistenceInputType
			{
				// Reads persistence directly, so a persistence must be set before this is read.
				get { return persistence.InputKind; }
			}

			/// <summary>
			/// 接続先の種類。設定すると、その種類を扱う登録済みの入出力クラスに切り替える。
			/// 該当するものがなければ今の入出力クラスのままにする。
			/// </summary>
			internal InputType Input
			{
				get { return PersistenceInputType; }
				// When several registered persistences share the kind, the first one in
				// GetAllPersistences order is used.
				set
				{
					foreach (DataPersistence candidate in project.DataHub.GetAllPersistences())
					{
						if (candidate.InputKind == value)
						{
							persistence = candidate;
							return;
						}
					}
				}
			}

			internal DataPersistence Persistence
			{
				get { return persistence; }
				set { persistence = value; }
			}

			public string PersistenceName
			{
				get
				{
					if (persistence != null)
					{
						return persistence.Name;
					}
					return null;
				}
			}

			internal FolderTypeType FolderType
			{
				get { return folderType; }
				set { folderType = value; }
			}

			// XML生成用
			internal string FolderTypeName
			{
				get
				{
					// Names written to XML for each folder type. ParseFolderType maps them back.
					// An unknown type gives an empty string.
					switch (FolderType)
					{
						case FolderTypeType.DataFolder:
							return "Auto";
						case FolderTypeType.Absolute:
							return "Specific";
						case FolderTypeType.CommonPath:
							return "Common";
						case FolderTypeType.AppDir:
							return "Profile";
					}

					return "";
				}
			}

			/// <summary>
			/// Inverse of FolderTypeName. Any unknown, empty or null name falls back to DataFolder,
			/// so an empty name read back becomes DataFolder.
			/// </summary>
			internal FolderTypeType ParseFolderType(string name)
			{
				switch (name)
				{
					case "Auto":
						return FolderTypeType.DataFolder;
					case "Specific":
						return FolderTypeType.Absolute;
					case "Common":
						return FolderTypeType.CommonPath;
					case "Profile":
						return FolderTypeType.AppDir;
				}
				return FolderTypeType.DataFolder;
			}

			public bool HasReadTimeStampFileName
			{
				get { return hasReadTimeStamp; }
				set { hasReadTimeStamp = value; }
			}
			public bool HasWriteTimeStampFileName
			{
				get { return hasWriteTimeStamp; }
				set { hasWriteTimeStamp = value; }
			}
			internal bool UsesSharedFolder
			{
				get { return rotateOnRead; }
				set { rotateOnRead = value; }
			}

			internal DataBase DataBaseSource
			{
				// Null when there is no data source or it is not a DataBase.
				get { return dataSource as DataBase; }
			}

			public DataSource DataSource
			{
				get { return dataSource; }
				set { dataSource = value; }
			}
		}
	}
}
