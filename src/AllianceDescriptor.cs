using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Art of an alliance: the icon shown on its choice panel.
    /// </summary>
    [CreateAssetMenu(fileName = "New Alliance", menuName = "Data/Descriptors/Alliance")]
    public class AllianceDescriptor : ScriptableObject
    {
        [SerializeField] private Sprite _proxyNormalIcon;

        public Sprite ProxyNormalIcon => _proxyNormalIcon;
    }
}
