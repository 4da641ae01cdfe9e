/*
 * Adapts the standard SQL engine to SQL Server over ODBC. Identifiers are bracketed, Identifier
 * columns become IDENTITY(1,1) ints, and @@IDENTITY reports the generated key. Row limits use TOP
 * or, when there is an offset, OFFSET and FETCH.
 */
using System;
using System.Text;
using System.Data.Odbc;
using System.Data.Common;
using System.Data;
using System.Data.OleDb;
using static TalroRix.Contexer.Model;
using static TalroRix.Contexer.Context;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ODBC接続のSQL Server データベースに関する処理を提供します。
	/// </summary>
	[RdbEngineName("SqlServer", "SQL Server(ODBC)")]
	class SqlServerEngine : StandardSqlEngine
	{
		internal SqlServerEngine()
		{

		}

		internal override DbCommand CreateSelectCommand(string table, string fields, string filter, string optionClause,
			int limit, int offset, params DbParameterPair[] values)
		{
			StringBuilder sql = new StringBuilder();
			// Only a limit of exactly zero drops TOP; with an offset, OFFSET/FETCH is used instead,
			// after the option clause's ORDER BY or, without one, a neutral ORDER BY.
			if (limit == 0 || offset > 0)
			{
				sql.Append("SELECT " + fields);
			}
			else
			{
				sql.Append("SELECT TOP " + limit.ToString() + " " +	fields);
			}
			sql.Append(" FROM " + this.QuoteTerm(table));

			if (!string.IsNullOrEmpty(filter))
			{
				sql.Append(" WHERE " + filter);
			}

			if (!string.IsNullOrEmpty(optionClause))
			{
				sql.Append(" " + optionClause);
			}

			// Limit 10 and offset 20 with fields "*" and no option clause on t give "SELECT * FROM
			// [t] ORDER BY (SELECT NULL) OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY". With limit 0 the
			// FETCH part is left out and all remaining rows are returned.
			if (offset > 0)
			{
				if (string.IsNullOrEmpty(optionClause))
				{
					sql.Append(" ORDER BY (SELECT NULL)");
				}
				sql.Append(" OFFSET " + offset.ToString() + " ROWS");
				if (limit != 0)
				{
					sql.Append(" FETCH NEXT " + limit.ToString() + " ROWS ONLY");
				}
			}

			return NewCommand(sql.ToString(), values);
		}

		public override String GetDataTypeName(RdbDataTypes rdbDataType)
		{
			if (rdbDataType == RdbDataTypes.Identifier)
			{	// 自動採番を含む
				return "int IDENTITY(1,1)";
			}
			else
			{
				return base.GetDataTypeName(rdbDataType);
			}
		}


		public override string QuoteTerm(string name)
		{
            return "[" + name + "]";
        }

		public override string GetLastInsertId(Property primary)
		{
			return "@@IDENTITY";
		}
	}
}
