/*
 * Shows the items lying on one map cell in the editor: a single item's icon and shadow, or a
 * shared stack sprite once Items holds more than one id. Initialize resets the list to one id and
 * draws it. Items is public, so after it changes Refresh must run for the sprites to match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    
    public class ItemEditorView : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _itemSpriteRenderer;        
        [SerializeField] private SpriteRenderer _shadowRenderer;
        [SerializeField] private Sprite _multipleItemsSprite;
        [SerializeField] private Sprite _multipleItemsShadowSprite;
        [Inject(false)] private readonly MapRenderer _mapRenderer;
        public CellPosition pos;
        
        public void Initialize(string itemId, int x, int y)
        {
            pos = new CellPosition(x,y);
            Items.Clear();
            Items.Add(itemId);
            Refresh();
        }

        public void Refresh()
        {
            // Re-enabled on every refresh, because only the plain-item branch below can turn it
            // off, when the item has no floor shadow.
            _shadowRenderer.enabled = true;
            transform.position = _mapRenderer.ConvertPosToWorld(pos,new Vector2(0,-0.06f));
            if (Items.Count > 1)
            {
                _itemSpriteRenderer.sprite = _multipleItemsSprite;
                _shadowRenderer.sprite = _multipleItemsShadowSprite;
            }
            else
            {
                // Reads Items[0], so Refresh on an empty list throws; Initialize always leaves
                // exactly one id.
                var itemContentDescriptor = Data.Items.GetRecord(Items[0],true).ItemDesc;
                if (itemContentDescriptor is IAnimatedItemDescriptor idesc)
                {
                    // Animated items show only their first frame here.
                    _itemSpriteRenderer.sprite = idesc.icons[0];
                    _shadowRenderer.sprite = idesc.shadows[0];
                }
                else
                {
                    _itemSpriteRenderer.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveSmallIcon(itemContentDescriptor); 
                    _shadowRenderer.sprite = itemContentDescriptor.ShadowOnFloor;
                    _shadowRenderer.enabled = itemContentDescriptor.ShadowOnFloor != null;
                }
            }
            
        }
        
        public List<string> Items = new List<string>();
    }
}
