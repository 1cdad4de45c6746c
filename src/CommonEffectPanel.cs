/*
 * Drives one HUD effect icon that can stand for a single effect or a group of effects. Initialize
 * and the public RefreshValue load the effects and their shown value, and the private RefreshValue
 * writes the number and starts a white flash. Update then fades that flash along a curve. Pointer
 * enter builds a tooltip chosen by the runtime type of the first stored effect, and pointer exit
 * hides it. A click toggles a HUD panel. _effectWithViews is shared by all of these, and its first
 * element decides both the tooltip and the click target, so it must be filled before any pointer
 * event.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CommonEffectPanel : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private Image _bg = null;
        [SerializeField] private Image _bgCover = null;
        [SerializeField] private Image _icon = null;
        /// <summary>
        /// Tints for the border cover, picked in Initialize by the effect's IsRedView flag.
        /// </summary>
        [SerializeField] private Color _coverRedColor = Color.white;
        [SerializeField] private Color _coverGreenColor = Color.white;
        /// <summary>
        /// Overlay flashed on value changes; Update sets its alpha from _whitefadeCurve, using
        /// _timeSinceShow in seconds as the curve's time.
        /// </summary>
        [SerializeField] private Image _whitefade = null;
        [SerializeField] private AnimationCurve _whitefadeCurve = null;
        [SerializeField] private TextMeshProUGUI _count = null;
        [SerializeField] private Sprite _redBorder = null;
        [SerializeField] private Sprite _greenBorder = null;
        [SerializeField] private Sprite _yellowBorder = null;
        /// <summary>
        /// When false, value changes play no sound and the flash overlay is made transparent and
        /// expired at once.
        /// </summary>
        public bool AllowBlinking { get; set; } = true;
        private Creatures _creatures;
        /// <summary>
        /// Effects currently shown by this panel; InitTooltip and ClickHandler read only index 0,
        /// and OnDisable empties it.
        /// </summary>
        private readonly List<IEffectWithView> _effectWithViews = new List<IEffectWithView>();
        /// <summary>
        /// Border chosen in Initialize, restored on pointer exit after the yellow hover border.
        /// </summary>
        private Sprite _originalBgSprite;
        /// <summary>
        /// Seconds since the last value change; Update advances it every frame and evaluates the
        /// fade curve at it.
        /// </summary>
        private float _timeSinceShow;
        /// <summary>
        /// Starts at float.MaxValue so the first refresh with an ordinary value counts as a change
        /// and writes the text.
        /// </summary>
        private float _cachedValue = float.MaxValue;
        private EffectViewShowValueFormat _cachedFormat;
        /// <summary>
        /// True only when InitTooltip actually built a tooltip, so exit and disable hide only a
        /// tooltip this panel created.
        /// </summary>
        private bool _createdTooltip;

        /// <summary>
        /// Sets up the panel for exactly one effect; the number is written only when that effect's
        /// Show is true, otherwise the text keeps whatever it held before.
        /// </summary>
        public void Initialize(Creatures creatures, IEffectWithView effectWithView, Sprite icon)
        {
            _creatures = creatures;
            if (effectWithView.Show)
            {
                RefreshValue(effectWithView.ShowValueFormat,
                    effectWithView.ViewValue, effectWithView.BlinkOnChange);
            }

            // Replaces any earlier group with this single effect; the private RefreshValue above
            // does not touch the list, so calling it first is harmless.
            _effectWithViews.Clear();
            _effectWithViews.Add(effectWithView);
            _icon.sprite = icon;
            _icon.SetNativeSizeX100();
            var isRed = effectWithView.IsRedView;
            _bg.sprite = isRed ? _redBorder : _greenBorder;
            _bgCover.color = isRed ? _coverRedColor : _coverGreenColor;
            // Captured after the colour choice so pointer exit restores the red or green border
            // rather than the yellow hover sprite.
            _originalBgSprite = _bg.sprite;
        }

        /// <summary>
        /// Changes only the icon; value, border and stored effects stay as they are.
        /// </summary>
        public void UpdateIcon(Sprite icon)
        {
            _icon.sprite = icon;
            _icon.SetNativeSizeX100();
        }

        /// <summary>
        /// Membership uses List.IndexOf, so the element type's default equality decides a match.
        /// </summary>
        public bool ContainsEffect(IEffectWithView effectWithView)
        {
            return _effectWithViews.IndexOf(effectWithView) != -1;
        }

        /// <summary>
        /// Replaces the stored group and shows one aggregate; mode, format and blink flag come from
        /// effects[0], so the list must not be empty. Example with ViewValues 2 (shown), 5
        /// (hidden), 3 (shown): ShowSum gives 5, ShowMax gives 3, ShowMin gives 2.
        /// </summary>
        public void RefreshValue(List<IEffectWithView> effects)
        {
            var firstEffect = effects[0];
            var mode = firstEffect.ShowValueMode;
            var format = firstEffect.ShowValueFormat;

            var val = 0f;
            _effectWithViews.Clear();
            _effectWithViews.AddRange(effects);
            // Seeds the accumulator so the first shown value always wins for Max and Min. If no
            // effect is shown, the seed itself (0, float.MinValue or float.MaxValue) is what gets
            // formatted.
            switch (mode)
            {
                case EffectViewShowValueMode.ShowSum:
                    break;
                case EffectViewShowValueMode.ShowMax:
                    val = float.MinValue;
                    break;
                case EffectViewShowValueMode.ShowMin:
                    val = float.MaxValue;
                    break;
            }

            // Hidden effects add nothing to the value but stay in the stored list, so a hidden
            // first effect still drives the tooltip and click.
            foreach (var effectWithView in effects)
            {
                if (!effectWithView.Show) continue;
                switch (mode)
                {
                    case EffectViewShowValueMode.ShowSum:
                        val += effectWithView.ViewValue;
                        break;
                    case EffectViewShowValueMode.ShowMax:
                        val = Mathf.Max(val, effectWithView.ViewValue);
                        break;
                    case EffectViewShowValueMode.ShowMin:
                        val = Mathf.Min(val, effectWithView.ViewValue);
                        break;
                }
            }

            RefreshValue(format,
                val,
                effects[0].BlinkOnChange);
        }

        /// <summary>
        /// Writes the number and restarts the flash, but returns early when both value and format
        /// match the last call. Repeated refreshes with the same data therefore neither replay the
        /// sound nor restart the fade. Mathf.Epsilon is the smallest positive float, so in practice
        /// only an exactly equal value counts as unchanged.
        /// </summary>
        private void RefreshValue(EffectViewShowValueFormat format, float val, bool blinkOnChange)
        {
            if (Math.Abs(val - _cachedValue) < Mathf.Epsilon && _cachedFormat == format)
            {
                return;
            };
            
            _cachedValue = val;
            _cachedFormat = format;
            
            // Sound needs both the effect's blink flag and the panel's AllowBlinking.
            if (blinkOnChange)
            {
                if (AllowBlinking)
                {
                    SingletonMonoBehaviour<SoundController>.Instance.TryPlayUniqueUiSound(
                        SingletonMonoBehaviour<SoundsStorage>.Instance.EffectReceived);
                }
            }
            
            // Restarting the timer makes Update replay the fade curve from its start.
            _timeSinceShow = 0f;
            // Enabled only for blinking effects; once Update sees it disabled it keeps it off
            // until the next value change.
            _whitefade.enabled = blinkOnChange;
            _whitefade.color = Color.white;
            // Transparent colour plus an expired timer: Update disables the overlay on its next
            // frame when the curve's last key lies before 1000 seconds.
            if (!AllowBlinking)
            {
                _whitefade.color = new Color(1, 1, 1, 0f);
                _timeSinceShow = 1000f;
            }

            // A format not handled here leaves the previous text in place. MinusInt rounds with
            // Mathf.RoundToInt, so 2.6 shows "-3" and 2.5 shows "-2" (half rounds to even). Raw
            // uses float.ToString with the current culture.
            switch (format)
            {
                case EffectViewShowValueFormat.Percent100:
                    _count.text = FormatHelper.To100Percent(val);
                    break;
                case EffectViewShowValueFormat.Raw:
                    _count.text = val.ToString();
                    break;
                case EffectViewShowValueFormat.MinusInt:
                    _count.text = "-" + Mathf.RoundToInt(val);
                    break;
            }
        }

        /// <summary>
        /// The tooltip is built first from the stored effects; the yellow border marks the hover.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            InitTooltip();
            _bg.sprite = _yellowBorder;
        }

        /// <summary>
        /// Resets the flag unconditionally so a later exit does not hide a tooltip built by another
        /// element.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }

            _createdTooltip = false;
            _bg.sprite = _originalBgSprite;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            ClickHandler();
        }

        /// <summary>
        /// Clears the stored effects, so the panel must be initialized or refreshed again before
        /// pointer events. The border is set to the red sprite here, not to _originalBgSprite.
        /// </summary>
        private void OnDisable()
        {
            _effectWithViews.Clear();
            if (_createdTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }

            _createdTooltip = false;
            _bg.sprite = _redBorder;
        }

        /// <summary>
        /// Reads the time of the curve's last key, so _whitefadeCurve needs at least one key.
        /// Example: with a curve ending at 0.4, the flash shows for about 0.4 seconds after a
        /// change, then the overlay is disabled.
        /// </summary>
        private void Update()
        {
            var max = _whitefadeCurve[_whitefadeCurve.length - 1].time;
            var alpha = _whitefadeCurve.Evaluate(_timeSinceShow);
            if (_timeSinceShow > max || !_whitefade.enabled)
            {
                _whitefade.enabled = false;
            }
            else
            {
                _whitefade.enabled = true;
                _whitefade.color = new Color(1, 1, 1, alpha);
            }

            // Keeps counting while the overlay is off; only a value change resets it.
            _timeSinceShow += Time.deltaTime;
        }

        /// <summary>
        /// Builds a tooltip from the first stored effect through an if/else chain on its runtime
        /// type, so the first matching branch wins. Every branch that builds something sets
        /// _createdTooltip, and a type matched by no branch leaves it false and shows nothing.
        /// Per-type values are read either from the effect itself or summed over the player's
        /// mercenary.
        /// </summary>
        private void InitTooltip()
        {
            var tooltip = SingletonMonoBehaviour<TooltipFactory>.Instance;
            var effectWithView = _effectWithViews[0];
            if (effectWithView is PerkTrigger perkTrigger)
            {
                // The perk tooltip is looked up on the player's mercenary using the trigger's perk
                // id without grade.
                var mercenary = _creatures.Player.Mercenary;

                var perk = PerkSystem.GetPerkByNameWithoutGrade(mercenary.CreatureData, perkTrigger.PerkIdWithoutGrades);
                _createdTooltip = true;
                tooltip.BuildPerkTooltip(perk, mercenary, PerkTooltipMode.NoProgressionInfo);
            }
            else if (effectWithView is BurningEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.burning.caption"), tooltip.FirstLetterRedColor);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                // The damage figure is the global min-max burning range, not a value from this
                // effect.
                tooltip.AddWoundEffectProperty("dot_dmg", 1f).SetIcon("common_fire_green").SetValue($"{Data.Global.BurningDamagePerTurnMin}-{Data.Global.BurningDamagePerTurnMax}",
                    true);
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.burning.desc"))
                    .SetTextColor(Colors.DarkYellow);
            }
            else if (effectWithView is HealthRegenEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.healthregen.caption"), Colors.White);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                
                // Sums RestoreValue over every HealthRegenEffect in the mercenary's effects
                // controller, not just those held by this panel, then rounds to whole points per
                // turn.
                float sumEffectsValue = _creatures.Player.Mercenary.CreatureData.EffectsController
                    .SumEffectsValue<HealthRegenEffect>(_ => _.RestoreValue);
                var effectPerTurn = Mathf.RoundToInt(sumEffectsValue);

                tooltip.AddPanelToTooltip().SetIcon("common_health_regen").
                    LocalizeName("ui.effect.healthregen.caption").
                    SetValue(FormatHelper.AddPlusPrefix(effectPerTurn) + FormatHelper.WrapInColor("/"+Localization.Get("ui.label.turns"), Colors.DarkYellow), true);
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.healthregen.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else if (effectWithView is HealthDegenEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.healthdegen.caption"), tooltip.FirstLetterRedColor);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                // Like the regen branch, totals every HealthDegenEffect on the mercenary and
                // passes the raw sum as the property value.
                float sumEffectsValue = _creatures.Player.Mercenary.CreatureData.EffectsController
                    .SumEffectsValue<HealthDegenEffect>(_ => _.DegenValue);
                tooltip.AddWoundEffectProperty("dot_dmg", sumEffectsValue);

                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.healthdegen.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else if (effectWithView is PainBlockerEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.painblocker.caption"), Colors.White);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                // The shown number is the summed RestoreValue of all PainBlockerEffect instances;
                // the wound-effect record only supplies the row's id and icon.
                float sumEffectsValue = _creatures.Player.Mercenary.CreatureData.EffectsController
                    .SumEffectsValue<PainBlockerEffect>(_ => _.RestoreValue);

                var record = Data.WoundEffects.GetRecord("pain_threshold_regen", true);
                // When the record has no tooltip icon tag, an empty string is passed as the icon.
                tooltip.AddWoundEffectProperty(record.Id, 0f).
                    SetIcon(record.TooltipIconTag ?? "").
                    SetNameColor(Colors.Green).
                    SetValue(sumEffectsValue.ToString(), true).
                    SetValueColor(Colors.White);


                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.painblocker.desc"))
                    .SetTextColor(Colors.DarkYellow);
            }
            else if (effectWithView is PainAmplifierEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.painamplifier.caption"), tooltip.FirstLetterRedColor);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                float sumEffectsValue = _creatures.Player.Mercenary.CreatureData.EffectsController
                    .SumEffectsValue<PainAmplifierEffect>(_ => _.DegenValue);
                // Shows the summed DegenValue on the same pain threshold row, formatted with
                // float.ToString.
                tooltip.AddWoundEffectProperty("pain_threshold_regen", 0f).SetValue(sumEffectsValue.ToString(), true);

                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.painamplifier.desc"))
                    .SetTextColor(Colors.DarkYellow);
            }
            else if (effectWithView is RampUpShotEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.rampupshoteffect.caption"), Colors.White);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));

                float sumEffectsValue = _creatures.Player.Mercenary.CreatureData.EffectsController
                    .SumEffectsValue<RampUpShotEffect>(_ => _.AmmoValue);
                // The summed AmmoValue is rounded and shown with a plus prefix as the fire-rate
                // change.
                var ammoModifier = Mathf.RoundToInt(sumEffectsValue);

                tooltip.AddPanelToTooltip().
                    SetIcon("common_firerate").
                    LocalizeName("tooltip.Firerate").
                    SetValue(FormatHelper.AddPlusPrefix(ammoModifier), true);
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.rampupshoteffect.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else if (effectWithView is UnwieldyEffect unwieldyEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.unwieldyeffect.caption"), Colors.Yellow);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                // Unlike the summed branches, this reads the Value of this one effect only.
                tooltip.AddWoundEffectProperty("accuracy_reduce", 0f).SetValue(FormatHelper.
                    To100Percent(unwieldyEffect.Value), true);
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.unwieldyeffect.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else if (effectWithView is HeavyWeaponEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.heavyweaponeffect.caption"), Colors.Yellow);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                tooltip.AddPanelToTooltip().
                    SetIcon("effect_no_arm_green").
                    LocalizeName("ui.effect.heavyweaponeffect.value").
                    SetNameColor(Colors.AltGreen);
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.heavyweaponeffect.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else if (effectWithView is OverheatEffect overheatEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.overheateffect.caption"), Colors.Yellow);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                // The effect's Value is negated before rounding, so 2.4 shows as -2 in the
                // condition row.
                tooltip.AddPanelToTooltip().
                    SetIcon("common_condition_green").
                    LocalizeName("tooltip.AllWeaponCondition").
                    SetNameColor(Colors.AltGreen).
                    SetValue(Mathf.RoundToInt(-overheatEffect.Value).ToString(), true).
                    SetValueColor(Colors.LightRed);
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.overheateffect.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else if (effectWithView is OverclockEffect overclockEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.overclockeffect.caption"), Colors.White);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                // Damage bonus from this effect alone, rounded and given a plus prefix.
                tooltip.AddPanelToTooltip().
                    SetIcon("common_damage").
                    LocalizeName("tooltip.Damage").
                    SetValue(FormatHelper.AddPlusPrefix(Mathf.RoundToInt(overclockEffect.Value)), true);
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.overclockeffect.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else if (effectWithView is StunEffect stunEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.stun.caption"), tooltip.FirstLetterRedColor);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                tooltip.AddPanelToTooltip().
                    SetIcon("common_action_points_green").
                    LocalizeName("tooltip.SkipTurn").
                    SetNameColor(Colors.AltGreen);
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.stun.desc"))
                    .SetNameColor(Colors.DarkYellow);
            } else if (effectWithView is StarvationEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.healthmonitor.atrophy"),tooltip.FirstLetterRedColor);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                // Reuses the text already shown on the panel as the tooltip value instead of
                // recomputing it.
                tooltip.AddWoundEffectProperty("dot_dmg", 1f).SetIcon("effect_calories_green").SetValue(_count.text, true);
                    
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.starvation.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }else if (effectWithView is DrunkAccuracyReduce drunk)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.drunk.caption"),tooltip.FirstLetterRedColor);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                // The drunk branch uses the alcohol addiction description key rather than one
                // matching its caption.
                tooltip.AddWoundEffectProperty("accuracy_reduce", drunk.ReduceAmount);
                    
                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.alcoholAddiction.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else if (effectWithView is RootEffect)
            {
                _createdTooltip = true;
                var propertiesTooltip = tooltip.BuildEmptyTooltip(false, true);
                propertiesTooltip.SetCaption1(Localization.Get("ui.effect.root.caption"),tooltip.FirstLetterRedColor);
                propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));

                tooltip.AddPanelToTooltip()
                    .SetMultilineName(Localization.Get("ui.effect.root.desc"))
                    .SetNameColor(Colors.DarkYellow);
            }
            else
            {
                // These are separate if statements, not an else-if chain. An effect matching more
                // than one of the first three types, or one of them and the final chain, would
                // have each tooltip built in turn.
                if (effectWithView is QuasiGeneratorBuff quasiGeneratorBuff)
                {
                    _createdTooltip = true;
                    var propertiesTooltip = tooltip.BuildEmptyTooltip(false);
                    propertiesTooltip.SetCaption1(Localization.Get("ui.effect.quasi_generator.caption"), tooltip.FirstLetterRedColor);
                    propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                        tooltip.AddPanelToTooltip().
                        SetIcon("effect_dodge_green").
                        LocalizeName("ui.property.DodgeChance").
                        SetValue(FormatHelper.To100Percent(quasiGeneratorBuff.DodgeValue, true), true);
                        tooltip.AddPanelToTooltip()
                        .SetMultilineName(Localization.Get("ui.effect.quasi_generator.desc"))
                        .SetNameColor(Colors.DarkYellow);
                }

                if (effectWithView is NeuroRelaxantBuff neuroRelaxantBuff)
                {
                    _createdTooltip = true;
                    var propertiesTooltip = tooltip.BuildEmptyTooltip(false);
                    propertiesTooltip.SetCaption1(Localization.Get("ui.effect.neuro_relaxant.caption"), tooltip.FirstLetterRedColor);
                    propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                    tooltip.AddPanelToTooltip().
                        SetIcon("effect_pain").
                        LocalizeName("tooltip.PainRegen").
                        SetValue(FormatHelper.ToInt(neuroRelaxantBuff.PainRegen, true), true);
                    tooltip.AddPanelToTooltip()
                        .SetMultilineName(Localization.Get("ui.effect.neuro_relaxant.desc"))
                        .SetNameColor(Colors.DarkYellow);
                }

                if (effectWithView is GavaahInjectorBuff gavaahInjectorBuff)
                {
                    _createdTooltip = true;
                    var propertiesTooltip = tooltip.BuildEmptyTooltip(false);
                    propertiesTooltip.SetCaption1(Localization.Get("ui.effect.gavaah_injector.caption"), tooltip.FirstLetterRedColor);
                    propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                    tooltip.AddPanelToTooltip().
                        SetIcon("effect_crit_damage_green").
                        LocalizeName("tooltip.damage_modifier").
                        SetValue(FormatHelper.To100Percent(gavaahInjectorBuff.DamageValue, true), true);
                    tooltip.AddPanelToTooltip().
                        SetIcon("effect_ranged_accuracy_green").
                        LocalizeName("tooltip.accuracy_modifier").
                        SetValue(FormatHelper.To100Percent(gavaahInjectorBuff.AccuracyValue, true), true);
                    tooltip.AddPanelToTooltip().
                        SetIcon("effect_los_green").
                        LocalizeName("tooltip.SightRange").
                        SetValue(FormatHelper.ToInt(gavaahInjectorBuff.LosBonusValue, true), true);
                    tooltip.AddPanelToTooltip()
                        .SetMultilineName(Localization.Get("ui.effect.gavaah_injector.desc"))
                        .SetNameColor(Colors.DarkYellow);
                }

                if(effectWithView is HealEfficiency healEfficiency)
                {
                    _createdTooltip = true;
                    var propertiesTooltip = tooltip.BuildEmptyTooltip(false);
                    propertiesTooltip.SetCaption1(Localization.Get("ui.effect.healefficiency.caption"), Colors.White);
                    propertiesTooltip.SetCaption2(Localization.Get("ui.label.effect"));
                    // With no heal buffs, only the caption and description are built.
                    if (healEfficiency.HealBuffs != null && healEfficiency.HealBuffs.Count > 0)
                    {
                        foreach (var effect in healEfficiency.HealBuffs)
                        {
                            // Icon and name keys are formed from each buff's key, and the value is
                            // shown as a percentage.
                            tooltip.AddPanelToTooltip().
                                SetIcon($"damage_{effect.Key}").
                                LocalizeName($"woundtype.{effect.Key}").
                                SetValue(FormatHelper.To100Percent(effect.Value, true), true);
                        }
                    }
                    tooltip.AddPanelToTooltip()
                        .SetMultilineName(Localization.Get("ui.effect.healefficiency.desc"))
                        .SetNameColor(Colors.DarkYellow);
                }else if (effectWithView is StatusEffect statusEffect)
                {
                    _createdTooltip = true;
                    tooltip.BuildStatusEffectTooltip(statusEffect);
                }else if (effectWithView is BodyPartWound bodyPartWound)
                {
                    _createdTooltip = true;
                    tooltip.BuildBodyPartWoundTooltip(bodyPartWound, _creatures.Player.Mercenary.CreatureData.EffectsController);
                }else if (effectWithView is MutatedToQuasimorph mutatedToQuasimorph)
                {
                    _createdTooltip = true;
                    tooltip.BuildMutationEffectTooltip(mutatedToQuasimorph);
                }
            }
        }

        /// <summary>
        /// Perk triggers and drunk effects open the mercenary class view; every other first effect
        /// opens the health monitor. Like InitTooltip, it needs a non-empty effect list.
        /// </summary>
        private void ClickHandler()
        {
            var effectWithView = _effectWithViews[0];
            if (effectWithView is PerkTrigger || effectWithView is DrunkAccuracyReduce)
            {
                UI.Get<DungeonHudScreen>().ToggleMercClass();
                return;
            }

            UI.Get<DungeonHudScreen>().ToggleHealthMonitor();
        }
    }
}
