/*
 * Base for a settings page. Show and Hide switch the page object and its tab button border,
 * ignoring calls that would not change visibility. Subclasses report edits through
 * RaiseSettingsChanged and restore defaults by overriding ResetToDefault.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class GameSettingsPage : MonoBehaviour
    {
        [SerializeField] private ESettingsPage _page;
        [SerializeField] private Image _pageButtonBorder;
        [SerializeField] protected ScrollRect _scrollRect;
        
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action OnSettingsChanged = () => {};
        
        public ESettingsPage Page => _page;
        public bool IsShow => gameObject.activeSelf;

        public virtual void Show()
        {
            if (gameObject.activeSelf)
                return;

            gameObject.SetActive(true);
            _pageButtonBorder.enabled = true;
            // Vector2.up, which is (0,1), scrolls the content back to its top each time the page
            // opens.
            _scrollRect.normalizedPosition = Vector2.up;
        }
        
        public virtual void Hide()
        {
            if (!gameObject.activeSelf)
                return;

            gameObject.SetActive(false);
            _pageButtonBorder.enabled = false;
        }
        
        public virtual void ResetToDefault()
        {
        }

        protected void RaiseSettingsChanged()
        {
            OnSettingsChanged();
        }
        
        /// <summary>
        /// Clears old custom transitions, then links each Navigable under the scroll content in
        /// hierarchy order. For A, B, C: A goes Down to B, B goes Up to A and Down to C, and C goes
        /// Up to B.
        /// </summary>
        protected void RefreshNavigationTransitions()
        {
            var graphics = _scrollRect.content.GetComponentsInChildren<Navigable>();
            for (var i = 0; i < graphics.Length; i++)
            {
                graphics[i].ClearCustomTransitions();
                
                if (i < graphics.Length - 1)
                    graphics[i].AddCustomTransition(Direction.Down, graphics[i + 1]);
                
                if (i > 0)
                    graphics[i].AddCustomTransition(Direction.Up, graphics[i - 1]);
            }
        }
    }
}
