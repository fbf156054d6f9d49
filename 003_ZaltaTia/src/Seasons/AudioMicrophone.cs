/*
 * Component that registers itself with the audio manager while enabled and reports the position
 * that emitters measure distance and panning from. A pinned position overrides the type until
 * unpinned; otherwise Player uses its own transform, and Camera or PlayerDefault use the camera
 * position.
 */
using System;
using UnityEngine;
using Engine = ZaltaTia.Seasons;

namespace ZaltaTia.Seasons
{
	public abstract class AudioMicrophone : BaseMonoBehaviour
	{
		public enum Type
		{
			Camera,
			Player,
			PlayerDefault
		}
		public		Type		type;

		[Tooltip("if several microphone of that type are registered, use the one with the bigger priority")]
		public		int			priority;
		
		private		bool		isPinned		= false;
		private		Vector3		pinnedPosition	= new Vector3();

		public		void		pinPosition(Vector3 _position)
		{
			isPinned		= true;
			pinnedPosition	= _position;
		}
		public		void		unpinPosition()
		{
			isPinned		= false;
		}

		protected override void OnEnable()
		{
			dummy_OnEnable();

			Engine.Manager.audio.register(this);
		}
		protected override void OnDisable()
		{
			dummy_OnDisable();

			Engine.Manager.audio.unregister(this);
		}

		public	Vector3	getPosition()
		{
			// Pinning wins over the type, so a pinned Player microphone ignores its own transform.
			if (true == isPinned)
			{
				return pinnedPosition;
			}

			// if camera or default player, returns camera position in world location
			// else own position
			if (type == Type.Camera)
			{
				return Engine.Manager.camera.position;
			}
			else if (type == Type.Player)
			{
				return transform.position;
			}
			else
			{
				return Engine.Manager.camera.position;
			}
		}
	}
}
