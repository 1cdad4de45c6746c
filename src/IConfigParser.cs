namespace MELLAFEN
{
	// Token: 0x0200005D RID: 93
	public interface IConfigParser
	{
		// Token: 0x06000567 RID: 1383
		bool ValidTableKey(string tableKey);

		// Token: 0x06000568 RID: 1384
		void ParseHeaders(string[] headers);

		// Token: 0x06000569 RID: 1385
		void ParseLine(string[] parsed, string currentHeader, IDescriptorsCollection descriptorsCollection);
	}
}
