/*
 * Holds one blend setup, with separate source and destination factors and equation for color and
 * alpha, and offers two presets that fill every field.
 */
namespace SharpBrimeTix
{
	internal struct BlendInfo
	{
		public bool blend;

		public BlendFactor srcColor;

		public BlendFactor dstColor;

		public EquationType colorEquation;

		public BlendFactor srcAlpha;

		public BlendFactor dstAlpha;

		public EquationType alphaEquation;

		/// <summary>
		/// One, Zero and Add pass the source through unchanged, so the fields stay consistent even
		/// with blending off.
		/// </summary>
		public static BlendInfo noBlend()
		{
			BlendInfo result = default(BlendInfo);
			result.blend = false;
			result.srcColor = BlendFactor.One;
			result.dstColor = BlendFactor.Zero;
			result.colorEquation = EquationType.Add;
			result.srcAlpha = BlendFactor.One;
			result.dstAlpha = BlendFactor.Zero;
			result.alphaEquation = EquationType.Add;
			return result;
		}

		/// <summary>
		/// Color is source-over: src*srcAlpha + dst*(1-srcAlpha); alpha adds both, so 0.5 onto 0.5
		/// gives 1.0.
		/// </summary>
		public static BlendInfo alphaBlend()
		{
			BlendInfo result = default(BlendInfo);
			result.blend = true;
			result.srcColor = BlendFactor.SrcAlpha;
			result.dstColor = BlendFactor.OneMinusSrcAlpha;
			result.colorEquation = EquationType.Add;
			result.srcAlpha = BlendFactor.One;
			result.dstAlpha = BlendFactor.One;
			result.alphaEquation = EquationType.Add;
			return result;
		}
	}
}
