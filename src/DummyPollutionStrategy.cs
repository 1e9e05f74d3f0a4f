/*
 * Serves pollution from a texture rather than a simulation. At world ready it keeps, or creates, a
 * square texture of World.Size, optionally filled with Perlin noise, and GetPollution reads a
 * pixel's red channel. Registered polluter and cleaner tiles are only kept in lists. Each
 * UpdatePollution paints cleaners and then polluters, so a tile in both lists ends up
 * polluterColor. Radius, amount, rate and terrain arguments are ignored, and cleaning queries
 * return 0.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{
    public class DummyPollutionStrategy : PollutionStrategyBase
    {
        public bool generateNoise;

        public Texture2D pollutionTexture;
        public Color cleanerColor;
        public Color polluterColor;

        [Range(0.1f, 1f)]
        public float colorRange = 1;
        [Range(2, 255)]
        public int colors = 255;

        [Header("Noise Parameters")]
        [Range(1, 20)]
        public int noiseOctaves;
        [Range(0, 10)]
        public float noisePersistance;
        [Range(-0.5f, 0.5f)]
        public float colorOffset;
        public Vector2 noiseDirection = Vector2.up;
        PerlinNoise _noise = new PerlinNoise();
        NativeArray<Color32> _pixels;
        Vector2 _noiseOffset = Vector2.zero;

        public override NativeArray<Color32> nativeData => _pixels;

        List<Vector2Int> _polluterTiles = new List<Vector2Int>();
        List<Vector2Int> _cleanerTiles = new List<Vector2Int>();
        Material _debugMaterial;

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // nativeData exposes this buffer. Only GenerateTexure writes to it, so if an existing
            // texture is kept the buffer stays zeroed, and tiles painted in UpdatePollution never
            // appear in it.
            _pixels = new NativeArray<Color32>(World.SizeIndex, Allocator.Persistent);
            // A new texture is made when noise is requested, or when the assigned texture is
            // missing or is not World.Size on both sides.
            if (generateNoise || pollutionTexture == null || pollutionTexture.width != World.Size || pollutionTexture.height != World.Size)
            {
                Debug.LogWarning("Warning pollution texture doesn't fit to world or is not preset. Creating new texture");
                pollutionTexture = new Texture2D(World.Size, World.Size, TextureFormat.RGBA32, false);
                pollutionTexture.filterMode = FilterMode.Bilinear;
                GenerateTexure();
            }

            base.OnWorldBecameReady(isLoadedFromSavegame);
        }

        public override float GetPollution(int x, int y)
        {
            return pollutionTexture.GetPixel(x, y).r;
        }
        public override Texture GetTexture()
        {
            return pollutionTexture;
        }

        public override void RegisterPolluter(List<Vector2Int> coords, float rate)
        {
            _polluterTiles.AddRange(coords);
        }
        public override void RegisterCleaner(List<Vector2Int> coords, int radius, float amount, PollutionManager.Terrain terrain)
        {
            _cleanerTiles.AddRange(coords);
        }
        public override void RemovePolluter(List<Vector2Int> list)
        {
            // Removes every stored coordinate found in the list, including duplicates left by
            // repeated registrations.
            _polluterTiles.RemoveAll(v => list.Contains(v));
        }

        public override void RemoveCleaner(List<Vector2Int> affectedTiles, int radius, float amount, PollutionManager.Terrain terrain)
        {
            _cleanerTiles.RemoveAll(v => affectedTiles.Contains(v));
        }

        public override void RegisterCleanerSingleTile(Vector2Int coord, float amount)
        {
            _cleanerTiles.Add(coord);
        }

        public override void RemoveOneTileCleaner(Vector2Int coord, float amount)
        {
            // Removes only the first matching entry.
            _cleanerTiles.Remove(coord);
        }
        public override void UpdatePollution(GameDate gd)
        {
            // Moving the noise offset by noiseDirection on each update scrolls the pattern. The
            // IsCreated check keeps this from running before world ready has allocated _pixels.
            if (generateNoise && pollutionTexture != null && _pixels.IsCreated)
            {
                _noise.offset += noiseDirection;
                GenerateTexure();
            }

            foreach (var cleaner in _cleanerTiles)
            {
                pollutionTexture.SetPixel(cleaner.x, cleaner.y, cleanerColor);
            }

            foreach (var polluter in _polluterTiles)
            {
                pollutionTexture.SetPixel(polluter.x, polluter.y, polluterColor);
            }
            pollutionTexture.Apply();
        }
        public override void Cleanup()
        {

        }

        public override float GetPassiveCleaning(int x, int y)
        {
            return 0;
        }

        public override float GetCleaning(int x, int y)
        {
            return 0;
        }

        void GenerateTexure()
        {
            // This is the width of each grey step. Integer division gives 1 for both colors = 255
            // and colors = 128, and 127 for colors = 2.
            int colorStepRange = 255 / colors;
            for (int i = 0; i < pollutionTexture.width; i++)
            {
                for (int j = 0; j < pollutionTexture.height; j++)
                {
                    float sample = Mathf.Clamp01(colorOffset + _noise.Sample((float)i / pollutionTexture.width, (float)j / pollutionTexture.height, noiseOctaves, noisePersistance));
                    // Maps the sample from a band of width colorRange centred on 0.5 onto 0..255.
                    // With colorRange 0.5, a sample of 0.25 or less gives 0, 0.5 gives 127, and
                    // 0.75 or more gives 255.
                    byte sampleValue = (byte)(Mathf.InverseLerp(0.5f - colorRange * 0.5f, 0.5f + colorRange * 0.5f, sample) * 255);
                    // Quantizes by integer division and then scaling. With colorStepRange 127, a
                    // value of 200 becomes 200 / 127 = 1, then 1 × 126 = 126; with colorStepRange
                    // 1 the value is unchanged.
                    sampleValue = (byte)(sampleValue / Mathf.Max(1, colorStepRange) * Mathf.Max(colorStepRange - 1, 1));
                    var color = new Color32(sampleValue, sampleValue, sampleValue, sampleValue);
                    // The index j * width + i stores pixels row by row, the same order as the
                    // texture's own pixel data.
                    _pixels[j * pollutionTexture.width + i] = color;
                    pollutionTexture.SetPixel(i, j, color);
                }
            }

            pollutionTexture.Apply();
        }

        public override void SetTrafficData(NativeArray<float> trafficData)
        { }
    }
}
