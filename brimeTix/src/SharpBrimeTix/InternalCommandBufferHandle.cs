/*
 * Holds a native game-view draw command buffer pointer, null until assigned.
 */
namespace SharpBrimeTix
{
	internal class InternalCommandBufferHandle
	{
		public unsafe brimeTix.GameViewDrawCommandBuffer* _obj;

		public unsafe InternalCommandBufferHandle()
		{
			_obj = null;
		}
	}
}
