/*
 * Shows a dungeon screen describing the ultimate skull of the mercenary currently in the raid.
 * Each time the object is enabled, it reads that mercenary's creature data and picks a portrait by
 * gender. It then shows one of two pages: one filled with the skull's icon, localized perk texts,
 * scaled cooldown and quasimorph tax, or one for mercenaries without an ultimate. Hotkeys go to
 * the dungeon HUD's hotkey map, and the close button returns the UI to its default view.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class SkullProjectScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private Image _characterImage;
        [SerializeField] private Sprite _maleSprite;
        [SerializeField] private Sprite _femaleSprite;
        [SerializeField] private CommonButton _closeBtn;
        [SerializeField] private Image _skullIcon;
        [SerializeField] private GameObject _ultimatePage;
        [SerializeField] private GameObject _noUltimatePage;
        [SerializeField] private TextMeshProUGUI _skullName;
        [SerializeField] private TextMeshProUGUI _skullSubname;
        [SerializeField] private TextMeshProUGUI _skullBuffs;
        [SerializeField] private TextMeshProUGUI _skullDebuffs;
        [SerializeField] private TextMeshProUGUI _skullCooldown;
        [SerializeField] private TextMeshProUGUI _skullQuasimorphTax;

        [Inject]
        private readonly Mercenaries _mercenaries;

        /// <summary>
        /// Starts with interruptProcessing false and lets the dungeon HUD's hotkey map decide
        /// whether to set it, since it is passed on by ref.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        private void Awake()
        {
            // Subscribed once in Awake rather than OnEnable, so showing the screen repeatedly does
            // not stack handlers.
            _closeBtn.OnClick += CloseBtnOnClick;
        }

        private void OnEnable()
        {
            var merc = _mercenaries.MercenaryInRaid;

            InitCharacterImg(merc.CreatureData.Gender);

            // Exactly one of the two pages is active, and the fields below are written only when
            // the ultimate page is the visible one.
            _ultimatePage.gameObject.SetActive(merc.CreatureData.HasUltimate);
            _noUltimatePage.gameObject.SetActive(!merc.CreatureData.HasUltimate);

            if (merc.CreatureData.HasUltimate)
            {
                var ultimatePerk = merc.CreatureData.UltimatePerk;
                var skullRecord = Data.Items.GetSimpleRecord<SkullRecord>(merc.CreatureData.UltimateSkullItemId);
                var icon = skullRecord.ContentDescriptor as ItemContentDescriptor;

                _skullIcon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(icon, skullRecord.InventoryWidthSize);
                _skullIcon.SetNativeSizeX100();

                // All perk texts use localization keys of the form perk.<PerkId>.<suffix>. The
                // buffs and debuffs helpers also receive the perk's record from Data.Perks.
                _skullBuffs.text = FormatHelper.GetUltimateBuffsText(Localization.Get("perk." + ultimatePerk.PerkId + ".buffs"), Data.Perks.GetRecord(ultimatePerk.PerkId), true);
                _skullDebuffs.text = FormatHelper.GetUltimateDebuffsText(Localization.Get("perk." + ultimatePerk.PerkId + ".debuffs"), Data.Perks.GetRecord(ultimatePerk.PerkId));
                _skullName.text = Localization.Get("perk." + ultimatePerk.PerkId + ".name");
                _skullSubname.text = Localization.Get("perk." + ultimatePerk.PerkId + ".subName");


                
                // Base values come from the perk's IQuasiLevel and ICooldown parameters, are
                // scaled by the creature's multipliers and rounded to whole numbers. For example,
                // a cooldown of 4 with a multiplier of 1.2 gives 4.8, shown as 5.
                var qMorphLevel = ultimatePerk.Get("IQuasiLevel").IntVal;
                var actualCount = ultimatePerk.Get("ICooldown").IntVal;
                actualCount = Mathf.RoundToInt(actualCount * merc.CreatureData.GetQmorphCooldownMult());
                qMorphLevel = Mathf.RoundToInt(qMorphLevel * merc.CreatureData.GetQmorphLevelPenaltyMult());
                _skullCooldown.text = actualCount.ToString();
                _skullQuasimorphTax.text = $"+{qMorphLevel}";

                // Fonts and sizes are re-applied after the texts change; number fields use the
                // SmallNumbers context.
                Localization.ActualizeFontAndSize(_skullName, TextContext.ButtonCaption);
                Localization.ActualizeFontAndSize(_skullSubname);
                Localization.ActualizeFontAndSize(_skullBuffs, TextContext.SmallNumbers);
                Localization.ActualizeFontAndSize(_skullDebuffs, TextContext.SmallNumbers);
                Localization.ActualizeFontAndSize(_skullQuasimorphTax, TextContext.SmallNumbers);
                Localization.ActualizeFontAndSize(_skullCooldown, TextContext.SmallNumbers);
            }
        }

        private void CloseBtnOnClick(CommonButton arg1, int arg2)
        {
            UI.BackToDefault();
        }
        
        private void InitCharacterImg(Gender gender)
        {
            // Any gender other than Male gets the female sprite, and SetNativeSize then fits the
            // image to that sprite.
            _characterImage.sprite = gender == Gender.Male ? _maleSprite : _femaleSprite;
            _characterImage.SetNativeSize();
        }
    }
}
