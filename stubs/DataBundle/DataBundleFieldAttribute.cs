// Stand-in for the Data Bundle plug-in's [DataBundleField]: editor column layout of a record field.
using System;

[AttributeUsage(AttributeTargets.Field)]
public class DataBundleFieldAttribute : Attribute
{
	public int ColumnWidth;
}
