/*
 * Stores the State and mod content path passed in through its two setters.
 */
namespace MELLAFEN
{
	public class ModContext : IModContext
	{
		public State State { get; private set; }
		public string ModContentPath { get; private set; }

		public void SetState(State state)
		{
			State = state;
		}

		public void SetContentPath(string contentPath)
		{
			ModContentPath = contentPath;
		}
	}
}
