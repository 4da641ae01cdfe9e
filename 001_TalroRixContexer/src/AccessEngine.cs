/*
 * Specializes the OleDb engine for Access files. It brackets identifiers Access would misread,
 * uses TOP for row limits, reports @@IDENTITY as the generated key, and narrows date parameters.
 * CreateParameter and SetParameter both adjust DateTime handling, so the two must stay in step.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Data.OleDb;
using System.Data;
using System.Globalization;
using static TalroRix.Contexer.Model;
using static TalroRix.Contexer.Context;

namespace TalroRix.Contexer
{
    /// <summary>
    /// OleDbを利用する RdbEngine のアクセスDB系の抽象クラスの実装
    /// </summary>
    abstract class AccessEngine : OleDbEngine
    {
		protected AccessEngine()
        {
        }

		/// <summary>
		/// The base infers the parameter type from the value, so a DateTime value arrives as
		/// DBTimeStamp and is replaced here.
		/// </summary>
		protected override DbParameter CreateParameter(Int32 i, Object value)
		{
			OleDbParameter result = base.CreateParameter(i, value) as OleDbParameter;
			if (result.OleDbType == OleDbType.DBTimeStamp)
			{
				result.OleDbType = OleDbType.Date;		// Accessは秒の取り扱いを行わないのでDBTimeStampは不可
			}

			return result;
		}

        /// <summary>
        /// Brackets names that equal KEY in any case under the current culture, start with a digit,
        /// or hold a listed character. For example "2nd" gives "[2nd]" and "a#b" gives "[a#b]",
        /// while "Name" and an empty string pass through unchanged.
        /// </summary>
        public override String QuoteTerm(String name)
        {
            if (name.Equals("KEY", StringComparison.CurrentCultureIgnoreCase))
            {
                return "[" + name + "]";
            }
            else if (name.Length > 0 && Char.IsDigit(name[0]))
            {
                return "[" + name + "]";
            }
            else if(ContainsAccessKeyword(name))
            {
                return "[" + name + "]";
            }
            return name;
        }

        public override string GetLastInsertId(Property primary)
        {
            return "@@IDENTITY";
        }

		internal override DbCommand CreateSelectCommand(string table, string fields, string filter, string optionClause,
			int limit, int offset, params DbParameterPair[] values)
		{
			StringBuilder sql = new StringBuilder();
			// Zero means no TOP; limit 5 on table t with fields "*" gives "SELECT TOP 5 * FROM t".
			if (limit == 0)
			{
				sql.Append("SELECT " + fields);
			}
			else
			{
				// Offset is ignored.
				sql.Append("SELECT TOP " + limit.ToString() + " " + fields);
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

			return NewCommand(sql.ToString(), values);
		}

		/// <summary>
		/// Tests single characters, not words: it returns true as soon as any character of the name
		/// is in the list.
		/// </summary>
		private Boolean ContainsAccessKeyword(string name)
		{
			for (int i = 0; i < name.Length; i++)
			{
				if ("\"'`#%><![]*$;:?^()+\\".IndexOf(name[i]) != -1)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Any other isolation level falls back to the provider default. The result is stored in
		/// the shared transaction field, which NewCommand attaches to each command it returns.
		/// </summary>
		internal override DbTransaction BeginTransaction(IsolationLevel level)
		{
			if (level == IsolationLevel.ReadCommitted || level == IsolationLevel.ReadUncommitted)
			{
				transaction = DbConnection.BeginTransaction(level);
			}
			else
			{
				transaction = DbConnection.BeginTransaction();
			}
			return transaction;
		}

		public override void SetParameter(DbParameter parameter, DbParameterPair pair)
		{
			if (pair.DataType == DataTypes.DateTime)
			{	// AccessのDateTimeはDBNullを受け入れないので文字列で受け取る
				if (Model.IsNull(pair.Value))
				{
					pair.Value = DBNull.Value;
					base.SetParameter(parameter, pair);
					parameter.DbType = DbType.Date;
				}
				else
				{
					// A non-null DateTime is sent as invariant year-month-day hour:minute:second
					// text. In both branches DbType is set after the base call, so it overrides
					// whatever type the base chose.
					pair.Value = ((DateTime)pair.Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					base.SetParameter(parameter, pair);
					parameter.DbType = DbType.String;
				}
			}
			else
			{
				base.SetParameter(parameter, pair);
			}
		}

		/// <summary>
		/// この RDB がファイルであるかを取得します。
		/// </summary>
		public override bool IsFileDataBase
		{
			get
			{
				return true;
			}
		}

	}
}
