// Stand-in for two namespaces src names only in using lines: VoxelBusters.NativePlugins (VoxelBusters'
// Native Plugins) and AnimationOrTween (NGUI). A namespace exists in a library only through a type in it,
// so each holds one empty internal type.
namespace VoxelBusters.NativePlugins
{
	internal static class NamespaceMarker
	{
	}
}

namespace AnimationOrTween
{
	internal static class NamespaceMarker
	{
	}
}
