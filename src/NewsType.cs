/*
 * Lists news kinds. Most come in Start, EndGood and EndFail triples for each mission kind, plus
 * faction status, two statistics entries and faction destruction. Values count up from zero in
 * declaration order, so inserting a member renumbers every later one.
 */
namespace MELLAFEN
{
	public enum NewsType
	{
		ConquestStart,
		ConquestEndGood,
		ConquestEndFail,
		EliminationStart,
		EliminationEndGood,
		EliminationEndFail,
		EspionageStart,
		EspionageEndGood,
		EspionageEndFail,
		SabotageStart,
		SabotageEndGood,
		SabotageEndFail,
		DefenseStart,
		DefenseEndGood,
		DefenseEndFail,
		FactionStatusChange,
		StatisticsPower,
		StatisticsTech,
		FactionDestroyed,
		RitualStart,
		RitualEndGood,
		RitualEndFail,
		RobberyStart,
		RobberyEndGood,
		RobberyEndFail,
		InfiltrationStart,
		InfiltrationEndGood,
		InfiltrationEndFail,
		ControlStart,
		ControlEndGood,
		ControlEndFail,
		EscortStart,
		EscortEndGood,
		EscortEndFail,
		CounterattackStart,
		CounterattackEndGood,
		CounterattackEndFail,
		SecurityStart,
		SecurityEndGood,
		SecurityEndFail
	}
}
