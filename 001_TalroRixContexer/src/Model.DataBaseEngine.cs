/*
 * Supplies pieces of the database layer: a comparable entity base, an attribute that names enum
 * values by position, a web data source, an engine-name attribute, a value/type parameter pair,
 * and engines for Access files and generic ODBC. The Access engines set an OLE DB connection
 * string from the database location. StandardSqlEngine builds a DSN connection string and reads
 * column and key metadata from the schema table of a KeyInfo query. It also converts reader values
 * by RdbDataTypes, reuses one command per SQL text and lists tables and views from the
 * connection's schema collections.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Reflection;

namespace TalroRix.Contexer
{
    internal abstract class ComparableEntityBase : IComparable
    {
        public abstract int CompareTo(object obj);

        public abstract void CopyFrom(EntityData data);
    }

    [AttributeUsage(AttributeTargets.Enum)]
    internal class EnumNamesAttribute : Attribute
    {
        private string[] names;

        internal EnumNamesAttribute(params string[] names)
        {
            this.names = names;
        }

        /// <summary>
        /// Names are matched to values by position, in the order Enum.GetValues returns them
        /// (sorted by underlying value), so the attribute must list names in that order. Returns
        /// null when no value matches. A T without the attribute throws only once a value matches.
        /// </summary>
        internal static string GetNameOf<T>(T value)
        {
            EnumNamesAttribute attribute = typeof(T).GetCustomAttribute<EnumNamesAttribute>();
            Array values = Enum.GetValues(typeof(T));
            for (int i = 0; i < values.Length; i++)
            {
                if (values.GetValue(i).Equals(value))
                {
                    return attribute.names[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reverse lookup using the same positional pairing. An unknown name yields default(T), the
        /// enum's zero value, which cannot be told apart from a real match on that value.
        /// </summary>
        internal static T GetValueByName<T>(string name)
        {
            string[] attributeNames = typeof(T).GetCustomAttribute<EnumNamesAttribute>().names;
            Array values = Enum.GetValues(typeof(T));
            for (int i = 0; i < attributeNames.Length; i++)
            {
                if (attributeNames[i] == name)
                {
                    return (T)values.GetValue(i);
                }
            }
            return default(T);
        }
    }

    public class WebDataSource : DataSource
    {
        private string connectionString;
        private string authType;

        internal WebDataSource(string name)
            : base(name)
        {
        }


        public string AuthType
        {
            get
            {
                return this.authType;
            }
            set
            {
                this.authType = value;
            }
        }

        internal override string ConnectionCaption
        {
            get
            {
                return "web";
            }
        }

        internal override string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;
            }
        }

        /// <summary>
        /// source must be a WebDataSource: the as-cast gives null for any other DataSource, and
        /// reading its fields then throws.
        /// </summary>
        internal override void CopyFrom(DataSource source)
        {
            base.CopyFrom(source);

            WebDataSource webDataSource = source as WebDataSource;
            connectionString = webDataSource.connectionString;
            authType = webDataSource.authType;
        }
    }

	public class RdbEngineNameAttribute : Attribute
	{
		public RdbEngineNameAttribute(string id, string displayName)
		{
			this.Id = id;
			this.DisplayName = displayName;
		}
		private string id;
		public string Id { get { return id; } set { id = value; } }
		private string displayName;
		public string DisplayName { get { return displayName; } set { displayName = value; } }
	}

	public struct DbParameterPair
	{
		public object Value;
		public Model.DataTypes DataType;
		public Context.Mapping Mapping;

		internal DbParameterPair(object o, Model.DataTypes d)
		{
			Value = o;
			DataType = d;
			Mapping = null;
		}

		/// <summary>
		/// Takes the data type and Mapping from the property, whereas the other constructor leaves
		/// Mapping null.
		/// </summary>
		internal DbParameterPair(object o, Context.Property prop)
			: this(o, prop.DataType)
		{
			Mapping = prop.Mapping;
		}

		/// <summary>
		/// The value is passed through Model.CastObject with the property before it is stored.
		/// </summary>
		internal static DbParameterPair CreateFor(Context.Property prop, object o)
		{
			return new DbParameterPair(Model.CastObject(prop, o), prop);
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}({2})", Value, DataType, this.GetType());
		}
	}

	[RdbEngineName("Mdb", "Access 2003以前(mdb)")]
	class MdbEngine : AccessEngine
	{
		public MdbEngine()
			: base()
		{
		}

		public override void SetConnectionString(DataBase dataBase)
		{
			// Jet 4.0 is available only to 32-bit processes, so a 64-bit process uses the ACE 12.0
			// provider for mdb files instead.
			if (Startup.Is32BitProcess)
			{
				this.connection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dataBase.Location;
			}
			else
			{
				this.connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dataBase.Location;
			}
		}

		/// <summary>
		/// Rethrows any open failure as a plain Exception whose message names the driver expected
		/// for the current bitness. The original exception is kept as InnerException.
		/// </summary>
		internal override bool EnsureOpen()
		{
			try
			{
				return base.EnsureOpen();
			}
			catch (Exception e)
			{
				if (Startup.Is32BitProcess)
				{
					throw new Exception("mdb形式に対応するドライバ(Jet4.0がインストールされていません。\n詳細:" + e.Message, e);
				}
				else
				{
					throw new Exception("mdb形式に対応するドライバ(ACE 12.0がインストールされていません。\n詳細:" + e.Message, e);
				}
			}
		}

		public override string FileExtention { get { return "mdb"; } }
	}

	[RdbEngineName("AccDb", "Access 2007以降(accdb)")]
	class AccDbEngine : AccessEngine
	{
		public AccDbEngine()
			: base()
		{
		}

		public override void SetConnectionString(DataBase dataBase)
		{
			this.connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dataBase.Location + ";";
		}

		public override string FileExtention { get { return "accdb"; } }
	}

	[RdbEngineName("StandardSQL", "標準SQL (ODBC)")]
	class StandardSqlEngine : DataBaseEngine
	{
		protected System.Data.Odbc.OdbcConnection odbcConnection;

		private Dictionary<string, System.Data.Odbc.OdbcCommand> commandCache = new Dictionary<string, System.Data.Odbc.OdbcCommand>();

		public StandardSqlEngine()
		{
			odbcConnection = new System.Data.Odbc.OdbcConnection();
		}

		public override string GetDataTypeName(Model.RdbDataTypes rdbDataType)
		{
			return Model.GetRdbDataTypeName(rdbDataType);
		}


		public override RdbFieldInfo[] GetFieldInfo(string tableName, DataBase db)
		{
			string sql = "SELECT * FROM " + QuoteTerm(tableName) + " WHERE " + FalseCondition;
			var command = new System.Data.Odbc.OdbcCommand(sql, odbcConnection);

			// Only the schema table of this reader is read, never its rows.
			// CommandBehavior.KeyInfo asks the provider to fill key information in that table.
			System.Data.Odbc.OdbcDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo);

			System.Data.DataTable metaDataTable = reader.GetSchemaTable();
			RdbFieldInfo[] infs = new RdbFieldInfo[metaDataTable.Rows.Count];
			int i = 0;
			foreach (DataRow row in metaDataTable.Rows)
			{
				RdbFieldInfo inf = new RdbFieldInfo();
				inf.Name = (string)row["ColumnName"];
				Model.RdbDataTypes rdbDataType = MapRdbDataType((System.Data.Odbc.OdbcType)row["ProviderType"]);
				// An auto-increment column is reported as Identifier whatever its provider type,
				// while DataTypeName still comes from the provider type.
				if ((bool)row["IsAutoIncrement"])
					rdbDataType = Model.RdbDataTypes.Identifier;
				inf.DataType = rdbDataType;
				inf.DataTypeName = GetTypeName((System.Data.Odbc.OdbcType)row["ProviderType"]);
				inf.Length = (int)row["ColumnSize"];
				inf.AllowNull = (bool)row["AllowDBNull"];
				inf.ReadOnly = (bool)row["IsReadOnly"];
				infs[i] = inf;
				i++;
			}
			reader.Close();

			return infs;
		}

		protected virtual string GetTypeName(System.Data.Odbc.OdbcType t)
		{
			return t.ToString();
		}

		public override string[] GetPrimaryKey(string tableName)
		{
			string sql = "SELECT * FROM " + QuoteTerm(tableName) + " WHERE " + FalseCondition;
			var command = new System.Data.Odbc.OdbcCommand();
			command.Connection = odbcConnection;
			command.CommandText = sql;
			System.Data.Odbc.OdbcDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo);
			DataTable mdt = reader.GetSchemaTable();
			reader.Close();

			List<string> keys = new List<string>();
			foreach (DataRow row in mdt.Rows)
			{
				if ((bool)row["IsKey"] == true)
				{
					keys.Add((string)row["ColumnName"]);
				}
			}
			// Returns null rather than an empty array when no column is flagged IsKey.
			if (keys.Count > 0) return keys.ToArray();
			else return null;
		}

		public override object GetFieldValue(System.Data.Common.DbDataReader dreader, Model.RdbDataTypes type, int ordinal)
		{
			// DBNull becomes null before any typed getter runs. Each case uses the getter that
			// matches MapRdbDataType: ODBC Real maps to Float and is read with GetFloat, and ODBC
			// Double maps to Real and is read with GetDouble. Types without a case fall back to
			// GetValue.
			if (dreader.IsDBNull(ordinal)) return null;
			switch (type)
			{
				case Model.RdbDataTypes.Identifier: return dreader.GetInt32(ordinal);
				case Model.RdbDataTypes.BigInt: return dreader.GetInt64(ordinal);
				case Model.RdbDataTypes.Int: return dreader.GetInt32(ordinal);
				case Model.RdbDataTypes.SmallInt: return (int)dreader.GetInt16(ordinal);
				// SmallInt and TinyInt are both read as 16-bit values and widened to int, so
				// callers get the same type as for Int.
				case Model.RdbDataTypes.TinyInt: return (int)dreader.GetInt16(ordinal);
				case Model.RdbDataTypes.Bit: return dreader.GetBoolean(ordinal);
				case Model.RdbDataTypes.Decimal: return dreader.GetDecimal(ordinal);
				case Model.RdbDataTypes.Numeric: return dreader.GetDecimal(ordinal);
				case Model.RdbDataTypes.Money: return dreader.GetDecimal(ordinal);
				case Model.RdbDataTypes.SmallMoney: return dreader.GetDecimal(ordinal);
				case Model.RdbDataTypes.Float: return dreader.GetFloat(ordinal);
				case Model.RdbDataTypes.Real: return dreader.GetDouble(ordinal);
				case Model.RdbDataTypes.Date: return dreader.GetDateTime(ordinal);
				case Model.RdbDataTypes.DateTime: return dreader.GetDateTime(ordinal);
				case Model.RdbDataTypes.Time: return dreader.GetValue(ordinal);
				case Model.RdbDataTypes.SmallDateTime: return dreader.GetDateTime(ordinal);
				case Model.RdbDataTypes.Char: return dreader.GetString(ordinal);
				case Model.RdbDataTypes.VarChar: return dreader.GetString(ordinal);
				case Model.RdbDataTypes.Text: return dreader.GetString(ordinal);
				case Model.RdbDataTypes.NChar: return dreader.GetString(ordinal);
				case Model.RdbDataTypes.NVarChar: return dreader.GetString(ordinal);
				case Model.RdbDataTypes.NText: return dreader.GetString(ordinal);
			}
			return dreader.GetValue(ordinal);
		}

		protected virtual Model.RdbDataTypes MapRdbDataType(System.Data.Odbc.OdbcType type) {
			switch (type)
			{
				case System.Data.Odbc.OdbcType.BigInt: return Model.RdbDataTypes.BigInt;
				case System.Data.Odbc.OdbcType.Bit: return Model.RdbDataTypes.Bit;
				case System.Data.Odbc.OdbcType.Char: return Model.RdbDataTypes.Char;
				case System.Data.Odbc.OdbcType.Date: return Model.RdbDataTypes.Date;
				case System.Data.Odbc.OdbcType.DateTime: return Model.RdbDataTypes.DateTime;
				case System.Data.Odbc.OdbcType.Decimal: return Model.RdbDataTypes.Decimal;
				case System.Data.Odbc.OdbcType.Double: return Model.RdbDataTypes.Real;
				case System.Data.Odbc.OdbcType.Int: return Model.RdbDataTypes.Int;
				case System.Data.Odbc.OdbcType.NChar: return Model.RdbDataTypes.NChar;
				case System.Data.Odbc.OdbcType.NText: return Model.RdbDataTypes.NText;
				case System.Data.Odbc.OdbcType.NVarChar: return Model.RdbDataTypes.NVarChar;
				case System.Data.Odbc.OdbcType.Numeric: return Model.RdbDataTypes.Numeric;
				case System.Data.Odbc.OdbcType.Real: return Model.RdbDataTypes.Float;
				case System.Data.Odbc.OdbcType.SmallDateTime: return Model.RdbDataTypes.SmallDateTime;
				case System.Data.Odbc.OdbcType.SmallInt: return Model.RdbDataTypes.SmallInt;
				case System.Data.Odbc.OdbcType.Text: return Model.RdbDataTypes.Text;
				case System.Data.Odbc.OdbcType.Time: return Model.RdbDataTypes.Time;
				// Timestamp is folded into DateTime and UniqueIdentifier into Identifier; any
				// unlisted type becomes Unknown.
				case System.Data.Odbc.OdbcType.Timestamp: return Model.RdbDataTypes.DateTime;
				case System.Data.Odbc.OdbcType.TinyInt: return Model.RdbDataTypes.TinyInt;
				case System.Data.Odbc.OdbcType.UniqueIdentifier: return Model.RdbDataTypes.Identifier;
				case System.Data.Odbc.OdbcType.VarChar: return Model.RdbDataTypes.VarChar;
			}
			return Model.RdbDataTypes.Unknown;
		}

		public override void SetConnectionString(DataBase dataBase)
		{
			// ADO.NET does not allow changing ConnectionString on an open connection. An open
			// connection therefore keeps its current settings and ignores dataBase.
			if (odbcConnection.State == ConnectionState.Open)
				return;

			// When engineIndex is not -1, its value is used as ConnectionTimeout.
			if (DataBaseEngine.engineIndex != -1)
			{
				odbcConnection.ConnectionTimeout = DataBaseEngine.engineIndex;
			}

			// Each key after DSN is added only for a non-empty value. For example, Id "Sales" with
			// only UserName "u" set gives "DSN=Sales;UID=u;". Values are appended without quoting.
			var sb = new StringBuilder("DSN=" + dataBase.Id + ";");
			if (!string.IsNullOrEmpty(dataBase.Location)) sb.Append("SERVER=" + dataBase.Location + ";");
			if (!string.IsNullOrEmpty(dataBase.UserName)) sb.Append("UID=" + dataBase.UserName + ";");
			if (!string.IsNullOrEmpty(dataBase.Password)) sb.Append("PWD=" + dataBase.Password + ";");
			if (!string.IsNullOrEmpty(dataBase.Name)) sb.Append("DATABASE=" + dataBase.Name + ";");
			odbcConnection.ConnectionString = sb.ToString();
		}

		protected override DbCommand NewCommand(string query)
		{
			System.Data.Odbc.OdbcCommand command;
			// One OdbcCommand is kept per distinct SQL text for the life of the engine, bound to
			// odbcConnection. The transaction is attached only while one is active, so a cached
			// command fetched with no transaction keeps whatever Transaction it was last given.
			if (!commandCache.TryGetValue(query, out command))
			{
				command = new System.Data.Odbc.OdbcCommand(query, odbcConnection);
				commandCache[query] = command;
			}
			if (this.transaction != null)
				command.Transaction = (System.Data.Odbc.OdbcTransaction)(object)this.transaction;
			return command;
		}

		protected override DbParameter CreateParameter(int i, object value)
		{
			return new System.Data.Odbc.OdbcParameter(GetParameterMark(i), value);
		}

		public override List<string> GetTables(DataBase dataBase)
		{
			// Tables and views come from separate schema collections. Tables drop SYSTEM TABLE
			// rows, views drop the INFORMATION_SCHEMA and sys schemas, and both drop empty names.
			// A name found in both collections is added twice.
			DataTable tbl = odbcConnection.GetSchema("Tables");
			DataTable tbl2 = odbcConnection.GetSchema("Views");
			List<string> list = new List<string>(tbl.Rows.Count + tbl2.Rows.Count);
			foreach (DataRow row in tbl.Rows)
			{
				if (row["TABLE_TYPE"].ToString() != "SYSTEM TABLE" && ! Model.IsNullOrEmpty(row["TABLE_NAME"]))
					list.Add(row["TABLE_NAME"].ToString());
			}
			foreach (DataRow row in tbl2.Rows)
			{
				string scheme = row["TABLE_SCHEM"].ToString();
				if (scheme != "INFORMATION_SCHEMA" && scheme != "sys" && !Model.IsNullOrEmpty(row["TABLE_NAME"]))
					list.Add(row["TABLE_NAME"].ToString());
			}
			return list;
		}

		/// <summary>
		/// Doubles any embedded quote and wraps the name in quotes, so a"b becomes "a""b". A null
		/// name becomes an empty quoted name.
		/// </summary>
		public override string QuoteTerm(string name) { return ("\"" + (name ?? "").Replace("\"", "\"\"") + "\""); }
		public override DbConnection DbConnection { get { return odbcConnection; } }
	}
}
