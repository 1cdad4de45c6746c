/*
 * ScriptableObject asset, created from the Data/Descriptors/DamageType menu, that holds the icon
 * sprites for a damage type. Each sprite is a private serialized field set in the inspector and
 * read through a read-only property.
 */
using UnityEngine;
namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New DamageType", menuName = "Data/Descriptors/DamageType")]
    public class DamageTypesDescriptor : ScriptableObject
    {
        public Sprite ResistTypeIcon { get { return this._resistTypeIcon; } }
        public Sprite NoResistTypeIcon { get { return this._noResistTypeIcon; } }
        public Sprite ImmuneResistTypeIcon { get { return this._immuneResistTypeIcon; } }
        /// <summary>
        /// Property names differ from their fields: BodyPartTypeIcon returns the body part wound
        /// type icon field.
        /// </summary>
        public Sprite BodyPartTypeIcon { get { return this._bodyPartWoundTypeIcon; } }
        public Sprite BodyPartFixedIcon { get { return this._bodyPartFixedWoundTypeIcon; } }
        [SerializeField]
        private Sprite _resistTypeIcon;
        [SerializeField]
        private Sprite _noResistTypeIcon;
        [SerializeField]
        private Sprite _immuneResistTypeIcon;
        [SerializeField]
        private Sprite _bodyPartWoundTypeIcon;
        [SerializeField]
        private Sprite _bodyPartFixedWoundTypeIcon;
    }
}
