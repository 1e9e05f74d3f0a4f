// Stand-in for UnityEngine.AssetBundle: no bundle format is read, so a loaded bundle is empty and holds no assets.
namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path) => new AssetBundle { name = System.IO.Path.GetFileName(path) };
		public Object[] LoadAllAssets() => new Object[0];
	}
}
