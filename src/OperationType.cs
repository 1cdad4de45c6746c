/*
 * Lists arithmetic operations; None is zero and so the default.
 */
namespace MELLAFEN
{
	public enum OperationType
	{
		None,
		Add,
		Subtract,
		Multiply
	}
}
