using System;

namespace MELLAFEN
{
	// Token: 0x0200034A RID: 842
	public interface ICommand
	{
		// Token: 0x170012AB RID: 4779
		// (get) Token: 0x06002B70 RID: 11120
		CmdType Type { get; }
	}
}
