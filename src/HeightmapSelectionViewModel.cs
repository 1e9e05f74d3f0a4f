/*
 * Keeps the heightmap names offered on the new-game screen and a preview texture for the current
 * pick. Awake fills the list and shows a black 1x1 texture; a null first entry stands for no
 * heightmap. Next and Prev wrap the index, write the name into the world options and start a
 * background load. Update polls that load and swaps in the decoded texture. The water level is
 * stored in the world options and copied into global shader values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
    public class HeightmapSelectionViewModel : MonoBehaviour
    {
        public List<string> heightmaps = new List<string>();
        public GeneralLocalizations localizations;
        public WorldOptionsUI worldOptions;
        private HeightmapImporter heightmapImporter = new HeightmapImporter();
        private Task<byte[][]> heightmapDataLoadingTask;
        public int selectedHeightmap;

        /// <summary>
        /// Index 0 gives the localized none text; other indices are clamped, so with 3 entries
        /// index 5 reads heightmaps[2].
        /// </summary>
        public string selectedHeightmapName => selectedHeightmap != 0 ? heightmaps[Mathf.Clamp(selectedHeightmap, 0, heightmaps.Count - 1)] : localizations.ui.none;

        public Texture2D selectedHeightmapTexture { get; protected set; }
        public bool isLoadingHeightmap => heightmapDataLoadingTask != null && !heightmapDataLoadingTask.IsCompleted;

        public double waterLevel
        {
            get => worldOptions.waterLevel;
            // Truncates toward zero, so 64.9 is stored as 64.
            set => worldOptions.waterLevel = (int)value;
        }
        
        
        private void Awake()
        {
            string heightmapsPath = System.IO.Path.Combine(Application.streamingAssetsPath, "Heightmaps");

            // Placeholder at index 0 so file names start at 1 and 0 can mean no heightmap.
            heightmaps.Add(null);

            // Keeps only .jpg and .png names, matched case-sensitively, without extension;
            // Distinct drops the repeat when a.jpg and a.png both exist.
            if (Directory.Exists(heightmapsPath))
                heightmaps.AddRange(Directory.GetFiles(heightmapsPath)
                    .Where(f => f.EndsWith(".jpg") || f.EndsWith(".png"))
                    .Select(System.IO.Path.GetFileNameWithoutExtension)
                    .Distinct());
            
            SetWaterLevel(64);

            LoadDefaultTexture();
        }

        private void OnDestroy()
        {
            if (selectedHeightmapTexture)
            {
                Destroy(selectedHeightmapTexture);
                selectedHeightmapTexture = null;
            }
        }

        private void Update()
        {
            if (heightmapDataLoadingTask != null && heightmapDataLoadingTask.IsCompleted)
            {
                // Uses the first non-null byte array; if every entry is null the current texture
                // stays.
                var data = heightmapDataLoadingTask.Result.FirstOrDefault(d => d != null);

                if (data != null)
                {
                    ClearTexture();
                    // The 0x0 size is a placeholder; LoadImage resizes the texture to the decoded
                    // image.
                    selectedHeightmapTexture = new Texture2D(0, 0, TextureFormat.ARGB32, false, true);
                    selectedHeightmapTexture.LoadImage(data);
                }

                // Clearing the task keeps the same result from being handled again next frame.
                heightmapDataLoadingTask = null;
            }
        }

        private void LoadHeightmap()
        {
            if (selectedHeightmap != 0)
            {
                heightmapDataLoadingTask = heightmapImporter.LoadTextureDataAsync(selectedHeightmapName);
            }
            else
            {
                LoadDefaultTexture();
            }
        }

        protected void ClearTexture()
        {
            if (selectedHeightmapTexture)
                Destroy(selectedHeightmapTexture);
        }

        private void LoadDefaultTexture()
        {
            ClearTexture();
            selectedHeightmapTexture = new Texture2D(1, 1);
            selectedHeightmapTexture.SetPixel(0, 0, Color.black);
            selectedHeightmapTexture.Apply();
        }

        public void NextHeightmap()
        {
            selectedHeightmap++;

            if (selectedHeightmap >= heightmaps.Count)
            {
                selectedHeightmap = 0;
            }
            
            // Stores the extension-less name, or null for index 0, in the world options.
            worldOptions.heightmap = selectedHeightmap != 0 ? selectedHeightmapName : null;
            LoadHeightmap();
        }

        public void PrevHeightmap()
        {
            selectedHeightmap--;

            if (selectedHeightmap < 0)
            {
                selectedHeightmap = heightmaps.Count - 1;
            }

            worldOptions.heightmap = selectedHeightmap != 0 ? selectedHeightmapName : null;
            LoadHeightmap();
        }

        public void SetWaterLevel(double level)
        {
            waterLevel = level;

            Shader.SetGlobalFloat("_WaterLevel", (float) waterLevel);
            Shader.SetGlobalFloat("_WorldBaseLevel", 12.0f);
        }
    }
}
