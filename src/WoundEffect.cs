/*
 * Abstract base for wound effects. Each one is linked to a slot type, a parent wound and a row in
 * the wound effects table, and copies that row's fixability, value format and wound type at
 * construction.
 */
namespace MELLAFEN
{
    public abstract class WoundEffect : BaseEffect, IEffectWithView, IAfterLoad
    {
        [Save]
        public string SlotType { get; private set; }

        [Save]
        public string ParentWoundId { get; private set; }

        [Save]
        public bool IsFixable { get; private set; }

        [Save]
        public string EffectId { get; private set; }

        [Save]
        public bool IsSleep { get; set; }

        [Save]
        public bool FromAugment { get; set; }

        [Save]
        public WoundEffectType WoundEffectType { get; set; }

        public virtual string LocalizedDesc { get; }
        public virtual bool ShouldSleepWhenFixated { get; set; }
        /// <summary>
        /// Localization key built from EffectId; subclasses use it as their description, some as a
        /// format string.
        /// </summary>
        public string EffectTag => Localization.Get($"woundeffect.{EffectId}.desc");

        public virtual float ViewValue { get; protected set; }

        public EffectViewShowValueMode ShowValueMode { get; set; }
        public EffectViewShowValueFormat ShowValueFormat { get; set; }
        /// <summary>
        /// Hidden from the effect view by default.
        /// </summary>
        public bool Show => false;
        public bool IsRedView => false;
        public bool BlinkOnChange => true;

        public WoundEffect()
        {
        }

        protected WoundEffect(
            string slotType,
            string parentWoundId,
            string effectId
        )
        {
            var record = Data.WoundEffects.GetRecord(effectId);
            SlotType = slotType;
            ParentWoundId = parentWoundId;
            EffectId = effectId;
            IsFixable = record.IsFixable;
            ShowValueFormat = record.ValueFormat;
            WoundEffectType = record.WoundEffectType;
        }

        /// <summary>
        /// ShowValueFormat is not saved, so it is read back from the table after loading.
        /// </summary>
        public void OnAfterLoad()
        {
            var record = Data.WoundEffects.GetRecord(EffectId);
            ShowValueFormat = record.ValueFormat;
        }
    }
}
