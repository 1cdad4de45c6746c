/*
 * Keeps a row of pooled effect panels in step with the effects of one EffectsController. Refresh
 * returns every current panel to the pool, subscribes to the controller's Tick, EffectCreated and
 * EffectRemoved events, and replays the controller's existing effects through the creation
 * handler. Effects are grouped under a string key, and _typeToEffects and _typeToPanels share
 * those keys. Perk triggers and status effects get one panel per effect, while other kinds share
 * one panel per key that shows the combined values. After each create, remove and tick, the wound
 * and amputation icons are switched to match whether the wounds are fixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class EffectsView : MonoBehaviour
    {
        /// <summary>
        /// Parent for every panel taken from the pool; GetPanel re-parents each panel here.
        /// </summary>
        [SerializeField]
        private Transform _effectsRoot;

        /// <summary>
        /// Source of panel objects: Take in GetPanel, Put when an effect is removed or Refresh
        /// clears the view.
        /// </summary>
        [SerializeField]
        private Pool _effectsPool;

        /// <summary>
        /// Fixed icons for specific effect classes, picked by the type switch in CreatePanel.
        /// </summary>
        [SerializeField]
        private Sprite _burningSprite;
        [SerializeField]
        private Sprite _regenerationSprite;
        [SerializeField]
        private Sprite _degenSprite;
        [SerializeField]
        private Sprite _painAmplifierSprite;
        [SerializeField]
        private Sprite _painBlockerSprite;
        [SerializeField]
        private Sprite _stunSprite;
        [SerializeField]
        private Sprite _drunkSprite;
        [SerializeField]
        private Sprite _dotEatSprite;
        [SerializeField]
        private Sprite _amputationSprite;
        /// <summary>
        /// Used for amputation panels instead of _amputationSprite once WoundSystem reports that
        /// every amputation is fixed.
        /// </summary>
        [SerializeField]
        private Sprite _amputationFixedSprite;
        [SerializeField]
        private Sprite _mutatedSprite;
        [SerializeField]
        private Sprite _rampUpSprite;
        [SerializeField]
        private Sprite _healEfficiencySprite;
        [SerializeField]
        private Sprite _heavyBuffSprite;
        [SerializeField]
        private Sprite _overclockBuffSprite;
        [SerializeField]
        private Sprite _overheatBuffSprite;
        [SerializeField]
        private Sprite _unwieldyBuffSprite;

        [SerializeField]
        private Sprite _quasiGeneratorSprite;
        [SerializeField]
        private Sprite _gavaahInjectorSprite;
        [SerializeField]
        private Sprite _neuroRelaxantSprite;
        [SerializeField]
        private Sprite _adrenalineInjectionSprite;
        [SerializeField]
        private Sprite _energyShieldSprite;
        [SerializeField]
        private Sprite _etherealBarrierSprite;
        [SerializeField]
        private Sprite _neuralSonarSprite;
        [SerializeField]
        private Sprite _rootsSprite;

        /// <summary>
        /// Fallback when a data record's icon is null for a perk, status effect or non-amputation
        /// wound.
        /// </summary>
        [SerializeField]
        private Sprite _placeholderSprite;

        /// <summary>
        /// Passed unchanged to each panel's Initialize.
        /// </summary>
        [Inject(false)]
        private readonly Creatures _creatures;

        /// <summary>
        /// Controller whose events are currently subscribed; set by Refresh and detached by
        /// Unsubscribe.
        /// </summary>
        private EffectsController _effectsController;

        /// <summary>
        /// Reusable one-element list for refreshing a single effect's panel on tick; it is cleared
        /// before and after use, so it holds nothing between calls.
        /// </summary>
        private readonly List<IEffectWithView> _viewCache = new();
        /// <summary>
        /// Key to panels. For shared keys the list holds at most one panel, and the creation and
        /// removal handlers only use index 0.
        /// </summary>
        private readonly Dictionary<string, List<CommonEffectPanel>> _typeToPanels = new Dictionary<string, List<CommonEffectPanel>>();
        /// <summary>
        /// Key to live effects, without duplicates. A key is dropped once its list empties, so a
        /// present key normally has at least one effect.
        /// </summary>
        private readonly Dictionary<string, List<IEffectWithView>> _typeToEffects = new Dictionary<string, List<IEffectWithView>>();
        /// <summary>
        /// Copied to AllowBlinking of each panel that GetPanel hands out.
        /// </summary>
        private bool _blink;

        /// <summary>
        /// Rebuilds the whole view for a controller, which must not be null because its events are
        /// subscribed right away. blinkOnRefresh only affects panels made during the replay; every
        /// panel allows blinking afterwards.
        /// </summary>
        public void Refresh(EffectsController effectsController, bool blinkOnRefresh)
        {
            foreach (KeyValuePair<string, List<CommonEffectPanel>> records in _typeToPanels)
            {
                foreach (CommonEffectPanel panel in records.Value)
                {
                    // Panels go back to the pool before the maps are cleared, because once the
                    // maps are cleared nothing else references them.
                    _effectsPool.Put(panel.gameObject);
                }
            }

            _typeToPanels.Clear();
            _typeToEffects.Clear();

            // Detaching first means that passing the same controller again does not attach each
            // handler twice.
            if (_effectsController != null)
            {
                Unsubscribe();
            }

            _effectsController = effectsController;
            _effectsController.Tick += EffectsControllerOnTick;
            _effectsController.EffectCreated += EffectsControllerOnEffectCreated;
            _effectsController.EffectRemoved += EffectsControllerOnEffectRemoved;

            // Replaying through the creation handler builds panels exactly as live events would,
            // with blinking set by the caller for this pass only.
            _blink = blinkOnRefresh;
            foreach (BaseEffect effect in _effectsController)
            {
                EffectsControllerOnEffectCreated(effect);
            }

            // After the replay, blinking is turned on for later panels and for every existing one,
            // so effects added from now on can blink.
            _blink = true;
            foreach (KeyValuePair<string, List<CommonEffectPanel>> records in _typeToPanels)
            {
                foreach (CommonEffectPanel panel in records.Value)
                {
                    panel.AllowBlinking = _blink;
                }
            }
        }


        /// <summary>
        /// Detaches the handlers but keeps the panels, the maps and the controller reference;
        /// calling it without a controller does nothing.
        /// </summary>
        public void Unsubscribe()
        {
            if (_effectsController == null)
            {
                return;
            }
            _effectsController.Tick -= EffectsControllerOnTick;
            _effectsController.EffectCreated -= EffectsControllerOnEffectCreated;
            _effectsController.EffectRemoved -= EffectsControllerOnEffectRemoved;
        }

        /// <summary>
        /// For each damage type, sets the icon of that type's wound panels and amputation panels.
        /// It reads _effectsController, so it only works after Refresh.
        /// </summary>
        public void RefreshBodyPartWoundView()
        {
            foreach (string dmgTypeId in Data.DamageTypes.Ids)
            {
                DamageTypesDescriptor descriptor = Data.DamageTypes.GetRecord(dmgTypeId).ContentDescriptor as DamageTypesDescriptor;
                // For an id "x" the keys are "BodyPartWound_x" and "amputation_BodyPartWound_x",
                // looked up among the keys GetEffectKey produced.
                string dmgTypeEffectKey = $"BodyPartWound_{dmgTypeId}";
                string amputationEffectKey = $"amputation_{dmgTypeEffectKey}";

                // Wound icons switch to the type's fixed icon once all wounds of that damage type
                // are fixed; the amputation choice does not depend on the damage type.
                Sprite woundSprite = WoundSystem.AreAllWoundsByDmgTypeFixed(dmgTypeId, _effectsController)
                    ? descriptor.BodyPartFixedIcon : descriptor.BodyPartTypeIcon;
                Sprite amputationSprite = WoundSystem.AreAllAmputationsFixed(_effectsController)
                    ? _amputationFixedSprite : _amputationSprite;

                _typeToPanels.TryGetValue(dmgTypeEffectKey, out List<CommonEffectPanel> woundPanels);
                if (woundPanels != null)
                {
                    foreach (CommonEffectPanel commonEffectPanel in woundPanels)
                    {
                        commonEffectPanel.UpdateIcon(woundSprite);
                    }
                }

                _typeToPanels.TryGetValue(amputationEffectKey, out List<CommonEffectPanel> amputationPanels);
                if (amputationPanels != null)
                {
                    foreach (CommonEffectPanel commonEffectPanel in amputationPanels)
                    {
                        commonEffectPanel.UpdateIcon(amputationSprite);
                    }
                }
            }
        }


        /// <summary>
        /// Records a new effect under its key and either adds a panel or updates the key's shared
        /// panel. Effects without a view are ignored.
        /// </summary>
        private void EffectsControllerOnEffectCreated(BaseEffect effect)
        {
            if (effect is not IEffectWithView effectWithView)
            {
                return;
            }

            string effectKey = GetEffectKey(effect);
            if (_typeToEffects.ContainsKey(effectKey))
            {
                // The membership check keeps the list free of duplicates when Refresh replays an
                // effect the handler has already seen.
                if (!_typeToEffects[effectKey].Contains(effectWithView))
                {
                    _typeToEffects[effectKey].Add(effectWithView);
                }
            }
            else
            {
                _typeToEffects.Add(effectKey, new List<IEffectWithView> { effectWithView });
            }

            // Creates the panel list together with the effect list, so the removal handler and
            // Tick can index both maps by the same key.
            if (!_typeToPanels.ContainsKey(effectKey))
            {
                _typeToPanels.Add(effectKey, new List<CommonEffectPanel>());
            }

            var panels = _typeToPanels[effectKey];
            // This runs after the effect is recorded above, so for a wound the key is already
            // present and the wound takes the shared-panel branch.
            if (IsMultiplePanelsAllowed(effectWithView))
            {
                panels.Add(CreatePanel(effect, effectWithView));
            }
            else
            {
                if (panels.Count > 0)
                {
                    // The shared panel shows values combined from every effect under the key. Its
                    // visibility follows only the new effect's Show until the next tick checks all
                    // of them.
                    panels[0].RefreshValue(_typeToEffects[effectKey]);
                    panels[0].gameObject.SetActive(effectWithView.Show);
                }
                else
                {
                    panels.Add(CreatePanel(effect, effectWithView));
                }
            }

            RefreshBodyPartWoundView();
        }

        /// <summary>
        /// Removes an effect from its key and updates its panels. Keys that were never recorded are
        /// ignored.
        /// </summary>
        private void EffectsControllerOnEffectRemoved(BaseEffect effect)
        {
            if (effect is not IEffectWithView effectWithView)
            {
                return;
            }

            string effectKey = GetEffectKey(effect);
            if (!_typeToEffects.ContainsKey(effectKey))
            {
                return;
            }
            _typeToEffects[effectKey].Remove(effectWithView);

            List<CommonEffectPanel> panels = _typeToPanels[effectKey];
            if (IsMultiplePanelsAllowed(effectWithView))
            {
                // Walks backwards so that RemoveAt does not shift a panel that has not been
                // checked yet. Every panel containing the effect is returned to the pool.
                for (int i = panels.Count - 1; i >= 0; --i)
                {
                    if (panels[i].ContainsEffect(effectWithView))
                    {
                        _effectsPool.Put(panels[i].gameObject);
                        panels.RemoveAt(i);
                    }
                }
            }
            else
            {
                var panel = panels.FirstOrDefault();
                if (panel != null)
                {
                    // Once the last effect of a shared key is gone, the panel is pooled and the
                    // key is removed from the panel map. Otherwise the panel shows the remaining
                    // effects and stays visible if any of them wants to be shown.
                    if (_typeToEffects[effectKey].Count == 0)
                    {
                        _effectsPool.Put(panel.gameObject);
                        panels.Clear();
                        _typeToPanels.Remove(effectKey);
                    }
                    else
                    {
                        panel.RefreshValue(_typeToEffects[effectKey]);
                        panel.gameObject.SetActive(_typeToEffects[effectKey].Any(e => e.Show));
                    }
                }
            }

            // Removes empty keys so that Tick and IsMultiplePanelsAllowed see no leftover keys
            // without effects.
            if (_typeToEffects[effectKey].Count == 0)
            {
                _typeToEffects.Remove(effectKey);
            }

            RefreshBodyPartWoundView();
        }

        /// <summary>
        /// Takes a pooled panel, picks the icon from the effect's runtime type and initializes the
        /// panel. The first case that matches in the switch wins.
        /// </summary>
        private CommonEffectPanel CreatePanel(BaseEffect effect, IEffectWithView effectWithView)
        {
            CommonEffectPanel commonEffectPanel = GetPanel();
            switch (effect)
            {
                case PerkTrigger perkTrigger:
                    // Looks up the perk at grade 1, so every grade of a perk shows the same icon.
                    Sprite perkSprite = (Data.Perks.GetRecord(ParseHelper.ToPerkIdWithGrade(perkTrigger.PerkIdWithoutGrades, 1)).ContentDescriptor as PerkDescriptor).EffectPanelIcon;
                    if (perkSprite == null)
                    {
                        perkSprite = _placeholderSprite;
                    }
                    commonEffectPanel.Initialize(_creatures, effectWithView, perkSprite);
                    break;
                case StatusEffect statusEffect:
                    Sprite statusEffectSprite = (Data.StatusEffects.GetRecord(statusEffect.StatusEffectId).ContentDescriptor as StatusEffectDescriptor).StatusEffectIcon;
                    if (statusEffectSprite == null)
                    {
                        statusEffectSprite = _placeholderSprite;
                    }
                    commonEffectPanel.Initialize(_creatures, effectWithView, statusEffectSprite);
                    break;
                case BodyPartWound bodyPartWound:
                    Sprite woundSprite = null;
                    // Amputations always use the generic amputation sprite;
                    // RefreshBodyPartWoundView may later swap it for the fixed one.
                    if (bodyPartWound.IsAmputation)
                    {
                        woundSprite = _amputationSprite;
                    }
                    else
                    {
                        woundSprite = (Data.DamageTypes.GetRecord(bodyPartWound.DmgType).ContentDescriptor as DamageTypesDescriptor).BodyPartTypeIcon;
                        if (woundSprite == null)
                        {
                            woundSprite = _placeholderSprite;
                        }
                    }
                    commonEffectPanel.Initialize(_creatures, effectWithView, woundSprite);
                    break;
                case BurningEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _burningSprite);
                    break;
                case HealthRegenEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _regenerationSprite);
                    break;
                case HealthDegenEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _degenSprite);
                    break;
                case PainBlockerEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _painBlockerSprite);
                    break;
                case PainAmplifierEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _painAmplifierSprite);
                    break;
                case StunEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _stunSprite);
                    break;
                case DrunkAccuracyReduce:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _drunkSprite);
                    break;
                case StarvationEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _dotEatSprite);
                    break;
                case MutatedToQuasimorph:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _mutatedSprite);
                    break;
                case RampUpShotEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _rampUpSprite);
                    break;
                case UnwieldyEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _unwieldyBuffSprite);
                    break;
                case HeavyWeaponEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _heavyBuffSprite);
                    break;
                case OverheatEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _overheatBuffSprite);
                    break;
                case OverclockEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _overclockBuffSprite);
                    break;
                case HealEfficiency:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _healEfficiencySprite);
                    break;
                case QuasiGeneratorBuff:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _quasiGeneratorSprite);
                    break;
                case GavaahInjectorBuff:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _gavaahInjectorSprite);
                    break;
                case NeuroRelaxantBuff:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _neuroRelaxantSprite);
                    break;
                case AdrenalinInjectionBuff:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _adrenalineInjectionSprite);
                    break;
                case EnergyShieldBuff:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _energyShieldSprite);
                    break;
                case EtherealBarrierBuff:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _etherealBarrierSprite);
                    break;
                case RootEffect:
                    commonEffectPanel.Initialize(_creatures, effectWithView, _rootsSprite);
                    break;
            }

            // A panel starts hidden when its effect does not ask to be shown.
            commonEffectPanel.gameObject.SetActive(effectWithView.Show);
            return commonEffectPanel;
        }


        /// <summary>
        /// Gets a panel from the pool with the current blink setting. Passing false to SetParent
        /// keeps its local layout values, and SetAsLastSibling puts it after the existing panels,
        /// so panels appear in creation order.
        /// </summary>
        private CommonEffectPanel GetPanel()
        {
            CommonEffectPanel panel = _effectsPool.Take().GetComponent<CommonEffectPanel>();
            panel.AllowBlinking = _blink;
            panel.transform.SetParent(_effectsRoot, false);
            panel.transform.SetAsLastSibling();
            return panel;
        }

        /// <summary>
        /// Called on each controller tick to refresh values and visibility for every key, then
        /// updates the wound icons.
        /// </summary>
        public void EffectsControllerOnTick()
        {
            foreach (string effectKey in _typeToPanels.Keys)
            {
                if (!_typeToPanels.ContainsKey(effectKey) || !_typeToEffects.ContainsKey(effectKey))
                {
                    continue;
                }

                List<CommonEffectPanel> panels = _typeToPanels[effectKey];
                List<IEffectWithView> effects = _typeToEffects[effectKey];
                // The first effect decides the branch for the whole key; a key with no effects is
                // skipped.
                IEffectWithView firstEffect = effects.FirstOrDefault();
                if (firstEffect == null)
                {
                    continue;
                }

                if (IsMultiplePanelsAllowed(firstEffect))
                {
                    // Each effect refreshes only the first panel that contains it, using a
                    // one-element list. A hidden effect's panel keeps its last value and is
                    // deactivated.
                    foreach (IEffectWithView effect in effects)
                    {
                        foreach (CommonEffectPanel panel in panels)
                        {
                            if (!panel.ContainsEffect(effect))
                            {
                                continue;
                            }

                            bool active = effect.Show;
                            if (active)
                            {
                                _viewCache.Clear();
                                _viewCache.Add(effect);
                                panel.RefreshValue(_viewCache);
                                _viewCache.Clear();
                            }

                            panel.gameObject.SetActive(active);
                            break;
                        }
                    }
                }
                else
                {
                    // A shared panel is refreshed with all of the key's effects, but only when at
                    // least one of them is shown; otherwise the panel is hidden.
                    bool anyActive = effects.Any(effect => effect.Show);
                    if (panels.Count > 0)
                    {
                        if (anyActive)
                        {
                            panels[0].RefreshValue(effects);
                        }
                        panels[0].gameObject.SetActive(anyActive);
                    }
                }
            }

            RefreshBodyPartWoundView();
        }

        /// <summary>
        /// Wounds are grouped by their own EffectKey, and every other effect by its runtime class
        /// name, so for example all BurningEffect instances share the key "BurningEffect".
        /// </summary>
        private string GetEffectKey(BaseEffect effect)
        {
            if (effect is BodyPartWound wound)
            {
                return wound.EffectKey;
            }

            return effect.GetType().Name;
        }

        /// <summary>
        /// Returns true for perk triggers and status effects. For a wound it returns true only
        /// while nothing is recorded under that wound's key.
        /// </summary>
        private bool IsMultiplePanelsAllowed(IEffectWithView effect)
        {
            if (effect is PerkTrigger || effect is StatusEffect)
            {
                return true;
            }
            if (effect is BodyPartWound wound && !_typeToEffects.ContainsKey(GetEffectKey(wound)))
            {
                return true;
            }

            return false;
        }
    }
}
