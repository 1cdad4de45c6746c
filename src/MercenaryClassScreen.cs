/*
 * Fills a dungeon-phase character sheet for the player's mercenary each time it is enabled. It
 * shows the class and rank icons, name and class, upgrade-perk progress, and accuracy, damage,
 * crit, dodge and wound figures. It also places regular perks into slots, each with its current
 * trigger cooldown. Vision, hand damage and melee crit are read from the player creature's data;
 * the other figures come from the mercenary's own creature data. While the screen is open, Process
 * passes input to the dungeon HUD's hotkey map, and the close button returns to the default UI.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class MercenaryClassScreen : MonoBehaviour, IProcessable
    {
        [SerializeField]
        private CommonButton _closeBtn;
        [SerializeField]
        private Image _classBgIcon;
        /// <summary>
        /// Filled from index 0 in perk order, one entry per perk that is neither Ultimate nor Rank,
        /// so it needs at least that many entries.
        /// </summary>
        [SerializeField]
        private PerkSlot[] _perSlots;
        [SerializeField]
        private Image _levelIcon;
        [SerializeField]
        private ScrollRect _scrollRect;
        [SerializeField]
        private RankTooltipHandler _rankTooltipHandler;

        [SerializeField]
        private TextMeshProUGUI _exp;
        [SerializeField]
        private TextMeshProUGUI _mercName;
        [SerializeField]
        private TextMeshProUGUI _mercClass;
        [SerializeField]
        private TextMeshProUGUI _basicRangeAccuracy;
        [SerializeField]
        private TextMeshProUGUI _visionDistance;
        [SerializeField]
        private TextMeshProUGUI _weaponsDamage;
        [SerializeField]
        private TextMeshProUGUI _meleeCritChance;
        [SerializeField]
        private TextMeshProUGUI _hitChance;
        [SerializeField]
        private TextMeshProUGUI _handsDamage;
        [SerializeField]
        private TextMeshProUGUI _meleeBoost;
        [SerializeField]
        private TextMeshProUGUI _dodgeChance;
        [SerializeField]
        private TextMeshProUGUI _inflictWoundChance;
        [SerializeField]
        private TextMeshProUGUI _receiveWoundChance;
        [SerializeField]
        private Image _inflictWoundIcon;
        [SerializeField]
        private Image _receiveWoundIcon;
        

        /// <summary>
        /// Refitted with the TooltipProperty context at the end of OnEnable, after all texts are
        /// set.
        /// </summary>
        [SerializeField]
        private List<TextMeshProUGUI> _textsToActualizeFontSize;
        [Inject] private readonly Creatures _creatures;

        /// <summary>
        /// Starts with no interruption; the HUD hotkey map can set the flag through the ref to stop
        /// further processing.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }
        
        private void Awake()
        {
            _closeBtn.OnClick += CloseBtnOnClick;
        }

        private void OnEnable()
        {
            // Both the player creature and its Mercenary are used below, and some stats come from
            // each one's CreatureData.
            var player = _creatures.Player;
            var merc = player.Mercenary;
            var mercBg = Data.MercenaryClasses.GetRecord(merc.MercClassId).ContentDescriptor as MercenaryClassDescriptor;
            _classBgIcon.sprite = mercBg.Icon;
            UIHelper.SetNativeSizeX100(_classBgIcon);

            // The rank perk provides the level icon; the perk loop below skips it for that reason.
            var perkDescriptor = Data.Perks.GetRecord(merc.CreatureData.RankPerk.PerkId).ContentDescriptor as PerkDescriptor;
            _levelIcon.sprite = perkDescriptor.Icon;
            UIHelper.SetNativeSizeX100(_levelIcon);

            // Localization keys are built from ids, e.g. "spec." + ProfileId + ".name".
            _mercName.text = Localization.Get("spec." + merc.ProfileId + ".name");
            _mercClass.text = Localization.Get("class." + merc.MercClassId + ".name");
            _rankTooltipHandler.Initialize(merc);
            // Font and size are refreshed after the text changes, so the new localized strings
            // fit.
            Localization.ActualizeFontAndSize(_mercName, TextContext.None);
            Localization.ActualizeFontAndSize(_mercClass, TextContext.None);
            // Shows upgrade perks as current over maximum, e.g. 3 of 5 gives "3/5".
            _exp.text = string.Format("{0}/{1}", merc.CreatureData.UpgradePerksCount, merc.CreatureData.MaxUpgradePerksCount);
            _basicRangeAccuracy.text = FormatHelper.To100Percent(merc.CreatureData.GetRangeAccuracyNorm());
            _visionDistance.text = player.CreatureData.GetLosLevel().ToString();
            _weaponsDamage.text = FormatHelper.To100Percent(merc.CreatureData.GetTotalPerkRangeDamageBonus(), true);
            _hitChance.text = FormatHelper.To100Percent(merc.CreatureData.GetMeleeAccuracyNorm());
            // The base min and max melee damage are each scaled by the overall multiplier and
            // rounded. For example, 4–6 with 1.25 gives 5 and 7.5, which RoundToInt turns into "5
            // - 8".
            var minDmg = Mathf.RoundToInt(player.CreatureData.MeleeDamage.minDmg * player.CreatureData.OverallMeleeDamageMult());
            var maxDmg = Mathf.RoundToInt(player.CreatureData.MeleeDamage.maxDmg * player.CreatureData.OverallMeleeDamageMult());
            _handsDamage.text = minDmg + " - " +  maxDmg;
            _meleeBoost.text = FormatHelper.To100Percent(merc.CreatureData.GetTotalPerkMeleeDamageBonus(), true);
            _meleeCritChance.text = FormatHelper.To100Percent(player.CreatureData.GetFinalMeleeCritChance());
            // Advances only for displayed perks, so slots are filled without gaps.
            var perkSlotIndex = 0;
            foreach (var perk in merc.CreatureData.Perks)
            {
                if (perk.PerkType != PerkType.Ultimate && perk.PerkType != PerkType.Rank)
                {
                    // The cooldown stays 0 unless a trigger perk has a trigger that is outside its
                    // active phase; then that trigger's Duration is shown. The property pattern is
                    // also false for a null trigger.
                    var perkCooldown = 0;
                    if (perk.IsTrigger)
                    {
                        var trigger = PerkSystem.GetTrigger(merc.CreatureData, perk);
                        if (trigger is { IsInActivePhase: false })
                        {
                            perkCooldown = trigger.Duration;
                        }
                    }
                    
                    _perSlots[perkSlotIndex].Initialize(merc, perk, Data.Perks.GetRecord(perk.PerkId), perkCooldown);
                    perkSlotIndex++;
                }
            }

            _dodgeChance.text =  FormatHelper.To100Percent(merc.CreatureData.GetDodge(1));
            _inflictWoundChance.text =  FormatHelper.To100Percent(WoundSystem.CalculateWoundAttackChance(merc.CreatureData), true);
            _receiveWoundChance.text =  FormatHelper.To100Percent(WoundSystem.CalculateWoundReceiveChance(merc.CreatureData), true);
            
            // Both wound icons are looked up by tag and sized to their sprites.
            _inflictWoundIcon.sprite = Data.TooltipIcons.GetSpriteByTag("common_damage_bonus");
            _inflictWoundIcon.SetNativeSize();
            _receiveWoundIcon.sprite = Data.TooltipIcons.GetSpriteByTag("common_shield");
            _receiveWoundIcon.SetNativeSize();
            
            // (1, 1) scrolls the view to its top right.
            _scrollRect.normalizedPosition = Vector2.one;
            foreach (var textMeshPro in _textsToActualizeFontSize)
            {
                Localization.ActualizeFontAndSize(textMeshPro, TextContext.TooltipProperty);
            }
        }

        private void CloseBtnOnClick(CommonButton arg1, int arg2)
        {
            // Returns to the default UI rather than stepping back one screen.
            UI.BackToDefault();
        }
    }
}
