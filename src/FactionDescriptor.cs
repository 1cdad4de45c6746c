/*
 * ScriptableObject asset, created from the Data/Descriptors/Faction menu, holding a faction's big
 * and small icon sprites plus big and small "versus" sprites for the beneficiary and victim sides.
 * The fields are serialized for the inspector and only read through properties.
 */
using UnityEngine;
namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New Faction", menuName = "Data/Descriptors/Faction")]
    public class FactionDescriptor : ScriptableObject
    {
        public Sprite BigIcon { get { return this._bigIcon; } }
        public Sprite SmallIcon { get { return this._smallIcon; } }
        public Sprite BigVersusBeneficiary { get { return this._bigVersusBeneficiary; } }
        public Sprite BigVersusVictim { get { return this._bigVersusVictim; } }
        public Sprite SmallVersusBeneficiary { get { return this._smallVersusBeneficiary; } }
        public Sprite SmallVersusVictim { get { return this._smallVersusVictim; } }
        [SerializeField]
        private Sprite _bigIcon;
        [SerializeField]
        private Sprite _smallIcon;
        [SerializeField]
        private Sprite _bigVersusBeneficiary;
        [SerializeField]
        private Sprite _bigVersusVictim;
        [SerializeField]
        private Sprite _smallVersusBeneficiary;
        [SerializeField]
        private Sprite _smallVersusVictim;
    }
}
