/*
 * Adapts the standard SQL engine to MySQL over ODBC. Identifiers are back-quoted, paging is
 * written as a LIMIT clause, Identifier columns become auto-increment ints, created tables get an
 * InnoDB and utf8 suffix, and LAST_INSERT_ID() reports the generated key. It also maps ODBC column
 * types to the library's types and back, and reads field values by their declared type.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using static TalroRix.Contexer.Model;
using static TalroRix.Contexer.Context;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ODBC接続のMySQLデータベースに関する処理を提供します。
	/// </summary>
	[RdbEngineName("MySql", "MySQL (ODBC)")]
	class MySqlEngine : StandardSqlEngine
	{
		internal MySqlEngine()
		{
			
		}

		internal override DbCommand CreateSelectCommand(string table, string fields, string filter, string optionClause,
			int limit, int offset, params DbParameterPair[] values)
		{
			StringBuilder sql = new StringBuilder();

			sql.Append("SELECT " + fields);
			sql.Append(" FROM " + this.QuoteTerm(table));
			if (!string.IsNullOrEmpty(filter))
			{
				sql.Append(" WHERE " + filter);
			}

			if (!string.IsNullOrEmpty(optionClause))
			{
				sql.Append(optionClause);
			}

			// LIMIT is added only for a positive limit. Offset 20 and limit 10 give " LIMIT 20,10"
			// (skip 20, return 10), and offset 0 gives " LIMIT 10". A negative offset adds
			// nothing, and without a limit any offset is dropped.
			if (limit > 0)
			{
				if (offset > 0)
				{
					sql.Append(" LIMIT " + offset + "," + limit);
				}
				else if (offset == 0)
				{
					sql.Append(" LIMIT " + limit);
				}
			}

			return NewCommand(sql.ToString(), values);
		}

		internal override string BuildCreateTableSql(ConnectionClass connection, DataManager dataManager)
		{
			// The storage engine and character set are appended to the base statement text, ending
			// it with a semicolon.
			return base.BuildCreateTableSql(connection, dataManager) + " ENGINE=InnoDB DEFAULT CHARSET=utf8;";
		}

		public override String GetDataTypeName(RdbDataTypes rdbDataType)
		{
			if (rdbDataType == RdbDataTypes.Identifier)
			{	// 自動採番を含む
				return "int AUTO_INCREMENT";
			}
			else
			{
				return base.GetDataTypeName(rdbDataType);
			}
		}


		protected override RdbDataTypes MapRdbDataType(OdbcType type)
		{
			// National-character ODBC types map to the plain VarChar and Text types; unlisted
			// types go to the base mapping.
			switch (type)
			{
				case OdbcType.NVarChar:
					return RdbDataTypes.VarChar;
				case OdbcType.NText:
					return RdbDataTypes.Text;
				case OdbcType.DateTime:
					return RdbDataTypes.DateTime;
				case OdbcType.Bit:
					return RdbDataTypes.Bit;
				case OdbcType.SmallInt:
					return RdbDataTypes.SmallInt;
				case OdbcType.Int:
					return RdbDataTypes.Int;
				case OdbcType.Decimal:
					return RdbDataTypes.Decimal;
				default:
					return base.MapRdbDataType(type);
			}
		}

		protected override string GetTypeName(OdbcType type)
		{
			// Timestamp shares datetime with DateTime, and NVarChar shares varchar with VarChar;
			// any unlisted type gives null.
			switch (type)
			{
				case OdbcType.Bit:
					return "bit";
				case OdbcType.DateTime:
				case OdbcType.Timestamp:
					return "datetime";
				case OdbcType.Date:
					return "date";
				case OdbcType.Time:
					return "time";
				case OdbcType.Decimal:
					return "decimal";
				case OdbcType.Int:
					return "int";
				case OdbcType.NText:
					return "text";
				case OdbcType.NVarChar:
				case OdbcType.VarChar:
					return "varchar";
				case OdbcType.SmallInt:
					// SmallInt is written as smallint, so a column created this way holds the
					// full 16-bit range.
					return "smallint";
				default:
					return null;
			}
		}

		/// <summary>
		/// DataReader からフィールドの値を取得します。
		/// </summary>
		/// <param name="dreader"></param>
		/// <param name="type"></param>
		/// <param name="ordinal"></param>
		/// <returns></returns>
		public override object GetFieldValue(DbDataReader dreader, RdbDataTypes type, int ordinal)
		{
			// DBNull reads as null before the switch. SmallInt is boxed as int but TinyInt as
			// short, and Float is read as Single while Real is read as Double, so callers get
			// those boxed types.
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
					return dreader.GetInt16(ordinal);	// ODBC では GetByte は利用できない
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
					return dreader.GetFloat(ordinal);
				case RdbDataTypes.Real:
					return dreader.GetDouble(ordinal);

				case RdbDataTypes.Date:
					return dreader.GetDateTime(ordinal);
				case RdbDataTypes.DateTime:
					return dreader.GetDateTime(ordinal);
				case RdbDataTypes.Time:
					// Time is returned as whatever object the driver supplies.
					return dreader.GetValue(ordinal);
				case RdbDataTypes.SmallDateTime:
					return dreader.GetDateTime(ordinal);

				case RdbDataTypes.Char:
					return dreader.GetString(ordinal);
				case RdbDataTypes.VarChar:
					return dreader.GetString(ordinal);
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


		public override bool ExistsTable(String tableName, DataBase databases)
		{
			// Backslashes are doubled before quotes are escaped, so the backslashes added for
			// quotes are not doubled again: o'x becomes o\'x.
			string escapedName = tableName.Replace("\\", "\\\\").Replace("'", "\\'");
			DbCommand command = NewCommand("SHOW TABLES LIKE '" + escapedName + "';");
			// ExecuteScalar returns null when the SHOW statement yields no row.
			return command.ExecuteScalar() != null;
		}

		public override string QuoteTerm(string name)
        {
            // Every name is back-quoted, whatever its content.
            return "`" + name + "`";
        }

		public override string GetLastInsertId(Property primary)
		{
			// The returned text is the SQL function call; the primary property is not consulted.
			return "LAST_INSERT_ID()";
		}
	}
}
