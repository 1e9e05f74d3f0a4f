/*
 * Builds the terrain from a grayscale image. It takes the heightmap from a provider component when
 * one supplies a texture, and otherwise from a texture loaded by name. Each tile samples the image
 * bilinearly, maps gray to a height around the water level, and the whole map is then reset to
 * grass before the heights are written. A texture created here is destroyed either when loading
 * fails or when the component is destroyed.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class WGImportHeightMap : WGBehaviour {

        public GeneralLocalizations localizations;

        [SerializeField,Tooltip("maximum height to which the map will be scaled")]
        private int maxHeight;
        
        [SerializeField,Tooltip("the grayscale value which will correspond to the water level")]
        public int waterLevel;
        
        [SerializeField,Tooltip("the texture to use as heightmap")]
        public string heightTextureName=null;
        
        private byte[,] heightMap;
        
        private Texture2D loadedTexture;
        
        private HeightmapImporter heightmapImporter = new HeightmapImporter();

        private Texture2D GetTexture() {
            var heightmapProvider = GetComponent<IWGHeightmapProvider>();
            // A provider's texture wins only when it is present and not destroyed; otherwise the
            // loaded texture is used.
            return heightmapProvider?.heightmap ? heightmapProvider.heightmap : loadedTexture;
        }

        protected override WGResult DoGenerate() {
            
            loadedTexture=new Texture2D(0,0);

            // After a failed load the texture is destroyed, so it tests false and generation fails
            // unless a provider supplied an image.
            if(!heightmapImporter.LoadTexture(heightTextureName,loadedTexture)) { Destroy(loadedTexture); }

            var heightmapTexture = GetTexture();
            if (!(heightmapTexture)) { return WGResult.Fail(localizations.worldGen.invalidHeightmap); }
            
            // create heightmap array
            heightMap = new byte[World.Size, World.Size];
			for (int i = 0; i < World.Size; i++) {
				for (int j = 0; j < World.Size; j++) {
					// The u coordinate follows j, which becomes the x index, and v follows i, the
					// y index, so the image maps onto tiles without transposition.
					var color = heightmapTexture.GetPixelBilinear ((j) / (float) (World.Size), (i) / (float) (World.Size));
					// Gray equal to waterLevel gives 12; the result is clamped to 0..255
					// before the cast to byte.
					int h = 12 + Mathf.RoundToInt ((color.grayscale * 255 - waterLevel) / 255 * maxHeight);
					// Example with waterLevel 100 and maxHeight 40: a gray of 0.6 is 153, (153 -
					// 100) / 255 * 40 rounds to 8, and the result is a height of 20.
					heightMap [j, i] = (byte)Mathf.Clamp(h, 0, 255);
				}
			}
            
            // assign grass biome
			for (int i = 0; i < World.instance.size; i++) {
				for(int j=0;j<World.instance.size;j++) {
					int idx = Tile.GetIndex (j, i);
					// Every tile's biome is overwritten, so biomes set by earlier steps do not
					// survive this step.
					World.Biomes.biomes [idx] = Biome.Grass;
				}
			}
            
            // assign heights
			for(int i=0;i<World.instance.size;i++) {
				for (int j = 0; j < World.instance.size; j++) {
					World.Height.SetHeight (j, i, heightMap[j,i]);
				}
			}

			return WGResult.Success ();

        }

        // clean up created texture
        void OnDestroy() {
          if(loadedTexture) { Destroy(loadedTexture); } 
        }

    }
}
