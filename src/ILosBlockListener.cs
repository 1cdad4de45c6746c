/*
 * Declares a callback that answers, one map cell at a time, whether that cell blocks.
 */
namespace MELLAFEN
{
	public interface ILosBlockListener
	{
		bool IsBlocked(MapCell cell);
	}
}
