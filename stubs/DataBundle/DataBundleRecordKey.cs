// Stand-in for the Data Bundle plug-in's DataBundleRecordKey: the key of a record in the data
// tables, read as a string.
public class DataBundleRecordKey
{
	private string mKey;

	public DataBundleRecordKey(string key)
	{
		mKey = key;
	}

	public static bool IsNullOrEmpty(DataBundleRecordKey key)
	{
		return key == null || string.IsNullOrEmpty(key.mKey);
	}

	public static implicit operator string(DataBundleRecordKey key)
	{
		return key == null ? null : key.mKey;
	}

	public override string ToString()
	{
		return mKey;
	}
}
