using UnityEngine;

namespace ProjectAutomata
{
	public static class RenderUtils
	{
		/// <summary>
		/// Bakes the gradient into the texture, from its start at the left column to its end at the
		/// right; Apply is left to the caller.
		/// </summary>
		public static void ToTexture(Gradient gradient, Texture2D texture)
		{
			for (int x = 0; x < texture.width; x++)
			{
				Color color = gradient.Evaluate(texture.width > 1 ? x / (float)(texture.width - 1) : 0f);
				for (int y = 0; y < texture.height; y++)
					texture.SetPixel(x, y, color);
			}
		}
	}
}
