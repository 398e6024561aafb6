/*
 * Vertex layout of a position followed by a color, built from three coordinates.
 */
using SharpZalvabexMath;

namespace SharpBrimeTix
{
	internal struct VertexPositionColor
	{
		public Vector3 pos;

		public Color color;

		public VertexPositionColor(float x, float y, float z, Color c)
		{
			pos.x = x;
			pos.y = y;
			pos.z = z;
			color = c;
		}
	}
}
