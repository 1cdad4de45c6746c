/*
 * Config table row that holds one explosion's gameplay parameters.
 */
namespace MELLAFEN {
    public class ExplosionRecord : ConfigTableRecord {
        public ExplosionEntity.ExplosionParameters Parameters { get; set; }
    }
}
