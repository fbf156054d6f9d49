namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Keeps an element registered in the slice of its nearest RenderSlicePage (the element's
	/// own object included). An element outside any page, or enabled before the render manager,
	/// is not drawn.
	/// </summary>
	public struct RenderElementData<T> where T : class
	{
		RenderSlice slice;

		public void onEnable(T _element)
		{
			checkRegister(_element, true);
		}

		public void onDisable(T _element)
		{
			if (slice == null)
				return;

			slice.remove((IRenderElement)_element);
			slice = null;
		}

		public void onTransformParentChanged(T _element)
		{
			// Only a registered element follows its new parents.
			if (slice != null)
				checkRegister(_element, false);
		}

		/// <summary>
		/// Without _force, nothing happens while the element stays in the same slice.
		/// </summary>
		public void checkRegister(T _element, bool _force)
		{
			var element = (IRenderElement)_element;
			var target = findSlice(element);

			if (!_force && target == slice)
				return;

			if (slice != null)
				slice.remove(element);

			slice = target;

			if (slice != null)
				slice.add(element);
		}

		static RenderSlice findSlice(IRenderElement _element)
		{
			if (!Manager.render)
				return null;

			var page = _element.gameObject.GetComponentInParent<RenderSlicePage>();
			return page ? Manager.render.getSlice(page.id) : null;
		}
	}
}
