/*
 * Reads heightmap images by name from a Heightmaps folder under StreamingAssets, trying jpg and
 * then png. It can return the raw bytes from a worker task or load the image straight into a
 * Texture2D.
 */
using System.Threading.Tasks;
using UnityEngine;
using System.IO;

namespace ProjectAutomata
{
	/// <summary>
	/// Class for easier loading of heightmaps from the StreamingAssets
	/// </summary>
	public class HeightmapImporter
	{
		string[] extensions = new string[]{"jpg", "png"};
		private string heightmapsPath => System.IO.Path.Combine(Application.streamingAssetsPath, "Heightmaps");

		public Task<byte[][]> LoadTextureDataAsync(string name)
		{
			// An empty name yields null rather than a task, so callers must check before awaiting.
			if (string.IsNullOrEmpty(name))
				return null;
			
			string heightmapsPathCached = heightmapsPath;
			return System.Threading.Tasks.Task.Run(()=> {
				// There is one slot per extension, in the same order; a missing file leaves its
				// slot null.
				byte[][] textureData = new byte[extensions.Length][];

				for (int i = 0; i < extensions.Length; i++)
				{
					string path = string.Format("{0}.{1}", System.IO.Path.Combine(heightmapsPathCached, name), extensions[i]);
					if (File.Exists(path))
						textureData[i] = File.ReadAllBytes(path);
				}

				return textureData;
			});
		}

		/// <summary>
		/// Loads an image from the streaming assets as a texture
		/// </summary>
		public bool LoadTexture(string name, Texture2D output, bool includeAssets = false)
		{
			if (string.IsNullOrEmpty(name))
				return false;

			// The first extension whose file exists wins, so a jpg shadows a png of the same name.
			for (int i = 0; i < extensions.Length; i++)
			{
				string path = string.Format("{0}.{1}", System.IO.Path.Combine(heightmapsPath, name), extensions[i]);
				if (File.Exists(path)) {
					return output.LoadImage(File.ReadAllBytes(path));
				}
			}

			// When no file is found, output becomes a 1x1 white texture.
			output.Resize(1, 1);
			output.SetPixel(0, 0, Color.white);
			return false;
		}
	}
}
