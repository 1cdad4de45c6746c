/*
 * Lists six values; None, at zero, is the default.
 */
namespace MELLAFEN
{
	public enum PerkAIUsage
	{
		None,
		Advantage,
		Survival,
		TargetCell,
		AoE,
		Movement
	}
}
