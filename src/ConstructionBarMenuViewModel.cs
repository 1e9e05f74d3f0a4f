/*
 * Keeps every menu group and exposes a scrolling window of at most maxGroupCount of them as reused
 * group view models, then sizes each visible group's column count to fit the screen. Adding,
 * removing or clearing groups and scrolling all rebuild the window through UpdateVisibleGroups,
 * which ends in UpdateLayout. Adding an entry to any subscribed group reruns only UpdateLayout.
 * Close resets scrolling and drops all groups, so groups must be added again after reopening.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UI.DataBindings;


namespace ProjectAutomata {
    public class ConstructionBarMenuViewModel {
        readonly List<ConstructionBarMenuEntryGroup> _allGroups = new List<ConstructionBarMenuEntryGroup>();
        readonly List<ConstructionBarMenuEntryGroupViewModel> _groups = new List<ConstructionBarMenuEntryGroupViewModel>();
        bool _isOpen;
        int _groupIndex;


        public ConstructionBarMenuViewModel(int maxGroupCount, int scrollAmount, float entryWidth) {
            this.maxGroupCount = maxGroupCount;
            this.scrollAmount = scrollAmount;
            this.entryWidth = entryWidth;
        }

        public ConstructionBarMenuViewModel() {
        }

        public int maxGroupCount { get; set; }
        public int scrollAmount { get; set; }
        public float entryWidth { get; set; }

        /// <summary>
        /// Raises isOpenChanged only when the value actually changes.
        /// </summary>
        public bool isOpen { get => _isOpen; private set {
                if(_isOpen != value) {
                    _isOpen = value;
                    OnIsOpenChanged();
                }
            } }

        public bool canScrollLeft => _groupIndex > 0;
        /// <summary>
        /// The last window start is _allGroups.Count - maxGroupCount; for example, 5 groups shown 3
        /// at a time can start at index 0, 1 or 2.
        /// </summary>
        public bool canScrollRight => _groupIndex < _allGroups.Count - maxGroupCount;
        public bool canScrollInAnyDirection => _allGroups.Count > maxGroupCount;

        public event System.Action<ConstructionBarMenuViewModel, bool> isOpenChanged;

        public List<ConstructionBarMenuEntryGroupViewModel> groups => _groups;

        public ConstructionBarMenuEntryGroup AddGroup(string name) {
            ConstructionBarMenuEntryGroup group = new ConstructionBarMenuEntryGroup(name);
            // Subscribed so that entries added later trigger a relayout; the handler is removed
            // again in RemoveGroup and ClearGroups.
            group.entryAdded += OnEntryAdded;
            _allGroups.Add(group);
            UpdateVisibleGroups();

            return group;
        }

        public bool RemoveGroup(string groupName) {
            // Scans from the end, so with duplicate names only the most recently added match is
            // removed.
            for(int i = _allGroups.Count - 1; i >= 0; i--) {
                ConstructionBarMenuEntryGroup group = _allGroups[i];

                if (group.name == groupName) {
                    group.entryAdded -= OnEntryAdded;
                    _allGroups.RemoveAt(i);
                    UpdateVisibleGroups();
                    return true;
                }
            }

            return false;
        }

        public void ClearGroups() {
            foreach (ConstructionBarMenuEntryGroup group in _allGroups)
                group.entryAdded -= OnEntryAdded;

            _allGroups.Clear();
            UpdateVisibleGroups();
        }

        public void Open() => isOpen = true;

        public void Close() {
            isOpen = false;
            _groupIndex = 0;
            ClearGroups();
        }

        public void ScrollLeft() {
            _groupIndex = Mathf.Max(_groupIndex - scrollAmount, 0);
            UpdateVisibleGroups();
        }

        public void ScrollRight() {
            _groupIndex = Mathf.Min(_groupIndex + scrollAmount, _allGroups.Count - maxGroupCount);
            UpdateVisibleGroups();
        }

        void UpdateVisibleGroups() {
            for(int i = 0; i < maxGroupCount; i++) {
                // j indexes the full list, and the i-th visible view model is reused when it
                // exists. Example: 5 groups, maxGroupCount 3 and _groupIndex 2 show groups 2, 3
                // and 4.
                int j = i + _groupIndex;

                if (j >= _allGroups.Count)
                    break;

                ConstructionBarMenuEntryGroupViewModel groupModel;

                if(i >= groups.Count) {
                    groupModel = new ConstructionBarMenuEntryGroupViewModel();
                    groups.Add(groupModel);
                } else
                    groupModel = groups[i];

                groupModel.group = _allGroups[j];
                // Stores the position in the full list, not the visible slot.
                groupModel.index = j;
            }

            // Trims by how many were filled this pass.
            for(int i = groups.Count - 1; i >= Mathf.Max(Mathf.Min(maxGroupCount, _allGroups.Count - _groupIndex), 0); --i)
                groups.RemoveAt(i);

            UpdateLayout();
        }

        void OnEntryAdded(ConstructionBarMenuEntryGroup group, IConstructionBarMenuEntry entry) {
            UpdateLayout();
        }

        const int unset = int.MinValue;

        /// <summary>
        /// Works in three passes: give each group one column per entry, take away columns until all
        /// fit the screen width, then drop columns that add no rows.
        /// </summary>
        void UpdateLayout() {
            if(groups.Count == 0)
                return;

            int totalCount = 0;

            foreach(ConstructionBarMenuEntryGroupViewModel group in groups) {
                int count = group.entries.Count;
                totalCount += count;
                // At least one column, so an empty group still takes a slot, though it adds
                // nothing to totalCount.
                group.layoutMaxColumnCount = Mathf.Max(count, 1);
            }

            float entryWidth = this.entryWidth * GameOptions.uiScale;
            // Number of entries that fit side by side at the scaled width; for example, a 1040 px
            // screen with width 130 and scale 1 gives 8.
            int maxTotalCount = Mathf.FloorToInt(Screen.width / entryWidth);

            // Each pass takes one column from the widest group. On ties the highest-index group
            // loses first, because the scan runs backwards and replaces only on a strictly greater
            // count. With a limit of 8, groups of 6 and 4 go from 6,4 to 5,4 to 4,4.
            while(totalCount > maxTotalCount) {
                ConstructionBarMenuEntryGroupViewModel group = null;

                for(int i = groups.Count - 1; i >= 0; i--) {
                    var candidate = groups[i];
                    if(group == null || candidate.layoutMaxColumnCount > group.layoutMaxColumnCount)
                        group = candidate;
                }

                group.layoutMaxColumnCount -= 1;
                --totalCount;
            }

            // The tallest group's row count; every group may then grow to that height.
            int maxRowCount = unset;

            foreach(ConstructionBarMenuEntryGroupViewModel group in groups) {
                int rowCount = Mathf.CeilToInt((float)group.entries.Count / group.layoutMaxColumnCount);
                maxRowCount = Mathf.Max(maxRowCount, rowCount);
            }

            foreach(ConstructionBarMenuEntryGroupViewModel group in groups) {
                int columnCount = group.layoutMaxColumnCount;

                // Narrows a group while its row count stays within maxRowCount. Continuing the
                // example, maxRowCount is 2, so columns of 4 and 4 become 3 and 2.
                while(columnCount > 1) {
                    int testColumnCount = columnCount - 1;
                    int rowCount = Mathf.CeilToInt((float)group.entries.Count / testColumnCount);

                    if(rowCount <= maxRowCount)
                        columnCount = testColumnCount;
                    else
                        break;
                }

                group.layoutMaxColumnCount = columnCount;
            }
        }

        void OnIsOpenChanged() {
            isOpenChanged?.Invoke(this, _isOpen);
        }
    }
}
