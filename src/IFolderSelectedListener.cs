namespace MELLAFEN
{
	// Token: 0x02000252 RID: 594
	public interface IFolderSelectedListener
	{
		// Token: 0x0600248B RID: 9355
		void FolderSelected(FolderIcon folderIcon, bool doubleClicked);
	}
}
