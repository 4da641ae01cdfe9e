// Stand-in for the storage of the AWKVS cloud database behind CloudDbConnector: a data set is a subfolder of the
// server's folder, and its entities (definition, rows with row id, update time and revision) live in
// <data set>/dataset.xml, rewritten after every change; attachments are kept under <data set>/drive/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace AwkvsServerStandIn
{
	/// <summary>
	/// データセット（フォルダ１つ）。要求の処理中はこのオブジェクトをロックします。
	/// </summary>
	class DataSet
	{
		const string FileName = "dataset.xml";

		/// <summary>同じ requestid の再送に同じ応答を返すために覚えておく数</summary>
		const int RememberedRequests = 200;

		internal string Name;
		internal string Folder;
		internal List<Entity> Entities = new List<Entity>();
		readonly Dictionary<string, string> answered = new Dictionary<string, string>();
		readonly Queue<string> answeredOrder = new Queue<string>();

		internal string DriveFolder
		{
			get
			{
				return Path.Combine(Folder, "drive");
			}
		}

		internal Entity Find(string name)
		{
			return Entities.Find(e => e.Name == name);
		}

		internal string GetAnswer(string requestId)
		{
			string answer;
			return requestId != null && answered.TryGetValue(requestId, out answer) ? answer : null;
		}

		internal void RememberAnswer(string requestId, string answer)
		{
			if (string.IsNullOrEmpty(requestId) || answered.ContainsKey(requestId))
			{
				return;
			}
			answered[requestId] = answer;
			answeredOrder.Enqueue(requestId);
			if (answeredOrder.Count > RememberedRequests)
			{
				answered.Remove(answeredOrder.Dequeue());
			}
		}

		/// <summary>
		/// フォルダの dataset.xml を読みます（なければ空のデータセット）。
		/// </summary>
		internal static DataSet Load(string name, string folder)
		{
			DataSet ds = new DataSet { Name = name, Folder = folder };
			string path = Path.Combine(folder, FileName);
			if (!File.Exists(path))
			{
				return ds;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			foreach (XmlElement e in doc.DocumentElement.SelectNodes("Entity"))
			{
				Entity entity = new Entity
				{
					Name = e.GetAttribute("name"),
					Revision = int.Parse(e.GetAttribute("revision"), CultureInfo.InvariantCulture),
					NextRowId = int.Parse(e.GetAttribute("nextrowid"), CultureInfo.InvariantCulture),
					IncrementNo = e.HasAttribute("incrementno") ? e.GetAttribute("incrementno") : null,
				};
				foreach (XmlElement p in e.SelectNodes("Property"))
				{
					entity.Definition.Add(new FieldDef { Id = p.GetAttribute("id"), Key = p.GetAttribute("key") == "true", Type = p.HasAttribute("type") ? p.GetAttribute("type") : null });
				}
				foreach (XmlElement r in e.SelectNodes("Row"))
				{
					Row row = new Row
					{
						RowId = int.Parse(r.GetAttribute("rowid"), CultureInfo.InvariantCulture),
						Updated = DateTime.ParseExact(r.GetAttribute("updated"), Row.TimeFormat, CultureInfo.InvariantCulture),
						Revision = int.Parse(r.GetAttribute("revision"), CultureInfo.InvariantCulture),
					};
					foreach (XmlElement v in r.SelectNodes("P"))
					{
						row.Values[v.GetAttribute("K")] = v.GetAttribute("V");
					}
					entity.Rows.Add(row);
				}
				ds.Entities.Add(entity);
			}
			return ds;
		}

		/// <summary>
		/// dataset.xml を書き直します（一時ファイルに書いてから置き換えます）。
		/// </summary>
		internal void Save()
		{
			string path = Path.Combine(Folder, FileName);
			string temp = path + ".tmp";
			XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, IndentChars = "\t" };
			using (XmlWriter w = XmlWriter.Create(temp, settings))
			{
				w.WriteStartElement("DataSet");
				w.WriteAttributeString("name", Name);
				foreach (Entity entity in Entities)
				{
					w.WriteStartElement("Entity");
					w.WriteAttributeString("name", entity.Name);
					w.WriteAttributeString("revision", entity.Revision.ToString(CultureInfo.InvariantCulture));
					w.WriteAttributeString("nextrowid", entity.NextRowId.ToString(CultureInfo.InvariantCulture));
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
						if (f.Type != null)
						{
							w.WriteAttributeString("type", f.Type);
						}
						w.WriteEndElement();
					}
					foreach (Row row in entity.Rows)
					{
						w.WriteStartElement("Row");
						w.WriteAttributeString("rowid", row.RowId.ToString(CultureInfo.InvariantCulture));
						w.WriteAttributeString("updated", row.UpdatedText);
						w.WriteAttributeString("revision", row.Revision.ToString(CultureInfo.InvariantCulture));
						foreach (KeyValuePair<string, string> v in row.Values)
						{
							w.WriteStartElement("P");
							w.WriteAttributeString("K", v.Key);
							w.WriteAttributeString("V", v.Value ?? "");
							w.WriteEndElement();
						}
						w.WriteEndElement();
					}
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			if (File.Exists(path))
			{
				File.Replace(temp, path, null);
			}
			else
			{
				File.Move(temp, path);
			}
		}
	}

	/// <summary>
	/// エンティティ（定義と行）
	/// </summary>
	class Entity
	{
		internal string Name;
		/// <summary>変更のたびに１つ進む番号（export-xml の revision）</summary>
		internal int Revision;
		internal int NextRowId = 1;
		/// <summary>主キー同期の採番値（action の Meta incrementno）</summary>
		internal string IncrementNo;
		internal List<FieldDef> Definition = new List<FieldDef>();
		internal List<Row> Rows = new List<Row>();

		/// <summary>
		/// 定義で主キーとされた項目（なければ null）
		/// </summary>
		internal string KeyField
		{
			get
			{
				FieldDef key = Definition.Find(f => f.Key);
				return key == null ? null : key.Id;
			}
		}

		internal FieldDef FindField(string id)
		{
			return Definition.Find(f => f.Id == id);
		}

		/// <summary>
		/// 項目 field の値が value の行（except は除く）
		/// </summary>
		internal Row FindByValue(string field, string value, Row except)
		{
			return Rows.Find(r => r != except && r.Get(field) == value);
		}
	}

	/// <summary>
	/// 定義の項目（CloudDbConnector が送る Property の id・key・type）
	/// </summary>
	class FieldDef
	{
		internal string Id;
		internal bool Key;
		internal string Type;
	}

	/// <summary>
	/// 行。値はクライアントが送った文字列のまま持ちます。
	/// </summary>
	class Row
	{
		/// <summary>更新日時の書式（CloudDbConnector.FormatDateTime と同じ "s"、ローカル時刻）</summary>
		internal const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss";

		internal int RowId;
		internal DateTime Updated;
		internal int Revision;
		internal Dictionary<string, string> Values = new Dictionary<string, string>();

		internal string UpdatedText
		{
			get
			{
				return Updated.ToString(TimeFormat, CultureInfo.InvariantCulture);
			}
		}

		internal string Get(string field)
		{
			string value;
			return field != null && Values.TryGetValue(field, out value) ? value : null;
		}
	}
}
