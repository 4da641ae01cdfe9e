/*
 * Handles Oracle over ODBC. It lists the tables and views owned by the connecting user and maps
 * identifier, integer and real types to "number" and DateTime to "date".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using static TalroRix.Contexer.Model;
using System.Data.Odbc;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ODBC接続の Oracle データベースに関する処理を提供します。
	/// </summary>
	[RdbEngineName("Oracle", "Oracle Database (ODBC)")]
	class OracleEngine : StandardSqlEngine
	{
		/// <summary>
		/// この '_rdb_product' 配下にあるROBEngineを継承するクラスは internal で宣言してください。
		/// </summary>
		internal OracleEngine()
		{

		}

		public override List<string> GetTables(DataBase dataBase)
		{
			// The second restriction is the owner, matched as the user name in upper case. Table
			// names are listed first, then view names.
			String[] restrictions = { null, dataBase.UserName.ToUpper() };
			DataTable tables = odbcConnection.GetSchema("Tables", restrictions);
			DataTable views = odbcConnection.GetSchema("Views", restrictions);

			List<string> list = new List<string>(tables.Rows.Count + views.Rows.Count);
			foreach (DataRow row in tables.Rows)
			{
				list.Add(row["TABLE_NAME"].ToString());
			}
			foreach (DataRow row in views.Rows)
			{
				list.Add(row["TABLE_NAME"].ToString());
			}

			return list;
		}

		public override string GetDataTypeName(RdbDataTypes rdbDataType)
		{
			if (rdbDataType == RdbDataTypes.Identifier)
			{       // 自動採番
				// Identifier gets plain "number", with no automatic numbering in the type name.
				return "number";
			}
			else if (rdbDataType == RdbDataTypes.Int || rdbDataType == RdbDataTypes.Real)
			{
				return "number";
			}
			else if(rdbDataType == RdbDataTypes.DateTime)
			{
				return "date";
			}
			else
			{
				return base.GetDataTypeName(rdbDataType);
			}
		}
	}
}
