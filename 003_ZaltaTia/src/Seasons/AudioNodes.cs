/*
 * Serializable list of audio nodes with a type and a mixer, plus queries that scan the nodes; a
 * null list answers false to both.
 */
using System;
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
	[Serializable]
	public abstract class AudioNodes : BaseScriptableObject
	{
		public			Type						type;				// see AudioType
		public			AudioMixerType				mixerType;
		public			List<AudioNode>				nodes;

		public static	bool						allowLoopMultiplePlay = true;
		public			bool						hasLoop
		{
			get
			{
				if (null == nodes)
				{
					return false;
				}

				for (int _i = 0 ; _i < nodes.Count ; ++_i)
				{
					var		node = nodes[_i];

					if (node.type == AudioNode.AudioNodeType.Loop)
					{
						return true;
					}
				}

				return false;
			}
		}
		public				bool				usePitchCurve(bool _withExternalUpdate)
		{
			if (null == nodes)
			{
				return false;
			}

			for (int i = 0 ; i < nodes.Count ; ++i)
			{
				var		node = nodes[i];

				// Matches only nodes with the curve flag set whose externalUpdateHandling equals
				// the argument, so a curve node handled internally makes only a false argument
				// answer true.
				if (true == node.usePitchCurve && _withExternalUpdate == node.externalUpdateHandling)
				{
					return true;
				}
			}

			return false;
		}

		public enum Type
		{
			Sfx,
			BackgroundMusic
		}
	}
}
