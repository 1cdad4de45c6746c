/*
 * Unity asset holding the sprites a procedural mission type shows in the versus view, in tooltips
 * and in subscribed or unsubscribed news entries.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New ProcMissionDescriptor", menuName = "Data/Descriptors/ProcMission")]
    public class ProcMissionDescriptor : ScriptableObject
    {
        [SerializeField] private Sprite _versusSprite;
        [SerializeField] private Sprite _tooltipPropertySprite;
        [SerializeField] private Sprite _newsSubscribedSprite;
        [SerializeField] private Sprite _newsUnsubscribedSprite;

        public Sprite VersusSprite => _versusSprite;

        public Sprite TooltipPropertySprite => _tooltipPropertySprite;

        public Sprite NewsSubscribedSprite => _newsSubscribedSprite;

        public Sprite NewsUnsubscribedSprite => _newsUnsubscribedSprite;
    }
}
