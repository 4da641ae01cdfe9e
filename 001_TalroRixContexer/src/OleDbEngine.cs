/*
 * Base for engines that talk through OLE DB. It owns one OleDbConnection, created in the
 * constructor and exposed as DbConnection. It caches one command per SQL text and attaches the
 * current transaction to it, and it reads schema information by running a query that returns no
 * rows with key info requested. Field values are read by declared type, and provider types are
 * mapped back to the library's types, while subclasses adjust quoting and parameter types.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer
{
	/// <summary>
	/// OleDbを利用する DataBaseEngine の抽象クラスの実装
	/// </summary>
	abstract class OleDbEngine : DataBaseEngine
	{
		protected OleDbConnection connection;
		/// <summary>
		/// Commands are keyed by exact SQL text, so texts that differ only in spacing or case get
		/// separate entries; entries are never removed.
		/// </summary>
		private Dictionary<string, OleDbCommand> queriesToCommand = new Dictionary<string, OleDbCommand>();


		public OleDbEngine()
		{
			connection = new OleDbConnection();
		}


		#region データ型名の取得

		public override String GetDataTypeName(RdbDataTypes rdbDataType)
		{
			return Model.GetRdbDataTypeName(rdbDataType);
		}

		#endregion

		#region データ型の取得

		/// <summary>
		/// DataReader からフィールドの値を取得します。
		/// </summary>
		/// <param name="dreader"></param>
		/// <param name="type"></param>
		/// <param name="ordinal"></param>
		/// <returns></returns>
		public override object GetFieldValue(DbDataReader dreader, RdbDataTypes type, int ordinal)
		{
			// DBNull reads as null. TinyInt is read as a byte and SmallInt as short, both boxed as
			// int; Float reads as Double and Real as Single.
			if (dreader.IsDBNull(ordinal)) return null;

			switch (type)
			{
				case RdbDataTypes.Identifier:
					return dreader.GetInt32(ordinal);
				case RdbDataTypes.BigInt:
					return dreader.GetInt64(ordinal);
				case RdbDataTypes.Int:
					return dreader.GetInt32(ordinal);
				case RdbDataTypes.SmallInt:
					return (int)dreader.GetInt16(ordinal);
				case RdbDataTypes.TinyInt:
					return (int)dreader.GetByte(ordinal);
				case RdbDataTypes.Bit:
					return dreader.GetBoolean(ordinal);

				case RdbDataTypes.Decimal:
					return dreader.GetDecimal(ordinal);
				case RdbDataTypes.Numeric:
					return dreader.GetDecimal(ordinal);
				case RdbDataTypes.Money:
					return dreader.GetDecimal(ordinal);
				case RdbDataTypes.SmallMoney:
					return dreader.GetDecimal(ordinal);
				case RdbDataTypes.Float:
					return dreader.GetDouble(ordinal);
				case RdbDataTypes.Real:
					return dreader.GetFloat(ordinal);

				case RdbDataTypes.Date:
					return dreader.GetDateTime(ordinal);
				case RdbDataTypes.DateTime:
					return dreader.GetDateTime(ordinal);
				case RdbDataTypes.SmallDateTime:
					return dreader.GetDateTime(ordinal);

				case RdbDataTypes.Char:
					return dreader.GetString(ordinal);
				case RdbDataTypes.VarChar:
					return dreader.GetString(ordinal);
				case RdbDataTypes.Time:
					// The unboxing cast requires the provider to return a TimeSpan; any other type
					// throws InvalidCastException.
					return (TimeSpan)dreader.GetValue(ordinal);
				case RdbDataTypes.Text:
					return dreader.GetString(ordinal);
				case RdbDataTypes.NChar:
					return dreader.GetString(ordinal);
				case RdbDataTypes.NVarChar:
					return dreader.GetString(ordinal);
				case RdbDataTypes.NText:
					return dreader.GetString(ordinal);

				default:
					return dreader.GetValue(ordinal);
			}
		}

		#endregion



		#region SQL コマンド

		protected override DbCommand NewCommand(String query)
		{
			OleDbCommand result;
			// The same OleDbCommand instance is returned for the same text, so callers share it.
			// The transaction is assigned only while one is open; otherwise a cached command keeps
			// the last transaction it was given.
			if (!queriesToCommand.TryGetValue(query, out result))
			{
				result = new OleDbCommand(query, connection);
				queriesToCommand[query] = result;
			}
			if (transaction != null)
			{	// OleDbTransaction サブクラスの同一レベルのトランザクションなので代入可能
				result.Transaction = (OleDbTransaction)transaction;
			}
			return result;
		}

		/// <summary>
		/// The parameter is named by GetParameterMark and its OleDb type is inferred from the
		/// value; subclasses adjust it afterwards.
		/// </summary>
		protected override DbParameter CreateParameter(Int32 i, Object value)
		{
			return new OleDbParameter(GetParameterMark(i), value);
		}

		#endregion



		#region テーブルオブジェクト

		public override List<string> GetTables(DataBase dataBase)
		{
			// The fourth restriction is the table type, so only base tables are listed, not views
			// or system tables; the other restrictions are left open.
			DataTable tables = connection.GetSchema("Tables", new String[] { null, null, null, "TABLE" });
			List<string> list = new List<string>(tables.Rows.Count);

			foreach (DataRow row in tables.Rows)
			{
				list.Add(row["TABLE_NAME"].ToString());
			}

			return list;
		}

		public override string[] GetPrimaryKey(string tableName)
		{
			// FalseCondition keeps the query from returning rows, while KeyInfo makes the schema
			// table carry the IsKey column read below.
			OleDbCommand c = new OleDbCommand() { Connection = connection, CommandText = "SELECT * FROM " + QuoteTerm(tableName) + " WHERE " + FalseCondition };
			// The reader is closed once the schema has been read, freeing the connection.
			OleDbDataReader r = c.ExecuteReader(CommandBehavior.KeyInfo);

			DataTable schema = r.GetSchemaTable();
			r.Close();
			List<string> list = new List<string>();
			foreach(DataRow row in schema.Rows)
			{
				if((bool)row["IsKey"])
				{
					list.Add((string)row["ColumnName"]);
				}
			}
			
			if(list.Count > 0)
			{
				return list.ToArray();
			}
			// A table without key columns yields null, not an empty array.
			return null;
		}

		public override RdbFieldInfo[] GetFieldInfo(string tableName, DataBase db)
		{
			// Runs the same zero-row query as GetPrimaryKey, but here the reader stays open until
			// every schema row has been copied.
			OleDbCommand c = new OleDbCommand() { Connection = connection, CommandText = "SELECT * FROM " + QuoteTerm(tableName) + " WHERE " + FalseCondition };
			OleDbDataReader r = c.ExecuteReader(CommandBehavior.KeyInfo);

			DataTable schema = r.GetSchemaTable();
			List<RdbFieldInfo> list = new List<RdbFieldInfo>(schema.Rows.Count);

			foreach (DataRow row in schema.Rows)
			{
				RdbFieldInfo item = default(RdbFieldInfo);
				item.Name = (string)row["ColumnName"];
				// ProviderType holds the OleDbType code. Unmapped codes become Unknown, and
				// DataTypeName is the name of the mapped enum value.
				item.DataType = GetRdbType((OleDbType)row["ProviderType"]);
				item.DataTypeName = item.DataType.ToString();
				item.Length = (int)row["ColumnSize"];
				item.AllowNull = (bool)row["AllowDBNull"];
				item.ReadOnly = (bool)row["IsReadOnly"];
				list.Add(item);
			}

			r.Close();

			return list.ToArray();
		}

		private RdbDataTypes GetRdbType(OleDbType type)
		{
			switch (type)
			{
				// Double maps to Float and Single to Real, and every character type except Char
				// maps to VarChar.
				case OleDbType.BSTR: return RdbDataTypes.VarChar;
				case OleDbType.BigInt: return RdbDataTypes.BigInt;
				case OleDbType.Boolean: return RdbDataTypes.Bit;
				case OleDbType.Currency: return RdbDataTypes.Money;
				case OleDbType.Date: return RdbDataTypes.Date;
				case OleDbType.Decimal: return RdbDataTypes.Decimal;
				case OleDbType.Double: return RdbDataTypes.Float;
				case OleDbType.Integer: return RdbDataTypes.Int;
				case OleDbType.Single: return RdbDataTypes.Real;
				case OleDbType.SmallInt: return RdbDataTypes.SmallInt;
				case OleDbType.TinyInt: return RdbDataTypes.TinyInt;

				case OleDbType.Char: return RdbDataTypes.NChar;
				case OleDbType.DBDate: return RdbDataTypes.Date;
				case OleDbType.DBTime: return RdbDataTypes.Time;
				case OleDbType.DBTimeStamp: return RdbDataTypes.DateTime;
				case OleDbType.LongVarChar: return RdbDataTypes.VarChar;
				case OleDbType.LongVarWChar: return RdbDataTypes.VarChar;
				case OleDbType.Numeric: return RdbDataTypes.Numeric;
				case OleDbType.VarChar: return RdbDataTypes.VarChar;
				case OleDbType.VarNumeric: return RdbDataTypes.Decimal;
				case OleDbType.VarWChar: return RdbDataTypes.VarChar;
				case OleDbType.WChar: return RdbDataTypes.VarChar;
			}

			return RdbDataTypes.Unknown;
		}

		#endregion


		internal override DbCommand CreateKeyValueTableCommand(string tableName)
		{
			// Builds a three-column table keyed by KEY. Each name passes through QuoteTerm, which
			// here returns it unchanged, while AccessEngine's override brackets KEY.
			StringBuilder sql = new StringBuilder("CREATE TABLE " + QuoteTerm(tableName));
			sql.Append(" (");
			sql.Append(QuoteTerm("NAME") + " TEXT(30), ");
			sql.Append(QuoteTerm("ID") + " INTEGER, ");
			sql.Append(QuoteTerm("KEY") + " TEXT(30) CONSTRAINT PrimaryKey PRIMARY KEY");
			sql.Append(")");

			return NewCommand(sql.ToString());
		}

		/// <summary>
		/// テーブル、フィールドやユーザ名などのDB定義の名称にセパレータを付けて返します。
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override String QuoteTerm(String name)
		{
			// Names are returned unchanged; subclasses override this to add quoting.
			return name;
		}

		public override DbConnection DbConnection
		{
			get
			{
				return connection;
			}
		}
	}
}
