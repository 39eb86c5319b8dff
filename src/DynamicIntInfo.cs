/*
 * Data-bundle record pairing a dynamic key with one integer value.
 */
using UnityEngine;

[DataBundleClass]
public class DynamicIntInfo 
{
	[DataBundleKey(Schema = typeof(DynamicEnums), Table = "DynamicIntKeys", ColumnWidth = 200)]
	public DataBundleRecordKey	mKey;
	public int					mValue;
}
