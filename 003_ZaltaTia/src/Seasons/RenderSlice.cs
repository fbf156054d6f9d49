/*
 * Registered elements are split by kind into water, lights, objects and one group per
 * RenderMask.Type. Each group keeps a lasting entry list and a visible list rebuilt every frame.
 * preCull refreshes flags, cullAndSort rebuilds the sorted visible lists, then render is called
 * once per pass.
 */
using System;
using System.Collections.Generic;
using Tellelia.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// One depth layer of the screen. It holds the elements registered below its pages, keeps
	/// each frame the visible ones sorted by weight (far to near), and draws them pass by pass.
	/// </summary>
	[Serializable]
	public class RenderSlice
	{
		#region Groups
		/// <summary>
		/// Each entry keeps the flags from the last pre-cull and the weight from the last cull.
		/// index is a registration counter that breaks ties when sorting.
		/// </summary>
		class Entry
		{
			public IRenderElement element;
			public RenderFlags flags;
			public bool preCulled;
			public long sortingWeight;
			public int index;
		}

		/// <summary>
		/// A non-generic base, so every group can be walked together in groups whatever its element
		/// type.
		/// </summary>
		abstract class Group
		{
			public readonly List<Entry> entries = new List<Entry>();

			public abstract void cullAndSort();
			public abstract void clearVisible();

			public void preCull()
			{
				for (int i = 0, count = entries.Count; i < count; i++)
				{
					var entry = entries[i];
					// Static elements keep the flags of their first pre-cull.
					if (entry.preCulled && (entry.flags & RenderFlags.Static) != 0)
						continue;

					Bounds bounds;
					entry.element.preCull(out bounds, out entry.flags);
					// Without this mark, a static element would be pre-culled every frame like the
					// rest.
					entry.preCulled = true;
				}
			}
		}

		/// <summary>
		/// visibleEntries keeps the entries, whose flags render reads; visible holds the same
		/// elements cast to T for the public lists.
		/// </summary>
		class Group<T> : Group where T : class
		{
			public readonly List<T> visible = new List<T>();
			public readonly List<Entry> visibleEntries = new List<Entry>();

			public override void cullAndSort()
			{
				visibleEntries.Clear();
				for (int i = 0, count = entries.Count; i < count; i++)
				{
					var entry = entries[i];
					// The element reports whether it is visible and writes its weight straight
					// into the entry.
					if (entry.element.cullAndSort(out entry.sortingWeight))
						visibleEntries.Add(entry);
				}

				// List.Sort is not stable, so the index in compare keeps equal weights in a fixed
				// order.
				visibleEntries.Sort(compare);

				visible.Clear();
				for (int i = 0, count = visibleEntries.Count; i < count; i++)
					visible.Add((T)visibleEntries[i].element);
			}

			public override void clearVisible()
			{
				visibleEntries.Clear();
				visible.Clear();
			}
		}

		/// <summary>
		/// Lower weights are farther and drawn first; equal weights keep registration order.
		/// </summary>
		static readonly Comparison<Entry> compare = (_a, _b) =>
		{
			int result = _a.sortingWeight.CompareTo(_b.sortingWeight);
			return result != 0 ? result : _a.index.CompareTo(_b.index);
		};
		#endregion

		public RenderSliceID id;
		public RenderSliceType type;
		public bool skipRendering;
		/// <summary>
		/// Enabled globally while this slice renders.
		/// </summary>
		public string[] shaderKeywords = new string[0];

		[NonSerialized] public int order;

		/// <summary>
		/// Only ever grows, so each entry gets a distinct index, even after removals.
		/// </summary>
		[NonSerialized] int registerCount;
		// Water first: its surfaces compute the bounds and visibility their mesh slices read.
		[NonSerialized] readonly Group<IRenderWater> waterGroup = new Group<IRenderWater>();
		[NonSerialized] readonly Group<IRenderLight> lightGroup = new Group<IRenderLight>();
		[NonSerialized] readonly Group<IRenderElement> objectGroup = new Group<IRenderElement>();
		/// <summary>
		/// Indexed by RenderMask.Type values, so the array length must match that enum's four
		/// members.
		/// </summary>
		[NonSerialized] readonly Group<IRenderObject>[] maskGroups =
		{
			new Group<IRenderObject>(), new Group<IRenderObject>(), new Group<IRenderObject>(), new Group<IRenderObject>(),
		};

		/// <summary>
		/// preCull, cullAndSort, init and destroy all walk the groups in this order.
		/// </summary>
		IEnumerable<Group> groups
		{
			get
			{
				yield return waterGroup;
				yield return lightGroup;
				yield return objectGroup;
				foreach (var group in maskGroups)
					yield return group;
			}
		}

		#region Visible elements
		public List<IRenderElement> objects { get { return objectGroup.visible; } }
		public List<IRenderLight> lights { get { return lightGroup.visible; } }
		public List<IRenderWater> waterReflections { get { return waterGroup.visible; } }
		public List<IRenderObject> visibilityMasks { get { return maskGroups[(int)RenderMask.Type.Visibility].visible; } }
		public List<IRenderObject> seasonMasks { get { return maskGroups[(int)RenderMask.Type.SeasonTransition].visible; } }
		public List<IRenderObject> windAreas { get { return maskGroups[(int)RenderMask.Type.WindArea].visible; } }
		public List<IRenderObject> distortionMasks { get { return maskGroups[(int)RenderMask.Type.Distortion].visible; } }
		#endregion

		#region Lifetime
		/// <summary>
		/// Empties only the visible lists; registrations stay.
		/// </summary>
		public void init()
		{
			foreach (var group in groups)
				group.clearVisible();
		}

		public void destroy()
		{
			foreach (var group in groups)
			{
				group.entries.Clear();
				group.clearVisible();
			}
		}
		#endregion

		#region Registration
		Group groupOf(IRenderElement _element)
		{
			// Masks are tested before the interfaces, so a mask that also implements water or
			// light still goes to its mask group.
			var mask = _element as RenderMask;
			if (mask != null)
				return maskGroups[(int)mask.type];
			if (_element is IRenderWater)
				return waterGroup;
			if (_element is IRenderLight)
				return lightGroup;
			return objectGroup;
		}

		/// <summary>
		/// Adding an element twice keeps one entry.
		/// </summary>
		public void add(IRenderElement _element)
		{
			var entries = groupOf(_element).entries;
			if (entries.FindIndex(_entry => _entry.element == _element) >= 0)
				return;

			entries.Add(new Entry() { element = _element, index = registerCount++ });
		}

		public void remove(IRenderElement _element)
		{
			foreach (var group in groups)
			{
				// Scans the groups in order and stops at the first one that held the element, so
				// the element's kind is not looked up again.
				if (group.entries.RemoveAll(_entry => _entry.element == _element) > 0)
					return;
			}
		}
		#endregion

		#region Frame
		public void preCull()
		{
			foreach (var group in groups)
				group.preCull();
		}

		public void cullAndSort()
		{
			foreach (var group in groups)
				group.cullAndSort();
		}

		/// <summary>
		/// Pair this with disableShaderKeywords: the keywords are global and stay on for every
		/// later draw until disabled.
		/// </summary>
		public void enableShaderKeywords()
		{
			foreach (var keyword in shaderKeywords)
				Shader.EnableKeyword(keyword);
		}

		public void disableShaderKeywords()
		{
			foreach (var keyword in shaderKeywords)
				Shader.DisableKeyword(keyword);
		}

		/// <summary>
		/// Draws what belongs to the context's pass. Distortion masks are drawn one by one by the
		/// camera renderer, and the clear passes draw nothing.
		/// </summary>
		public void render(RenderContext _context)
		{
			// The ZPrepass and water reflection passes draw only entries whose flags include
			// Diffuse; Object draws every visible entry.
			switch (_context.pass)
			{
				case RenderPass.BackLight:
				case RenderPass.FrontLight:
					renderLights(_context);
					break;
				case RenderPass.Object:
					render(objectGroup, _context, RenderFlags.None);
					break;
				case RenderPass.ZPrepass:
				case RenderPass.WaterReflection:
				case RenderPass.WaterReflectionSoftPass:
				case RenderPass.WaterReflectionMRT:
					render(objectGroup, _context, RenderFlags.Diffuse);
					break;
				case RenderPass.VisibilityMask:
					render(maskGroups[(int)RenderMask.Type.Visibility], _context, RenderFlags.None);
					break;
				case RenderPass.SeasonTransition:
					render(maskGroups[(int)RenderMask.Type.SeasonTransition], _context, RenderFlags.None);
					break;
				case RenderPass.WindArea:
					render(maskGroups[(int)RenderMask.Type.WindArea], _context, RenderFlags.None);
					break;
			}
		}

		/// <summary>
		/// With None required, every entry passes. With Diffuse required, flags Diffuse|Static (3)
		/// pass and Static alone (2) does not.
		/// </summary>
		static void render<T>(Group<T> _group, RenderContext _context, RenderFlags _required) where T : class
		{
			var entries = _group.visibleEntries;
			for (int i = 0, count = entries.Count; i < count; i++)
			{
				var entry = entries[i];
				if ((entry.flags & _required) == _required)
					entry.element.render(_context);
			}
		}

		/// <summary>
		/// The slice's own lights first, then, when its settings accept global lights, the global
		/// lights of the other slices with this slice's attenuations; their own values are put
		/// back after drawing.
		/// </summary>
		void renderLights(RenderContext _context)
		{
			render(lightGroup, _context, RenderFlags.None);

			// Without settings for this slice type, or with global lights off, only the slice's
			// own lights are drawn.
			var settings = Manager.render.getSliceRenderSettings(type);
			if (settings == null || !settings.globalLight)
				return;

			// Uses the light lists left by the other slices' last cullAndSort, so they are current
			// only if every slice is culled before lights are drawn.
			var slices = Manager.render.slices;
			for (int i = 0, count = slices.Length; i < count; i++)
			{
				var other = slices[i];
				// This slice's global lights were already drawn above with their own attenuations.
				if (other == this)
					continue;

				var lights = other.lights;
				for (int j = 0, lightCount = lights.Count; j < lightCount; j++)
				{
					var light = lights[j];
					// A light limited to beneath layers reaches this slice only when this order is
					// lower than the light's slice. Orders 1 and 2 draw it; 2 and 2 skip it.
					if (!light.global || (light.globalOnlyAffectBeneathLayers && order >= other.order))
						continue;

					// The attenuations are swapped for this slice's values only for this draw and
					// restored after, so other slices still read the light's own values.
					float attenuation = light.attenuation;
					float brightAttenuation = light.brightAttenuation;
					light.attenuation = settings.getGlobalLightAttenuation(light.additive);
					light.brightAttenuation = settings.getGlobalLightBrightnessAttenuation(light.additive);
					light.render(_context);
					light.attenuation = attenuation;
					light.brightAttenuation = brightAttenuation;
				}
			}
		}
		#endregion
	}
}
