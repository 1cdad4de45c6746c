/*
 * Builds one palette icon per item record, passing itself as each icon's listener, so a clicked
 * icon's ItemSelected call is raised again as OnItemSelected with that item's id.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Lists every item; a click raises OnItemSelected with its id.
    /// </summary>
    public class ItemPalettePanel : MonoBehaviour, IItemPaletteIconListener
    {
        [SerializeField] private ItemPaletteIcon _iconPrefab;
        [SerializeField] private Transform _iconsParent;

        /// <summary>
        /// Starts with an empty handler, so ItemSelected can raise it before anyone subscribes.
        /// </summary>
        public event Action<string> OnItemSelected = a => { };

        public void Initialize(ItemsCollection items)
        {
            foreach (var record in items.Records)
            {
                Instantiate(_iconPrefab, _iconsParent, false).Initialize(record, this);
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ItemSelected(string id)
        {
            OnItemSelected(id);
        }
    }
}
