using System;
using System.Text;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Definition of named value collection
	/// </summary>
	public class Enumeration
	{
		internal const int ListStyle = 3;
		internal const int SingleSelect = 1;
		internal const int MultiSelect = 2;
		internal const int ReadOnly = 4;
		internal const int Hidden = 5;
		internal const int Required = 6;

		/// <summary>
		/// ID
		/// </summary>
		private string id;

		/// <summary>
		/// Whole body
		/// </summary>
		private AppTemplate appTemplate;

		/// <summary>
		/// OriginalId
		/// </summary>
		private string originId;

		/// <summary>
		/// Linked context
		/// </summary>
		private Context enumContext;

		/// <summary>
		/// DataType of locally defined values
		/// </summary>
		private Model.DataTypes dataType = Model.DataTypes.Integer;

		/// <summary>
		/// Group of locally defined values
		/// </summary>
		private List<Element> elementList = new List<Element>();
		/// <summary>
		/// Owning project
		/// </summary>
		private readonly Project pProject;

		/// <summary>
		/// Details of ID
		/// </summary>
		public string Id
		{
			// A linked enumeration takes its identity from the context, and the locally set id is
			// ignored while the link exists.
			get{
				if( enumContext != null)
					return enumContext.Id;
				else
					return id;
			}
			set{
				id = value;
			}
		}

		/// <summary>
		/// Whole body
		/// </summary>
		internal AppTemplate Template
		{
			get{ return appTemplate;}
			set{ appTemplate = value;}
		}

		/// <summary>
		/// OriginalId
		/// </summary>
		public string OriginId
		{
			get{ return originId;}
			set{ originId = value;}
		}

		/// <summary>
		/// Linked context
		/// </summary>
		public Context EnumContext
		{
			get{ return enumContext;}
			set{ enumContext = value;}
		}

		/// <summary>
		/// DataType of locally defined values
		/// </summary>
		public Model.DataTypes DataType
		{
			get
			{
				if(enumContext == null)
					return dataType;

				// A linked enumeration takes its values from the context's key property, so that
				// property's type wins. The local type is only a fallback when the context has no
				// key property.
				Context.Property kp = enumContext.GetKeyProperty();
				if(kp != null)
					return kp.DataType;

				return dataType;
			}
			set{ dataType = value;}
		}

		/// <summary>
		/// Group of locally defined values
		/// </summary>
		public List<Element> ElementList
		{
			get{ return elementList;}
			set{ elementList = value;}
		}

		/// <summary>
		/// List of locally defined values (for displaying combobox)
		/// </summary>
		internal IComboBoxItem[] CreateComboBoxItems()
		{
			IComboBoxItem[] items;

			// Retrieve items from Context
			if( enumContext != null)
			{
				// Key Property
				Context.Property kp = enumContext.ReferenceProperty;
				// The display text comes from the reference property when there is one, otherwise
				// from the key itself. The item's Value is always the record key.
				if(kp == null)kp = enumContext.GetKeyProperty();

				// Retrieve sorted record data collection (same logic for search is implemented by sorting
				//for display and getting value)
				enumContext.SetTargetRecords();
				// SetTargetRecords runs first so that ViewRecordList is filtered and sorted the
				// same way as ViewIndex. Then a position in this array equals the result of
				// GetIndex for the same value.
				ContextData[] cdc = enumContext.ViewRecordList.ToArray();

				// Create combobox item instance
				items = new IComboBoxItem[cdc.Length];
				for(int i = 0; i < items.Length; i ++)
					items[i] = new RecordComboBoxItem(cdc[i], kp);
			}
			else // Retrieve items from itemList
			{
				// Items keep the order of elementList, so an array position matches what GetIndex
				// returns for local values.
				items = new IComboBoxItem[elementList.Count];
				for(int i = 0; i < elementList.Count; i ++)
					items[i] = new ElementComboBoxItem(elementList[i]);
			}
			return items;
		}

		public Enumeration(Project project)
		{
			pProject = project;
		}

		/// <summary>
		/// Copies the definition of another enumeration
		/// </summary>
		internal void CopyFrom(Enumeration source, CopyOptions options)
		{
			appTemplate = pProject.FindTemplate(source.pProject);
			// originId is carried over only when FindTemplate yields a template for the source project.
			if(appTemplate != null)
				originId = source.originId;

			if(source.enumContext != null)
			{
				// A linked source copies only its context link. Its data type and local elements
				// are not copied.
				options.TryGetCopiedContext(source.enumContext, out enumContext);
				return;
			}

			// The data type is overwritten, but elements already present are kept. Source elements
			// are merged in only when their value is new. The match uses object.Equals, so for
			// example an int 1 and a long 1 count as different.
			dataType = source.dataType;
			foreach(Element item in source.elementList)
			{
				if(GetElementByValue(item.Value) == null)
					elementList.Add(item.Clone());
			}
		}

		/// <summary>
		/// Adds a named value of the specified DataType
		/// </summary>
		public Element AddValue(string name, object value)
		{
			// A linked enumeration has no local values, so nothing is added and null is returned.
			if(enumContext != null) return null;

			Model.TryCastObject(dataType, value, out value);
			Element element = null;
			for(int i = 0; i < elementList.Count; i ++)
			{
				// Values stay unique: adding an existing value renames that element instead of
				// adding a second one.
				if(Model.EqualsValue(value, elementList[i].Value, dataType) )
				{
					element = elementList[i];
					element.Name = name;
					break;
				}
			}
			if(element == null)
			{
				element = new Element(name, value);
				elementList.Add(element);
			}

			return element;
		}

		/// <summary>
		/// Adds an element with a new integer value
		/// </summary>
		public Element AddElement()
		{
			if(enumContext != null) return null;
			Element item = new Element("", GetNewValue());
			elementList.Add( item);
			return item;
		}

		/// <summary>
		/// Cast a value to a string corresponding with value
		/// </summary>
		internal string GetDisplayText(object value)
		{
			if(value == null)
				return null;

			if(Model.IsList(value))
			{
				System.Collections.IList il = value as System.Collections.IList;
				StringBuilder _out = new StringBuilder();
				// Each list entry is resolved on its own and joined with commas. For example, [1,
				// 9] where only 1 is named "Red" gives "Red,", because an unmatched entry adds
				// nothing.
				for(int i = 0, _len = il.Count; i < _len; i ++)
				{
					if(_out.Length > 0)
						_out.Append(",");
					_out.Append(GetDisplayText(il[i]));
				}
				return _out.ToString();
			}

			if(enumContext != null)
			{
				// Without a reference property a linked value has no display text. This lookup
				// does not fall back to the key, unlike CreateComboBoxItems.
				if(enumContext.ReferenceProperty == null) return null;
				ContextData cd = enumContext[value];
				if(cd == null) return null;
				return Model.CastString(cd[enumContext.ReferenceProperty]);
			}
			else
			{
				foreach(Element item in elementList)
					if(Model.EqualsValue(item.Value, value, dataType))
						return item.Name;

				return null;
			}
		}

		/// <summary>
		/// Get index of corresponding with value
		/// </summary>
		internal int GetIndex(object value)
		{
			if(value == null)
				return -1;

			if(Model.IsList(value))
			{
				System.Collections.IList il = value as System.Collections.IList;
				// A list maps to the position of its first entry only. An empty list gives -1.
				if(il.Count > 0)
					return GetIndex(il[0]);
				else
					return -1;
			}

			if(enumContext != null)
			{
				// For linked values the position is the record's index in the current view,
				// matching the order of CreateComboBoxItems.
				ContextData cd = enumContext[value];
				if(cd == null) return -1;
				return cd.ViewIndex;
			}
			else
			{
				int i = 0;
				foreach(Element item in elementList)
				{
					if(Model.EqualsValue(item.Value, value, dataType) )
						return i;
					i ++;
				}
				return -1;
			}
		}

		/// <summary>
		/// Get an enumertion value from an object : object may be an IComboBoxItem instance
		/// </summary>
		internal object ToValue(object obj)
		{
			// A combobox item already carries its value. Anything else is treated as a display
			// name.
			if(obj is IComboBoxItem)
				return ((IComboBoxItem)obj).Value;
			else if(obj != null)
				return FindValueByName(obj.ToString());
			else
				return null;
		}

		/// <summary>
		/// Get an enumertion value from a string
		/// </summary>
		internal object FindValueByName(string value)
		{
			if(enumContext != null)
			{
				if(enumContext.ReferenceProperty == null) return null;
				// Only the reference property is searched here, and the record's key is returned,
				// not the text that matched.
				ContextData cd = enumContext.Search(enumContext.ReferenceProperty, value, false);
				if(cd == null) return null;
				return cd.GetKeyValue();
			}
			else
			{
				// Names are compared case-insensitively, and the first match wins.
				foreach(Element item in elementList)
					if( string.Compare(item.Name, value, true) == 0)
						return item.Value;

				if(elementList.Count < 0)
					return elementList[0].Value;

				return null;
			}
		}

		internal object FindValue(string elementName)
		{
			// null and "" never match, even if an element has an empty name.
			if(string.IsNullOrEmpty(elementName))
				return null;

			if(enumContext != null)
			{
				ContextData cd;
				if ( enumContext.ReferenceProperty != null )
				{
					cd = enumContext.Search( enumContext.ReferenceProperty, elementName, false);
				}
				else
				{
					cd = null;
				}

				// If the display text does not match, the text is tried as a key, so either form
				// of input resolves to the key value.
				if(cd == null)
				{
					Context.Property kp = enumContext.GetKeyProperty();
					if(kp != null)
					{
						cd = enumContext.Search(kp, elementName, false);
					}
				}

				if(cd == null) return null;
				return cd.GetKeyValue();
			}
			else
			{
				// Each element is checked for a name match and then for a value match before
				// moving on. So an earlier element whose value equals the text wins over a later
				// element with that name.
				for(int i = 0; i < elementList.Count; i ++)
				{
					Element item = elementList[i];
					// Match by name first
					if( string.Compare(item.Name, elementName, true) == 0)
						return item.Value;
					
					// If name doesn't match, try to match by value
					if(Model.EqualsValue(elementName, item.Value, dataType))
						return item.Value; // Return the DATA VALUE, not the name
				}

				if(elementList.Count < 0)
					return elementList[0].Value;

				return null;
			}
		}

		public override string ToString()
		{
			// This uses the local id field, not Id, so a linked enumeration shows its own id
			// rather than the context's.
			return string.Format("{0}({1})", id, GetType().Name);
		}

		/// <summary>
		/// Get Element by value of link data
		/// </summary>
		private Element GetElementByValue(object value)
		{
			if(value == null) return null;
			for(int i = 0; i < elementList.Count; i ++)
			{
				Element item = elementList[i];
				if(value.Equals(item.Value))
					return item;
			}
			return null;
		}

		/// <summary>
		/// Check if value of link data may padded into value of ElementList
		/// </summary>
		private bool CheckElementByValue(object value)
		{
			if(value == null) return false;
			foreach(Element item in elementList)
			{
				if( value.Equals(item.Value))
					return false;
			}
			return true;
		}

		/// <summary>
		/// New value for ElementList
		/// </summary>
		private int GetNewValue()
		{
			// The new value is one more than the largest integer value. For example, values 3, 7
			// and 5 give 8, and an empty list gives 1.
			int retVal = 0;
			foreach(Element item in elementList)
			{
				int v;
				Model.TryCastInt(item.Value, out v);
				if(v >= retVal) retVal = v;
			}
			return retVal + 1;
		}

		/// <summary>
		/// Element of enumeration
		/// </summary>
		public class Element
		{
			internal const int Locked = 4;
			internal const int Default = 1;
			internal const int Disabled = 2;
			internal const int Deleted = 3;

			/// <summary>
			/// value of enumeration element
			/// </summary>
			private object value;
			/// <summary>
			/// Name of enumeration element
			/// </summary>
			private string name;

			/// <summary>
			/// enumeration value of enumeration
			/// </summary>
			public object Value
			{
				get{ return value;}
				set{ this.value = value;}
			}

			/// <summary>
			/// Name of enumeration element
			/// </summary>
			public string Name
			{
				get{ return name;}
				set{ name = value;}
			}

			internal Element(string _name, object _value)
			{
				name = _name;
				value = _value;
			}


			internal Element(){}

			/// <summary>
			/// Creates a copy of this element
			/// </summary>
			internal Element Clone()
			{
				return new  Element(name, value);
			}

			public override string ToString()
			{
				return string.Format("{0}={1}({2})",name, value, GetType().Name);
			}
		}

		/// <summary>
		/// Implementation of item of comboboxes for belonging enumeration element
		/// </summary>
		internal struct ElementComboBoxItem : IComboBoxItem
		{
			/// <summary>
			/// Base element
			/// </summary>
			internal Element element;

			/// <summary>
			/// normal constructor
			/// </summary>
			public ElementComboBoxItem(Element element)
			{
				this.element = element;
			}

			/// <summary>
			/// value of enumerations element
			/// </summary>
			public object Value
			{
				get{ return element.Value;}
			}

			/// <summary>
			/// hash value
			/// </summary>
			public override int GetHashCode()
			{
				return Value.GetHashCode();
			}

			/// <summary>
			/// Comparison with instance
			/// </summary>
			public override bool Equals(object obj)
			{
				// Two items are equal when they wrap the same Element. Any other object is
				// compared with the element's value, so a raw value can match its item.
				if(obj is ElementComboBoxItem)
					return base.Equals(obj);
				else
					return element.Value.Equals(obj);
			}

			/// <summary>
			/// String for display
			/// </summary>
			public override string ToString()
			{
				return element.Name;
			}
		}

		/// <summary>
		/// Implementation of item of comboboxes for belonging record data of referenced context
		/// </summary>
		internal struct RecordComboBoxItem : IComboBoxItem
		{
			/// <summary>
			/// Record data
			/// </summary>
			internal ContextData record;

			/// <summary>
			/// Key item of record data
			/// </summary>
			private Context.Property keyProperty;

			/// <summary>
			/// normal constructor
			/// </summary>
			internal RecordComboBoxItem(ContextData _record, Context.Property _keyProperty)
			{
				record = _record;
				keyProperty = _keyProperty;
			}

			/// <summary>
			/// enumeration value of record key
			/// </summary>
			public object Value
			{
				get{ return record.GetKeyValue();}
			}

			/// <summary>
			/// hash value
			/// </summary>
			public override int GetHashCode()
			{
				return Value.GetHashCode();
			}

			/// <summary>
			/// Comparison with instance
			/// </summary>
			public override bool Equals(object obj)
			{
				if(obj is RecordComboBoxItem )
					return base.Equals(obj);
				else
					return Model.Compare(Value, obj) == 0;
			}

			/// <summary>
			/// String for display
			/// </summary>
			public override string ToString()
			{
				// The text shown is the property passed in, which CreateComboBoxItems sets to the
				// reference property when there is one.
				return Model.CastString(record[keyProperty]);
			}
		}

		/// <summary>
		///	<br/>class that functions as item of combobox
		/// </summary>
		public interface IComboBoxItem
		{
			/// <summary>
			/// Enumeration value
			/// </summary>
			object Value { get; }
		}
	}
}
