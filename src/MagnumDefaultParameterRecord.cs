/*
 * Pairs a Magnum parameter with its float default value.
 */
namespace MELLAFEN
{
    public class MagnumDefaultParameterRecord
    {
        public MagnumParameter Parameter { get; set; }
        public float Value { get; set; }
    }
}
