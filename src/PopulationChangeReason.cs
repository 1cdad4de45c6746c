/*
 * Lists five reasons plus None, which is zero and the default.
 */
namespace MELLAFEN
{
	public enum PopulationChangeReason
	{
		None,
		SuccessPopAdd,
		BarterReceiptInputPop,
		FailPopStepLoss,
		MissionFinished,
		Console
	}
}
