/*
 * An empty ScriptableObject whose instances serve as tags that FeedbackInstance matches emitters
 * against.
 */
using UnityEngine;

namespace ZaltaTia
{
	public abstract class FeedbackEmitterTag : BaseScriptableObject
	{
		
	}
}
