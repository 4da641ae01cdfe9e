/*
 * Holds a user group's access rules as a flat list of permission entries and answers visibility,
 * read, write, create, delete and execute questions for sheets, navigations, connections and
 * connection properties. Lookups scan the list for the first entry matching the target. When none
 * is found, sheets and navigations default to visible, and connections fall back to the
 * connection's own read or write default. Property checks consult the connection entry's map of
 * property entries first, then the connection entry itself, then the connection default. Property
 * entries created through a connection entry are also appended to the group's list, so both stores
 * hold them.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	public class UserGroup
	{
		internal const int DefaultCapacity = 32;
		internal const int ModeRead = 1;
		internal const int ModeWrite = 2;
		internal const int ModeCreate = 3;
		internal const int ModeDelete = 4;

		/// <summary>
		/// Maps a category name to its enum value. "Panel" yields Sheet, and any unrecognised name,
		/// including null, also falls to Sheet, so "Report" is read as a sheet category.
		/// </summary>
		internal static CategoryType ParseCategory(string type)
		{
			switch (type)
			{
				case "Panel":
					return CategoryType.Sheet;
				case "Navigation":
					return CategoryType.Navigation;
				case "Connection":
					return CategoryType.Connection;
				case "Property":
					return CategoryType.Property;
				case "ConnectionSet":
					return CategoryType.ConnectionSet;
				default:
					return CategoryType.Sheet;
			}
		}

		private string ourId;
		private string ourName;
		private bool isNew;
		/// <summary>
		/// Flat list of every kind of entry. Lookups take the first match, and the setters update
		/// an existing match before appending, so there is one entry per target.
		/// </summary>
		private List<Permission> ourPermissions;
		private Frame ourInitialSheet;

		public string Id
		{
			get { return ourId; }
			set { ourId = value; }
		}

		internal bool IsEnabled
		{
			get { return isNew; }
			set { isNew = value; }
		}

		public string Name
		{
			get { return ourName; }
			set { ourName = value; }
		}

		public Frame InitialSheet
		{
			get { return ourInitialSheet; }
			set { ourInitialSheet = value; }
		}

		/// <summary>
		/// Exposes the live list, not a copy, so callers that change it change this group.
		/// RemoveCategory replaces the list object, so a reference taken earlier no longer reflects
		/// the group afterwards.
		/// </summary>
		internal List<Permission> Permissions
		{
			get { return ourPermissions; }
		}

		internal UserGroup(string id)
		{
			ourId = id;
			ourPermissions = new List<Permission>();
		}

		/// <summary>
		/// Rebuilds this group's entries as new objects made from another group's sheet, navigation
		/// and connection entries. Property entries reach the else branch and are skipped, and each
		/// copied connection entry starts with an empty property map, so property-level rules are
		/// not carried over.
		/// </summary>
		internal void CopyPermissionsFrom(UserGroup other)
		{
			ourPermissions.Clear();
			foreach (var perm in other.Permissions)
			{
				Permission per;
				if (perm is SheetPermission)
				{
					per = new SheetPermission((perm as SheetPermission).Sheet2);
				}
				else if (perm is NavigationPermission)
				{
					per = new NavigationPermission((perm as NavigationPermission).Navigation2);
				}
				else if (perm is ConnectionPermission)
				{
					var connPerm = (perm as ConnectionPermission);
					// The copy is bound to this group, so property entries created on it later are
					// appended to this group's list.
					var indPerm = new ConnectionPermission(this, connPerm.Connection)
					{
						IsWriteAllowed = connPerm.IsWriteAllowed,
						canCreate = connPerm.canCreate,
						canDelete = connPerm.canDelete,
						canExecute = connPerm.canExecute,
						dataSource = connPerm.dataSource,
					};
					per = indPerm;
				}
				else
				{
					continue;
				}
				// On a connection permission, IsWriteAllowed is assigned first in the object
				// initializer, because its setter overwrites canCreate, canDelete and canExecute.
				per.IsReadAllowed = perm.IsReadAllowed;
				per.IsAllowed = perm.IsAllowed;
				if (!(per is ConnectionPermission)) per.IsWriteAllowed = perm.IsWriteAllowed;
				ourPermissions.Add(per);
			}
		}

		/// <summary>
		/// Rebuilds the list without entries of the given category. Example: removing Property from
		/// one connection entry and two property entries leaves only the connection entry, and the
		/// loop also empties that connection's map, so getPropertyPermission stops finding the
		/// removed entries.
		/// </summary>
		internal void RemoveCategory(CategoryType categoryType)
		{
			var eps = new List<Permission>();
			foreach (var perm in ourPermissions)
			{
				if (perm.CategoryType2 != categoryType)
				{
					eps.Add(perm);
				}
				if (categoryType == CategoryType.Property && perm is ConnectionPermission)
				{
					(perm as ConnectionPermission).propertyPermissions.Clear();
				}
			}
			ourPermissions = eps;
		}

		internal void RemoveConnection(Context.ConnectionClass conn)
		{
			// Only the connection entry is removed; property entries it created stay in the flat
			// list. With no entry the lookup yields null and the list is left unchanged.
			var perm = FindConnectionPermission(conn);
			ourPermissions.Remove(perm);
		}

		internal bool CanViewSheet(Frame f)
		{
			// Returns IsAllowed of the first sheet entry for this frame; a frame with no entry is
			// visible.
			foreach (var perm in ourPermissions)
			{
				if (perm is SheetPermission && (perm as SheetPermission).Sheet2 == f)
				{
					return perm.IsAllowed;
				}
			}
			return true;
		}

		internal bool CanViewNavigation(Navigation f)
		{
			foreach (var perm in ourPermissions)
			{
				if (perm is NavigationPermission && (perm as NavigationPermission).Navigation2 == f)
				{
					return perm.IsAllowed;
				}
			}
			return true;
		}

		/// <summary>
		/// An explicit connection entry overrides the connection's IsPermissionRead default.
		/// </summary>
		internal bool CanReadConnection(Context.ConnectionClass conn)
		{
			var context = conn.Context;
			var perm = FindConnectionPermission(conn);
			if (perm != null)
			{
				return perm.IsReadAllowed;
			}
			return conn.IsPermissionRead;
		}

		/// <summary>
		/// Properties outside a Connect context are always readable. Otherwise the property's own
		/// entry decides, then the connection entry; with no connection entry the fallback ends at
		/// the connection's IsPermissionRead.
		/// </summary>
		internal bool CanReadProperty(Context.Property property)
		{
			var uc = property.Context;
			if (uc.ContextType != Context.UseType.Connect)
			{
				return true;
			}
			var perm = getPropertyPermission(property);
			if (perm != null)
			{
				return perm.IsReadAllowed;
			}
			return CanReadConnection(uc.Connection);
		}

		/// <summary>
		/// The fallback default is read through conn.Context.Connection rather than from conn
		/// directly.
		/// </summary>
		internal bool CanWriteConnection(Context.ConnectionClass conn)
		{
			var context = conn.Context;
			var perm = FindConnectionPermission(conn);
			if (perm != null)
			{
				return perm.IsWriteAllowed;
			}
			return conn.Context.Connection.IsPermissionWrite;
		}

		/// <summary>
		/// A property outside a Connect context is reported as not writable. Inside one, the lookup
		/// order matches CanReadProperty.
		/// </summary>
		internal bool CanWriteProperty(Context.Property property)
		{
			var uc = property.Context;
			if (uc.ContextType != Context.UseType.Connect)
			{
				return false;
			}
			var perm = getPropertyPermission(property);
			if (perm != null)
			{
				return perm.IsWriteAllowed;
			}
			return CanWriteConnection(uc.Connection);
		}

		/// <summary>
		/// An explicit entry's canCreate decides. Without an entry, creating is allowed exactly
		/// when writing is. Delete and execute follow the same pattern.
		/// </summary>
		internal bool CanCreateConnection(Context.ConnectionClass conn)
		{
			var perm = FindConnectionPermission(conn);
			if (perm != null)
			{
				return perm.canCreate;
			}
			return CanWriteConnection(conn);
		}

		internal bool CanDeleteConnection(Context.ConnectionClass conn)
		{
			var perm = FindConnectionPermission(conn);
			if (perm != null)
			{
				return perm.canDelete;
			}
			return CanWriteConnection(conn);
		}

		internal bool CanExecuteConnection(Context.ConnectionClass conn)
		{
			var perm = FindConnectionPermission(conn);
			if (perm != null)
			{
				return perm.canExecute;
			}
			return CanWriteConnection(conn);
		}

		/// <summary>
		/// Returns the property's entry from the connection entry's map, keyed by property Id.
		/// Without one it returns the connection entry itself as the broader rule, and null when
		/// the connection has no entry.
		/// </summary>
		private Permission getPropertyPermission(Context.Property property)
		{
			var perm = FindConnectionPermission(property.Context.Connection);
			if (perm != null)
			{
				PropertyPermission prp;
				if (perm.propertyPermissions.TryGetValue(property.Id, out prp))
				{
					return prp;
				}
				return perm;
			}
			return null;
		}

		/// <summary>
		/// Linear scan comparing connections with ==. It returns the first match, or null when
		/// nothing matches, including on an empty list.
		/// </summary>
		internal ConnectionPermission FindConnectionPermission(Context.ConnectionClass conn)
		{
			if (ourPermissions.Count == 0)
			{
				return null;
			}
			foreach (var perm in ourPermissions)
			{
				if (perm is ConnectionPermission)
				{
					var cp = perm as ConnectionPermission;
					if (cp.Connection == conn)
					{
						return cp;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Changes only IsAllowed on the first match. Otherwise it appends a new entry whose read
		/// and write flags stay false.
		/// </summary>
		internal void SetNavigationPermission(Navigation navigation, bool show)
		{
			foreach (var perm in ourPermissions)
			{
				if (perm is NavigationPermission && (perm as NavigationPermission).Navigation2 == navigation)
				{
					perm.IsAllowed = show;
					return;
				}
			}
			var np = new NavigationPermission(navigation);
			np.IsAllowed = show;
			ourPermissions.Add(np);
		}

		/// <summary>
		/// Same update-or-append rule as SetNavigationPermission, applied to sheet entries.
		/// </summary>
		internal void SetSheetPermission(Frame frame, bool show)
		{
			foreach (var perm in ourPermissions)
			{
				if (perm is SheetPermission && (perm as SheetPermission).Sheet2 == frame)
				{
					perm.IsAllowed = show;
					return;
				}
			}
			var np = new SheetPermission(frame);
			np.IsAllowed = show;
			ourPermissions.Add(np);
		}

		/// <summary>
		/// Does nothing when the connection itself is not readable. Otherwise the connection entry
		/// is created if needed before the property entry.
		/// </summary>
		internal void SetReadPermission(Context.Property property, bool read)
		{
			var par = property.Context.Connection;
			if (!CanReadConnection(par))
			{
				return;
			}
			var perm = GetOrCreateConnectionPermission(par);
			perm.SetPropertyRead(property, read);
		}

		/// <summary>
		/// Same gate as SetReadPermission, checked against CanWriteConnection.
		/// </summary>
		internal void SetWritePermission(Context.Property property, bool write)
		{
			var par = property.Context.Connection;
			if (!CanWriteConnection(par))
			{
				return;
			}
			var perm = GetOrCreateConnectionPermission(par);
			perm.SetPropertyWrite(property, write);
		}

		/// <summary>
		/// A new entry is seeded from the connection's defaults. Assigning IsWriteAllowed also sets
		/// canCreate, canDelete and canExecute to the write default.
		/// </summary>
		internal ConnectionPermission GetOrCreateConnectionPermission(Context.ConnectionClass connection)
		{
			var perm = FindConnectionPermission(connection);
			if (perm == null)
			{
				perm = new ConnectionPermission(this, connection);
				perm.IsReadAllowed = connection.IsPermissionRead;
				perm.IsWriteAllowed = connection.IsPermissionWrite;
				ourPermissions.Add(perm);
			}
			return perm;
		}

		/// <summary>
		/// Base of all entries. Sheet and navigation checks read IsAllowed, and connection and
		/// property checks read IsReadAllowed and IsWriteAllowed. IsWriteAllowed is virtual so
		/// ConnectionPermission can cascade it.
		/// </summary>
		internal abstract class Permission
		{
			internal const int DefaultSlot = 33;
			internal const int SlotOne = 1;
			internal const int SlotTwo = 2;
			internal const int SlotThree = 3;
			internal const int SlotFour = 4;
			internal const int SlotFive = 5;
			internal const int SlotSix = 6;
			internal const int SlotSeven = 7;
			internal const int SlotEight = 8;
			internal const int SlotNine = 9;
			internal const int SlotTen = 10;

			internal bool IsAllowed;
			internal bool IsReadAllowed;
			private bool ourWrite;
			internal abstract CategoryType CategoryType2
			{
				get;
			}

			internal abstract string TypeName
			{
				get;
			}

			internal abstract string Key
			{
				get;
			}

			internal virtual bool IsWriteAllowed
			{
				get
				{
					return ourWrite;
				}
				set
				{
					ourWrite = value;
				}
			}
		}

		internal class SheetPermission : Permission
		{
			private Frame ourFrame;

			internal SheetPermission(Frame frame)
			{
				ourFrame = frame;
			}

			internal override CategoryType CategoryType2
			{
				get
				{
					return CategoryType.Sheet;
				}
			}

			internal override string TypeName
			{
				get
				{
					return "Sheet";
				}
			}

			internal override string Key
			{
				get
				{
					return ourFrame.Id;
				}
			}

			internal Frame Sheet2
			{
				get
				{
					return ourFrame;
				}
			}
		}

		internal class NavigationPermission : Permission
		{
			private Navigation ourNavigation;

			public NavigationPermission(Navigation navi)
			{
				ourNavigation = navi;
			}

			internal override CategoryType CategoryType2
			{
				get
				{
					return CategoryType.Navigation;
				}
			}

			internal override string TypeName
			{
				get
				{
					return "Navigation";
				}
			}

			internal override string Key
			{
				get
				{
					return ourNavigation.Id;
				}
			}

			internal Navigation Navigation2
			{
				get
				{
					return ourNavigation;
				}
			}
		}

		internal class ConnectionPermission : Permission
		{
			private UserGroup group;
			private Context.ConnectionClass ourParent;
			internal bool canCreate;
			internal bool canDelete;
			internal bool canExecute;
			internal DataSource dataSource;
			/// <summary>
			/// Property entries keyed by property Id. The same objects also sit in the owning
			/// group's flat list.
			/// </summary>
			internal readonly Dictionary<string, PropertyPermission> propertyPermissions = new Dictionary<string, PropertyPermission>();

			public ConnectionPermission(UserGroup group, Context.ConnectionClass connection)
			{
				this.group = group;
				ourParent = connection;
			}

			internal override CategoryType CategoryType2
			{
				get
				{
					return CategoryType.Connection;
				}
			}

			internal override string TypeName
			{
				get
				{
					return "Connection";
				}
			}

			internal override string Key
			{
				get
				{
					return ourParent.Context.Id;
				}
			}

			internal Context.ConnectionClass Connection
			{
				get
				{
					return ourParent;
				}
			}

			internal override bool IsWriteAllowed
			{
				get
				{
					return base.IsWriteAllowed;
				}
				// Assigning write overwrites the three finer flags. Example: set true, then
				// canDelete false, and create and execute stay true while delete is false.
				// Assigning write again, even the same value, resets all three.
				set
				{
					base.IsWriteAllowed = value;
					canCreate = value;
					canDelete = value;
					canExecute = value;
				}
			}

			internal void SetPropertyRead(Context.Property p, bool read)
			{
				GetOrCreatePropertyPermission(p).IsReadAllowed = read;
			}

			internal void SetPropertyWrite(Context.Property p, bool write)
			{
				var perm = GetOrCreatePropertyPermission(p);
				if (perm.IsWriteAllowed != write)
				{
					perm.IsWriteAllowed = write;
				}
			}

			/// <summary>
			/// A new entry starts with every flag false. For example, an entry made by
			/// SetPropertyRead(p, true) reads as unwritable even under a writable connection.
			/// </summary>
			internal PropertyPermission GetOrCreatePropertyPermission(Context.Property p)
			{
				PropertyPermission perm;
				if (!propertyPermissions.TryGetValue(p.Id, out perm))
				{
					perm = new PropertyPermission(p);
					propertyPermissions[p.Id] = perm;
					// A new property permission goes both into this map and into the group's flat
					// list; RemoveCategory(Property) drops it from both.
					group.ourPermissions.Add(perm);
				}
				return perm;
			}
		}

		internal class PropertyPermission : Permission
		{
			private Context.Property ourProperty;

			public PropertyPermission(Context.Property property)
			{
				ourProperty = property;
			}

			internal override CategoryType CategoryType2
			{
				get
				{
					return CategoryType.Property;
				}
			}

			internal override string TypeName
			{
				get
				{
					return "Property";
				}
			}

			internal override string Key
			{
				get
				{
					// Joins the context Id and the property Id with a newline; context "c1" and
					// property "p2" give "c1\np2".
					return ourProperty.Context.Id + "\n" + ourProperty.Id;
				}
			}

			internal Context.Property Property2
			{
				get
				{
					return ourProperty;
				}
			}
		}

		/// <summary>
		/// Category reported by each entry's CategoryType2. ConnectionSet can be parsed, but none
		/// of the permission classes returns it.
		/// </summary>
		internal enum CategoryType
		{
			Sheet,
			Navigation,
			Connection,
			Property,
			ConnectionSet
		}

	}
}
