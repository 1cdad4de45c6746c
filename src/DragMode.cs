namespace MELLAFEN
{
	// Token: 0x020004BA RID: 1210
	public enum DragMode
	{
		// Token: 0x04001815 RID: 6165
		None,
		// Token: 0x04001816 RID: 6166
		Dragging,
		// Token: 0x04001817 RID: 6167
		RepairMode
	}
}
