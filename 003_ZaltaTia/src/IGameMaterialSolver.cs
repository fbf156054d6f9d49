using UnityEngine;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	/// <summary>
	/// Tells which material an object stands on, for the feedback played on contact.
	/// upOrientation is valid only when hasOrientation is true.
	/// </summary>
	public interface IGameMaterialSolver
	{
		Seasons.FeedbackMaterial solveFeedbackMaterial();
		bool hasOrientation { get; }
		Vector2 upOrientation { get; }
	}
}
