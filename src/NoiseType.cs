/*
 * Lists noise sources; None is zero and so the default.
 */
namespace MELLAFEN
{
	public enum NoiseType
	{
		None,
		Explosion,
		Gunshot,
		Vomiting
	}
}
