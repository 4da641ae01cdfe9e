/*
 * Holds one row of a context and routes every read and write either to the backing EntityData, for
 * properties that have an entity attribute, or to a private dictionary for properties without one.
 * Change tracking is split between the owner context's Connection, which keeps the row-level
 * inserted and updated flags, and per-property state kept here: sequence stamps of flagged
 * properties and the first value seen before a change. Relation methods resolve correspondences
 * through ExpressionEvaluator instances bound to the home and away rows, assign the results, and
 * then cascade through the context's ApplyRelationsForProperty and RefreshPropertyState. Extended
 * contexts keep one detail row per axis position in a list indexed by the axis row's ViewIndex.
 * UpdateVersion publishes a row to its context only when the entity version has moved since the
 * last publish.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using System.Timers;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;


namespace TalroRix.Contexer
{
    // A context's data structure.
    public class ContextData : IComparable
    {
        // Declaration.
        private readonly Context context; // Owner class.
        /// <summary>
        /// Backing record; attribute-backed properties, the key, the version and the timestamp are
        /// all read from and written to it.
        /// </summary>
        private readonly EntityData entityData; // Hold element.
        /// <summary>
        /// Null means no per-property tracking, an empty dictionary means the whole row counts as
        /// updated, and entries map each flagged property to the sequence id at the time it was
        /// flagged; HasChangedValue and ClearFlagsBefore rely on this three-way meaning.
        /// </summary>
        private Dictionary<Context.Property, uint> updatedProperties; // Updated properties. Enable null.
        private string errorDetail; // Error detail recognized at creating automation table.
        /// <summary>
        /// Created on first assignment to a property without an attribute; the getter returns null
        /// for properties that have no entry.
        /// </summary>
        private Dictionary<Context.Property, object> extraPropertyData; // Storage for extra properties which has no corresponding attribute.
        /// <summary>
        /// Indexed by the ViewIndex of the axis row; stays null for rows that are not extended,
        /// which makes SetAxisRecord and GetAxisRecord return without doing anything.
        /// </summary>
        private List<ContextData> extendedDatum; // Extended table's row. Enable null.
        /// <summary>
        /// Keeps only the first value recorded for each property, so later changes are still
        /// compared against the value that was read in.
        /// </summary>
        private Dictionary<Context.Property, object> originalValues; // Values before modification. Enable null.
        /// <summary>
        /// -1 means the row has no view position, as IsViewed checks.
        /// </summary>
        private int viewIndex = -1; // View location.

        // Construct new instance if needed.
        internal ContextData(Context _context, EntityData _entityData)
        {
            // Both references are fixed for the life of the row; nothing here replaces them later.
            this.context = _context;
            this.entityData = _entityData;
        }

        // Display object as string.
        public override string ToString()
        {
            // If corresponding Entity has any key field, retrieve its value.
            Entity.Attribute k = this.entityData.EntityClass.PrimaryKey;
            // For a key attribute with Id "Code" and value 42 this gives "Code=42(ContextData)",
            // using the runtime type name; without a primary key the default object text is used.
            if (k != null) return string.Format("{0}={1}({2})", k.Id, this[k], this.GetType().Name);
            return base.ToString();
        }

        // Return owner class.
        public Context Context { get { return this.context; } }

        // Return owner class. DEPRECATED! Use "Context."
        [Obsolete]
        public Context ContextClass { get { return this.context; } }

        // Return value class which hold actual value.
        public EntityData Element { get { return this.entityData; } }

        // Whether model has been modified.
        public bool IsModified
        {
            get
            {
                // Rows of contexts that are not of the Connect type never report a modification,
                // because only that type has Connection flags to query.
                if (this.context.ContextType != Context.UseType.Connect) return false;
                return this.context.Connection.GetDataFlag(this) != Context.ContextDataFlags.None;
            }
        }

        // Whether model has been updated.
        public bool IsUpdated
        {
            get
            {
                if (this.context.ContextType != Context.UseType.Connect) return false;
                return this.context.Connection.IsFlaggedUpdated(this);
            }
        }

        // Whether model has been inserted.
        public bool IsInserted
        {
            get
            {
                if (this.context.ContextType != Context.UseType.Connect) return false;
                return this.context.Connection.IsFlaggedInserted(this);
            }
        }

        // Whether model has been deleted.
        public bool IsDeleted
        {
            // Unlike the three properties above, this reads the element's IsFixed flag and does
            // not ask the Connection.
            get { return this.entityData.IsFixed; }
        }

        // Error detail in automatic table constructing.
        public string ErrorDetail
        {
            get { return this.errorDetail; }
            set
            {
                // A non-empty detail sets HasErrors on the element, but clearing the detail does
                // not reset HasErrors.
                if (!string.IsNullOrEmpty(value)) this.entityData.HasErrors = true;
                this.errorDetail = value;
            }
        }

        // Set track flag by name.
        internal void NotifyPropertyChanged(Context.Property property)
        {
            // A null property marks the whole row on the element.
            if (property == null)
            {
                this.entityData.MarkUpdated(this, null, false);
                return;
            }

            // Properties without an attribute live only in the extra dictionary, so the element
            // has nothing to mark for them.
            if (property.Attribute != null)
            {
                this.entityData.MarkUpdated(this, property.Attribute, false);
            }
        }

        // Set / cancel update flag to owner's Connection class.
        public void SetUpdateFlag(bool flag)
        {
            // With no Connection, neither flag branch runs, but the error detail below is still
            // cleared.
            Context.ConnectionClass connection = this.context.Connection;
            if (connection != null)
            {
                if (flag)
                {
                    // The cast-free null picks the Property overload, which marks the whole row
                    // and resets the per-property map to empty.
                    this.SetUpdateFlag(null);
                }
                else
                {
                    connection.CancelFlag(this);
                }
            }
            this.errorDetail = null;
        }

        // Set update and track flag to owner's Connection class in case model is wrote in BizLogic.
        public void SetUpdateFlag(Context.Property property)
        {
            Context.ConnectionClass connection = this.context.Connection;
            // Without write permission nothing is flagged and the context is not touched.
            if (connection == null || !connection.IsWritePermitted()) return;

            connection.FlagUpdated(this);

            if (property == null)
            {
                // An empty map means the whole row is updated, so any earlier per-property entries
                // are dropped.
                if (this.updatedProperties == null) this.updatedProperties = new Dictionary<Context.Property, uint>();
                this.updatedProperties.Clear();
            }
            else
            {
                // The first flagged property starts a new map stamped with the next sequence id.
                if (this.updatedProperties == null)
                {
                    this.updatedProperties = new Dictionary<Context.Property, uint>();
                    this.updatedProperties.Add(property, Startup.NextSequenceId);
                }
                else if (0 < this.updatedProperties.Count)
                {
                    // When the map is already empty the row is flagged as a whole, so no single
                    // property is added and the whole-row state is kept.
                    this.updatedProperties[property] = Startup.NextSequenceId;
                }
            }
            // Touch runs on every flagged update, whether for a single property or for the whole
            // row.
            this.context.Touch();
        }

        // Set insert flag to owner's Connection class.
        public void SetInsertFlag(bool flag)
        {
            // Insert flags only exist on Connect contexts; other contexts ignore both setting and
            // cancelling.
            if (this.context.ContextType != Context.UseType.Connect) return;
            if (flag)
            {
                // Setting checks write permission, while cancelling below does not.
                if (!this.context.Connection.IsWritePermitted()) return;
                this.context.Connection.FlagInserted(this);
            }
            else
            {
                this.context.Connection.CancelFlag(this);
            }
        }

        // Clear modification flag.
        public void ClearModifyFlag()
        {
            // Connect contexts clear the flag on the Connection only; the per-property map and
            // original values kept on this row are left as they are.
            if (this.context.ContextType == Context.UseType.Connect)
            {
                this.context.Connection.CancelFlag(this);
            }
            else
            {
                this.ClearAllFlags();
            }
        }

        // Clear modification flag, except Connection.
        internal void ClearAllFlags()
        {
            // Setting the map to null turns off per-property tracking; the original-values
            // dictionary is emptied but kept for reuse.
            this.errorDetail = null;
            this.updatedProperties = null;
            if (this.originalValues != null) this.originalValues.Clear();
        }

        // Clear modification flag for Property which made the target in this tick or before.
        internal void ClearFlagsBefore(uint tick)
        {
            this.errorDetail = null;
            if (this.updatedProperties == null) return;

            // Only properties listed by the context are checked, so map entries for other
            // properties stay. Example: with A stamped 5 and B stamped 9, tick 7 removes A and its
            // original value and keeps B; tick 0 removes both.
            foreach (Context.Property p in this.context.PropertyList)
            {
                uint t;
                if (!this.updatedProperties.TryGetValue(p, out t)) continue;
                if (t < tick || tick == 0 /* ALL*/ )
                {
                    this.updatedProperties.Remove(p);
                    if (this.originalValues != null) this.originalValues.Remove(p);
                }
            }
            // Going back to null rather than leaving an empty map matters, since an empty map
            // would read as a whole-row update.
            if (this.updatedProperties.Count == 0) this.updatedProperties = null;
        }

        // Initialize modification status for loading
        internal void RefreshElement()
        {
            // Passes true as the third argument of MarkUpdated, unlike NotifyPropertyChanged,
            // which passes false.
            this.entityData.MarkUpdated(this, null, true);
        }

        // Initialize modification status for isInserted 
        internal void DetachFromElement()
        {
            this.entityData.MarkInserted(this);
        }

        // View position of this row. This value is at 0 based.
        internal int ViewIndex { get { return this.viewIndex; } set { this.viewIndex = value; } }

        // Tick of last read.
        private uint refreshTick;
        /// <summary>
        /// Zero means the row has not been read in; PropagateToRelatedRecords and
        /// RememberOriginalValue skip such rows.
        /// </summary>
        public uint ReadTick { get { return this.refreshTick; } set { this.refreshTick = value; } }

        /// <summary>
        /// Reads and writes go straight to the element's LastModified.
        /// </summary>
        public DateTime UpdateTimeStamp { get { return this.entityData.LastModified; } set {this.entityData.LastModified = value;} }
        
        /// <summary>
        /// Holds the entity version last published by UpdateVersion.
        /// </summary>
        private uint updatedRelatingTick;

        // Extended table aggregate what is derived from this model as a group.
        internal List<ContextData> AxisRecords { get { return this.extendedDatum; } }

        // Whether this row has a view position.
        public bool IsViewed { get { return this.viewIndex != -1; } }

        // Row key overriding the element's key value.
        internal int RowKey { get { return this.rowKey; } set { this.rowKey = value; } }
        /// <summary>
        /// -1 means no override; any other value replaces the element's key in the key indexer and
        /// in GetKeyValue, while SetKeyValue still writes to the element.
        /// </summary>
        private int rowKey = -1;

        // Holding all property values.
        public object this[string propertyName]
        {
            get
            {
                // An empty or unknown name reads as DBNull rather than throwing, and setting by
                // such a name is silently ignored.
                if (string.IsNullOrEmpty(propertyName)) return DBNull.Value;
                Context.Property property = this.context.GetProperty(propertyName);
                if (property == null) return DBNull.Value;
                return this[property];
            }
            set
            {
                if (string.IsNullOrEmpty(propertyName)) return;
                Context.Property property = this.context.GetProperty(propertyName);
                if (property == null) return;
                // Writes go through SetPropertyValue with error reporting on, so conversion
                // failures are logged.
                this.SetPropertyValue(property, value, true);
            }
        }

        // Holding all property values.
        public object this[Context.Property property]
        {
            get
            {
                if (property == null) return DBNull.Value;
                // Key properties are answered before the scope check, from the row-key override
                // when one is set.
                if (property.IsKey)
                {
                    if (this.rowKey != -1) return this.rowKey;
                    return this.entityData.GetKeyValue();
                }

                // A property outside this context's scope throws instead of returning a value.
                if (!this.context.IsPropertyInScope(property))
                {
                    throw new Exception("コンテキスト「" + this.context.Id + "」が持つ項目ではありません。" + property.Id);
                }

                Entity.Attribute a = property.Attribute;
                if (a != null) return this.entityData[a];
                object o;
                // A missing extra value reads as null, whereas the string indexer returns DBNull
                // for an unknown name.
                if (this.extraPropertyData == null || !this.extraPropertyData.TryGetValue(property, out o)) return null;
                return o;
            }
            set
            {
                if (property == null) return;
                this.SetPropertyValue(property, value, true);
            }
        }

        // Holding all property values.
        public object this[Entity.Attribute attribute]
        {
            // Accesses the element directly, with no scope check, casting or change tracking.
            get { return this.entityData[attribute]; }
            set { this.entityData[attribute] = value; }
        }

        // Get extended table's value.
        public object this[Context.Property property, int axisPosition]
        {
            get
            {
                if (property == null) return null;
                // A property of this context is read from this row; one of the extended content
                // context is read from the detail row at the axis position; any other property
                // gives null.
                if (property.Context == this.context) return this[property];

                // In case of valid extended table
                if (this.context.IsExtended && property.Context == this.context.ExtendInfo.ContentContext)
                {
                    ContextData od = this.GetAxisRecord(axisPosition, false);
                    if (od != null) return od[property];
                    // DBNull here means no detail row exists at that axis position, which is
                    // different from the null returned for an unrelated property.
                    return DBNull.Value;
                }

                return null;
            }
            set
            {
                if (property == null) return;
                // Writes to properties of any other context, neither this one nor the extended
                // content, are silently dropped.
                if (property.Context == this.context)
                {
                    this.SetPropertyValue(property, value, true);
                }

                // In case of valid extended table
                else if (this.context.IsExtended && property.Context == this.context.ExtendInfo.ContentContext)
                {
                    object v = value;
                    // Combo box text is turned into its stored value through the enumeration, and
                    // all other values are cast to the property's type, before the comparison
                    // below.
                    if (property.IsComboBox && v is string)
                    {
                        v = property.Enumeration.FindValue((string)v);
                    }
                    else
                    {
                        v = Model.CastObject(property, v);
                    }
                    // Passing true lets FindRecordByIndex build the detail row when it is missing.
                    ContextData od = this.GetAxisRecord(axisPosition, true);
                    // Only an actual change is written, so the detail row's version is published
                    // only when its value differs.
                    if (od != null && !Model.EqualsValue(od[property], v, property.DataType))
                    {
                        od.SetPropertyValue(property, v, true);
                        od.UpdateVersion();
                    }
                }
            }
        }

        // Prepare the extended row list with the given capacity.
        internal void InitializeAxis(int count)
        {
            // Reusing the list keeps the same instance while dropping every detail row; a null
            // list would leave the row unextended.
            if (this.extendedDatum == null)
            {
                this.extendedDatum = new List<ContextData>(count);
            }
            else
            {
                this.extendedDatum.Clear();
                this.extendedDatum.Capacity = count;
            }
        }

        // Detail axis numberで指定された拡張列モデルを追加する
        internal void SetAxisRecord(ContextData detailAxis, ContextData detail)
        {
            if (this.extendedDatum == null) return;
            // The detail row goes into the slot of the axis row's view position; an axis row with
            // no view position (-1) is not stored.
            int a = detailAxis.ViewIndex;
            if (a < 0) return;
            // Pads with nulls up to the target slot. Example: with 2 entries and a ViewIndex of 4,
            // three nulls are added, for slots 2, 3 and 4, and slot 4 is then set.
            while (this.extendedDatum.Count <= a)
            {
                this.extendedDatum.Add(null);
            }
            this.extendedDatum[a] = detail;
        }

        // Retrieve related extending model.
        internal ContextData GetAxisRecord(int axisNo, bool forceBuild)
        {
            if (this.extendedDatum == null) return null;
            ContextData d;
            // An out-of-range position and an empty slot are handled the same way, by looking the
            // row up below.
            if (axisNo < 0 || this.extendedDatum.Count <= axisNo)
            {
                d = null;
            }
            else
            {
                d = this.extendedDatum[axisNo];
            }
            if (d == null)
            {
                // The row returned by the lookup is not stored back into the list.
                d = this.context.ExtendInfo.FindRecordByIndex(this, axisNo, forceBuild);
            }
            return d;
        }

        // 大小比較を行うメソッド。値の大小ではなく、EntityDataのIdを使用して比較を行う。
        public int CompareTo(object obj)
        {
            ContextData v = obj as ContextData;
            // The argument is cast with as, so the comparison is made on entity data Ids only when
            // a ContextData is passed.
            return this.entityData.Id.CompareTo(v.Element.Id);
        }

        // Check whether value is registered.
        internal bool HasValue(Context.Property property)
        {
            // Attribute-backed properties ask the element; others count as having a value only if
            // the extra dictionary holds an entry, even when that entry is DBNull.
            if (property.Attribute != null)
            {
                return this.entityData.HasValueFor(property.Attribute);
            }
            return this.extraPropertyData != null && this.extraPropertyData.ContainsKey(property);
        }

        // Clear all property values.
        public void ClearData()
        {
            // The axis list is emptied but not set to null, so the row stays extended.
            if (this.extraPropertyData != null)
            {
                this.extraPropertyData.Clear();
            }
            this.entityData.ClearData();

            if (this.extendedDatum != null)
            {
                this.extendedDatum.Clear();
            }
        }

        // Assign all property default values.
        public void InitializeValues()
        {
            this.context.FillRecordValues(this);
        }

        // Copy data from source except Key.
        public void Copy(ContextData source)
        {
            // Not exclusive and not keeping modified values, so every non-key attribute is taken
            // from the source, including ones the source has no value for.
            this.CopyExclusive(source.entityData, false, false, false);
            this.CopyExtraData(source);
        }

        // Copy data from source keeping designated values.
        // Note: If Connection is affected, keeping update status from source.
        public void CopyKeep(ContextData source, bool keepModified)
        {
            // Exclusive copy: only attributes the source actually holds are taken, and with
            // keepModified, properties changed locally keep their local values.
            this.CopyExclusive(source.entityData, false, true, keepModified);
            this.CopyExtraData(source);
            if (this.context.Connection != null)
            {
                // The timestamp and read tick follow the source only when a Connection exists.
                this.context.Connection.SetTimeStamp(this, source.UpdateTimeStamp);
                this.refreshTick = source.ReadTick;
            }
        }

        // Copy nullable non-key values from source.
        internal void CopyFlaggedValues(ContextData source)
        {
            foreach (Context.Property p in this.context.PropertyList)
            {
                if (p.IsNullable && !p.IsKey)
                {
                    // Goes through SetPropertyValue with error reporting, so a value that fails to
                    // cast is logged and stored as DBNull.
                    this.SetPropertyValue(p, source[p], true);
                }
            }
        }

        // Copy extra data.
        private void CopyExtraData(ContextData source)
        {
            // A source without extra data leaves this row's extra data as it is; otherwise this
            // row's dictionary is replaced by a new one holding the source entries.
            if (source.extraPropertyData != null)
            {
                this.extraPropertyData = new Dictionary<Context.Property, object>();
                foreach (KeyValuePair<Context.Property, object> data in source.extraPropertyData)
                {
                    this.extraPropertyData.Add(data.Key, data.Value);
                }
            }
        }

        // Copy all data to destination.
        private void CopyExclusive(EntityData source, bool includingPrimaryKey, bool exclusive, bool keepModified)
        {
            // The hit array marks which source attributes the property loop has already handled,
            // so the loop after it only copies attributes no property maps to.
            List<Entity.Attribute> csal = source.EntityClass.AttributeList;
            bool[] hit = new bool[csal.Count];

            // sorter is the lowest source index not yet hit, so each search starts there.
            int sorter = 0;
            foreach (Context.Property p in this.context.PropertyList)
            {
                Entity.Attribute a = p.Attribute;
                if (a != null)
                {
                    // Ignore modified row.
                    if (!keepModified || !this.HasChangedValue(p))
                    {
                        // Ignore primary key.
                        if ((includingPrimaryKey || !p.IsKey))
                        {
                            // If exclusive is True and no data delivered to destination
                            if (!exclusive || source.HasValueFor(a))
                            {
                                this.entityData.CopyAttribute(source, a);
                            }
                        }
                    }

                    // Let Source index hit flag.
                    for (int index2 = sorter; index2 < csal.Count; index2++)
                    {
                        // Example: for source attributes [a0, a1, a2] met in the order a1, a0: a1
                        // is marked at 1 and sorter stays 0; a0 is marked at 0, and sorter then
                        // moves past 1 and stops at 2, the first slot not hit.
                        if (csal[index2] == a)
                        {
                            hit[index2] = true;
                            if (index2 != sorter) break;
                            sorter = sorter + 1;
                            for (; sorter < csal.Count; sorter++)
                            {
                                if (!hit[sorter]) break; // found first un hit element
                            }
                            break;
                        }
                    }
                }
            }

            // Forwarding Source surplus to Destination.
            for (int i = sorter; i < csal.Count; i++)
            {
                // Unmapped source attributes are still copied unless they are the primary key or
                // carry a relation.
                if (!hit[i])
                {
                    Entity.Attribute a = csal[i];
                    if (!a.IsPrimaryKey && !a.HasRelation)
                    {
                        // Skip values the source lacks when exclusive.
                        if (exclusive && !source.HasValueFor(a)) continue;

                        this.entityData.CopyAttribute(source, a);
                    }
                }
            }

            // Cached related data is cleared and the version is raised after the copy, so the next
            // UpdateVersion publishes the row again.
            this.entityData.ClearRelatedCache();
            this.entityData.IncrementVersion();
        }

        // Update property of context.
        internal void RefreshPropertyState(Context.Property property)
        {
            // Marks the element first and then propagates to the related parent;
            // TrySetPropertyValue calls the same two steps.
            this.NotifyPropertyChanged(property);
            this.UpdateDependency(property);
        }

        // Update dependency of attribute of EntityData.
        private void UpdateDependency(Context.Property targetProperty)
        {
            if (targetProperty == null) return;
            Entity.Attribute a = targetProperty.Attribute;
            if (a == null) return;
            EntityData parent;
            // The parent is marked only for an editable property of a sortable context whose
            // attribute has a relation with a parent found on the element; the mark goes on the
            // parent's link attribute.
            if (targetProperty.AllowEdit && targetProperty.Context.IsSortable && a.HasRelation && this.entityData.TryGetRelated(a.Relation, out parent) && parent != null)
            {
                parent.MarkUpdated(this, a.LinkAttribute, false);
            }
        }

        // Assign value of Property.
        public void SetPropertyValue(Context.Property property, object value)
        {
            this.SetPropertyValue(property, value, true);
        }

        // Assign value of Property.
        internal AssignResult SetPropertyValue(Context.Property property, object value, bool showError)
        {
            // Keys skip the scope check and casting here and go straight to the element's key
            // setter with relation updates on.
            if (property.IsKey)
            {
                return this.SetKeyValue(value, true);
            }

            if (!this.context.IsPropertyInScope(property))
            {
                throw new Exception("コンテキスト「" + this.context.Id + "」が持つ項目ではありません。" + property.Id);
            }

            AssignResult r = AssignResult.Assigned;
            object v;
            // A null value is stored as DBNull without casting.
            if (Model.IsNull(value))
            {
                v = DBNull.Value;
            }
            else if (showError)
            {
                // With error reporting on, a cast failure and an exception thrown by the cast are
                // both logged, and DBNull is stored with a Fail result.
                try
                {
                    if (!Model.TryCastObject(property, value, out v))
                    {
                        this.context.Project.DataHub.GetService<LoggingService>().Fail("CTD-06E", "値を入力できませんでした。\n" + Model.DescribeConversionError(value, property), property);
                        v = DBNull.Value;
                        r = AssignResult.Fail;
                    }
                }
                catch (System.Exception e)
                {
                    this.context.Project.DataHub.GetService<LoggingService>().Fail("CTD-35X", "値を入力できませんでした。", property, e);
                    v = DBNull.Value;
                    r = AssignResult.Fail;
                }
            }
            else if (!Model.TryCastObject(property, value, out v))
            {
                v = DBNull.Value;
                r = AssignResult.Fail;
            }

            if (property.Attribute != null)
            {
                // A Fail from casting is kept even though DBNull is still assigned; otherwise the
                // element's result, such as NotUnique, is returned.
                AssignResult ar = this.entityData.AssignValue(property.Attribute, v);
                if (r != AssignResult.Fail) r = ar;
            }
            else
            {
                if (this.extraPropertyData == null)
                {
                    this.extraPropertyData = new Dictionary<Context.Property, object>();
                }
                // A null cast result removes the extra entry, while DBNull is stored as a value,
                // so HasValue still reports true for it.
                if (v == null)
                {
                    this.extraPropertyData.Remove(property);
                }
                else
                {
                    this.extraPropertyData[property] = v;
                }
            }
            return r;
        }

        // Assign value of Property for Copy, Import(CSV), Filter, and operator-LET methods.
        public void SetPropertyValueSafe(Context.Property property, object value)
        {
            SetPropertyValueSafe(property, value, false);
        }

        // Assign value of Property for Copy, Import(CSV), Filter, and operator-LET methods.
        public AssignResult SetPropertyValueSafe(Context.Property property, object value, bool ignore)
        {
            // Used where values come from bulk sources; ignore suppresses logging, and it is
            // passed inverted as showError to SetPropertyValue.
            AssignResult r;
            if (property.IsKey)
            {
                // Disallow empty primary key
                if (Model.IsNullOrEmpty(value) && property.Attribute.IsNotNull)
                {
                    if (!ignore)
                        this.context.Project.DataHub.GetService<LoggingService>().Error("CTD-32E", "主キーを未入力とすることはできません。" + this.viewIndex + "行目 " + property.DisplayName + "@" + property.Context.Id, property);
                    return AssignResult.Fail;
                }

                // No duplicate key is allowed.
                ContextData d = this.context[value];
                if (d != null && d != this)
                {
                    if (!ignore)
                        this.context.Project.DataHub.GetService<LoggingService>().Error("CTD-33E", "既に同じ主キーを持つ行が存在します。" + Model.CastString(value), property);
                    return AssignResult.Fail;
                }

                // Assign new key value.
                r = this.SetKeyValue(value, true);
            }
            else if (property.Attribute == null)
            {
                // No columns to guarantee uniqueness, execute assignation.
                r = this.SetPropertyValue(property, value, !ignore);
            }
            else
            {
                r = this.SetPropertyValue(property, value, !ignore);
                // check for explicitly unique.
                if (r == AssignResult.NotUnique)
                {
                    if (!ignore)
                    {
                        Entity.Index index = this.context.EntityClass.FindIndex(property.Attribute, value, entityData);
                        if (index != null)
                            this.context.Project.DataHub.GetService<LoggingService>().Error("CTD-34E", "次の項目の値が重複しています。インデックス:" + index.DisplayString + "@" + index.Entity.Id + " 値:" + Model.CastString(value), property);
                    }
                    return AssignResult.Fail;
                }
            }
            return r;
        }

        // Remember the current value in connected rows before it changes.
        internal void PropagateToRelatedRecords(Context.Property property)
        {
            // Must run before the new value is assigned, since it records the current element
            // value as the original in other connected views of the same row.
            if (property.Attribute == null) return;
            Entity.Attribute a = property.Attribute;
            object v = this.entityData[a];
            // Visits every context of this entity that is of the Connect type, finds the row with
            // the same key and records the value there only if that row has been read in.
            foreach (Context c in this.entityData.EntityClass.Contexts)
            {
                if (c.ContextType == Context.UseType.Connect)
                {
                    ContextData cd = c[this.GetKeyValue()];
                    if (cd != null && cd.ReadTick != 0)
                    {
                        cd.RememberOriginalValue(a, v);
                    }
                }
            }
        }

        // Assign value of primary key.
        public void SetKeyValue(object value)
        {
            this.SetKeyValue(value, true);
        }

        // Assign value of primary key without affect relation recursive.
        internal AssignResult SetKeyValue(object value, bool affectRelation)
        {
            // The flag is passed to the element; the public overload always passes true, and the
            // row-key override is not changed.
            return this.entityData.SetKeyValue(value, affectRelation);
        }

        // Get value of primary key.
        public object GetKeyValue()
        {
            // Reports the row-key override when set, matching the key indexer.
            if (this.rowKey != -1) return this.rowKey;
            return this.entityData.GetKeyValue();
        }

        // Evaluate emphasis and filter conditions for this row.
        internal void ApplyEmphasisConditions()
        {
            // One evaluator bound to this row is shared by the emphasis, button-emphasis and
            // filter conditions, which are resolved in that order.
            ExpressionEvaluator env = ExpressionEvaluator.Create(this.context, this, null);
            foreach (EmphasizePropertyCondition e in this.context.EmphasizeConditions)
            {
                e.Condition.ResolveConstraints(env);
            }
            foreach (ButtonEmphasizeConstraint e in this.context.ButtonEmphasizeConstraints)
            {
                e.Condition.ResolveConstraints(env);
            }
            foreach (FilterCondition condition in this.context.ConditionList)
            {
                condition.ResolveConstraints(env);
            }
        }

        // Copy auto values from original to this one.
        internal void CopyRelationValues(ContextData original, Context.Relation relation, TaskWorld world)
        {
            // Each correspondence is resolved with the away row's evaluator when it has no away
            // property, and with this row's evaluator otherwise.
            ExpressionEvaluator me = ExpressionEvaluator.Create(relation.HomeContext, this, world);
            ExpressionEvaluator away = ExpressionEvaluator.Create(relation.AwayContext, original, world);
            foreach (Context.Relation.Correspondence c1 in relation.KeyCorrespondences)
            {
                // Correspondences with no home property have nowhere to write and are skipped.
                if (c1.Home != null)
                {
                    ExpressionEvaluator env = (c1.Away == null ? away : me);
                    object ret;
                    if (c1.TryResolveValue(original, env, true, out ret))
                    {
                        if (c1.Home.IsKey)
                        {
                            // A key is only set when no row in this context already has
                            // that key.
                            if (this.context[ret] == null) this.SetKeyValue(ret);
                        }
                        else
                        {
                            // Non-key values are assigned with error reporting, but no flags or
                            // dependencies are refreshed here.
                            this.SetPropertyValue(c1.Home, ret, true);
                        }
                    }
                }
            }
        }

        // Recalculate values assigned by the relation.
        internal void RecalculateRelatedValues(Context.Relation relation, TaskWorld world)
        {
            ExpressionEvaluator me = ExpressionEvaluator.Create(relation.HomeContext, this, world);

            foreach (Context.Relation.Correspondence c in relation.ValueCorrespondences)
            {
                Context.Property p = c.Home;
                // Keys, home-key properties of the relation and properties of other contexts are
                // not recalculated.
                if (p == null || p.IsKey || p.Context != this.context || relation.IsHomeKey(p)) continue;
                object ret = p.Evaluate(me, false);
                // Flags and dependencies are refreshed only when the assignment actually changed
                // the value.
                if (this.SetPropertyValue(p, ret, true) == AssignResult.Assigned)
                {
                    this.RefreshPropertyState(p);
                }
            }
        }

        // Detect whether associated rows are ready for relating together.
        internal bool ApplyRelation(ContextData away, Context.Relation relation, TaskWorld world, bool fromEntity)
        {
            Dictionary<Context.Relation, IList<ContextData>> referencedData = null;
            // In structure-edit contexts the rows that depend on this one are gathered before any
            // value changes, so they can be updated from the set of changed properties at the end.
            if (this.context.IsUserStructureEdit)
            {
                referencedData = this.context.GetStructureEditTargets(this);
            }

            ExpressionEvaluator me = ExpressionEvaluator.Create(relation.HomeContext, this, world);
            ExpressionEvaluator away2 = ExpressionEvaluator.Create(relation.AwayContext, away, world);

            Dictionary<Context.Property, bool> transcribe = null;
            // Tracking correspondences push values into the away row instead of pulling them into
            // this one.
            foreach (Context.Relation.Correspondence c in relation.ValueCorrespondences)
            {
                if (c.Tracking)
                {
                    this.ApplyCorrespondence(away, c, me, world);
                    continue;
                }

                Context.Property pMe = c.Home;
                if (pMe == null) continue;
                // A copied transcription relation is applied only when it comes from the entity
                // side; other relation types always apply.
                if (relation.RelationType != Context.Relation.RelationTypes.Transcription || fromEntity || !relation.IsCopied)
                {
                    // リレーション項目の値を確定する
                    ExpressionEvaluator env = (c.Away == null ? away2 : me);
                    object ret;
                    if (c.TryResolveValue(away, env, true, out ret))
                    {
                        object oldV = this[pMe];

                        // 必要に応じて値を代入する
                        AssignResult rc = AssignResult.NotChanged;
                        // Null or empty results never touch keys; for copied relations they are
                        // first combined with the old value through ApplyAggregate.
                        if (Model.IsNullOrEmpty(ret))
                        {
                            if (!pMe.IsKey)
                            {
                                if (relation.IsCopied) ret = AggregateCalculator.ApplyAggregate(oldV, ret, pMe.Alignment, pMe.DataType, true);
                                // Assigns unless both values are null or they are equal. Example:
                                // DBNull over DBNull is skipped, while null over 5 is assigned.
                                if ((!Model.IsNull(ret) || !Model.IsNull(oldV)) && (Model.IsNull(ret) || !ret.Equals(oldV))) // 代入時点の再チェック
                                {
                                    this.PropagateToRelatedRecords(pMe);
                                    rc = this.SetPropertyValue(pMe, ret, true);
                                }
                            }
                        }
                        else if (relation.IsCopied || !ret.Equals(oldV)) // 複写かどうか、および同値かどうか
                        {
                            if (pMe.IsKey)
                            {
                                // A key is taken only if no row in this context already has it, so
                                // an existing key is never moved onto this row.
                                if (this.context[ret] == null) // 新規セットの場合のみ入力する。
                                    rc = this.SetKeyValue(ret, true);
                                // else 取得値が変更されても主キーは無視する。
                            }
                            else if (relation.IsCopied)
                            {
                                this.PropagateToRelatedRecords(pMe);
                                object ret2 = AggregateCalculator.ApplyAggregate(oldV, ret, pMe.Alignment, pMe.DataType, true);
                                rc = this.SetPropertyValue(pMe, ret2, true);
                            }
                            else
                            {
                                this.PropagateToRelatedRecords(pMe);
                                rc = this.SetPropertyValue(pMe, ret, true);
                            }
                        }

                        // 変更が発生した場合には変更錨を下す
                        if (rc == AssignResult.Assigned)
                        {
                            if (transcribe == null) transcribe = new Dictionary<Context.Property, bool>();
                            this.context.ApplyRelationsForProperty(this, pMe, world);
                            this.RefreshPropertyState(pMe);
                            transcribe[pMe] = true;
                        }
                    }
                }
            }

            if (referencedData != null && transcribe != null)
            {
                this.context.ApplyStructureEditTargets(referencedData, this, transcribe);
            }

            // The name index is marked dirty only if something changed, but UpdateVersion still
            // runs every time and publishes the row if its version moved.
            if (transcribe != null) this.context.EntityClass.SetDirtyNameIndex();
            this.UpdateVersion();

            // The result tells the caller whether any property was assigned.
            return transcribe != null;
        }

        // 本 context を，トラッキング付リレーションを介してリレーションに設定された away context の関数を実行・参照する
        internal void ApplyCorrespondence(ContextData away, Context.Relation.Correspondence correspondence, ExpressionEvaluator myEnv, TaskWorld world)
        {
            Context.Property pHome = correspondence.Home;
            Context.Property pAway = correspondence.Away;
            // Nothing is written when there is no away row or away property, or when the away
            // property is a key.
            if (away == null || pAway == null || pAway.IsKey) return;

            // refer 関数
            object ret, oldV;
            Context.Relation.ValueType src = correspondence.AwayValueType;
            switch (src)
            {
                // The source of the value depends on the correspondence: a constant cast to the
                // away property's type, an expression evaluated against this row, or by default
                // this row's home property value, or null when there is none.
                case Context.Relation.ValueType.Const:
                    Model.TryCastObject(pAway, correspondence.ValueExpr, out ret);
                    break;
                case Context.Relation.ValueType.Expression:
                    ret = correspondence.ValueExprSet.ResolveValue(myEnv).Value;
                    break;
                default:
                    if (pHome != null) ret = this[pHome];
                    else ret = null;
                    break;
            }

            // データ設定
            oldV = away[pAway];
            // This is a reference comparison, so values equal in content but held in different
            // objects are still written.
            if (ret != oldV)
            {
                // The write goes through the away row's indexer, and then that row's flags and its
                // own relations are refreshed.
                away[pAway] = ret;
                away.RefreshPropertyState(pAway);
                away.Context.ApplyRelationsForProperty(away, pAway, world);
            }
        }

        // return True if satisfied
        internal bool CheckRelationValues(Context.Relation relation, ContextData source, TaskWorld world)
        {
            ExpressionEvaluator me = ExpressionEvaluator.Create(relation.HomeContext, this, world);
            ExpressionEvaluator away = ExpressionEvaluator.Create(relation.AwayContext, source, world);
            foreach (Context.Relation.Correspondence c in relation.KeyCorrespondences)
            {
                ConditionOper op = c.Operator;
                // Null and NotNull operators only test for presence and carry no value to assign.
                if (op == ConditionOper.Null || op == ConditionOper.NotNull) continue;
                ExpressionEvaluator env = (c.Away == null ? away : me);
                object ret;
                if (c.TryResolveValue(source, env, true, out ret))
                {
                    // With IgnoreNullValue, empty results are skipped instead of being written.
                    if (!relation.IgnoreNullValue || !Model.IsNullOrEmpty(ret))
                    {
                        Context.Property p = c.Home;
                        // Stops at the first assignment whose result Context.Property.IsUnchanged
                        // rejects, so the remaining correspondences are not applied.
                        if (!Context.Property.IsUnchanged(this.SetPropertyValueSafe(p, ret, false))) return false;
                        this.context.ApplyRelationsForProperty(this, p, world);
                        this.RefreshPropertyState(p);
                    }
                }
            }
            return true;
        }

        // Whether the property is flagged and its value differs from the original.
        internal bool HasChangedValue(Context.Property property)
        {
            // If no update tracking, inhibit.
            if (this.updatedProperties == null) return false;

            // If no flag, allow.
            if (this.updatedProperties.Count == 0) return true;

            // Obtain unit property flag.
            if (!this.updatedProperties.ContainsKey(property)) return false;

            // Obtain old value and compare.
            object oldV;
            // Example: A flagged, original 10, current 10 gives false; current 12 gives true. A
            // flagged property with no recorded original counts as changed. The current value is
            // read straight from the attribute.
            return (this.originalValues == null || !this.originalValues.TryGetValue(property, out oldV) || Model.Compare(this[property.Attribute], oldV, property.DataType) != 0);
        }

        // Check whether updated properties still satisfies its update status.
        internal bool HasPendingChanges()
        {
            // May be initialized.
            if (this.updatedProperties == null) return false;
            // An empty map means the whole row is updated, so it stays pending without checking
            // individual values.
            if (this.updatedProperties.Count == 0) return true;

            // 項目値に変化がなくなったフラグを削除する
            if (this.originalValues != null)
            {
                // Properties whose value went back to the recorded original lose their flag.
                foreach (var pv in this.originalValues)
                {
                    Context.Property property = pv.Key;
                    if (!this.HasChangedValue(property))
                    {
                        this.updatedProperties.Remove(property);
                    }
                }
                // When every flag is gone, tracking drops back to null so the row no longer counts
                // as pending.
                if (this.updatedProperties.Count == 0)
                {
                    this.updatedProperties = null;
                    return false;
                }
            }

            // 再確認項目が無くなったかどうかを調べる
            return this.updatedProperties.Count > 0;
        }

        // Remove row from context.
        internal void RemoveFromContext()
        {
            // Entity から削除する
            this.context.RemoveData(this);

            // Entity 項目のインデックスから削除する
            this.context.EntityClass.UnregisterIndex(this);
        }

        // Apply changes of this row to indexes and related rows.
        internal void ApplyChanges()
        {
            // The order matters: the name index is marked dirty and the row is published before it
            // is taken out of the relating and related-by registrations.
            Entity entity = this.context.EntityClass;

            // Index 項目を見直す
            entity.SetDirtyNameIndex();
            // 関連モデルのインデックスを通知する
            this.UpdateVersion();

            // 関連モデルのインデックス対象から削除する
            entity.UnregisterInstanceForRelating(this);

            // 主モデルのインデックス対象から削除する
            entity.UnregisterInstanceForRelatedBy(this);
        }

        // Compare cached data and report the data was updated
        internal bool UpdateVersion()
        {
            // The cached tick stops repeated calls from republishing the same version; only a new
            // entity version touches the context and saves the record again.
            if (this.updatedRelatingTick == this.entityData.Version) return false;
            this.context.Touch();
            this.context.SaveRecordElement(this);
            this.updatedRelatingTick = this.entityData.Version;
            return true;
        }

        // Enumerate properties of the context.
        internal void VisitProperties()
        {
            foreach (Context.Property property in this.context.PropertyList)
            {
            }
        }

        // Checking value is equals and property-specified format
        internal bool IsValueEqual(Context.Property property, object value)
        {
            // Reads through the property indexer, so a key compares against the row-key override
            // and a property out of scope throws.
            return Model.EqualsValue(this[property], value, property.DataType);
        }

        // Assign value and update flags and dependency
        internal bool TrySetPropertyValue(object v, Context.Property p, bool fromUI)
        {
            // Keys use the checked path for empty and duplicate values and log only for UI input;
            // other properties log cast failures only for UI input.
            AssignResult rc;
            if (p.IsKey)
                rc = this.SetPropertyValueSafe(p, v, !fromUI);
            else
                rc = this.SetPropertyValue(p, v, fromUI);
            // Only an actual assignment refreshes flags and dependencies and returns true; Fail,
            // NotChanged and other results return false.
            if (rc == AssignResult.Assigned)
            {
                this.NotifyPropertyChanged(p);
                this.UpdateDependency(p);
                return true;
            }
            return false;
        }

        // Keep the value before modification for a property of a read row.
        private void RememberOriginalValue(Entity.Attribute attribute, object value)
        {
            // Originals are kept only for rows that were read in and for properties this
            // Connection may write.
            if (this.refreshTick == 0) return;
            Context.Property p = this.context.GetProperty(attribute);
            if (p == null) return;
            if (!this.context.Connection.IsWritePermitted(p)) return;
            // Once a property already counts as changed, its recorded original is kept as it is
            // and not replaced.
            if (this.HasChangedValue(p)) return;
            if (this.originalValues == null)
            {
                this.originalValues = new Dictionary<Context.Property, object>();
            }
            if (!this.originalValues.ContainsKey(p))
            {
                this.originalValues[p] = value;
            }
        }
    }
}
