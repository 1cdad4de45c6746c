namespace MELLAFEN
{
	// Token: 0x020002EA RID: 746
	public interface IArmorRecord
	{
		// Token: 0x170015D8 RID: 5592
		// (get) Token: 0x06003607 RID: 13831
		// (set) Token: 0x06003608 RID: 13832
		ArmorClass ArmorClass { get; set; }

		// Token: 0x170015D9 RID: 5593
		// (get) Token: 0x06003609 RID: 13833
		// (set) Token: 0x0600360A RID: 13834
		ArmorSubClass ArmorSubClass { get; set; }
	}
}
