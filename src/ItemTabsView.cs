/*
 * Keeps the tabs of one tab bar, taking tab objects from a pool and returning them on removal.
 * Each tab gets an integer id that keys three parallel dictionaries, for the tab, its content and
 * its target window, and that id is also the number a numeric tab displays. The view listens to
 * each tab's OnSelected and deselects all the others, so a click leaves one tab selected.
 * Dictionary enumeration order decides which tab counts as first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class ItemTabsView : MonoBehaviour
    {
        [SerializeField] private Pool _tabsPool;
        
        [SerializeField] private Transform _tabsRoot;

        private Dictionary<int, ItemTab> _idsToTabs = new Dictionary<int, ItemTab>();
        private Dictionary<int, object> _idsToContent = new Dictionary<int, object>();
        private Dictionary<int, IItemTabTargetWindow> _idsToWindows = new Dictionary<int, IItemTabTargetWindow>();

        public int TabsCount => _idsToTabs.Count;
        public bool HasTab(object content) => _idsToContent.ContainsValue(content);

        public ItemTab AddTab(IItemTabTargetWindow targetWindow, object content, TabType tabType = TabType.Nymeric)
        {
            ItemTab tab = _tabsPool.Take().GetComponent<ItemTab>();

            // Passing false keeps the pooled tab's local layout instead of its world position, and
            // SetAsLastSibling puts it at the end of the bar.
            tab.transform.SetParent(_tabsRoot, false);
            tab.transform.SetAsLastSibling();

            // Ids start at count + 1 and move past any live key, so a new id never matches one in use.
            // Example: ids 1,2,3, remove 2, then the new id is 4.
            int idx = _idsToTabs.Count + 1;
            while (_idsToTabs.ContainsKey(idx))
                idx++;
            _idsToTabs.Add(idx, tab);
            _idsToContent.Add(idx, content);
            _idsToWindows.Add(idx, targetWindow);
            
            // Subscribed before Initialize; both paths that return a tab to the pool unsubscribe
            // it again.
            tab.OnSelected += TabOnSelected;

            tab.Initialize(targetWindow, content, idx, tabType);

            return tab;
        }

        public void RemoveTab(object content)
        {
            // int.MinValue means not found because real ids start at 1. Content is matched by
            // reference, and unknown content makes the call a no-op.
            int idxToRemove = int.MinValue;

            foreach (KeyValuePair<int, object> pair in _idsToContent)
            {
                if (pair.Value == content)
                {
                    idxToRemove = pair.Key;
                    break;
                }
            }

            if (idxToRemove == int.MinValue)
                return;
            
            // The window is hidden before its tab goes back to the pool; RemoveTabs clears
            // everything without hiding windows.
            _idsToWindows[idxToRemove].Hide();

            _idsToTabs[idxToRemove].OnSelected -= TabOnSelected;
            _tabsPool.Put(_idsToTabs[idxToRemove].gameObject);

            _idsToTabs.Remove(idxToRemove);
            _idsToContent.Remove(idxToRemove);
            _idsToWindows.Remove(idxToRemove);
        }

        public void RefreshAllTabs()
        {
            // Only selected tabs refresh their window, but every tab redraws.
            foreach (KeyValuePair<int, ItemTab> pair in _idsToTabs)
            {
                if (pair.Value.IsSelected)
                {
                    _idsToWindows[pair.Key].Refresh(true, pair.Value);
                }
                
               pair.Value.RefreshVisual(pair.Value.IsSelected);
            }
        }

        public ItemTab FirstSelectedTab()
        {
            foreach (KeyValuePair<int, ItemTab> pair in _idsToTabs)
            {
                if (pair.Value.IsSelected)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        public void RemoveTabs()
        {
            foreach (KeyValuePair<int, ItemTab> pair in _idsToTabs)
            {
                pair.Value.OnSelected -= TabOnSelected;
                _tabsPool.Put(pair.Value.gameObject);
            }

            _idsToTabs.Clear();
            _idsToContent.Clear();
            _idsToWindows.Clear();
        }

        public void SelectAndShowFirstTab()
        {
            // The first enumerated tab is selected last, after all the others have been deselected
            // and their windows refreshed with false.
            ItemTab tabToShow = null;
            
            foreach (KeyValuePair<int, ItemTab> pair in _idsToTabs)
            {
                if (tabToShow == null)
                {
                    tabToShow = pair.Value;
                }
                else
                {
                    pair.Value.Select(false);
                }
            }
            
            if (tabToShow != null)
            {
                tabToShow.Select(true);
            }
        }

        /// <summary>
        /// The index is the tab's id, the same number AddTab passed to Initialize.
        /// </summary>
        public bool TryGetTab(int index, out ItemTab tab)
        {
            return _idsToTabs.TryGetValue(index, out tab);
        }

        /// <summary>
        /// Returns false for an unknown id with nothing changed; otherwise every other tab is
        /// deselected before the chosen one is selected.
        /// </summary>
        public bool TrySelectTabByIndex(int index)
        {
            if (!_idsToTabs.TryGetValue(index, out ItemTab tab))
            {
                return false;
            }

            foreach (KeyValuePair<int, ItemTab> pair in _idsToTabs)
            {
                if (pair.Value != tab)
                {
                    pair.Value.Select(false);
                }
            }

            if (tab != null)
            {
                tab.Select(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs when a tab reports a click or confirm, before that tab selects itself, and
        /// deselects all the rest.
        /// </summary>
        private void TabOnSelected(ItemTab obj)
        {
            foreach (KeyValuePair<int, ItemTab> kvp in _idsToTabs)
            {
                if(kvp.Value == obj)
                    continue;
                
                kvp.Value.Select(false);
            }
        }
    }
}
