// Stand-in for the Data Bundle plug-in's [DataBundleKey]: marks the field that receives the record's
// key. Schema and Table name the key list the editor offered; ColumnWidth was editor layout.
using System;

[AttributeUsage(AttributeTargets.Field)]
public class DataBundleKeyAttribute : Attribute
{
	public Type Schema;
	public string Table;
	public int ColumnWidth;
}
