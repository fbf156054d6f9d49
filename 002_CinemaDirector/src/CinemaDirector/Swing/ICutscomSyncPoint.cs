namespace CinemaDirector.Swing
{
	/// <summary>
	/// A custom condition a SynchronizationPoint waits for; complete is asked every frame.
	/// </summary>
	public interface ICutscomSyncPoint
	{
		bool complete();
	}
}
