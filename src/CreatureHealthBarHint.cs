/*
 * Draws a floating health bar over one creature's 3D view, repositioned every LateUpdate. It shows
 * the health fill, ally or enemy sprites, a melee or ranged icon and action point pips. When the
 * bar is focused, it also previews the average damage the player's current weapon would deal.
 * Initialize binds the creature and Release clears it. Focused and AltFocus are cleared at the end
 * of each LateUpdate, so callers must set them every frame before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CreatureHealthBarHint : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Image _barBack;
        [SerializeField] private Image _healthBar;
        [SerializeField] private Image _damageBar;
        [SerializeField] private Image _mobTypeIcon;
        [SerializeField] private List<Image> _actionPoints;
        [SerializeField] private List<Image> _apDividers;
        [SerializeField] private AnimationCurve _damageBlinkCurve;
        
        [SerializeField] private Sprite _meleeMobSprite;
        [SerializeField] private Sprite _rangeMobSprite;
        
        [SerializeField] private Sprite _enemyBarBackSprite;
        [SerializeField] private Sprite _allyBarBackSprite;
        
        [SerializeField] private Sprite _enemyHealthBarSprite;
        [SerializeField] private Sprite _allyHealthBarSprite;
        
        [SerializeField] private Sprite _emptyApSprite;
        [SerializeField] private Sprite _greenApSprite;
        [SerializeField] private Sprite _yellowApSprite;
        
        private MapRenderer _mapRenderer;
        private Creatures _creatures;
        private Creature _creature;
        private float _blinkTime;
        private GameSetting _cachedSetting;
        /// <summary>
        /// Reset to false after every LateUpdate.
        /// </summary>
        public bool Focused { get; set; }

        public bool AltFocus { get; set; }

        /// <summary>
        /// Once set, stays true until Release.
        /// </summary>
        public bool IsDead { get; private set; }
        public Creature Creature => _creature;

        public void Initialize(MapRenderer mapRenderer, Creatures creatures, Creature creature)
        {
            _mapRenderer = mapRenderer;
            _creatures = creatures;
            _creature = creature;
            _blinkTime = 0;
        }
        
        public void Release()
        {
            _creature = null;
            _mapRenderer = null;
            _creatures = null;
            IsDead = false;
        }

        private void OnEnable()
        {
            // Read only on enable, so a changed setting takes effect the next time the bar is
            // enabled.
            _cachedSetting = SingletonMonoBehaviour<GameSettings>.Instance.MobHudHealth;
        }

        private void LateUpdate()
        {
            // A null creature counts as dead, which makes the check below short-circuit before
            // _creature is dereferenced.
            if (_creature == null || _creature.CreatureData.Health.Dead)
            {
                IsDead = true;
            }
            
            if (IsDead || !_creature.IsSeenByPlayer)
            {
                _canvasGroup.alpha = 0f;
                return;
            }
            
            // OnlyWhenFocused hides unfocused bars. Any other setting value draws unfocused bars
            // at half alpha.
            if (_cachedSetting == GameSetting.OnlyWhenFocused)
            {
                _canvasGroup.alpha = Focused ? 1f : 0f;
            }
            else
            {
                _canvasGroup.alpha = Focused ? 1f : 0.5f;
            }

            var healthPercent = _creature.CreatureData.Health.Percent;
            _healthBar.sprite = _creature.IsAlly(_creatures.Player) ? _allyHealthBarSprite : _enemyHealthBarSprite;
            _barBack.sprite = _creature.IsAlly(_creatures.Player) ? _allyBarBackSprite : _enemyBarBackSprite;
            _healthBar.fillAmount = healthPercent;
            var weapon = _creature.CreatureData.Inventory.CurrentWeapon?.Comp<WeaponComponent>();
            _mobTypeIcon.sprite = weapon == null || weapon.Melee ? _meleeMobSprite : _rangeMobSprite;

            // The anchor point is the view's transform position raised by 0.34 on Y, converted to
            // screen and then to UI space.
            var creatureWorldPosition = ((MonoBehaviour)_creature.Creature3dView).transform.position + 
                                   new Vector3(0, 0.34f, 0);
            var screenPosition = _mapRenderer.WorldToScreenPos(creatureWorldPosition);
            RecalculatePosition(screenPosition);
            ShowDamage();
            int actionPoints;
            // Monsters report their current action point maximum; other creatures use their base
            // value.
            if (_creature is Monster monster)
            {
                actionPoints = monster.GetActualActionPoints();
            }
            else
            {
                actionPoints = _creature.CreatureData.BaseActionPoints;
            }
            var left = _creature.ActionPointsLeft;
            for (var i = 0; i < _apDividers.Count; i++)
            {
                _apDividers[i].gameObject.SetActive(i < actionPoints);
            }
            for (var i = 0; i < _actionPoints.Count; i++)
            {
                _actionPoints[i].gameObject.SetActive(i < actionPoints);
                // Every pip starts green when AP left is at least the pip count, and empty
                // otherwise. The loops below then overwrite some pips. With 5 pips and 3 left,
                // pips 0 to 2 are green. With 7 left, pips 0 and 1 turn yellow over green. With 12
                // left, all 5 are yellow, since the loop is capped at the pip count.
                _actionPoints[i].sprite = left >= _actionPoints.Count ? _greenApSprite : _emptyApSprite;
            }

            if (left < _actionPoints.Count)
            {
                for (int i = 0; i < left; i++)
                {
                    _actionPoints[i].sprite = _greenApSprite;
                }
            }
            else
            {
                for (int i = 0; i < left - _actionPoints.Count && i < _actionPoints.Count; i++)
                {
                    _actionPoints[i].sprite = _yellowApSprite;
                }
            }
            Focused = false;
            AltFocus = false;
            // _blinkTime is reset only in Initialize, so the blink curve is evaluated at an
            // ever-growing time.
            _blinkTime += Time.deltaTime;
            // Blinking effect
            if (_damageBar.fillAmount > 0f)
            {
                var tmp = _damageBar.color;
                tmp.a = _damageBlinkCurve.Evaluate(_blinkTime);
                _damageBar.color = tmp;
            }
        }

        /// <summary>
        /// Zeroes the damage bar unless the bar is focused and AltFocus is off. Otherwise it
        /// estimates min and max damage for the player's weapon, applies the multiplier and the
        /// target's minimal resist through CalculateDamage, and averages the two results.
        /// </summary>
        private void ShowDamage()
        {
            if (AltFocus || !Focused)
            {
                _damageBar.fillAmount = 0f;
                return;
            }
            var player = _creatures.Player.CreatureData;
            var playerWeapon = player.Inventory.CurrentWeapon;
            var weaponComp = playerWeapon?.Comp<WeaponComponent>();
            var weaponRec = playerWeapon?.Record<WeaponRecord>();
            float minDamage = 0;
            float maxDamage = 0;
            string dmgType = string.Empty;
            float mult = 1;
            if (playerWeapon != null && weaponComp != null && weaponComp.Melee && !weaponRec.GetMeleeDamageFromCreature)
            {
                // Simple melee weapon
                var weaponDmg = weaponComp.Damage + player.MeleeDamage + player.GetMeleeAddedFlatDamage();
                // Melee damage is multiplied by casts per fire mode times bullet casts per shot.
                var shotsCount = weaponComp.CurrentFireMode.WeaponCastsCount * weaponComp.BulletCastsPerShot;
                mult = player.OverallMeleeDamageMult(playerWeapon) * weaponComp.CurrentFireMode.DamageMult;
                minDamage = weaponDmg.minDmg * shotsCount;
                maxDamage = weaponDmg.maxDmg * shotsCount;
                dmgType = weaponDmg.damage;
            }
            else if (playerWeapon != null && !weaponComp.Melee)
            {
                // A grenade launcher counts as one cast regardless of BulletCastsPerShot.
                var weaponCasts = weaponRec.WeaponClass == WeaponClass.GrenadeLauncher ? 1 : weaponComp.BulletCastsPerShot;
                var ramp = Mathf.RoundToInt(player.EffectsController.SumEffectsValue<RampUpShotEffect>(w=>w.AmmoValue));
                var additionalBullets = Mathf.RoundToInt(player.EffectsController.SumEffectsValue<WoundEffectAddedProjectile>(w => w.Value));
                var shotsPerWeapon = weaponComp.CurrentFireMode.WeaponCastsCount + ramp;
                var shotsPerAmmo = weaponComp.CurrentFireMode.AmmoPerShot + ramp;
                //birst
                if (weaponComp.CurrentFireMode.AmmoPerShot <= weaponComp.CurrentFireMode.WeaponCastsCount)
                {
                    shotsPerWeapon += additionalBullets;
                    shotsPerAmmo += additionalBullets;
                }
                //LMG + AmmoForASingleShot < CastsPerShot
                if (weaponComp.RequireAmmo && weaponComp.CurrentAmmo < shotsPerAmmo && weaponComp.CurrentAmmo > 0)
                {
                    shotsPerWeapon -= shotsPerAmmo - weaponComp.CurrentAmmo;
                }
                var mult2 = 1f;
                // Damage is multiplied by weaponCasts before falloff and divided by it here. For
                // example, min 10 with 4 casts becomes 40 through falloff, then 40 × 0.25 = 10
                // before the range multiplier.
                if (weaponCasts > 1)
                {
                    // Charge for range firearms equals to bullets count per shot
                    // Melee should be different, they have damage mult for charging
                    mult2 *= 1 / (float)weaponCasts;
                }
                mult2 *= player.OverallRangeDamageMult(playerWeapon);
                var weaponDmg = weaponComp.Damage + Mathf.RoundToInt(player.EffectsController.SumEffectsValue<OverclockEffect>(w=>w.Value));
                minDamage = weaponDmg.minDmg * shotsPerWeapon * weaponCasts;
                maxDamage = weaponDmg.maxDmg * shotsPerWeapon * weaponCasts;
                // Falloff uses the cell distance to the target and the weapon range plus the
                // player's range bonus. Min and max are treated identically.
                minDamage = DamageSystem.FalloffDamage(Mathf.RoundToInt(minDamage),
                                                   CellPosition.Distance(player.Position, _creature.CreatureData.Position),
                                                   0,
                                                   weaponComp.Range + player.GetFirearmRangeBonus(weaponRec),
                                                   player.GetFalloff(weaponComp),
                                                   out _);
                maxDamage = DamageSystem.FalloffDamage(Mathf.RoundToInt(maxDamage),
                                                   CellPosition.Distance(player.Position, _creature.CreatureData.Position),
                                                   0,
                                                   weaponComp.Range + player.GetFirearmRangeBonus(weaponRec),
                                                   player.GetFalloff(weaponComp),
                                                   out _);
                    
                mult = mult2;
                dmgType = weaponDmg.damage;
            }
            else
            {
                // Punch
                mult = player.OverallMeleeDamageMult(playerWeapon, false);
                var weaponDmg = player.MeleeDamage + player.GetMeleeAddedFlatDamage();
                minDamage = weaponDmg.minDmg;
                maxDamage = weaponDmg.maxDmg;
                dmgType = weaponDmg.damage;
            }
            var minimalResist = DamageSystem.CalculateMinimalResist(_creature, Data.DamageTypes.GetRecord(dmgType));
            minDamage = DamageSystem.CalculateDamage(Mathf.RoundToInt(minDamage * mult), minimalResist, 1, 1, player.GetArmorPenetration());
            maxDamage = DamageSystem.CalculateDamage(Mathf.RoundToInt(maxDamage * mult), minimalResist, 1, 1, player.GetArmorPenetration());
            // For example, min 6 and max 10 average to 8.
            var averageDamage = Mathf.RoundToInt((minDamage + maxDamage) / 2.0f);
            if (averageDamage == 0)
            {
                _damageBar.fillAmount = 0f;
                return;
            }
            // The fill is the average damage over Health.Value. The damage bar is resized to the
            // health bar's width times Percent, so its fill is measured within the health still
            // shown.
            var averageDamagePercent = averageDamage / (float)_creature.CreatureData.Health.Value;
            _damageBar.fillAmount = averageDamagePercent;
            var rt = _damageBar.rectTransform;
            rt.sizeDelta = new Vector2(_healthBar.rectTransform.sizeDelta.x * _creature.CreatureData.Health.Percent,
                rt.sizeDelta.y);
        }

        private void RecalculatePosition(Vector2 screenPosition)
        {
            var position = new Vector2(0, 0);
            // A null camera is passed, so the screen point is mapped into UI.ScreenRoot as for an
            // overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UI.ScreenRoot, screenPosition, null, out position);
            transform.localPosition = position;
        }

        public enum GameSetting
        {
            Off = 0, On = 1, OnlyWhenFocused = 2
        }
    }
}
