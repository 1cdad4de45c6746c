/*
 * Lists fourteen mission kinds numbered 0 to 13; RaiderCapture, at zero, is the default.
 */
namespace MELLAFEN
{
	public enum ProceduralMissionType
	{
		RaiderCapture,
		Elimination,
		Sabotage,
		Espionage,
		Defense,
		Ritual,
		Robbery,
		Infiltration,
		Control,
		Escort,
		Counterattack,
		Security,
		CEOElimination,
		BramfaturaInvasion
	}
}
