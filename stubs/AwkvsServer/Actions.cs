// Stand-in for the AWKVS cloud database's write side (mode=action) as CloudDbConnector uses it: the request
// <Project requestid><Context name> with Definition, Insert, Update, Delete, Meta (Write, InsertRecords,
// UpdateRecords, DeleteRecords, ExportDefinition, CreateSyncTable, WriteLatestAutoNumber) or a Definition
// followed by bare Data rows (WriteAll), answered per row the way ReadWriteResponse / ReadContextResponse /
// ReadWriteAllResponse read it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace AwkvsServerStandIn
{
	static class Actions
	{
		/// <summary>
		/// action の要求を処理して応答を返します。同じ requestid の再送には前の応答を返します。
		/// </summary>
		internal static string Run(DataSet ds, string body)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(body);
			}
			catch (XmlException ex)
			{
				return Program.Error("Project", 400, "要求の XML が正しくありません。" + ex.Message);
			}
			string requestId = doc.DocumentElement.GetAttribute("requestid");
			string earlier = ds.GetAnswer(requestId);
			if (earlier != null)
			{
				return earlier;
			}
			XmlNodeList contexts = doc.DocumentElement.SelectNodes("Context");
			foreach (XmlElement context in contexts)
			{
				// 定義から始まらない要求は、あるエンティティに対してだけ行えます
				XmlElement first = context.FirstChild as XmlElement;
				if (ds.Find(context.GetAttribute("name")) == null && (first == null || first.Name != "Definition"))
				{
					return Program.Error("Project", 404, "エンティティ「" + context.GetAttribute("name") + "」はデータセット「" + ds.Name + "」にありません。");
				}
			}

			// 更新日時は秒まで（CloudDbConnector は awareTime を秒までで送ります）
			DateTime now = DateTime.Now;
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			StringBuilder sb = new StringBuilder();
			using (XmlWriter w = Program.CreateWriter(sb))
			{
				w.WriteStartElement("Project");
				w.WriteAttributeString("name", ds.Name);
				foreach (XmlElement context in contexts)
				{
					string name = context.GetAttribute("name");
					Entity entity = ds.Find(name);
					w.WriteStartElement("Context");
					w.WriteAttributeString("name", name);
					foreach (XmlNode node in context.ChildNodes)
					{
						XmlElement element = node as XmlElement;
						if (element == null)
						{
							continue;
						}
						switch (element.Name)
						{
							case "Definition":
								entity = Define(ds, entity, name, element);
								w.WriteStartElement("Definition");
								w.WriteAttributeString("result", "true");
								w.WriteEndElement();
								break;
							case "Insert":
							case "Update":
							case "Delete":
								w.WriteStartElement(element.Name);
								foreach (XmlElement data in element.SelectNodes("Data"))
								{
									if (element.Name == "Insert")
										Insert(entity, data, now, w);
									else if (element.Name == "Update")
										Update(entity, data, now, w);
									else
										Delete(entity, data, w);
								}
								w.WriteEndElement();
								break;
							case "Data":
								// 一括書出し（WriteAll）の行は、定義の後にそのまま並びます
								Insert(entity, element, now, w);
								break;
							case "Meta":
								entity.IncrementNo = element.GetAttribute("incrementno");
								break;
						}
					}
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			ds.Save();
			string answer = sb.ToString();
			ds.RememberAnswer(requestId, answer);
			return answer;
		}

		/// <summary>
		/// 定義を置き換えます。preserve="true" でなければ行も消します（一括書出しは定義から送り直します）。
		/// </summary>
		static Entity Define(DataSet ds, Entity entity, string name, XmlElement definition)
		{
			if (entity == null)
			{
				entity = new Entity { Name = name };
				ds.Entities.Add(entity);
			}
			List<FieldDef> fields = new List<FieldDef>();
			foreach (XmlElement p in definition.SelectNodes("Property"))
			{
				fields.Add(new FieldDef { Id = p.GetAttribute("id"), Key = p.GetAttribute("key") == "true", Type = p.HasAttribute("type") ? p.GetAttribute("type") : null });
			}
			entity.Definition = fields;
			if (definition.GetAttribute("preserve") != "true")
			{
				entity.Rows.Clear();
			}
			entity.Revision++;
			return entity;
		}

		/// <summary>
		/// 行を追加します。主キー（key="true" の項目か定義の主キー）が重複すれば KVSERR_DUPLICATE です。
		/// 失敗の応答には key も rowid も付けません（付いていれば成功とみなされます）。
		/// </summary>
		static void Insert(Entity entity, XmlElement data, DateTime now, XmlWriter w)
		{
			Row row = new Row();
			string keyField = entity.KeyField;
			foreach (XmlElement p in data.SelectNodes("Property"))
			{
				string id = p.GetAttribute("id");
				if (p.GetAttribute("key") == "true")
				{
					keyField = id;
				}
				row.Values[id] = p.GetAttribute("constant") == "timestamp" ? now.ToString(Row.TimeFormat, CultureInfo.InvariantCulture) : p.GetAttribute("value");
			}
			string key = row.Get(keyField);
			if (keyField != null && string.IsNullOrEmpty(key))
			{
				WriteResult(w, null, null, null, "KVSERR_NOKEY", "主キー「" + keyField + "」に値がありません。");
			}
			else if (keyField != null && entity.FindByValue(keyField, key, null) != null)
			{
				WriteResult(w, null, null, null, "KVSERR_DUPLICATE", "主キー「" + key + "」は既に登録されています。");
			}
			else
			{
				row.RowId = entity.NextRowId++;
				row.Updated = now;
				row.Revision = ++entity.Revision;
				entity.Rows.Add(row);
				WriteResult(w, key, row.RowId.ToString(CultureInfo.InvariantCulture), row.UpdatedText, null, null);
			}
		}

		/// <summary>
		/// key（定義の主キーの値）か rowid の行を修正します。awareTime より後に修正された行は KVSERR_CONFLICT です。
		/// </summary>
		static void Update(Entity entity, XmlElement data, DateTime now, XmlWriter w)
		{
			string keyField = entity.KeyField;
			string key = data.HasAttribute("key") ? data.GetAttribute("key") : null;
			string rowId = data.HasAttribute("rowid") ? data.GetAttribute("rowid") : null;
			if (key == null && rowId == null)
			{
				// key も rowid もない行（WriteLatestAutoNumber の主キー同期テーブル）は、主キーの項目の値で探します
				foreach (XmlElement p in data.SelectNodes("Property"))
				{
					if (p.GetAttribute("id") == keyField) key = p.GetAttribute("value");
				}
			}
			Row row = key != null ? (keyField == null ? null : entity.FindByValue(keyField, key, null)) : FindByRowId(entity, rowId);
			DateTime aware;
			if (row == null)
			{
				WriteResult(w, key, rowId, null, "KVSERR_NOTFOUND", "修正する行がありません。");
				return;
			}
			if (DateTime.TryParse(data.GetAttribute("awareTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out aware) && row.Updated > aware)
			{
				WriteResult(w, key, rowId, null, "KVSERR_CONFLICT", "行は " + row.UpdatedText + " に修正されています。");
				return;
			}
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (XmlElement p in data.SelectNodes("Property"))
			{
				values[p.GetAttribute("id")] = p.GetAttribute("constant") == "timestamp" ? now.ToString(Row.TimeFormat, CultureInfo.InvariantCulture) : p.GetAttribute("value");
			}
			string newKey;
			if (keyField != null && values.TryGetValue(keyField, out newKey) && newKey != row.Get(keyField)
				&& (newKey.Length == 0 || entity.FindByValue(keyField, newKey, row) != null))
			{
				WriteResult(w, key, rowId, null, newKey.Length == 0 ? "KVSERR_NOKEY" : "KVSERR_DUPLICATE", "主キー「" + newKey + "」は使えないか、既に登録されています。");
				return;
			}
			foreach (KeyValuePair<string, string> v in values)
			{
				row.Values[v.Key] = v.Value;
			}
			row.Updated = now;
			row.Revision = ++entity.Revision;
			WriteResult(w, row.Get(keyField), row.RowId.ToString(CultureInfo.InvariantCulture), row.UpdatedText, null, null);
		}

		/// <summary>
		/// rowid か、Property（主キーの項目と値）がすべて一致する行を削除します。ない行は削除済みとして成功です。
		/// </summary>
		static void Delete(Entity entity, XmlElement data, XmlWriter w)
		{
			string rowId = data.HasAttribute("rowid") ? data.GetAttribute("rowid") : null;
			XmlNodeList keys = data.SelectNodes("Property");
			string key = keys.Count > 0 ? ((XmlElement)keys[0]).GetAttribute("value") : null;
			Row row = rowId != null ? FindByRowId(entity, rowId) : entity.Rows.Find(r =>
			{
				foreach (XmlElement p in keys)
				{
					if (r.Get(p.GetAttribute("id")) != p.GetAttribute("value")) return false;
				}
				return keys.Count > 0;
			});
			if (row != null)
			{
				entity.Rows.Remove(row);
				entity.Revision++;
				rowId = row.RowId.ToString(CultureInfo.InvariantCulture);
			}
			WriteResult(w, key, rowId, null, null, null);
		}

		static Row FindByRowId(Entity entity, string rowId)
		{
			int id;
			return int.TryParse(rowId, out id) ? entity.Rows.Find(r => r.RowId == id) : null;
		}

		/// <summary>
		/// 行ごとの結果 &lt;Data key rowid updated/&gt;、失敗なら code と reason を付けます。
		/// </summary>
		static void WriteResult(XmlWriter w, string key, string rowId, string updated, string code, string reason)
		{
			w.WriteStartElement("Data");
			if (key != null) w.WriteAttributeString("key", key);
			if (rowId != null) w.WriteAttributeString("rowid", rowId);
			if (updated != null) w.WriteAttributeString("updated", updated);
			if (code != null)
			{
				w.WriteAttributeString("code", code);
				w.WriteAttributeString("reason", reason);
			}
			w.WriteEndElement();
		}
	}
}
