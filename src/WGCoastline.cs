/*
 * Turns chosen map sides into coast by lowering terrain heights and marking tiles as shore along
 * each side. DoGenerate picks the settings entry for the current world size, sets the shared shore
 * margin and then either builds the single debug edge or builds a configured number of distinct
 * random edges. GenerateCoastline gathers the tiles along one edge, draws a per-tile coast width
 * as a slow random walk, and then walks inland from each edge tile to write biome and height. The
 * chosen edges and the settings are stored statically or on the instance for later generation
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    public class WGCoastline : WGBehaviour {
        [Serializable]
        public class SettingEntry {
            public int worldSize;
            public int minCoastWidth = 3;
            public int maxCoastWidth = 10;
            public int shoreTilesInland = 2;

            public int minTilesBetweenChangeWidth = 5;
            [Range(0.0f, 1.0f)]
            public float widthChangeProbability = 0.25f;
        }

        public enum CoastAmount {
            None = 0, One = 1, Two = 2, Three = 3
        }

        /// <summary>
        /// This is set only by the random-edge path; with fixedEdge enabled it keeps whatever value
        /// it had before.
        /// </summary>
        public static Direction[] generatedCoastlines; //sides of the map the coastlines were generated along: 0 to 4
        public static int shoreMargin; //max coast width + 5

        public static WGCoastline instance;

        public WGCoastline.SettingEntry[] settings;

        [WGBehaviourUserEnumField(name = "Coast amount", presetName = "Coast amount",
            presets = new string[] { "0", "1", "2", "3" },
            presetValues = new object[] { WGCoastline.CoastAmount.None, WGCoastline.CoastAmount.One, WGCoastline.CoastAmount.Two, WGCoastline.CoastAmount.Three },
            standardPresetValue = 2)]
        public WGCoastline.CoastAmount coasts;

        [Header("Debug")]
        public Direction coastEdge; //debug use only
        public WGCoastline.SettingEntry setting;
        public bool fixedEdge; //debug use: if true, generate only that edge coast
        /// <summary>
        /// The edge tiles of every coast generated so far, without duplicates.
        /// </summary>
        public int[] coastTiles;

        protected override WGResult DoGenerate () {
            WGCoastline.SettingEntry settingEntry = null;
            foreach (WGCoastline.SettingEntry entry in settings) {
                if (entry.worldSize == World.Size) {
                    settingEntry = entry;
                    break;
                }
            }
            if (settingEntry == null) {
                Debug.LogError (string.Format ("Could not find coastline setting for map size of {0}. Using closest setting.", World.Size));
                // When no entry matches exactly, the entry whose worldSize has the smallest
                // absolute difference from World.Size is used.
                settingEntry = settings.FindMin(e => Mathf.Abs(e.worldSize - World.Size));
            }
            shoreMargin = settingEntry.maxCoastWidth + 5;

            setting = settingEntry;

            if (fixedEdge) {
                GenerateCoastline(coastEdge);
                return WGResult.Success ();
            } else {
                instance = this;
                List<Direction> availableEdges = new List<Direction>() { Direction.East, Direction.South, Direction.West, Direction.North };
                List<Direction> coastEdges = new List<Direction>();
                byte coastsToGenerate = (byte)coasts;
                for (int i = 0; i < coastsToGenerate; i++) {
                    // Each chosen edge is removed from the pool, so at most three distinct sides
                    // can become coast.
                    Direction randomEdge = availableEdges.RandomItemAndRemove ();
                    coastEdges.Add (randomEdge);
                    GenerateCoastline (randomEdge);
                }
                generatedCoastlines = coastEdges.ToArray ();
                return WGResult.Success ();
            }
        }

        void GenerateCoastline(Direction dir) {
            //1. SHORE PRE-EXPANSION
            int[] dirTiles = new int[World.Size];
            Debug.Log ("Coastline: " + dir + " " + Tile.InvertDirection (dir));
            Direction oppDir = Tile.InvertDirection (dir);
            int edgeOffset = 0;
            switch (dir) {
            case Direction.West:
                for (int i = 0; i < dirTiles.Length; i++) {
                    dirTiles [i] = Tile.GetIndex (0, i);
                }
                break;
            case Direction.East:
                for (int i = 0; i < dirTiles.Length; i++) {
                    dirTiles [i] = Tile.GetIndex (World.Size - 1, i);
                }
                edgeOffset = -1;
                break;
            case Direction.South:
                for (int i = 0; i < dirTiles.Length; i++) {
                    dirTiles [i] = Tile.GetIndex (i, 0);
                }
                break;
            case Direction.North:
                for (int i = 0; i < dirTiles.Length; i++) {
                    dirTiles [i] = Tile.GetIndex (i, World.Size - 1);
                }
                // The biome write below uses the tile index shifted by this offset, while the
                // height write uses the unshifted index.
                edgeOffset = -World.Size;
                break;
            }
            if (coastTiles == null) {
                coastTiles = dirTiles;
            } else {
                coastTiles = coastTiles.Concat(dirTiles).Distinct().ToArray();
            }
            System.Random rnd = World.instance.deterministicRandom;
            int[] tileWidths = new int[dirTiles.Length];
            // The upper bound of Next is exclusive, so the + 1 makes maxCoastWidth itself
            // possible.
            int currentWidth = rnd.Next (setting.minCoastWidth, setting.maxCoastWidth + 1);
            int widthChangeDebounceTimer = 0;
            for (int i = 0; i < dirTiles.Length; i++) {
                tileWidths [i] = currentWidth;
                widthChangeDebounceTimer++;
                // A change is possible only after more than minTilesBetweenChangeWidth tiles since
                // the last change; with the default of 5, the timer must reach 6. A change is
                // assigned after the current tile's width, so it first affects the next tile.
                if (widthChangeDebounceTimer > setting.minTilesBetweenChangeWidth && rnd.NextDouble () < setting.widthChangeProbability) {
                    bool canDecrease = currentWidth > setting.minCoastWidth;
                    bool canIncrease = currentWidth < setting.maxCoastWidth;
                    int changeDir = 0;
                    // The width moves by one step, in a random direction when both are possible,
                    // and otherwise in the only direction that stays within the minimum and
                    // maximum.
                    if (canDecrease && canIncrease)
                        changeDir = rnd.NextDouble () < 0.5 ? -1 : 1;
                    else if (canDecrease)
                        changeDir = -1;
                    else if (canIncrease)
                        changeDir = 1;
                    currentWidth += changeDir;
                    widthChangeDebounceTimer = 0;
                }
            }
            for (int i = 0; i < dirTiles.Length; i++) {
                Int2 tileCo = Tile.GetCoordinates (dirTiles [i]);
                int width = tileWidths [i];
                // Example with width 4 and shoreTilesInland 2: j runs from 0 to 5 and gives target
                // heights 8, 9, 10, 11, 12 and 12, where the last is clamped from 13.
                for (int j = 0; j < width + setting.shoreTilesInland; j++) {
                    if (Tile.IsValid (tileCo)) {
                        int tile = Tile.GetIndex (tileCo);
                        World.Biomes.biomes [tile + edgeOffset] = Biome.Shore;
                        // Taking the minimum with the existing height means a coast only ever
                        // lowers terrain, and overlapping coasts keep the lower value.
                        World.Height.SetHeightTile (tile, (byte)Mathf.Min (Mathf.Clamp (12 - (width - j), 0, 12), World.Height.GetHeightTile (tile)));
                    }
                    // The walk moves away from the edge, and steps that leave the map are skipped
                    // by the validity check.
                    tileCo += Tile.dir4I [(byte)oppDir];
                }
            }
        }
    }
}
