using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// A monster class in the editor: the current monster brush in the tools column, or one entry
    /// of the monster palette.
    /// </summary>
    public class MonsterPaletteIcon : SelectableBrushIcon
    {
        [SerializeField] private Text _label;

        private IMonsterPaletteIconListener _listener;
        private string _id;

        public void Initialize(MobClassRecord record, IMonsterPaletteIconListener listener)
        {
            _id = record.Id;
            _listener = listener;
            BrushMode = TileBrushMode.Monsters;
            _label.text = record.Id;
        }

        protected override void Clicked()
        {
            _listener?.MonsterSelected(this, _id);
        }
    }
}
