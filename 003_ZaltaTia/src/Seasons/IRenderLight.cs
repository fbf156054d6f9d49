namespace ZaltaTia.Seasons
{
	/// <summary>
	/// A global light also lights the other slices whose settings accept global lights, with
	/// their attenuations; with globalOnlyAffectBeneathLayers, only the slices behind its own.
	/// </summary>
	public interface IRenderLight : IRenderElement
	{
		bool global { get; }
		bool globalOnlyAffectBeneathLayers { get; }
		float attenuation { get; set; }
		float brightAttenuation { get; set; }
		bool additive { get; }
	}
}
