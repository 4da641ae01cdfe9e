/*
 * Loads and saves project data as XML: a Project element holds Context elements, and each Context
 * holds Data records whose Property children carry a display name and a text value. One Read
 * refills the contexts of a connection's project from its database location; the other fills a
 * given project from a file and adds any contexts it lacks. Both hand each Context to ReadRecords,
 * which sends every record through ReadRecord and then StoreRecord. Write emits the same shape
 * from the project's contexts. All reader helpers advance one shared XmlReader, so each loop stops
 * at its own end tag and hands control back to the enclosing loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TalroRix.Contexer
{
    internal class XmlDataPersistence : DataPersistence
    {
        public XmlDataPersistence(DataManager dataManager) : base(dataManager)
        {
        }

        /// <summary>
        /// Walks the children of a Definition element. A property is created only when addMissing
        /// is true and no property has that display name. Its data type comes from the datatype
        /// attribute, or is String when that attribute is absent.
        /// </summary>
        protected void ReadDefinitions(XmlReader reader, Context context, bool addMissing)
        {
            Context.ConnectionClass connection = context.Connection;
            while (ReadNextElement(reader, "Definition"))
            {
                if (IsElementNamed(reader, "Property"))
                {
                    string id = reader.GetAttribute("id");
                    // ReadRecords passes false here, so on that path this block never runs and the
                    // loop only moves the reader past the Definition element.
                    if (addMissing && context.GetPropertyFromDisplayName(id) == null)
                    {
                        string dataTypeName = reader.GetAttribute("datatype");
                        Model.DataTypes dataType;
                        if (dataTypeName != null)
                        {
                            dataType = Model.GetDataTypeByName(dataTypeName);
                        }
                        else
                        {
                            dataType = Model.DataTypes.String;
                        }
                        Context.Property property = context.AddProperty(id, dataType);
                        // A mapping is made only when the file named a type. The switch swaps in a
                        // label for known types; for any other type, the attribute text itself is
                        // stored.
                        if (dataTypeName != null)
                        {
                            Context.Mapping mapping = property.EnsureMapping();
                            switch (dataType)
                            {
                                case Model.DataTypes.String:
                                    dataTypeName = "文字列";
                                    break;
                                case Model.DataTypes.Integer:
                                case Model.DataTypes.Double:
                                case Model.DataTypes.Decimal:
                                    dataTypeName = "NUMBER";
                                    break;

                                case Model.DataTypes.DateTime:
                                    dataTypeName = "DATETIME";
                                    break;

                                case Model.DataTypes.FileLink:
                                    dataTypeName = "ファイル";
                                    break;

                                default:
                                    break;
                            }
                            mapping.DataTypeString = dataTypeName;
                        }
                        // Each key="true" property is passed to SetPrimaryKey as a one-property
                        // key. This is skipped for a context with no connection.
                        if (reader.GetAttribute("key") == "true" && connection != null)
                        {
                            connection.SetPrimaryKey(context.CreatePropertyKey(new Context.Property[]
                            {
                                property
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears and reloads only the contexts that appear in the file. A context with no Context
        /// element keeps its current rows. Returns false after reporting any exception raised while
        /// reading.
        /// </summary>
        public override bool Read(Context.ConnectionClass connection)
        {
            ResetErrorCounter();
            using (FileStream fileStream = new FileStream(connection.DataBaseSource.Location, FileMode.Open, FileAccess.Read))
            {
                XmlReader xmlReader = XmlReader.Create(fileStream);
                try
                {
                    ResetErrorCounter();
                    while (ReadNextElement(xmlReader, "Project"))
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            string attribute = xmlReader.GetAttribute("name");
                            Context context = connection.Project.GetContext(attribute);
                            if (context != null)
                            {
                                context.ClearAllData();
                                int count;
                                // A missing or non-numeric datacount leaves count at 0, so the
                                // context stays cleared and its records are not read.
                                int.TryParse(xmlReader.GetAttribute("datacount"), out count);
                                if (count > 0)
                                {
                                    SetRecordCounter(count);
                                    int read = ReadRecords(xmlReader, context, count, false);
                                    NotifyResults(context, read, 0, 0, 0);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyFail("CTN-31X", "XMLからデータの読み込みに失敗しました。", connection.Context, ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the connection-based Read, this reports failures without returning a result to
        /// the caller.
        /// </summary>
        internal void Read(string filename, Project project)
        {
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                XmlReader xmlReader = XmlReader.Create(fileStream);
                try
                {
                    ReadProject(xmlReader, project);
                }
                catch (Exception ex)
                {
                    NotifyFail("CTN-32X", "XMLからデータの読み込みに失敗しました。", null, ex);
                }
            }
        }

        /// <summary>
        /// Names found in the file that the project lacks become new contexts. Every listed context
        /// is cleared before its records are read.
        /// </summary>
        private bool ReadProject(XmlReader reader, Project project)
        {
            ResetErrorCounter();
            while (ReadNextElement(reader, "Project"))
            {
                if (IsElementNamed(reader, "Context"))
                {
                    string name = reader.GetAttribute("name");
                    Context context = project.GetContext(name);
                    if (context == null)
                    {
                        context = project.AddContext(name);
                    }
                    context.ClearAllData();
                    int count;
                    int.TryParse(reader.GetAttribute("datacount"), out count);
                    if (count > 0)
                    {
                        SetRecordCounter(count);
                        int read = ReadRecords(reader, context, count, false);
                        NotifyResults(context, read, 0, 0, 0);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns how many records StoreRecord accepted. The progress reporter is created only
        /// when silent is false.
        /// </summary>
        protected int ReadRecords(XmlReader reader, Context context, int count, bool silent)
        {
            NotificationService service = manager.GetService<NotificationService>();
            ProgressTracker progress = silent ? null : service.CreateReporter();
            if (progress != null)
            {
                progress.StartProgress(count);
            }
            // The list is grown once to the declared count; for example, datacount 500 against
            // capacity 100 sets capacity to 500 before any record is added.
            if (context.ViewRecordList.Capacity < count)
            {
                context.ViewRecordList.Capacity = count;
            }
            // Maps display names, as written by WriteData, to properties. When two properties
            // share a display name, the first in PropertyList wins.
            Dictionary<string, Context.Property> dictionary = new Dictionary<string, Context.Property>();
            foreach (Context.Property property in context.PropertyList)
            {
                if (!dictionary.ContainsKey(property.DisplayName))
                {
                    dictionary.Add(property.DisplayName, property);
                }
            }
            // A single value dictionary is reused for every record; ReadRecord clears it at the
            // start of each record.
            Dictionary<Context.Property, object> dictionary2 = new Dictionary<Context.Property, object>();
            bool flag = false;
            int num = 0;
            while (ReadNextElement(reader, "Context"))
            {
                if (IsElementNamed(reader, "Data") || IsElementNamed(reader, "D"))
                {
                    if (ReadRecord(reader, context, dictionary2, dictionary))
                    {
                        num++;
                    }
                    // Progress advances once per record element, whether or not the record was
                    // stored.
                    if (progress != null)
                    {
                        progress.AdvanceProgress();
                    }
                }
                else if (IsElementNamed(reader, "Definition"))
                {
                    string attribute = reader.GetAttribute("incrementno");
                    if (!string.IsNullOrEmpty(attribute))
                    {
                        SetIncrementNumber(context.EntityClass, attribute);
                    }
                    ReadDefinitions(reader, context, false);
                    // A Definition element alone marks the context as changed, even when no
                    // records follow.
                    flag = true;
                }
            }
            if (progress != null)
            {
                progress.EndProgress();
            }
            // The increment is recalculated and the index invalidated only when at least one
            // record was stored.
            if (num > 0)
            {
                flag = true;
                context.EntityClass.RecalculateIncrement();
                context.EntityClass.InvalidateIndex();
            }
            if (flag)
            {
                context.Touch();
                context.SetTargetRecords();
            }
            return num;
        }

        /// <summary>
        /// Reads one Data or D element, in long form (Property id/value) or short form (P K/V). It
        /// gathers typed values into the values dictionary and passes them with the key and
        /// timestamp to StoreRecord.
        /// </summary>
        private bool ReadRecord(XmlReader reader, Context context, Dictionary<Context.Property, object> values, Dictionary<string, Context.Property> propertyMap)
        {
            Context.ConnectionClass connectionClass = context.Connection;
            string attribute = reader.GetAttribute("updated");
            DateTime dateTime;
            if (string.IsNullOrEmpty(attribute))
            {
                // A missing timestamp, like an unparsable one (TryParse also yields MinValue),
                // tells StoreRecord to skip ApplyTimeStamp.
                dateTime = DateTime.MinValue;
            }
            else
            {
                DateTime.TryParse(attribute, out dateTime);
            }
            // With a single-property primary key, the key comes from that property's value in the
            // record. Otherwise the rowid attribute is used as a string, and it stays null when
            // that attribute is absent.
            Context.Property keyProperty = (connectionClass != null && connectionClass.PrimaryKey != null) ? connectionClass.PrimaryKey.SingleProperty : null;
            object obj;
            if (keyProperty == null)
            {
                obj = reader.GetAttribute("rowid");
            }
            else
            {
                obj = null;
            }
            values.Clear();
            string text = null;
            while (ReadNextElementOrEnd(reader, "Data", "D"))
            {
                string attribute2;
                string attribute3;
                if (IsElementNamed(reader, "Property"))
                {
                    attribute2 = reader.GetAttribute("id");
                    attribute3 = reader.GetAttribute("value");
                }
                else
                {
                    if (!IsElementNamed(reader, "P"))
                    {
                        continue;
                    }
                    attribute2 = reader.GetAttribute("K");
                    attribute3 = reader.GetAttribute("V");
                }
                Context.Property property;
                // Ids that match no property are skipped without any message.
                if (propertyMap.TryGetValue(attribute2, out property))
                {
                    object obj2;
                    if (!Model.TryCastObject(property, attribute3, out obj2))
                    {
                        // Conversion failures pile up into one message per record. The failing
                        // property is left out of values, but the record is still stored.
                        if (text == null)
                        {
                            text = "";
                        }
                        text = string.Concat(new string[]
                        {
                            text,
                            "「",
                            property.Id,
                            "」に値を読み込めません。\n\"",
                            attribute3,
                            "\"を",
                            Model.GetDataTypeDisplayName(property.DataType),
                            "型に変換できません。"
                        });
                    }
                    else
                    {
                        if (property == keyProperty)
                        {
                            obj = obj2;
                        }
                        values[property] = obj2;
                    }
                }
            }
            if (text != null)
            {
                // The message quotes the key found so far. If the key property itself failed to
                // convert, or comes after this point, that may still be null.
                NotifyError(LocalizedMessage.CreateWithCode("CTD-36W", "コンテキスト({place})の主キー(" + Model.CastString(obj) + ")を正しく読み込めませんでした。\n" + text, Array.Empty<object>()), context);
            }
            return StoreRecord(context, values, dateTime, obj);
        }

        /// <summary>
        /// Decides whether a read record becomes a new row, updates an existing row, or is dropped.
        /// Returns false when it is dropped.
        /// </summary>
        protected virtual bool StoreRecord(Context context, Dictionary<Context.Property, object> values, DateTime updated, object key)
        {
            Context.ConnectionClass connectionClass = context.Connection;
            // パネル(接続のないコンテキスト)は ReadRecord と同じく主キーなしとして扱う
            Context.Property keyProperty = (connectionClass != null && connectionClass.PrimaryKey != null) ? connectionClass.PrimaryKey.SingleProperty : null;
            ContextData contextData;
            if (keyProperty == null)
            {
                // rowid のない行(ファイルからの取込み)は既存の行に当てず、新しい行とする
                contextData = key == null ? null : context[key];
            }
            else
            {
                contextData = connectionClass.GetRecordByPrimary(key);
                // A key that matches a removed record is dropped, so a row deleted locally is not
                // brought back by the file.
                if (contextData == null && connectionClass.FindRemovedByPrimary(key) != null)
                {
                    return false;
                }
            }
            // True means no existing row matched, so a new row is created below.
            bool flag = contextData == null;
            if (flag)
            {
                contextData = context.CreateData(true);
            }
            else if (contextData.IsModified)
            {
                contextData.ReadTick = connectionClass.ReadTick;
                return false;
            }
            foreach (KeyValuePair<Context.Property, object> keyValuePair in values)
            {
                // Properties missing from the record are not written, so an existing row keeps its
                // earlier values for them.
                contextData.SetPropertyValueSafe(keyValuePair.Key, keyValuePair.Value, false);
            }
            if (key != null)
            {
                contextData.SetKeyValue(key);
            }
            // Without a connection there is no ReadTick, timestamp or primary-key bookkeeping. The
            // row is only added or saved.
            if (connectionClass == null)
            {
                if (flag)
                    context.AddDataReading(contextData);
                else
                    context.SaveRecordElement(contextData);
                return true;
            }
            contextData.ReadTick = connectionClass.ReadTick;
            if (updated != DateTime.MinValue)
            {
                connectionClass.ApplyTimeStamp(contextData, updated);
            }
            if (flag)
            {
                // A failure while adding is reported, but the method still returns true, so the
                // caller counts the record as read.
                try
                {
                    context.AddDataReading(contextData);
                    if (connectionClass.ConditionSet)
                    {
                        contextData.DetachFromElement();
                    }
                }
                catch (Exception ex)
                {
                    NotifyFail("CTN-17X", "行を追加できませんでした。", context, ex);
                }
            }
            else
            {
                // The index is invalidated before saving and before StorePrimaries, so lookups do
                // not use entries from before the update.
                context.EntityClass.InvalidateIndex();
                context.SaveRecordElement(contextData);
                connectionClass.StorePrimaries(contextData);
                if (connectionClass.ConditionSet)
                {
                    contextData.RefreshElement();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false without calling the entity when the text is not an integer.
        /// </summary>
        protected bool SetIncrementNumber(Entity entity, string text)
        {
            bool result = false;
            int number;
            if (int.TryParse(text, out number))
            {
                result = entity.SetIncrementNumber(number);
            }
            return result;
        }

        /// <summary>
        /// Writes with default XmlWriter settings to the connection's location, covering every
        /// context in the order given by GetSortedContextList.
        /// </summary>
        public override bool Write(Context.ConnectionClass connection)
        {
            Project project = connection.Project;
            using (XmlWriter xmlWriter = XmlWriter.Create(connection.DataBaseSource.Location))
            {
                xmlWriter.WriteStartElement("Project");
                xmlWriter.WriteStartAttribute("name");
                xmlWriter.WriteString(project.Name);
                xmlWriter.WriteEndAttribute();
                foreach (Context context in project.GetSortedContextList())
                {
                    WriteContext(xmlWriter, context);
                }
                xmlWriter.WriteEndElement();
            }
            return true;
        }

        /// <summary>
        /// Writes only the given contexts, as UTF-8 without a byte-order mark and indented with
        /// tabs.
        /// </summary>
        internal void Write(string fileName, List<Context> targets, Project project)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = new System.Text.UTF8Encoding(false);
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "\t";
            using (XmlWriter xmlWriter = XmlWriter.Create(fileName, xmlWriterSettings))
            {
                xmlWriter.WriteStartElement("Project");
                xmlWriter.WriteStartAttribute("name");
                xmlWriter.WriteString(project.Name);
                xmlWriter.WriteEndAttribute();
                foreach (Context context in targets)
                {
                    WriteContext(xmlWriter, context);
                }
                xmlWriter.WriteEndElement();
            }
        }

        protected void WriteContext(XmlWriter writer, Context context)
        {
            // This runs before DataList is counted, so the datacount attribute and the rows
            // written both reflect whatever ReleaseUserFilters leaves in the list.
            context.ReleaseUserFilters();
            // An empty context writes no element at all; a later Read therefore leaves that
            // context untouched instead of clearing it.
            if (context.DataList.Count == 0)
            {
                return;
            }
            writer.WriteStartElement("Context");
            writer.WriteStartAttribute("name");
            writer.WriteString(context.Id);
            writer.WriteEndAttribute();
            writer.WriteAttributeString("datacount", context.DataList.Count.ToString());
            foreach (ContextData data in context.DataList)
            {
                WriteData(writer, context, data);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Always writes the long form (Data with Property id/value), although the reader also
        /// accepts D with P K/V. Null values are left out, and key="true" marks key properties so
        /// ReadDefinitions can restore the primary key.
        /// </summary>
        protected virtual void WriteData(XmlWriter writer, Context context, ContextData data)
        {
            writer.WriteStartElement("Data");
            foreach (Context.Property property in context.PropertyList)
            {
                object obj = data[property];
                if (obj != null)
                {
                    string value;
                    // Format is applied only to types that are not simple; every other value uses
                    // the plain string cast.
                    if (!string.IsNullOrEmpty(property.Format) && !Model.IsSimpleType(property.DataType))
                    {
                        value = Model.CastString(obj, property.Format);
                    }
                    else
                    {
                        value = Model.CastString(obj);
                    }
                    writer.WriteStartElement("Property");
                    writer.WriteAttributeString("id", property.DisplayName);
                    writer.WriteAttributeString("value", value);
                    if (property.IsKey)
                    {
                        writer.WriteAttributeString("key", "true");
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Moves to the next node inside the element called name. It returns false at end of input
        /// or at that element's end tag. It also returns false right away when the reader is on an
        /// empty element with that name, since such an element has no end tag.
        /// </summary>
        protected static bool ReadNextElement(XmlReader reader, string name)
        {
            return (!reader.IsEmptyElement || !(reader.Name == name)) && reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !(reader.Name == name));
        }

        protected static bool ReadNextElementOrEnd(XmlReader reader, string name, string alternativeName)
        {
            // An empty <Data/> or <D/> record has no end tag, so the loop ends on it at once
            // instead of reading on into the next record.
            if (reader.IsEmptyElement && (reader.Name == name || reader.Name == alternativeName))
            {
                return false;
            }
            if (!reader.Read())
            {
                return false;
            }
            // Either spelling of the record element ends the loop, since records may be written as
            // <Data> with <Property id/value> or in the short form <D> with <P K/V>.
            if (reader.NodeType == XmlNodeType.EndElement && (reader.Name == name || reader.Name == alternativeName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches only an end tag. IsElementNamed below matches only a start tag or an empty
        /// element.
        /// </summary>
        protected static bool IsEndElementNamed(XmlReader reader, string name)
        {
            return reader.NodeType == XmlNodeType.EndElement && reader.Name == name;
        }

        protected static bool IsElementNamed(XmlReader reader, string name)
        {
            return reader.NodeType == XmlNodeType.Element && reader.Name == name;
        }

        /// <summary>
        /// These members identify the format to the DataPersistence base. RequireMainThread is
        /// false, so reading and writing are not limited to the main thread.
        /// </summary>
        public override string DisplayName => "XML";
        public override string Name => "XML";
        public override string Extension => "xml";
        internal override Context.ConnectionClass.InputType InputKind => Context.ConnectionClass.InputType.XML;
        public override bool RequireMainThread => false;
    }
}
