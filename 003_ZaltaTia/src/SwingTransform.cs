/*
 * Sets the object's local z from a depth category plus a per-object offset, so layers sort by
 * depth. The value is written in Start only when applyMode includes the Start flag.
 */
using UnityEngine;
using Swing;
using System;
using ZaltaTia;

namespace ZaltaTia
{
	/// <summary>
	/// Project/Classes/SwingTransform.cs
	/// 
	/// S - transform with automatic depth calculation
	/// </summary>
	[DisallowMultipleComponent]
	public abstract class SwingTransform : BaseMonoBehaviour
	{
		[Flags]
		public enum ApplyMode{
			Start = 1<<0
		}
		[Tooltip("a flag to know how to auto apply the swing transform. Useful when spawning something")]
		public ApplyMode applyMode = 0;
		
		public bool enable = false;
		public enum DepthCategory
		{
			Ground,
			Tree,
			Platform,
			GPE,
			Character,
		}

		[VisibleOn("enable", false)]
		public DepthCategory category;

		[VisibleOn("enable", false)]
		public float zOffset = 0;

		[VisibleOn("enable", false)]
		public bool lockZ = false;

		//0 bg, 1 trees, 2 platform, 3 gpe, 4 chara
		public static readonly float[] depths = {
			0f,  // bg
			-0.01f,  // tree
			-0.02f,  // platform
			-0.03f,  // gpe
			-0.04f  // chara
		};
		
		/// <summary>
		/// The enum's ordinal indexes the depths array, so the enum order must match the array
		/// order. For example, Platform (2) gives -0.02.
		/// </summary>
		public static float getDepth(DepthCategory _category)
		{
			return  depths[(int)_category];
		}

		public float baseZ
		{
			get
			{ 
				return  depths[(int)category]; 
			} 
		}

		/// <summary>
		/// For example, Character with a zOffset of 0.005 gives -0.04 + 0.005 = -0.035.
		/// </summary>
		public float localZ { get { return depths[(int)category] + zOffset; } }

		protected override void Start()
		{
			dummy_Start();
			// applyMode defaults to 0, so z is left unchanged unless the Start flag is set.
			if (hasApplyMode(ApplyMode.Start))
			{
				applySwingTransform();			
			}
			
		}
		
		bool hasApplyMode(ApplyMode _bit)
		{
			return ((int)applyMode).hasFlag((int)_bit);
		}
		
		void applySwingTransform()
		{
			// Keeps local x and y and replaces only the local z.
			Vector3 pos = transform.localPosition;
			pos.z = localZ;
			transform.localPosition = pos;
		}
	}
}
