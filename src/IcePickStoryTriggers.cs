namespace MELLAFEN
{
	// Token: 0x02000235 RID: 565
	public static class IcePickStoryTriggers
	{
		// Token: 0x040009EC RID: 2540
		public const string ROUVIM_KILLED = "IcePick_rouvim_killed";

		// Token: 0x040009ED RID: 2541
		public const string SIMEON_KILLED = "IcePick_simeon_killed";

		// Token: 0x040009EE RID: 2542
		public const string ZEBULUN_KILLED = "IcePick_zebulun_killed";

		// Token: 0x040009EF RID: 2543
		public const string LEAH_KILLED = "IcePick_leah_killed";
	}
}
