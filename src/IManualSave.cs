using SimpleJSON;

namespace MELLAFEN
{
	// Token: 0x02000250 RID: 592
	public interface IManualSave
	{
		// Token: 0x06002488 RID: 9352
		JSONNode OnManualSave();
	}
}
