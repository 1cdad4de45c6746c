using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// A character or logo portrait, drawn by PortraitView from its normal sprite.
    /// </summary>
    [CreateAssetMenu(fileName = "New Portrait", menuName = "Data/Descriptors/Portrait")]
    public class PortraitDescriptor : ScriptableObject
    {
        [SerializeField] private Sprite _normalSprite;

        public Sprite NormalSprite => _normalSprite;
    }
}
