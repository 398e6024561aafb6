// XNA stand-in: Microsoft.Xna.Framework.Matrix with the members the repo calls, real math (row vectors, translation in M41..M43).
using System;

namespace Microsoft.Xna.Framework
{
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// The rotation part: this matrix without its translation.
        /// </summary>
        public Matrix Rotation
        {
            get
            {
                Matrix m = this;
                m.M41 = m.M42 = m.M43 = 0;
                return m;
            }
        }

        public static Matrix CreateRotationZ(float radians)
        {
            return CreateFromAxisAngle(new Vector3(0, 0, 1), radians);
        }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float x = axis.X, y = axis.Y, z = axis.Z;
            float s = (float)Math.Sin(angle), c = (float)Math.Cos(angle);
            float t = 1 - c;
            Matrix m = new Matrix();
            m.M11 = x * x * t + c; m.M12 = x * y * t + z * s; m.M13 = x * z * t - y * s;
            m.M21 = x * y * t - z * s; m.M22 = y * y * t + c; m.M23 = y * z * t + x * s;
            m.M31 = x * z * t + y * s; m.M32 = y * z * t - x * s; m.M33 = z * z * t + c;
            m.M44 = 1;
            return m;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix m = new Matrix();
            m.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            m.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            m.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            m.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            m.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            m.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            m.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            m.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            m.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            m.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            m.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            m.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            m.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            m.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            m.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            m.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return m;
        }
    }
}
