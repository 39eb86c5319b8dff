// Stand-in for the Data Bundle plug-in's [DataBundleClass]: marks a class whose records live in the
// data tables (a table's "schema" names such a class).
using System;

[AttributeUsage(AttributeTargets.Class)]
public class DataBundleClassAttribute : Attribute
{
}
