namespace MELLAFEN
{
	// Token: 0x0200031B RID: 795
	public enum GameFinishedReason
	{
		// Token: 0x04001049 RID: 4169
		PlayerDead,
		// Token: 0x0400104A RID: 4170
		FinishReached,
		// Token: 0x0400104B RID: 4171
		LeaveStation,
		// Token: 0x0400104C RID: 4172
		LoadLastSave,
		// Token: 0x0400104D RID: 4173
		MoveNextLocation,
		// Token: 0x0400104E RID: 4174
		MissionFinished,
		// Token: 0x0400104F RID: 4175
		ExitToMainMenu,
		// Token: 0x04001050 RID: 4176
		EditorExit,
		// Token: 0x04001051 RID: 4177
		GameOver,
		// Token: 0x04001052 RID: 4178
		RegenerateDungeon
	}
}
