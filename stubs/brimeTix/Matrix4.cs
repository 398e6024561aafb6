// SharpZalvabexMath.Matrix4: real math. Column vectors, mCR = column C, row R (translation in m30, m31, m32); a * b applies b first.
using System;

namespace SharpZalvabexMath
{
    public struct Matrix4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4 identity()
        {
            Matrix4 m = new Matrix4();
            m.m00 = m.m11 = m.m22 = m.m33 = 1;
            return m;
        }

        public static Matrix4 translate(float x, float y, float z)
        {
            Matrix4 m = identity();
            m.m30 = x;
            m.m31 = y;
            m.m32 = z;
            return m;
        }

        public static Matrix4 scale(float x, float y, float z)
        {
            Matrix4 m = identity();
            m.m00 = x;
            m.m11 = y;
            m.m22 = z;
            return m;
        }

        public static Matrix4 rotateX(float angle)
        {
            Matrix4 m = identity();
            m.m11 = m.m22 = (float)Math.Cos(angle);
            m.m12 = (float)Math.Sin(angle);
            m.m21 = -m.m12;
            return m;
        }

        public static Matrix4 rotateY(float angle)
        {
            Matrix4 m = identity();
            m.m00 = m.m22 = (float)Math.Cos(angle);
            m.m20 = (float)Math.Sin(angle);
            m.m02 = -m.m20;
            return m;
        }

        public static Matrix4 rotateZ(float angle)
        {
            Matrix4 m = identity();
            m.m00 = m.m11 = (float)Math.Cos(angle);
            m.m01 = (float)Math.Sin(angle);
            m.m10 = -m.m01;
            return m;
        }

        /// <summary>
        /// Right-handed projection looking down -z; fov is the vertical angle in radians, depth maps to -1..1.
        /// </summary>
        public static Matrix4 perspectiveFOV(float fov, float aspect, float near, float far)
        {
            float f = 1 / (float)Math.Tan(fov / 2);
            Matrix4 m = new Matrix4();
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = (far + near) / (near - far);
            m.m23 = -1;
            m.m32 = 2 * far * near / (near - far);
            return m;
        }

        public Vector3 translation()
        {
            return new Vector3(m30, m31, m32);
        }

        public Vector3 getScale()
        {
            return new Vector3(new Vector3(m00, m01, m02).length(), new Vector3(m10, m11, m12).length(), new Vector3(m20, m21, m22).length());
        }

        /// <summary>
        /// The same rotation and translation with the scale taken out of the three axes.
        /// </summary>
        public Matrix4 scaleIdentity()
        {
            Vector3 s = getScale();
            Matrix4 m = this;
            m.m00 /= s.x; m.m01 /= s.x; m.m02 /= s.x;
            m.m10 /= s.y; m.m11 /= s.y; m.m12 /= s.y;
            m.m20 /= s.z; m.m21 /= s.z; m.m22 /= s.z;
            return m;
        }

        public static unsafe Matrix4 inverse(Matrix4 m)
        {
            // Gauss-Jordan with partial pivoting on the 16 floats in field order.
            Matrix4 inv = identity();
            float* a = &m.m00, b = &inv.m00;
            for (int i = 0; i < 4; i++)
            {
                int p = i;
                for (int j = i + 1; j < 4; j++)
                    if (Math.Abs(a[j * 4 + i]) > Math.Abs(a[p * 4 + i])) p = j;
                for (int k = 0; k < 4; k++)
                {
                    float t = a[i * 4 + k]; a[i * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                    t = b[i * 4 + k]; b[i * 4 + k] = b[p * 4 + k]; b[p * 4 + k] = t;
                }
                float d = a[i * 4 + i];
                for (int k = 0; k < 4; k++)
                {
                    a[i * 4 + k] /= d;
                    b[i * 4 + k] /= d;
                }
                for (int j = 0; j < 4; j++)
                {
                    if (j == i) continue;
                    float f = a[j * 4 + i];
                    for (int k = 0; k < 4; k++)
                    {
                        a[j * 4 + k] -= f * a[i * 4 + k];
                        b[j * 4 + k] -= f * b[i * 4 + k];
                    }
                }
            }
            return inv;
        }

        public static unsafe Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            Matrix4 m = new Matrix4();
            float* pa = &a.m00, pb = &b.m00, pm = &m.m00;
            for (int c = 0; c < 4; c++)
                for (int r = 0; r < 4; r++)
                    for (int k = 0; k < 4; k++)
                        pm[c * 4 + r] += pa[k * 4 + r] * pb[c * 4 + k];
            return m;
        }
    }
}
