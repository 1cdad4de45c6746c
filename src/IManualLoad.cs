using SimpleJSON;

namespace MELLAFEN
{
	// Token: 0x02000252 RID: 594
	public interface IManualLoad
	{
		// Token: 0x0600248C RID: 9354
		void OnManualLoad(JSONNode node);
	}
}
