// Stand-in for the Data Bundle plug-in's [DataBundleSchemaFilter]: a DataBundleRecordKey field that
// refers to a record of the given schema (class).
using System;

[AttributeUsage(AttributeTargets.Field)]
public class DataBundleSchemaFilterAttribute : Attribute
{
	public DataBundleSchemaFilterAttribute(Type schema)
	{
	}
}
