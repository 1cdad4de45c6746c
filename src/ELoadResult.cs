namespace MELLAFEN
{
	// Token: 0x020004BC RID: 1212
	public enum ELoadResult
	{
		// Token: 0x0400181D RID: 6173
		Success,
		// Token: 0x0400181E RID: 6174
		InvalidVersion,
		// Token: 0x0400181F RID: 6175
		UnexpectedError,
		// Token: 0x04001820 RID: 6176
		DungeonFileNotExists,
		// Token: 0x04001821 RID: 6177
		FailedReadSaveData,
		// Token: 0x04001822 RID: 6178
		FailedParseJSON,
		// Token: 0x04001823 RID: 6179
		SpaceFileNotExists
	}
}
