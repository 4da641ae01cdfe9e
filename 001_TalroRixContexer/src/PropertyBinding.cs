/*
 * Ties a context property to an AppTemplate and holds its enabled flag and display sort order,
 * which start as false and Ascending. CopyFrom takes over only those two settings from another
 * binding, never its property or template.
 */
using System;
using System.Drawing.Imaging;

namespace TalroRix.Contexer;

internal class PropertyBinding
{
	private AppTemplate template;
	private readonly Context.Property property;
	private bool isEnabled;

	internal const int Capacity = 21;
	internal const int Text = 1;

	internal const int Numeric = 2;

	internal const int Date = 3;

	internal const int Boolean = 4;

	internal const int Binary = 5;
	internal const int Reference = 6;
	private ContextLayout.SortOrder displayMode = ContextLayout.SortOrder.Ascending;

	public AppTemplate Template
	{
		get
		{
			return template;
		}
		set
		{
			template = value;
		}
	}

	internal Context.Property Property => property;

	internal ContextLayout.SortOrder DisplayMode
	{
		get
		{
			return displayMode;
		}
		set
		{
			displayMode = value;
		}
	}

	internal bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
		set
		{
			isEnabled = value;
		}
	}

	public PropertyBinding(Context.Property property)
	{
		this.property = property;
	}

	internal void CopyFrom(PropertyBinding source)
	{
		isEnabled = source.IsEnabled;
		displayMode = source.DisplayMode;
	}
}
