/*
 * Lists one QuestlinePanel under _root for each subscribed faction, taking panel objects from a
 * pool. Refresh returns every current panel to the pool, then rebuilds the list in the order of
 * SubscribedFactions; it runs one frame after the block is enabled. Each LateUpdate, any panel
 * reporting RefreshPerFrame is re-initialized with its faction fetched again by id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class SubscribedQuestlinesBlock : MonoBehaviour
    {
        [SerializeField]
        private Pool _pool;
        
        [SerializeField]
        private Transform _root;
        
        [Inject]
        private readonly Factions _factions;
        
        [Inject]
        private readonly SpaceTime _spaceTime;

        private readonly List<QuestlinePanel> _panels = new List<QuestlinePanel>();

        public void Refresh()
        {
            // Old panels go back to the pool before the list is cleared, so their objects can be
            // reused below.
            foreach (var panel in _panels)
                _pool.Put(panel.gameObject, false);
            _panels.Clear();

            foreach (var factionId in _factions.SubscribedFactions)
            {
                var faction = _factions.Get(factionId, true);
                var panel = _pool.Take().GetComponent<QuestlinePanel>();
                panel.Initialize(_spaceTime, faction);
                panel.transform.SetParent(_root, false);
                _panels.Add(panel);
            }

            for (var i = 0; i < _panels.Count; i++)
            {
                // Makes the child order under the root match the order of the list.
                _panels[i].transform.SetSiblingIndex(i);
            }
            
            // Moves the pool's own object after all the panels.
            _pool.transform.SetAsLastSibling();
        }

        private void OnEnable()
        {
            // Refresh runs on the next frame, not during OnEnable itself.
            StartCoroutine(DelayedRefresh());
        }

        private IEnumerator DelayedRefresh()
        {
            yield return null;
            Refresh();
        }

        private void LateUpdate()
        {
            // Panels are re-initialized in place; none are added or removed here.
            foreach (var panel in _panels)
                if (panel.RefreshPerFrame)
                {
                    var faction = _factions.Get(panel.FactionId, true);
                    panel.Initialize(_spaceTime, faction);
                }
            
        }
    }
}
