/*
 * Config row for one wound effect, copied into WoundEffect at construction and partly reread after
 * load.
 */
namespace MELLAFEN
{
    public class WoundEffectRecord : ConfigTableRecord
    {
        public bool IsFixable { get; set; }
        public EffectViewShowValueFormat ValueFormat { get; set; }
        public WoundEffectType WoundEffectType { get; set; }
        public string TooltipIconTag { get; set; }
    }
}
