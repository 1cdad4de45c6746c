namespace MELLAFEN
{
	// Token: 0x0200011E RID: 286
	public struct InputMapData
	{
		// Token: 0x04000AD9 RID: 2777
		public bool forceLoadSpecificPreset;

		// Token: 0x04000ADA RID: 2778
		public int specificPresetBinaryId;

		// Token: 0x04000ADB RID: 2779
		public string locationId;

		// Token: 0x04000ADC RID: 2780
		public int spawnIndex;

		// Token: 0x04000ADD RID: 2781
		public TransitionType transitionType;
	}
}
