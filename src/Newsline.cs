/*
 * Keeps the visible strip of news icons in step with the news list. Icons come from a pool, are
 * parented under a root in arrival order, and go back to the pool when removed. On enable the
 * strip is rebuilt from every stored news event. Each icon is marked subscribed when any of its
 * factions is in the player's subscribed list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class Newsline : MonoBehaviour
    {
        [SerializeField] private Pool _newsPool;
        [SerializeField] private Transform _newsRoot;
        [Inject] private readonly Factions _factions;
        [Inject] private readonly TravelMetadata _travelMetadata;
        [Inject] private readonly News _news;
        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly Stations _stations;
        private readonly List<NewsIcon> _icons = new List<NewsIcon>();
        /// <summary>
        /// Set through ConfigureAddEvents. While it is true, AddEvent ignores new events, and
        /// because OnEnable still clears the strip first, enabling the strip leaves it empty.
        /// </summary>
        private bool _skipCreatingEvents;

        public void ConfigureAddEvents(bool addEvents)
        {
            _skipCreatingEvents = !addEvents;
        }

        /// <summary>
        /// Re-runs Initialize on every icon with a freshly computed subscription flag, so colours
        /// and tooltips follow changes to the subscribed list.
        /// </summary>
        public void RefreshAllEvents()
        {
            foreach (var icon in _icons)
            {
                var isSubscribed = false;
                foreach (var id in icon.NewsEvent.Factions)
                {
                    if (_factions.SubscribedFactions.IndexOf(id) != -1)
                    {
                        isSubscribed = true;
                        break;
                    }
                }

                icon.Initialize(_spaceTime, _travelMetadata, icon.NewsEvent, _stations, isSubscribed,
                    _factions.SubscribedFactions);
            }
        }

        public void AddEvent(NewsEvent newsEvent)
        {
            // Events that arrive while the strip is inactive are dropped; OnEnable picks them up
            // again from the news list.
            if (!gameObject.activeSelf || _skipCreatingEvents)
            {
                return;
            }

            if (!NewsSystem.IsNewsRelevant(_spaceTime, _stations, newsEvent))
            {
                return;
            }

            var icon = _newsPool.Take().GetComponent<NewsIcon>();
            icon.transform.SetParent(_newsRoot, false);
            // New icons go last, so the newest event sits at the end and GetBottomNavigable
            // returns it.
            icon.transform.SetAsLastSibling();

            // A single subscribed faction among the event's factions marks the whole icon as
            // subscribed.
            var isSubscribed = false;
            foreach (var id in newsEvent.Factions)
            {
                if (_factions.SubscribedFactions.IndexOf(id) != -1)
                {
                    isSubscribed = true;
                    break;
                }
            }

            icon.Initialize(_spaceTime, _travelMetadata, newsEvent, _stations, isSubscribed, _factions.SubscribedFactions);

            _icons.Add(icon);
        }

        public Navigable GetBottomNavigable()
        {
            if (_icons.Count == 0)
            {
                return null;
            }

            return _icons[_icons.Count - 1];
        }

        public void RemoveEvent(NewsEvent newsEvent)
        {
            for (var i = 0; i < _icons.Count; i++)
            {
                // Removes only the first icon showing this event. Its event is cleared before
                // pooling so the pooled icon ignores language changes.
                if (_icons[i].NewsEvent == newsEvent)
                {
                    _icons[i].NewsEvent = null;
                    _newsPool.Put(_icons[i].gameObject);
                    _icons.Remove(_icons[i]);

                    break;
                }
            }
        }

        public void RemoveAllEvents()
        {
            // Clears each icon's event and returns the icon to the pool, then empties the list in
            // one step.
            for (var i = 0; i < _icons.Count; i++)
            {
                _icons[i].NewsEvent = null;
                _newsPool.Put(_icons[i].gameObject);
            }

            _icons.Clear();
        }

        private void OnEnable()
        {
            RemoveAllEvents();

            foreach (var newsEvent in _news.Values)
            {
                AddEvent(newsEvent);
            }
        }
    }
}
