/*
 * Drives highlighting for a building and for buildings created in its context. It gathers
 * HighlightedObject components, whose enabled state, color and strength it sets, and TileHighlight
 * components, whose visibility it switches. OnCreated collects components from the building's own
 * hierarchy. OnBuildingCreatedInContext adds a context building and drops its components again
 * when that building is demolished. The last requested visibility is kept, so highlights loaded or
 * initialized later pick up the current tile setting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingOutline : MonoBehaviour, IBuildingCreatedCallbackReceiver
    {
        private List<HighlightedObject> _highlightedObjects = new List<HighlightedObject>();
        private List<TileHighlight> _tileHighlights = new List<TileHighlight>();
        /// <summary>
        /// obj1 is the object-highlight flag and obj2 the tile-highlight flag, as last set by
        /// ToggleHighlight; both start false.
        /// </summary>
        private Tuple<bool, bool> visualState = new Tuple<bool, bool>(false, false);

        private void LoadTileHighlight(GameObject go)
        {
            var newHlList = go.GetComponentsInChildren<TileHighlight>();
            // Appended without a duplicate check, so rescanning an object can list a highlight
            // twice.
            _tileHighlights.AddRange(newHlList);
            // Loops over the whole list, so a highlight initialized since its load gets the current
            // visibility; the handler is removed before it is added, so each highlight holds it once.
            foreach (var hl in _tileHighlights)
            {
                hl.initialized -= UpdateHighlighedObjects;
                hl.initialized += UpdateHighlighedObjects;
                hl.ChangeVisibility(visualState.obj2);
                // A tile highlight's own HighlightedObject is taken out of the object list if
                // present, so ToggleHighlight and the color setters leave it to the tile
                // highlight.
                if (hl.tilehightlightGo)
                {
                    var h = hl.tilehightlightGo?.GetComponent<HighlightedObject>();
                    if (h)
                        _highlightedObjects.Remove(h);
                }
            }

            // Sorted by highlightValue, highest first.
            _tileHighlights.Sort((th1, th2) => th2.highlightValue.CompareTo(th1.highlightValue));
        }


        private void UpdateHighlighedObjects(GameObject obj)
        {
            // Destroyed highlights compare equal to null and are dropped first. The i-- keeps the
            // index on the element that moved into the removed slot.
            for (int i = 0; i < _tileHighlights.Count; i++)
            {
                if (_tileHighlights[i] == null)
                    _tileHighlights.RemoveAt(i--);
            }

            // The object passed by the initialized event is then scanned as if it were a newly
            // created building.
            LoadTileHighlight(obj);
        }

        public void OnBuildingCreatedInContext(Building building)
        {
            _highlightedObjects.Add(building.GetComponent<HighlightedObject>());
            var mo = building.GetComponent<BuildingModuleOutline>();
            mo?.Init(this);
            // The subscription lets both lists shed this building's components once it is
            // demolished.
            building.onDemolish += ContextBuildingDemolished;
            LoadTileHighlight(building.gameObject);
        }

        public void SetObjectHighlightStrength(int value)
        {
            foreach (var ho in _highlightedObjects)
            {
                ho.highlightStrenght = value;
                ho.ForceUpdate();
            }
        }

        public void SetObjectHighlightColor(Color color)
        {
            foreach (var ho in _highlightedObjects)
            {
                ho.highlightColor = color;
                ho.ForceUpdate();
            }
        }

        public void SetObjectHighlightColorToDefault()
        {
            foreach (var ho in _highlightedObjects)
            {
                ho.SetHighlightColorToDefault();
                ho.ForceUpdate();
            }
        }

        public void ToggleHighlight(bool show, bool showTiles)
        {
            // Stored first, so highlights loaded later get the same tile visibility.
            visualState.obj1 = show;
            visualState.obj2 = showTiles;
            foreach (var t in _tileHighlights)
            {
                if (t)
                    t.ChangeVisibility(showTiles);
            }

            foreach (var h in _highlightedObjects)
            {
                if (h)
                    h.enabled = show;
            }
        }

        private void ContextBuildingDemolished(Building building, IActor demolisher, IActor owner)
        {
            var hO = building.GetComponent<HighlightedObject>();
            if (hO)
                _highlightedObjects.Remove(hO);

            var highlights = building.gameObject.GetComponentsInChildren<TileHighlight>();
            foreach (var h in highlights)
                _tileHighlights.Remove(h);
        }

        public void OnCreated(Building building)
        {
            // Collects from this object's whole hierarchy when the building itself is created.
            _highlightedObjects.AddRange(GetComponentsInChildren<HighlightedObject>());
            LoadTileHighlight(this.gameObject);
        }
    }
}
