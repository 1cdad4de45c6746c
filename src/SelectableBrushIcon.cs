using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    /// <summary>
    /// Base of the editor's brush icons: each carries the brush mode it paints with, shows a frame
    /// while selected and tells its listener when clicked.
    /// </summary>
    public abstract class SelectableBrushIcon : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private GameObject _selectedFrame;

        public TileBrushMode BrushMode { get; protected set; }
        public bool IsSelected { get; private set; }

        public void Select(bool value)
        {
            IsSelected = value;
            _selectedFrame.SetActive(value);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Clicked();
        }

        /// <summary>
        /// Called on click; ignored by an icon that has no listener yet.
        /// </summary>
        protected abstract void Clicked();
    }
}
