// Stand-in for the AWKVS cloud database's read side as CloudDbConnector uses it: export-definition (read by
// ReadEntityNames, ReadFieldIds, AppendDefinitionFields) and export-xml with the form fields that
// AddSelectParameters, AddConditionParameters, Read, ReadNewly, ReadRefresh and QueryRecords send.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace AwkvsServerStandIn
{
	/// <summary>
	/// 抽出条件１つ（fields[] から始まり、types[]・operators[]・values[] が続きます）
	/// </summary>
	class Condition
	{
		internal string Field;
		internal string Type;
		internal string Operator;
		internal string Value;
	}

	static class Query
	{
		/// <summary>
		/// export-definition: エンティティ（entity がなければすべて）の定義
		/// </summary>
		internal static string ExportDefinition(DataSet ds, string entityName)
		{
			Entity only = null;
			if (!string.IsNullOrEmpty(entityName))
			{
				only = ds.Find(entityName);
				if (only == null)
				{
					return Program.Error("Project", 404, "エンティティ「" + entityName + "」はデータセット「" + ds.Name + "」にありません。");
				}
			}
			StringBuilder sb = new StringBuilder();
			using (XmlWriter w = Program.CreateWriter(sb))
			{
				w.WriteStartElement("Project");
				w.WriteAttributeString("name", ds.Name);
				foreach (Entity entity in ds.Entities)
				{
					if (only != null && entity != only)
					{
						continue;
					}
					w.WriteStartElement("Context");
					w.WriteAttributeString("name", entity.Name);
					w.WriteStartElement("Definition");
					if (entity.IncrementNo != null)
					{
						w.WriteAttributeString("incrementno", entity.IncrementNo);
					}
					foreach (FieldDef f in entity.Definition)
					{
						w.WriteStartElement("Property");
						w.WriteAttributeString("id", f.Id);
						if (f.Key)
						{
							w.WriteAttributeString("key", "true");
						}
						if (!string.IsNullOrEmpty(f.Type))
						{
							// XmlDataPersistence.ReadDefinitions が読む型名（送られた type のまま）
							w.WriteAttributeString("datatype", f.Type);
						}
						w.WriteEndElement();
					}
					// 空要素にすると ReadFieldIds が Definition の終わりを見落とすため、終了タグを書きます
					w.WriteFullEndElement();
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			return sb.ToString();
		}

		/// <summary>
		/// export-xml: 条件に合う行。lite なら短い形（D, P K/V）、diff なら revision 以降に変更があったときだけ全行、
		/// そうでなければ revision・updatedafter より後に変更された行です。
		/// </summary>
		internal static string ExportXml(DataSet ds, string entityName, string body)
		{
			Entity entity = string.IsNullOrEmpty(entityName) ? null : ds.Find(entityName);
			if (entity == null)
			{
				return Program.Error("Project", 404, "エンティティ「" + entityName + "」はデータセット「" + ds.Name + "」にありません。");
			}
			List<Condition> conditions = new List<Condition>();
			List<string> selects = new List<string>();
			Dictionary<string, string> options = new Dictionary<string, string>();
			Condition current = null;
			foreach (KeyValuePair<string, string> pair in ParseForm(body))
			{
				switch (pair.Key)
				{
					case "fields[]":
						current = new Condition { Field = pair.Value };
						conditions.Add(current);
						break;
					case "types[]":
						if (current != null) current.Type = pair.Value;
						break;
					case "operators[]":
						if (current != null) current.Operator = pair.Value;
						break;
					case "values[]":
						// NULL の条件は値が送られない（QueryStringBuilder が null を省く）ので、fields[] ごとにまとめます
						if (current != null) current.Value = pair.Value;
						break;
					case "selects[]":
						selects.Add(pair.Value);
						break;
					default:
						options[pair.Key] = pair.Value;
						break;
				}
			}
			bool lite = options.ContainsKey("lite");
			int revision = -1, limit = -1;
			DateTime after = DateTime.MinValue;
			string text;
			if (options.TryGetValue("revision", out text)) int.TryParse(text, out revision);
			if (options.TryGetValue("limit", out text)) int.TryParse(text, out limit);
			if (options.TryGetValue("updatedafter", out text) && !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out after))
			{
				after = DateTime.MinValue;
			}
			string updateField;
			options.TryGetValue("updatefield", out updateField);

			List<Row> rows = new List<Row>();
			// diff: 変更がなければ行を返しません（ReadRefresh はそのとき行を取り除きません）
			bool unchanged = options.ContainsKey("diff") && revision >= 0 && entity.Revision <= revision;
			foreach (Row row in entity.Rows)
			{
				if (unchanged || (limit >= 0 && rows.Count >= limit))
				{
					break;
				}
				if (!options.ContainsKey("diff") && (row.Revision <= revision || row.Updated < after))
				{
					continue;
				}
				if (conditions.TrueForAll(c => Matches(row, c, entity)))
				{
					rows.Add(row);
				}
			}

			StringBuilder sb = new StringBuilder();
			using (XmlWriter w = Program.CreateWriter(sb))
			{
				w.WriteStartElement("Project");
				w.WriteAttributeString("name", ds.Name);
				w.WriteStartElement("Context");
				w.WriteAttributeString("name", entity.Name);
				w.WriteAttributeString("revision", entity.Revision.ToString(CultureInfo.InvariantCulture));
				w.WriteAttributeString("datacount", rows.Count.ToString(CultureInfo.InvariantCulture));
				if (entity.IncrementNo != null)
				{
					w.WriteStartElement("Definition");
					w.WriteAttributeString("incrementno", entity.IncrementNo);
					w.WriteFullEndElement();
				}
				foreach (Row row in rows)
				{
					w.WriteStartElement(lite ? "D" : "Data");
					w.WriteAttributeString("rowid", row.RowId.ToString(CultureInfo.InvariantCulture));
					w.WriteAttributeString("updated", row.UpdatedText);
					IEnumerable<string> fields = selects.Count > 0 ? selects : (IEnumerable<string>)row.Values.Keys;
					foreach (string field in fields)
					{
						string value = field == updateField ? row.UpdatedText : row.Get(field);
						if (value == null)
						{
							continue;
						}
						w.WriteStartElement(lite ? "P" : "Property");
						w.WriteAttributeString(lite ? "K" : "id", field);
						w.WriteAttributeString(lite ? "V" : "value", value);
						w.WriteEndElement();
					}
					// 空の <D/> は XmlDataPersistence.ReadRecord が読み越してしまうため、終了タグを書きます
					w.WriteFullEndElement();
				}
				w.WriteFullEndElement();
				w.WriteEndElement();
			}
			return sb.ToString();
		}

		/// <summary>
		/// application/x-www-form-urlencoded の本文を、送られた順の名前と値にします（同じ名前の繰り返しを含みます）。
		/// </summary>
		internal static List<KeyValuePair<string, string>> ParseForm(string body)
		{
			List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
			foreach (string part in (body ?? "").Split('&'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				int eq = part.IndexOf('=');
				string name = HttpUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq), Encoding.UTF8);
				string value = eq < 0 ? "" : HttpUtility.UrlDecode(part.Substring(eq + 1), Encoding.UTF8);
				pairs.Add(new KeyValuePair<string, string>(name, value));
			}
			return pairs;
		}

		/// <summary>
		/// 行が条件に合うか。空の値は NULL として扱います。
		/// </summary>
		static bool Matches(Row row, Condition c, Entity entity)
		{
			string value = row.Get(c.Field);
			if (value == "")
			{
				value = null;
			}
			string type = c.Type;
			if (string.IsNullOrEmpty(type))
			{
				FieldDef def = entity.FindField(c.Field);
				type = def == null ? null : def.Type;
			}
			string op = (c.Operator ?? "EQ").ToUpperInvariant();
			switch (op)
			{
				case "NULL":
					return value == null;
				case "NOTNULL":
					return value != null;
				case "IN":
				case "NOTIN":
					bool found = Array.Exists((c.Value ?? "").Split(','), v => AreEqual(value, v, type));
					return op == "IN" ? found : !found;
				case "LIKE":
					return value != null && IsLike(value, c.Value);
				case "NOT LIKE":
					return value == null || !IsLike(value, c.Value);
				case "EQ":
					return AreEqual(value, c.Value, type);
				case "NE":
					return !AreEqual(value, c.Value, type);
				case "SNE":
					return !AreEqual(value, c.Value, "string");
				case "GT":
				case "GE":
				case "LT":
				case "LE":
					if (value == null || string.IsNullOrEmpty(c.Value))
					{
						return false;
					}
					int cmp = CompareValues(value, c.Value, type);
					return op == "GT" ? cmp > 0 : op == "GE" ? cmp >= 0 : op == "LT" ? cmp < 0 : cmp <= 0;
				default:
					return false;
			}
		}

		static bool AreEqual(string value, string other, string type)
		{
			if (value == null || string.IsNullOrEmpty(other))
			{
				return value == null && string.IsNullOrEmpty(other);
			}
			return CompareValues(value, other, type) == 0;
		}

		/// <summary>
		/// 型（types[] か定義の type）に合わせて比べます。数値・日時として読めなければ文字列として比べます。
		/// </summary>
		static int CompareValues(string a, string b, string type)
		{
			switch ((type ?? "").ToLowerInvariant())
			{
				case "int":
				case "double":
				case "decimal":
				case "number":
					decimal da, db;
					if (decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out da)
						&& decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out db))
					{
						return da.CompareTo(db);
					}
					break;
				case "datetime":
				case "date":
				case "time":
					DateTime ta, tb;
					if (TryParseTime(a, out ta) && TryParseTime(b, out tb))
					{
						return ta.CompareTo(tb);
					}
					break;
				case "timespan":
					TimeSpan sa, sb;
					if (TimeSpan.TryParse(a, CultureInfo.InvariantCulture, out sa) && TimeSpan.TryParse(b, CultureInfo.InvariantCulture, out sb))
					{
						return sa.CompareTo(sb);
					}
					goto case "number";
			}
			return string.CompareOrdinal(a, b);
		}

		static bool TryParseTime(string text, out DateTime time)
		{
			return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out time)
				|| DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
		}

		/// <summary>
		/// LIKE（% は任意の文字列、_ は任意の１文字、大文字小文字を区別しません）
		/// </summary>
		static bool IsLike(string value, string pattern)
		{
			string regex = "^" + Regex.Escape(pattern ?? "").Replace("%", ".*").Replace("_", ".") + "$";
			return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}
	}
}
