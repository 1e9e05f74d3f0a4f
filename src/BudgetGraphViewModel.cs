/*
 * Draws budget entries onto one graph per entry type and shows a tooltip for the hovered line.
 * SetBudgetEntries swaps the entry collections, moving its event subscriptions from the old
 * entries to the new ones, then redraws. A period change or an entry being enabled or disabled
 * also redraws. UpdateGraph rebuilds _entryMap from the line ids that DrawData returns, and both
 * hover paths look entries up through that map, so they only resolve lines from the latest redraw.
 * Awake must fill the type-to-graph table before any redraw.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

namespace ProjectAutomata
{    
    public class BudgetGraphViewModel : MonoBehaviour
    {
        [System.Serializable]
        public class GraphInfo
        {
            public UIGraph graph;
            public BudgetViewModelEntry.EntryType entryType;
        }

        /// <summary>
        /// Filled once from graphInfo in Awake. Dictionary.Add throws if two GraphInfo items share
        /// an entry type.
        /// </summary>
        Dictionary<BudgetViewModelEntry.EntryType, UIGraph> _graphs = new Dictionary<BudgetViewModelEntry.EntryType, UIGraph>();
        /// <summary>
        /// Maps each drawn line's id to its entry. It is cleared and refilled on every UpdateGraph.
        /// </summary>
        Dictionary<string, BudgetViewModelEntry> _entryMap = new Dictionary<string, BudgetViewModelEntry>();

        List<BudgetVMEntryCollection> _collections;

        /// <summary>
        /// Defaults to a three-month window until SetDataPediod supplies another.
        /// </summary>
        GamePeriod _gamePeriod = new GamePeriod(0, 3, 0);

        BudgetViewModelEntry _hoveredEntry;

        public RectTransform _tooltipParent;

        public GraphInfo[] graphInfo;

        private void Awake()
        {
            foreach (var info in graphInfo)
            {
                _graphs.Add(info.entryType, info.graph);
            }
        }

        public void SetBudgetEntries(List<BudgetVMEntryCollection> budgetVMEntryCollections)
        {
            // Unsubscribing the old entries first keeps them from triggering redraws or hover
            // changes after they are replaced.
            if (_collections != null)
            {
                foreach (var collection in _collections)
                {
                    foreach (var entry in collection.entries)
                    {
                        entry.OnEnabledChanged -= BudgeEntryStatusChanged;
                        entry.OnHoverChanged -= BudgetHoverChanged;
                    }
                }
            }

            _collections = budgetVMEntryCollections;

            if (_collections != null)
            {
                foreach (var collection in _collections)
                {
                    foreach (var entry in collection.entries)
                    {
                        entry.OnEnabledChanged += BudgeEntryStatusChanged;
                        entry.OnHoverChanged += BudgetHoverChanged;
                    }
                }
            }

            UpdateGraph();
        }

        public void SetDataPediod(GamePeriod period)
        {
            // Only the length in days is compared, so a different period of equal length does not
            // redraw.
            if (_gamePeriod.CountDays() != period.CountDays())
            {
                _gamePeriod = period;
                UpdateGraph();
            }
        }

        public void LineHovered(string id, Vector2 closestPoint)
        {
            // The tooltip and the previous highlight are always dropped first, so an id that is
            // not in the map just hides them.
            SimpleTooltip.CloseTooltip();

            if (_hoveredEntry != null)
            {
                _hoveredEntry.hovered = false;
            }

            // On a miss TryGetValue sets _hoveredEntry to null, so the next call has nothing to
            // unmark.
            if (_entryMap.TryGetValue(id, out _hoveredEntry))
            {
                _hoveredEntry.hovered = true;
                var graph = _graphs[_hoveredEntry.entryType];
                _tooltipParent.localPosition = graph.TransformPoint(closestPoint);

                // closestPoint.y is passed as the value to format, so the point is in the graph's
                // data units.
                SimpleTooltip.OpenTooltip(_hoveredEntry.FormatData(closestPoint.y), _tooltipParent, Vector3.up * 100);
            }            
        }

        public void UpdateGraph()
        {
            if (_collections != null)
            {
                // The horizontal range is built from these dates' day counts, matching the
                // day-count x values the entries produce.
                GameDate fromDate = TimeManager.instance.today - _gamePeriod;
                GameDate toDate = TimeManager.instance.today;

                _entryMap.Clear();                
                foreach (var graphPair in _graphs)
                {
                    var graph = graphPair.Value;

                    // Gathers the points of every enabled entry of this graph's type, with
                    // duplicate points removed. They are used only to find the highest y.
                    var data = _collections.SelectMany
                        (bvme => bvme.entries).Where(en => en.entryType == graphPair.Key).SelectMany(entr => !entr.enabled ? new List<Vector2>() : entr.historicalData).Distinct().ToList();

                    graph.ClearAllData();

                    // With no points the maximum is 0, which takes the hide branch below.
                    float maxValue = data.Count <= 0 ? 0 : data.Max(el => el.y);

                    if (maxValue > 0f)
                    {
                        graphPair.Value.gameObject.SetActive(true);

                        // The vertical axis always starts at zero, e.g. a highest value of 250
                        // gives an axis from 0 to 250.
                        graph.verticalRange = new RangedFloat(0, maxValue);
                        graph.horizontalRange = new RangedFloat(fromDate.CountDays(), toDate.CountDays());

                        graph.InitializeGraph();

                        foreach (var collection in _collections)
                        {
                            foreach (var entry in collection.entries)
                            {
                                // Entries with no points get no line and no id, so they cannot be
                                // hovered.
                                if (entry.entryType == graphPair.Key && entry.enabled && entry.historicalData.Count > 0)
                                {
                                    _entryMap.Add(graph.DrawData(entry.historicalData, entry.color, hovered: entry.hovered), entry);
                                }
                            }
                        }
                    }
                    else if(graphPair.Key != BudgetViewModelEntry.EntryType.Currency)
                    {
                        // Every graph type except Currency is hidden when nothing rises above
                        // zero. The Currency graph stays active but cleared.
                        graphPair.Value.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void BudgetHoverChanged(BudgetViewModelEntry entry, bool hover)
        {
            UIGraph graph = null;
            // Nothing is looked up while no lines are drawn.
            if (_entryMap.Count > 0)
            {
                if (_graphs.TryGetValue(entry.entryType, out graph) && entry.historicalData.Count > 0)
                {
                    // The map is searched by value to find the entry's line id. An empty id when
                    // hover ends clears the highlight.
                    graph.HoverLine(hover ? _entryMap.FirstOrDefault(kv => kv.Value.Equals(entry)).Key : string.Empty);
                }
            }
        }

        private void BudgeEntryStatusChanged(BudgetViewModelEntry entry, bool enabled)
        {
            // Any enable toggle redraws every graph, because the highest value, and so the
            // vertical range, may change.
            UpdateGraph();
        }
    }
}
