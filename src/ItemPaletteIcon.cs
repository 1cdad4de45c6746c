using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// An item in the editor: the current item brush in the tools column, or one entry of the item
    /// palette.
    /// </summary>
    public class ItemPaletteIcon : SelectableBrushIcon
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _label;

        private IItemPaletteIconListener _listener;
        private string _id;

        public void Initialize(BasePickupItemRecord record, IItemPaletteIconListener listener)
        {
            _id = record.Id;
            _listener = listener;
            BrushMode = TileBrushMode.Item;
            _icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveSmallIcon(record.ItemDesc);
            _label.text = record.Id;
        }

        protected override void Clicked()
        {
            _listener?.ItemSelected(_id);
        }
    }
}
