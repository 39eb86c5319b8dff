/// <summary>
/// Where the game's asset bundles are found. The data bundle is the local copy kept in Resources,
/// so nothing is downloaded.
/// </summary>
public class AssetBundleConfig
{
	// Resources path of the data tables (Resources/DataBundle/DataTables.txt).
	public const string DataBundlePrefabPath = "DataBundle/DataTables";
}
