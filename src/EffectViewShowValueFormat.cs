namespace MELLAFEN
{
	// Token: 0x0200021C RID: 540
	public enum EffectViewShowValueFormat
	{
		// Token: 0x04000EC2 RID: 3778
		Raw,
		// Token: 0x04000EC3 RID: 3779
		Percent100,
		// Token: 0x04000EC4 RID: 3780
		MinusInt,
		// Token: 0x04000EC5 RID: 3781
		MinusDamage,
		// Token: 0x04000EC6 RID: 3782
		None,
		// Token: 0x04000EC7 RID: 3783
		ReverseInt,
		// Token: 0x04000EC8 RID: 3784
		Percent100NoPlus,
		// Token: 0x04000EC9 RID: 3785
		Percent100Abs,
		// Token: 0x04000ECA RID: 3786
		LocalizeFaction,
		// Token: 0x04000ECB RID: 3787
		LocalizeMission,
		// Token: 0x04000ECC RID: 3788
		LocalizeMissionLocation,
		// Token: 0x04000ECD RID: 3789
		LocalizeSpaceObject,
		// Token: 0x04000ECE RID: 3790
		LocalizeItem,
		// Token: 0x04000ECF RID: 3791
		LocalizeProcMissionType,
		// Token: 0x04000ED0 RID: 3792
		LocalizeDamageType
	}
}
