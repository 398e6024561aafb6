/*
 * Describes depth, stencil and color-write state; standard() gives the default of depth test and
 * write on, stencil off, all four channels written.
 */
namespace SharpBrimeTix
{
	internal struct StateInfo
	{
		public FUNCTYPE depthFunc;

		public FUNCTYPE stencilFunc;

		public STENCILOP stencilOpFail;

		public STENCILOP stencilOpDepthFail;

		public STENCILOP stencilOpPass;

		public bool colorWriteR;

		public bool colorWriteG;

		public bool colorWriteB;

		public bool colorWriteA;

		public bool depthTest;

		public bool depthWrite;

		public bool stencilTest;

		public uint stencilRef;

		public uint stencilMask;

		public static StateInfo standard()
		{
			StateInfo result = default(StateInfo);
			// kLEQUAL passes fragments at equal depth, so a surface redrawn at the same depth is
			// not rejected.
			result.depthFunc = FUNCTYPE.kLEQUAL;
			result.stencilFunc = FUNCTYPE.kALWAYS;
			result.stencilOpFail = STENCILOP.kKEEP;
			result.stencilOpDepthFail = STENCILOP.kKEEP;
			result.stencilOpPass = STENCILOP.kKEEP;
			result.depthTest = true;
			result.depthWrite = true;
			result.stencilTest = false;
			// With stencilTest false, the zero ref and mask and kKEEP ops have no effect.
			result.stencilRef = 0u;
			result.stencilMask = 0u;
			result.colorWriteR = true;
			result.colorWriteG = true;
			result.colorWriteB = true;
			result.colorWriteA = true;
			return result;
		}
	}
}
