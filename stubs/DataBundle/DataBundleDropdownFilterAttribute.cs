// Stand-in for the Data Bundle plug-in's [DataBundleDropdownFilter]: a named group of key-list rows
// ("#first-last") the editor offered for a key field. May repeat.
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class DataBundleDropdownFilterAttribute : Attribute
{
	public string Filter;

	public DataBundleDropdownFilterAttribute(string name)
	{
	}
}
