using SharpZalvabexMath;
using Xunit;

namespace Mellero.Tests
{
    public class HelperTests
    {
        [Fact]
        public void DegreesAndRadiansUseHelperPi()
        {
            Assert.Equal(Helper.PI, Helper.ToRad(180), 4);
            Assert.Equal(90f, Helper.ToDeg(Helper.ToRad(90)), 3);
        }
    }

    public class MathPlaneTests
    {
        [Fact]
        public void DistanceIsSignedAlongTheNormal()
        {
            var plane = new SharpZalvabexMath.Plane(0, 1, 0, 2);
            Assert.Equal(3f, plane.distanceTo(new Vector3(0, 5, 0)));
            Assert.Equal(-3f, plane.distanceTo(new Vector3(4, -1, 7)));
        }
    }

    public class Matrix4Tests
    {
        [Fact]
        public void InverseUndoesRotateThenTranslate()
        {
            Matrix4 m = Matrix4.translate(1, 2, 3) * Matrix4.rotateY(0.5f);
            Assert.Equal(2f, m.m31);
            Vector3 back = (Matrix4.inverse(m) * m * Matrix4.translate(4, 5, 6)).translation();
            Assert.Equal(4f, back.x, 4);
            Assert.Equal(5f, back.y, 4);
            Assert.Equal(6f, back.z, 4);
        }
    }
}
