/*
 * Builds one icon for each monster class record under the icons parent, with this panel as its
 * listener. An icon click comes back through MonsterSelected and goes out as OnMonsterSelected. A
 * second Initialize call adds another set of icons, because the existing children are not removed.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Lists every monster class; a click raises OnMonsterSelected with its id.
    /// </summary>
    public class MonsterPalettePanel : MonoBehaviour, IMonsterPaletteIconListener
    {
        [SerializeField] private MonsterPaletteIcon _iconPrefab;
        [SerializeField] private Transform _iconsParent;

        /// <summary>
        /// The empty default handler lets the event be raised without a null check, even when
        /// nothing has subscribed.
        /// </summary>
        public event Action<string> OnMonsterSelected = a => { };

        public void Initialize(ConfigRecordCollection<MobClassRecord> mobClasses)
        {
            foreach (var record in mobClasses.Records)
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

        public void MonsterSelected(MonsterPaletteIcon icon, string id)
        {
            OnMonsterSelected(id);
        }
    }
}
