/*
 * Connects a TalroRix context to a remote REST service that speaks XML. It reads the service's
 * object list into context records, and writes inserted, updated and removed records back with
 * POST, PUT and DELETE through one shared client. Each read or write entry point first calls
 * CheckSettings, which reloads credentials and may show the settings dialog until the user cancels
 * once. Request bodies come from the Make overloads, which split dotted property ids such as
 * "table.column" into nested table and column elements under Object inside Request. Responses are
 * either streamed through an XmlReader positioned after the response element, or loaded as an
 * XmlDocument whose item nodes are matched to the sent records by position.
 */
using System;
using System.Collections.Generic;
using TalroRix.Contexer;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace TalroRix.Connector
{
	/// <summary>
	/// iviモデルと接続するためのコネクタクラスです。
	/// コネクタクラスを利用するには、DLLとして作成し、C:\Norverix\bin_addinにコピーしてください。
	/// アプリケーションを起動する毎にこのフォルダが探索され、
	/// プロジェクトでIVIを利用できるようになります。ドラッグ・アンド・ドロップで
	/// 利用できます。
	/// </summary>
	public class EvlaTia : AddinDataPersistence
	{
		/// <summary>
		/// Set when the user cancels the credential dialog in CheckSettings, so later operations
		/// fail without prompting again; only ShowSettingDialog clears it, after a non-cancel
		/// close.
		/// </summary>
		private bool canceledReconnect;
		/// <summary>
		/// Shared by every request of this instance; LoadSettings overwrites its URL and
		/// credentials, and Read sets its cache folder for each connection, so each request uses
		/// whatever was loaded last.
		/// </summary>
		private RESTfulClient client = new RESTfulClient();
		/// <summary>
		/// Writer settings shared by every XML builder in this class.
		/// </summary>
		private XmlWriterSettings xmlSetting;

		/// <summary>
		/// IVIコネクタクラスのコンストラクタです。
		/// このコネクタクラスは、DataManagerクラスのアドインロジック登録メソッドを利用して登録できます。
		/// </summary>
		/// <param name="manager"></param>
		public EvlaTia(DataManager manager)
			: base(manager)
		{
			LoadSettings();

			xmlSetting = new XmlWriterSettings();
			// UTF-8 without a byte order mark, so the bytes written into each MemoryStream begin
			// directly with the XML; Make reads them back with StreamReader and
			// BuildGetKeyTableNumber with Encoding.UTF8.
			xmlSetting.Encoding = new UTF8Encoding(false);
		}

		private void LoadSettings()
		{
			// The client's current URL is the default, so a missing "RESTful.Server" setting keeps
			// it; user id and password default to null, which CheckSettings treats as not set.
			client.ServiceUrl = SettingManager.GetValue("RESTful.Server", client.ServiceUrl);
			client.UserId = SettingManager.GetValue("RESTful.UserName", null);
			client.Password = SettingManager.GetValue("RESTful.Password", null);
		}

		#region "読み込み"

		/// <summary>
		/// IVIモデルからDLLプロパティで指定された、コンテキストへレコードを読み込みます。DLLは外部データからレコードを読み込むために、
		/// この関数を呼び出します。接続タイプが取得専用の場合は、この関数は読み込みのみを実行します。しかし、
		/// 接続タイプによっては、インポート/エクスポートに対する書き出しが行われるか、同期に対する書き出しを後で行う
		/// ことをコネクタクラス内部で覚えておくためにこの関数が呼び出されます。
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public override bool Read(Context.ConnectionClass connection)
		{
			// Read needs read permission and valid credentials, then issues one GET for the
			// connection name and turns each "Objects" element of the response into a record
			// through ReadElement.
			if (!connection.IsPermissionRead)
				return false;

			WriteProgress("IVIモデル(" + connection.Name + ")を「" + connection.Context.DisplayName + "」へ読み込んでいます...");

			if (!CheckSettings(connection))
				return false;

			ResetErrorCounter();

			// Cache location follows the project of the connection being read.
			client.CacheFolder = connection.Project.ExtFolder;

			TalroRix.Contexer.Context context = connection.Context;
			string objectName = connection.Name;
			XmlReader reader;
			// On failure the reader is passed to HasError, which scans it for message and url
			// elements to build the error text.
			if (!client.RequestGET(objectName, out reader))
			{
				HasError(reader, "読み込み", connection);
				return false;
			}
			// Marked filled as soon as the GET succeeds, before any record is parsed, so it stays
			// set even if parsing later throws.
			connection.IsFilled = true;
			ResetErrorCounter();

			int inputCount = 0;
			bool ok = true;
			try
			{
				// Property fields and records are refreshed before the property list below is
				// taken, so the lookup reflects the context's current definition.
				context.SetPropertyFields();
				context.RefreshRecords();

				List<Context.Property> propertyList = context.PropertyList;
				// Properties are indexed by id ("table.column"); only the first property with a
				// given id is kept, so ReadElement maps each id to exactly one property.
				Dictionary<string, Context.Property> properties = new Dictionary<string, Context.Property>();
				for (int i = 0; i < propertyList.Count; i++)
				{
					Context.Property property = propertyList[i];
					if (!properties.ContainsKey(property.Id))
					{
						properties.Add(property.Id, property);
					}
				}
				// Leaves the reader just inside the response element; the do-while then checks
				// that node before reading further, so a first child named "Objects" is not
				// skipped.
				SkipToResponse(reader);

				do
				{
					// Each "Objects" element becomes one record; the temporary record gets default
					// values first, so columns absent from the XML keep their defaults.
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "Objects")
					{
						ContextData tempElement = context.CreateData();
						context.SetDefaultPropertyValues(tempElement);

						ReadElement(context, reader, properties, ref inputCount, tempElement);
					}
				} while (reader.Read());

				// Runs only after every record has been read.
				context.SetTargetRecords();
			}
			catch (Exception ex)
			{
				// On any exception the number of records added so far is still reported before the
				// error, and Read returns false.
				NotifyResults(inputCount, 0, 0, 0);
				NotifyError("IVIモデル(" + connection.Name + ")の読み込みに失敗しました。原因:" + ex.Message);
				return false;
			}
			NotifyResults(inputCount, 0, 0, 0);
			if (ok)
				WriteProgress("IVIモデル(" + connection.Name + ")を「" + context.DisplayName + "」へ読み込みました");
			else
				WriteProgress("IVIモデル(" + connection.Name + ")を「" + context.DisplayName + "」へ読み込めませんでした");
			return ok;
		}

		/// <summary>
		/// Reads to the first element named "response", compared case-insensitively, then reads one
		/// more node so the reader sits on its first child, which may be whitespace. If no such
		/// element exists, the reader ends at end of input.
		/// </summary>
		private void SkipToResponse(XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element)
					continue;

				if (string.Compare(reader.Name, "response", true) != 0)
					continue;

				reader.Read();
				break;
			}
		}


		/// <summary>
		/// Reloads settings on every call so values saved by the dialog are picked up. If either
		/// credential is empty it shows the dialog unless a cancel was recorded, then reloads and
		/// reports which field is still empty. Returns true only when both user id and password are
		/// non-empty.
		/// </summary>
		private bool CheckSettings(Context.ConnectionClass connection)
		{
			LoadSettings();

			if (string.IsNullOrEmpty(client.UserId) || string.IsNullOrEmpty(client.Password))
			{
				// After one cancel, every later call returns false here without prompting and
				// without reporting an error.
				if (canceledReconnect)
					return false;
				RESTfulSettingDialog dlg = new RESTfulSettingDialog();
				if (dlg.ShowDialog() == DialogResult.Cancel)
				{
					canceledReconnect = true;
					return false;
				}
				LoadSettings();
			}

			Project project = connection.Project;

			if (string.IsNullOrEmpty(client.UserId))
				NotifyError("ユーザIDを指定してください。");
			else if (string.IsNullOrEmpty(client.Password))
				NotifyError("パスワードを指定してください。");
			else
				return true;
			return false;
		}

		/// <summary>
		/// XMLのObject要素を読み取り、コンテキストにレコードを追加します。
		/// </summary>
		/// <param name="context"></param>
		/// <param name="reader"></param>
		/// <param name="properties"></param>
		/// <param name="inputCount"></param>
		/// <param name="tempElement"></param>
		protected void ReadElement(Context context, XmlReader reader, Dictionary<string, Context.Property> properties, ref int inputCount, ContextData tempElement)
		{
			// Walks three levels: the starting element, its child elements taken as tables, and
			// their children taken as columns; each column is looked up as "table.column".
			// Example: <Objects><order><name>A</name></order></Objects> sets the property with id
			// "order.name" to "A".
			string objectElement = reader.Name;
			// <entity>...</entity>
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == objectElement)
					break;
				if (reader.NodeType != XmlNodeType.Element)
					continue;

				string tableElement = reader.Name;
				// <order>..</order>
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == tableElement)
						break;
					if (reader.NodeType != XmlNodeType.Element)
						continue;

					string columnElement = reader.Name;
					string propertyId = tableElement + "." + columnElement;
					// Reads the column's text content; an empty element yields an empty string.
					string content = reader.ReadString();
					// <name>A</name>
					Context.Property property;
					// Columns with no matching property id are skipped silently.
					if (properties.TryGetValue(propertyId, out property))
					{
						object value = null;
						// A failed conversion is swallowed and leaves value null, so an
						// unparseable column is stored as null instead of aborting the whole read.
						try
						{
							value = Model.CastObject(property.DataType, content.ToString());
						}
						catch
						{
						}
						// The column whose attribute is the entity's primary key is stored through
						// SetKeyValue; every other column is assigned by property.
						if (object.ReferenceEquals(context.EntityClass.PrimaryKey, property.Attribute))
							tempElement.SetKeyValue(value);
						else
							tempElement[property] = value;
					}
				}
			}

			// When the parsed key matches an existing record, that record is overwritten with the
			// parsed values; the temporary record is still passed to AddContextData, and
			// inputCount grows only when that call reports success.
			object key = tempElement.GetKeyValue();
			if (key != null)
			{
				ContextData currentData = context[key];
				if (currentData != null)
				{
					currentData.Copy(tempElement);
				}
			}

			if (AddContextData(context, tempElement))
				inputCount++;
		}

		/// <summary>
		/// Copies an incoming record into a new context record with the same key, adds it through
		/// AddDataReading, then clears both insert and update flags so it is not treated as a
		/// pending change, and carries over the incoming UpdateTimeStamp. Any exception is reported
		/// and gives false.
		/// </summary>
		private bool AddNewRecord(Context context, ContextData recordInput)
		{
			object key = recordInput.GetKeyValue();

			try
			{
				ContextData contextData = context.CreateData();
				contextData.SetKeyValue(key);

				contextData.Copy(recordInput);

				context.AddDataReading(contextData);

				contextData.SetInsertFlag(false);
				contextData.SetUpdateFlag(false);

				contextData.UpdateTimeStamp = recordInput.UpdateTimeStamp;
			}
			catch (Exception ex)
			{
				NotifyError(ex.Message);
				return false;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// リアルタイム同期用に、同期先からデータを取得します。
		/// IVIモデルの場合は、すべてのコンテキストデータを同期ソースから同期先へマージしているので、
		/// この関数は不要です。
		/// </summary>
		/// <param name="data"></param>
		/// <param name="syncConnection"></param>
		/// <returns></returns>
		public override ContextData GetLatestContextData(ContextData data, Context.ConnectionClass syncConnection)
		{
			// Returns null in every case; no remote lookup is made.
			return null;
		}

		/// <summary>
		/// IVIモデルに対してレコードを書き出します。コネクタクラス内部で
		/// 分類ごとの処理を呼び出します。接続タイプが取得専用の場合は、
		/// この関数は呼ばれません。
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public override bool Write(Context.ConnectionClass connection)
		{
			// Needs write permission and credentials; a transfer connection then raises
			// NotSupportedException, so the caller gets an exception rather than false.
			if (!connection.IsPermissionWrite)
				return false;

			TalroRix.Contexer.Context context = connection.Context;
			WriteProgress("「" + context.DisplayName + "」のレコードをIVIモデル(" + connection.Name + ")へ書き出しています...");

			if (!CheckSettings(connection))
				return false;

			context.GenerateData();

			ResetErrorCounter();

			if (connection.IsTransfer)
				throw new NotSupportedException("IVIモデルでは全件置き換えには対応していません。");

			string objectName = connection.Name;
			int insertedCount = 0;
			int deletedCount = 0;
			int updatedCount = 0;

			// Progress total is each record flagged inserted or updated, counted once, plus the
			// removed records. Example: 2 inserted, 3 updated of which 1 is also inserted, 1
			// removed gives 4 + 1 = 5.
			int total = GetTouchedDataCount(connection);
			StartProgress(total);

			int resultCount = 0;
			try
			{
				// Deletes run first, then inserts, then updates. Any exception from them is
				// wrapped in a new Exception carrying the context name and the original message,
				// and EndProgress runs in every case.
				DeleteRecords(connection, ref resultCount, ref deletedCount);
				InsertRecords(connection, ref resultCount, ref insertedCount);
				UpdateRecords(connection, ref resultCount, ref updatedCount);
			}
			catch (Exception ex)
			{
				throw new Exception("「" + context.DisplayName + "」のレコードをIVIモデル(" + connection.Name + ")へ書き出せませんでした。原因:" + ex.Message);
			}
			finally
			{
				EndProgress();
			}

			// resultCount counts the records each step sent, while the three counters count the
			// records the server confirmed. Example: 3 inserts sent and 2 confirmed, plus 1 delete
			// confirmed, gives resultCount 4 against a sum of 3, so ok is false.
			bool ok = resultCount == insertedCount + updatedCount + deletedCount;
			if (ok)
				WriteProgress("コンテキスト(" + context.Id + ")のデータをIVIモデル(" + connection.Name + ")へ書き出しました");
			else
				WriteProgress("コンテキスト(" + context.Id + ")のデータをIVIモデル(" + connection.Name + ")へ書き出せませんでした");
			NotifyResults(0, insertedCount, updatedCount, deletedCount);
			return ok;
		}

		/// <summary>
		/// A record flagged both inserted and updated is counted once.
		/// </summary>
		private int GetTouchedDataCount(Context.ConnectionClass connection)
		{
			int total = 0;
			foreach (ContextData record in connection.Context.DataList)
			{
				if (record.IsInserted)
					total++;
				else if (record.IsUpdated)
					total++;
			}
			return total + connection.RemovedList.Count;
		}

		private bool ApplyResult(XmlReader reader, Dictionary<string, ContextData> rrids, Context context, ref int insertedCount, ref int updatedCount, ref int deletedCount)
		{
			bool ok = true;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "RemotableResponse")
					break;

				if (reader.NodeType != XmlNodeType.Element)
					continue;

				if (reader.Name == "InsertResponse")
				{
					ContextData record;
					if (rrids.TryGetValue(reader.GetAttribute("rrid"), out record))
					{
					}

				}
				else if (reader.Name == "UpdateResponse")
				{
					ContextData record;
					if (rrids.TryGetValue(reader.GetAttribute("rrid"), out record))
					{
					}
				}
				else if (reader.Name == "DeleteResponse")
				{
					ContextData record;
					if (rrids.TryGetValue(reader.GetAttribute("rrid"), out record))
					{
					}
				}
				else if (reader.Name == "SystemResponse")
				{
				}
			}
			return ok;
		}

		private bool CheckResult(XmlReader reader, string rrid, string action, Context context)
		{
			bool ok = true;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "RemotableResponse")
					break;

				if (reader.NodeType != XmlNodeType.Element)
					continue;

				if (reader.Name == action + "Response")
				{
					if (rrid == reader.GetAttribute("rrid"))
					{
					}
				}
				else if (reader.Name == "SystemResponse")
				{
				}
			}
			return ok;
		}

		/// <summary>
		/// Scans for ErrorMessage nodes; on a start tag it reads the next node and reports that
		/// node's value as the reason, together with the context id and action name; the first
		/// ErrorMessage end tag stops the scan.
		/// </summary>
		private void ParseErrorMessage(Context context, XmlReader reader, string actionName)
		{
			while (reader.Read())
			{
				if (reader.Name != "ErrorMessage")
					continue;

				if (reader.NodeType == XmlNodeType.Element)
				{
					reader.Read();
					NotifyError("コンテキスト(" + context.Id + ")でIVIモデルの"
						+ actionName + "に失敗しました。 理由:" + reader.Value);
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		/// <summary>
		/// Returns at once when the connection reports no insertions. Otherwise it collects every
		/// record flagged inserted, in DataList order, sends them in one POST and lets
		/// ParseResultInsert map the response items back by position. total grows for each record
		/// sent, even if the POST then fails.
		/// </summary>
		private bool InsertRecords(Context.ConnectionClass connection, ref int total, ref int insertedCount)
		{
			Context context = connection.Context;
			if (connection.InsertedCount == 0)
				return true;

			string objectName = connection.Name;
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			List<ContextData> records = new List<ContextData>();
			List<ContextData> contextRecords = context.DataList;
			for (int i = 0; i < contextRecords.Count; i++)
			{
				ContextData contextData = contextRecords[i];
				if (contextData.IsInserted)
				{
					AddProgress();
					records.Add(contextData);
					total++;
				}
			}
			// Null values are left out of the insert body.
			string commandLine = Make(records, false, connection);

			XmlDocument xml;
			if (!client.RequestPOST(objectName, commandLine, out xml))
			{
				HasError(xml, "登録", connection);
				return false;
			}
			return ParseResultInsert(xml, records, connection, ref insertedCount);
		}

		/// <summary>
		/// Requires a primary field on the connection. It sends every record flagged updated but
		/// not inserted, since inserted ones go through InsertRecords. The body is built with
		/// writeNullValue true, so properties holding null are still written.
		/// </summary>
		private bool UpdateRecords(Context.ConnectionClass connection, ref int total, ref int updatedCount)
		{
			int updated = connection.UpdatedCount;
			if (updated == 0)
				return true;

			Context context = connection.Context;
			if (connection.PrimaryField == null)
			{
				string message = "コンテキスト「" + context.Id + "」に主キーが設定されていないため、IVIモデルを更新できません。";
				WriteLog(message);
				throw new Exception(message);
			}

			string objectName = connection.Name;
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			List<ContextData> records = new List<ContextData>();
			List<ContextData> contextRecords = context.DataList;
			for (int i = 0; i < contextRecords.Count; i++)
			{
				ContextData contextData = contextRecords[i];
				if (contextData.IsUpdated && !contextData.IsInserted)
				{
					AddProgress();
					records.Add(contextData);
					total++;
				}
			}
			string commandLine = Make(records, true, connection);

			XmlDocument xml;
			client.RequestPUT(objectName, commandLine, out xml);
			return ParseResultUpdate(xml, records, connection, ref updatedCount);
		}

		/// <summary>
		/// Matches the i-th item element under the response root to the i-th record and stops at
		/// the shorter of the two lists. An item reading "error" leaves its record flagged as
		/// updated. Returns true only if every record was confirmed. Example: 3 records with items
		/// "5", "error", "7" give count 2, add 2 to updatedCount and return false.
		/// </summary>
		private bool ParseResultUpdate(XmlDocument xml, List<ContextData> records, Context.ConnectionClass connection, ref int updatedCount)
		{
			XmlNodeList nodes = xml.DocumentElement.SelectNodes("item");
			int count = 0;
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count && i < records.Count; i++)
				{
					XmlNode item = nodes[i];
					string id = item.InnerText;
					if (id == "error")
						continue;

					TalroRix.Contexer.ContextData data = records[i];
					data.SetUpdateFlag(false);
					connection.SetTimeStamp(data, connection);
					count++;
				}
			}
			updatedCount += count;
			return count == records.Count;
		}

		/// <summary>
		/// Requires a primary field and sends every record of RemovedList in one DELETE. On success
		/// it sets deletedCount to that number and clears RemovedList, so the same removals are not
		/// sent again. On failure the list is kept.
		/// </summary>
		private void DeleteRecords(Context.ConnectionClass connection, ref int total, ref int deletedCount)
		{
			if (connection.RemovedList.Count == 0)
				return;

			if (connection.PrimaryField == null)
			{
				string message = "コンテキスト「" + connection.Context.Id + "」に主キーが設定されていないため、IVIモデルを更新できません。";
				WriteLog(message);
				throw new Exception(message);
			}

			Context context = connection.Context;

			List<ContextData> records = connection.RemovedList;
			// Counted before the request is made.
			total += records.Count;
			string commandLine = Make(records, false, connection);

			XmlDocument xml;
			if (client.RequestDELETE(connection.Name, commandLine, out xml))
			{
				// Assigned rather than added, so the caller's count becomes exactly the size of
				// this batch.
				deletedCount = records.Count;
				records.Clear();
			}
		}

		/// <summary>
		/// IVIモデルからテーブル定義を読み取り、NorverixBulkにフィールドを追加します。
		/// </summary>
		public override void AppendDefinitionFields(Context.ConnectionClass connection)
		{
			// Adds a property for each schema field whose name is not already a property; existing
			// properties are left untouched. A field marked primary becomes the connection's
			// primary field. If the schema request fails, nothing changes.
			List<RestField> schemaFields = GetSchemaFields(connection.Name);
			if (schemaFields == null)
				return;

			Context context = connection.Context;

			foreach (RestField field in schemaFields)
			{
				string fieldName = field.Name;
				if (context.GetProperty(fieldName) != null)
					continue;

				Context.Property property = context.AddProperty();
				property.Id = fieldName;
				// GetSchemaFields marks at most one field as primary: the first one whose column
				// is "id".
				if (field.IsPrimary)
					context.Connection.PrimaryField = property;

			}

		}

		/// <summary>
		/// リアルタイム同期用に、同期先のデータをIVIモデルへ書き出します。
		/// 新規レコードの場合は個別に書き出しを行います。
		/// </summary>
		/// <param name="data"></param>
		/// <param name="syncConnection"></param>
		public override bool AddContextDataSync(ContextData data, Context.ConnectionClass syncConnection)
		{
			// Looks up the context record that has data's key and posts only that record. Returns
			// false for a null key or an unknown key. ParseResultInsert then stores the returned
			// id and clears the record's flags, and the inserted count is discarded.
			object key = data.GetKeyValue();
			if (key == null)
				return false;

			ContextData t = syncConnection.Context[key];
			if (t == null)
				return false;

			List<ContextData> records = new List<ContextData>();
			records.Add(t);
			string commandLine = Make(records, false, syncConnection);

			XmlDocument xml;
			if (!client.RequestPOST(syncConnection.Name, commandLine, out xml))
			{
				HasError(xml, "登録", syncConnection);
				return false;
			}

			int tempInsertCount = 0;
			return ParseResultInsert(xml, records, syncConnection, ref tempInsertCount);
		}

		/// <summary>
		/// リアルタイム同期用に、同期先のデータをIVIモデルへ書き出します。
		/// </summary>
		/// <param name="syncConnection"></param>
		/// <param name="touchedProperty"></param>
		public override int ChangeAllContextDataSync(Context.ConnectionClass syncConnection, Context.Property touchedProperty)
		{
			// Selects records the same way UpdateRecords does, but omits null values from the
			// body. An empty selection still sends a Request with no Object children. Returns the
			// number of records confirmed, or 0 when the PUT fails.
			List<ContextData> records = new List<ContextData>();
			List<ContextData> contextRecords = syncConnection.Context.DataList;
			foreach (ContextData data in contextRecords)
			{
				if (data.IsUpdated && !data.IsInserted)
					records.Add(data);
			}

			string commandLine = Make(records, false, syncConnection);

			XmlDocument xml;
			if (!client.RequestPUT(syncConnection.Name, commandLine, out xml))
			{
				HasError(xml, "修正", syncConnection);
				return 0;
			}

			int updatedCount = 0;
			ParseResultUpdate(xml, records, syncConnection, ref updatedCount);
			return updatedCount;
		}

		/// <summary>
		/// リアルタイム同期用に、同期先のデータをIVIモデルへ書き出します。
		/// </summary>
		/// <param name="data"></param>
		/// <param name="syncConnection"></param>
		public override void ChangeContextDataSync(ContextData data, Context.ConnectionClass syncConnection)
		{
			// Single-record version of the update sync: the record with the same key is sent with
			// one PUT. Null or unknown keys return without a request, and the confirmed count is
			// discarded.
			object key = data.GetKeyValue();
			if (key == null)
				return;

			ContextData t = syncConnection.Context[key];
			if (t == null)
				return;

			List<ContextData> records = new List<ContextData>();
			records.Add(t);
			string commandLine = Make(records, false, syncConnection);

			XmlDocument xml;
			if (!client.RequestPUT(syncConnection.Name, commandLine, out xml))
			{
				HasError(xml, "修正", syncConnection);
				return;
			}

			int updatedCount = 0;
			ParseResultUpdate(xml, records, syncConnection, ref updatedCount);
		}

		/// <summary>
		/// 主キーに一致する行がIVIにあるか調べます。
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public override bool IsKeyExist(Context.ConnectionClass connection, object key)
		{
			// Requests "objectName/key"; a failed request or a response with no element counts as
			// not found.
			RestObject record = SelectRecord(connection.Name, key.ToString());
			return record != null;
		}

		/// <summary>
		/// IVIから、Entityの最新のオートナンバー値を読み込みます。
		/// 修正された場合は、trueを返します。
		/// オートナンバーコントロールを利用する場合に、この関数を利用します。
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="entity"></param>
		/// <returns></returns>
		public override bool ReadLatestAutoNumber(Context.ConnectionClass connection, Entity entity)
		{
			BuildGetKeyTableNumber(connection, "");
			bool result = false;
			// Takes the "number" column of the first record whose "table" column equals the
			// connection name, and adds one to get the next auto number. The value only ever
			// rises. Example: number "41" gives 42; AutoNumberValue 40 becomes 42 and true is
			// returned, while 50 stays unchanged and false is returned. If no record matches,
			// number becomes 1.
			RestObject[] records = SelectRecords(connection.Name);
			if (records != null)
			{
				int number = 0;
				foreach (RestObject record in records)
				{
					if (record["table"] != connection.Name)
						continue;
					// A non-numeric value makes TryParse leave number at 0, which becomes 1 below.
					int.TryParse(record["number"], out number);
					break;
				}
				number++;

				if (entity.AutoNumberValue < number)
				{
					entity.AutoNumberValue = number;
					result = true;
				}
			}
			return result;
		}
		/// <summary>
		/// IVIに、最後に使用したオートナンバーとキー情報を書き出します。
		/// 使用したオートナンバー値が現在の最大値を超えない場合は、falseを返します。
		/// </summary>
		/// <param name="autoNumber">最後に使用したオートナンバー値。</param>
		/// <param name="key">最後に使用した主キー値。</param>
		/// <param name="connection"></param>
		/// <returns></returns>
		public override bool WriteLatestAutoNumber(int autoNumber, object key, Context.ConnectionClass connection)
		{
			// Returns false in every case; nothing is written.
			return false;
		}

		/// <summary>
		/// Builds a single Select element with an rrid attribute and a fixed column list, and
		/// returns it as text decoded from the stream's bytes; without a byte order mark, no marker
		/// character appears at the start.
		/// </summary>
		private string BuildGetKeyTableNumber(Context.ConnectionClass connection, string rrid)
		{
			MemoryStream stream = new MemoryStream();
			using (XmlWriter writer = XmlWriter.Create(stream, xmlSetting))
			{
				writer.WriteStartElement("Select");
				writer.WriteAttributeString("rrid", rrid);
				writer.WriteAttributeString("columns", "$id,table,number");
				writer.WriteEndElement();
			}
			string xml = Encoding.UTF8.GetString(stream.ToArray());
			return xml;
		}

		/// <summary>
		/// オートナンバー情報の書き出しが必要かどうかを返します。
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public override bool IsEnableSyncAutoNumber(Context.ConnectionClass connection)
		{
			// ParameterString is read as a comma-separated list; every path returns false,
			// whatever it holds.
			if (string.IsNullOrEmpty(connection.ParameterString))
				return false;

			string[] keyColumns = connection.ParameterString.Split(',');
			if (keyColumns.Length <= 3)
				return false;

			string keyFieldName = keyColumns[3];
			return false;
		}

		/// <summary>
		/// After a non-cancel close, reloads settings and clears the cancel flag, so CheckSettings
		/// may prompt again.
		/// </summary>
		public override void ShowSettingDialog(Context context, Form owner)
		{
			RESTfulSettingDialog dlg = new RESTfulSettingDialog();
			dlg.SetContext(context);
			if (dlg.ShowDialog(owner) != DialogResult.Cancel)
			{
				LoadSettings();
				this.canceledReconnect = false;
			}
		}

		/// <summary>
		/// このコネクタがスキーマを参照可能なら、trueを返します。
		/// </summary>
		public override bool CanGetDefinition
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 接続先の表示用の名前です。
		/// 比較演算子の指定などに利用される値です。
		/// </summary>
		public override string DisplayName
		{
			get { return "IVI業務シナリオモデル"; }
		}

		/// <summary>
		/// テーブル名の拡張子です。省略した場合は.dbfになります。
		/// </summary>
		public override string Extension
		{
			get { return "xml"; }
		}

		/// <summary>
		/// 接続先の一意の名前を返します。Contexer.xmlマップファイルでこの値を指定します。
		/// </summary>
		public override string Name
		{
			get { return "_ivirest"; }
		}

		/// <summary>
		/// コネクタクラスがレコードのタイムスタンプ情報を提供するならtrueを返します。
		/// 読み込んだ外部データのタイムスタンプ情報を提供する場合は、次の点をご考慮ください。
		/// 1. 読み込んだタイムスタンプ情報を元に、外部データの書き込みをリジェクトすることが多いため、
		///		この値を指定した場合は、外部データから取得したタイムスタンプ情報をContextDataクラスの
		///		UpdateDateTimeプロパティへ設定してください。
		/// </summary>
		public override bool ProvideRecordTimeStamp
		{
			// Timestamps are set through connection.SetTimeStamp in ParseResultInsert and
			// ParseResultUpdate for each confirmed record.
			get { return true; }
		}

		/// <summary>
		/// 指定したプライマリキーのレコードを返します。
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="primaryValue"></param>
		/// <returns></returns>
		public RestObject SelectRecord(string objectName, string primaryValue)
		{
			// Requests "objectName/primaryValue". If the first element under the response has a
			// name ending in "s", it is taken as a collection wrapper and the reader steps one
			// node into it. Each element before the end tag of the current node's name starts a
			// new RestObject, and only the last one parsed is returned. Returns null when the
			// request fails or no element is found.
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			XmlReader reader;
			if (!client.RequestGET(objectName + "/" + primaryValue, out reader))
			{
				return null;
			}
			SkipToResponse(reader);
			// Object
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element)
					continue;

				if (!reader.Name.EndsWith("s"))
					break;

				reader.Read(); // Items
				break;
			}
			string itemName = reader.Name;
			RestObject record = null;
			do
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == itemName)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					record = new RestObject(objectName);
					record.Parse(reader);
				}
			} while (reader.Read());
			return record;
		}

		/// <summary>
		/// 指定したテーブル内のすべてのレコードのリストを返します。
		/// </summary>
		/// <param name="objectName"></param>
		/// <returns></returns>
		public RestObject[] SelectRecords(string objectName)
		{
			// Every "Objects" element found after the response start becomes one RestObject,
			// parsed from the node just inside it. Returns an empty array when there are none, and
			// null when the request fails.
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			XmlReader reader;
			if (!client.RequestGET(objectName, out reader))
			{
				return null;
			}
			SkipToResponse(reader);

			List<RestObject> results = new List<RestObject>();
			do
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Objects")
				{
					reader.Read();
					RestObject record = new RestObject(objectName);
					record.Parse(reader);
					results.Add(record);
				}
			} while (reader.Read());
			return results.ToArray();
		}

		/// <summary>
		/// Splits each key at its first dot into table and column and groups columns by table.
		/// Example: "order.name"="A" and "order.qty"="2" give
		/// &lt;Request&gt;&lt;Object&gt;&lt;order&gt;&lt;name&gt;A&lt;/name&gt;&lt;qty&gt;2&lt;/qty&gt;&lt;/order&gt;&lt;/Object&gt;&lt;/Request&gt;.
		/// </summary>
		private string Make(RestObject record)
		{
			MemoryStream stream = new MemoryStream();
			using (XmlWriter writer = XmlWriter.Create(stream, xmlSetting))
			{
				writer.WriteStartElement("Request");
				Dictionary<string, Dictionary<string, string>> results = new Dictionary<string, Dictionary<string, string>>();
				foreach (KeyValuePair<string, string> p in record)
				{
					string key = p.Key;
					string value = p.Value;
					int i = key.IndexOf('.');
					string tableName = key.Substring(0, i);
					string columnName = key.Substring(i + 1);
					Dictionary<string, string> table;
					if (!results.TryGetValue(tableName, out table))
					{
						table = new Dictionary<string, string>();
						results[tableName] = table;
					}
					table[columnName] = value;
				}
				writer.WriteStartElement("Object");
				foreach (KeyValuePair<string, Dictionary<string, string>> pair in results)
				{
					writer.WriteStartElement(pair.Key);
					foreach (KeyValuePair<string, string> p in pair.Value)
					{
						writer.WriteStartElement(p.Key);
						writer.WriteString(p.Value);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			// The stream is rewound so the StreamReader reads the whole document from the start.
			stream.Position = 0;
			string s = new StreamReader(stream).ReadToEnd();
			return s;
		}

		/// <summary>
		/// Writes one Object per record, in list order, under a single Request; ParseResultInsert
		/// and ParseResultUpdate rely on this order when matching response item i to record i.
		/// </summary>
		private string Make(List<ContextData> records, bool writeNullValue, Context.ConnectionClass connection)
		{
			MemoryStream stream = new MemoryStream();
			using (XmlWriter writer = XmlWriter.Create(stream, xmlSetting))
			{
				writer.WriteStartElement("Request");
				foreach (ContextData record in records)
				{
					WriteContext(writer, record, writeNullValue, connection);
				}
				writer.WriteEndElement();
			}
			stream.Position = 0;
			string s = new StreamReader(stream).ReadToEnd();
			return s;
		}

		/// <summary>
		/// Leaves out system-mapped properties, null values unless writeNullValue is set, hidden
		/// columns and ids without a dot. For an inserted record it also leaves out the primary
		/// field; ParseResultInsert later stores the id returned in the response there. Example: an
		/// inserted record with primary "order.id" and "order.name"="A" is written as
		/// &lt;Object&gt;&lt;order&gt;&lt;name&gt;A&lt;/name&gt;&lt;/order&gt;&lt;/Object&gt;.
		/// </summary>
		private void WriteContext(XmlWriter writer, ContextData record, bool writeNullValue, Context.ConnectionClass connection)
		{
			Dictionary<string, Dictionary<string, string>> results = new Dictionary<string, Dictionary<string, string>>();
			foreach (Context.Property property in connection.Context.PropertyList)
			{
				if (property.Mapping.RdbDataType == Model.RdbDataTypes.System)
					continue;
				if (!writeNullValue && Model.IsNull(record[property]))
					continue;
				if (!property.ShowColumn)
					continue;

				string value = Model.CastString(record[property]);

				string fieldName = property.Id;
				int i = fieldName.IndexOf('.');
				if (i == -1)
					continue;
				string tableName = fieldName.Substring(0, i);
				string columnName = fieldName.Substring(i + 1);

				if (record.IsInserted && connection.PrimaryField == property)
					continue;

				Dictionary<string, string> table;
				if (!results.TryGetValue(tableName, out table))
				{
					table = new Dictionary<string, string>();
					results[tableName] = table;
				}
				table[columnName] = value;
			}
			writer.WriteStartElement("Object");
			foreach (KeyValuePair<string, Dictionary<string, string>> pair in results)
			{
				writer.WriteStartElement(pair.Key);
				foreach (KeyValuePair<string, string> p in pair.Value)
				{
					writer.WriteStartElement(p.Key);
					writer.WriteString(p.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// For each record writes only properties whose column part, after the first dot, is "id",
		/// grouped by table under one Object. A property whose value fails conversion is skipped.
		/// </summary>
		private string MakeId(List<ContextData> records)
		{
			MemoryStream stream = new MemoryStream();
			using (XmlWriter writer = XmlWriter.Create(stream, xmlSetting))
			{
				writer.WriteStartElement("Request");
				foreach (ContextData record in records)
				{
					Dictionary<string, Dictionary<string, string>> results = new Dictionary<string, Dictionary<string, string>>();
					foreach (Context.Property property in record.ContextClass.PropertyList)
					{
						if (property.Mapping.RdbDataType == Model.RdbDataTypes.System)
							continue;

						object value = null;
						if (property != null)
						{
							try
							{
								value = Model.CastObject(property.DataType, record[property]);
							}
							catch { continue; }
						}
						string fieldName = property.Id;
						string valueString = value.ToString();
						int i = fieldName.IndexOf('.');
						string tableName = fieldName.Substring(0, i);
						string columnName = fieldName.Substring(i + 1);
						if (columnName != "id")
							continue;
						Dictionary<string, string> table;
						if (!results.TryGetValue(tableName, out table))
						{
							table = new Dictionary<string, string>();
							results[tableName] = table;
						}
						table[columnName] = valueString;
					}
					writer.WriteStartElement("Object");
					foreach (KeyValuePair<string, Dictionary<string, string>> pair in results)
					{
						writer.WriteStartElement(pair.Key);
						foreach (KeyValuePair<string, string> p in pair.Value)
						{
							writer.WriteStartElement(p.Key);
							writer.WriteString(p.Value);
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			stream.Position = 0;
			string s = new StreamReader(stream).ReadToEnd();
			return s;
		}

		/// <summary>
		/// ObjectNameテーブルから主キーにマッチする行を削除します。
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="primaryValue"></param>
		/// <returns></returns>
		public bool DeleteRecord(string objectName, string primaryValue)
		{
			// Sends a DELETE to "objectName/primaryValue" with a body made from an empty
			// RestObject, and returns the client's success flag.
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			RestObject record = new RestObject(objectName);
			string commandLine = Make(record);
			XmlDocument xml;
			return client.RequestDELETE(objectName + "/" + primaryValue, commandLine, out xml);
		}

		/// <summary>
		/// Reads until the end tag of the response element, keeping the text of the message and url
		/// elements and skipping the content of any other element. An "Unauthorized" message gives
		/// the credential error; any other message is reported with the action and, when a
		/// connection is given, its context id. Returns false in every case so callers can return
		/// its result directly.
		/// </summary>
		private bool HasError(XmlReader reader, string action, Context.ConnectionClass connection)
		{
			string message = null;
			string url = null;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "message")
					{
						message = reader.ReadString();
					}
					else if (reader.Name == "url")
					{
						url = reader.ReadString();
					}
					else if (reader.Name != "response")
					{
						// ReadString on response itself would stop on the message start tag, which the
						// next Read then steps over.
						reader.ReadString();
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "response")
				{
					break;
				}
			}
			if (message == "Unauthorized")
			{
				NotifyError("IVIアカウントのログイン情報が正しくありません。正しいメールアドレスおよびパスワードを設定して下さい。 アドレス" + url);
			}
			else
			{
				string standard = connection != null ? connection.Context.Id + "で" : "";
				NotifyError(standard + action + "に失敗しました。" + message + " アドレス" + url);
			}
			return false;
		}

		/// <summary>
		/// Same reporting as the reader version, but message and url are taken from direct children
		/// of the document's root element.
		/// </summary>
		private bool HasError(System.Xml.XmlDocument xml, string action, Context.ConnectionClass connection)
		{
			XmlNode message = xml.DocumentElement["message"];
			XmlNode url = xml.DocumentElement["url"];
			if (message.InnerText == "Unauthorized")
			{
				NotifyError("IVIアカウントのログイン情報が正しくありません。正しいメールアドレスおよびパスワードを設定して下さい。 アドレス" + url.InnerText);
			}
			else
			{
				string standard = connection != null ? connection.Context.Id + "で" : "";
				NotifyError(standard + action + "に失敗しました。" + message.InnerText + " アドレス" + url.InnerText);
			}
			return false;
		}

		/// <summary>
		/// Matches item i to record i, up to the shorter list. An empty item or one reading "error"
		/// leaves that record flagged as inserted. A confirmed record gets the returned id stored
		/// in the primary field, both flags cleared and its timestamp set. The index is rebuilt
		/// afterwards in every case, because stored keys may have changed. Example: 2 records with
		/// items "101" and "" confirm only the first and return false.
		/// </summary>
		private bool ParseResultInsert(XmlDocument xml, List<ContextData> records, Context.ConnectionClass connection, ref int insertedCount)
		{
			XmlNodeList nodes = xml.DocumentElement.SelectNodes("item");
			int count = 0;
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count && i < records.Count; i++)
				{
					XmlNode item = nodes[i];
					string id = item.InnerText;
					if (string.IsNullOrEmpty(id) || id == "error")
						continue;

					TalroRix.Contexer.ContextData data = records[i];
					data.SetPropertyValueSafe(connection.PrimaryField, id);
					data.SetInsertFlag(false);
					data.SetUpdateFlag(false);
					connection.SetTimeStamp(data, connection);
					count++;
				}
			}
			connection.Context.EntityClass.RebuildIndex();
			insertedCount += count;
			return count == records.Count;
		}

		/// <summary>
		/// テーブルにフィールドを追加します。
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="fieldName"></param>
		/// <param name="isPrimary"></param>
		/// <returns></returns>
		public bool AddSchemaField(string objectName, string fieldName, bool isPrimary)
		{
			// The primary flag is sent as the text of bool.ToString, "True" or "False".
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			RestObject record = new RestObject(objectName);
			record["name"] = fieldName;
			record["primary"] = isPrimary.ToString();
			string commandLine = Make(record);
			XmlDocument xml;
			return client.RequestPOST(objectName, commandLine, out xml);
		}

		/// <summary>
		/// テーブルにフィールド定義を返します。
		/// </summary>
		/// <param name="objectName"></param>
		/// <returns></returns>
		public List<RestField> GetSchemaFields(string objectName)
		{
			// Requests objectName and steps past the response element. A first element whose name
			// ends in "s" is taken as a wrapper and the reader steps into it; otherwise that
			// element itself is the item. Each child element of the item becomes a field named
			// "item.child". Example: <order><id>1</id><name>A</name></order> gives "order.id",
			// marked primary, and "order.name".
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			XmlReader reader;
			if (!client.RequestGET(objectName, out reader))
			{
				HasError(reader, "フィールド取得", null);
				return null;
			}
			SkipToResponse(reader);
			// Object
			do
			{
				if (reader.NodeType != XmlNodeType.Element)
					continue;

				if (!reader.Name.EndsWith("s")) // Items
					break;

				reader.Read();
				break;
			} while (reader.Read());

			List<RestField> fields = new List<RestField>();
			bool hasPrimary = false;
			string itemName = reader.Name;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == itemName)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					string name = reader.Name;
					reader.ReadString();
					RestField field = new RestField();
					field.Name = itemName + "." + name;
					// hasPrimary ensures that only the first "id" column is marked primary.
					field.IsPrimary = !hasPrimary && name == "id";
					if (!hasPrimary && field.IsPrimary)
						hasPrimary = true;
					fields.Add(field);
				}
			}
			return fields;
		}

		/// <summary>
		/// テーブルからフィールドを削除します。
		/// </summary>
		public object DeleteSchemaField(string objectName, string fieldName)
		{
			// Sends a DELETE to "objectName/fieldName/" with an empty Request body, and returns
			// the client's success flag as an object.
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");
			if (string.IsNullOrEmpty(fieldName))
				throw new ArgumentNullException("fieldName");

			RestObject record = new RestObject(objectName);
			string commandLine = Make(record);
			XmlDocument xml;
			return client.RequestDELETE(objectName + "/" + fieldName + "/", commandLine, out xml);

		}

		/// <summary>
		/// スキーマにテーブルを作成します。
		/// </summary>
		public bool AddSchemaTable(string objectName)
		{
			// Posts a record whose "name" value is the table name itself, to the path of that same
			// name.
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			RestObject record = new RestObject(objectName);
			record["name"] = objectName;
			string commandLine = Make(record);
			XmlDocument xml;
			return client.RequestPOST(objectName, commandLine, out xml);
		}

		/// <summary>
		/// Requests the service root. After the response start, the name of each child element is
		/// taken as a table and its subtree is skipped up to the matching end tag; the first end
		/// tag met at that level, normally the response end, stops the loop. Returns null when the
		/// request fails.
		/// </summary>
		public List<string> GetSchemaTables()
		{
			XmlReader reader;
			if (!client.RequestGET("", out reader))
			{
				HasError(reader, "フィールド取得", null);
				return null;
			}
			SkipToResponse(reader);
			List<string> items = new List<string>();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					string itemName = reader.Name;
					items.Add(itemName);
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.EndElement && reader.Name == itemName)
							break;
					}
				}
			}
			return items;
		}

		/// <summary>
		/// アドオンDLLのバージョンを返します。
		/// </summary>
		public static string Version
		{
			get
			{
				// Uses the first file-version attribute of this assembly and keeps its first three
				// dot-separated parts, so "a.b.c.d" becomes "a.b.c". Returns "0.0.0" when the
				// attribute is absent.
				object[] attributes = typeof(EvlaTia).Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
				if (attributes.Length == 0)
				{
					return "0.0.0";
				}
				else
				{
					AssemblyFileVersionAttribute fileVersion = attributes[0] as AssemblyFileVersionAttribute;
					string[] versionSplits = fileVersion.Version.Split('.');
					return string.Format("{0}.{1}.{2}", versionSplits[0], versionSplits[1], versionSplits[2]);
				}

			}
		}
	}
}
