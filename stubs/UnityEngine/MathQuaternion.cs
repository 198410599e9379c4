// Stand-in for the engine (Unity): Quaternion, rotations with real math. Engine conventions:
// left-handed axes (+x right, +y up, +z forward), angles in degrees, Euler(x, y, z) rotates about
// Z first, then X, then Y (q = qY * qX * qZ), eulerAngles reads back angles in 0..360. A positive
// angle about +y turns +z toward +x.
using System;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Math.PI / 360.0, hy = y * Math.PI / 360.0, hz = z * Math.PI / 360.0;
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            // qY * qX * qZ, multiplied out
            // qY*qX = (cy*sx, sy*cx, -sy*sx, cy*cx)
            double ax = cy * sx, ay = sy * cx, az = -sy * sx, aw = cy * cx;
            // (a) * qZ with qZ = (0, 0, sz, cz)
            double rx = ax * cz + ay * sz;
            double ry = ay * cz - ax * sz;
            double rz = az * cz + aw * sz;
            double rw = aw * cz - az * sz;
            return new Quaternion((float)rx, (float)ry, (float)rz, (float)rw);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        public Vector3 eulerAngles
        {
            get { return ToEuler(this); }
            set { this = Euler(value); }
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        /// <summary>
        /// Rotation whose +z looks along forward and whose +y is as near to upwards as possible.
        /// A zero forward gives identity; an up parallel to forward is replaced by another axis.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            double fx = forward.x, fy = forward.y, fz = forward.z;
            double fl = Math.Sqrt(fx * fx + fy * fy + fz * fz);
            if (fl < 1e-9) return identity;
            fx /= fl; fy /= fl; fz /= fl;

            double ux = upwards.x, uy = upwards.y, uz = upwards.z;
            // right = up x forward
            double rx = uy * fz - uz * fy, ry = uz * fx - ux * fz, rz = ux * fy - uy * fx;
            double rl = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            if (rl < 1e-6)
            {
                // up is zero or parallel to forward: take world +z as up (so looking straight
                // down gives Euler(90, 0, 0)), or world +y when forward runs along z
                if (Math.Abs(fz) < 0.9) { ux = 0; uy = 0; uz = 1; }
                else { ux = 0; uy = 1; uz = 0; }
                rx = uy * fz - uz * fy; ry = uz * fx - ux * fz; rz = ux * fy - uy * fx;
                rl = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            }
            rx /= rl; ry /= rl; rz /= rl;
            // true up = forward x right
            double upx = fy * rz - fz * ry, upy = fz * rx - fx * rz, upz = fx * ry - fy * rx;

            // columns of the rotation matrix are right, up, forward
            return FromMatrix(rx, upx, fx,
                              ry, upy, fy,
                              rz, upz, fz);
        }

        /// <summary>The shortest rotation that turns direction fromDirection onto toDirection.</summary>
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            double al = Math.Sqrt((double)fromDirection.sqrMagnitude);
            double bl = Math.Sqrt((double)toDirection.sqrMagnitude);
            if (al < 1e-9 || bl < 1e-9) return identity;
            double ax = fromDirection.x / al, ay = fromDirection.y / al, az = fromDirection.z / al;
            double bx = toDirection.x / bl, by = toDirection.y / bl, bz = toDirection.z / bl;
            double d = ax * bx + ay * by + az * bz;
            if (d < -0.999999)
            {
                // opposite: half a turn about any axis perpendicular to from
                double px, py, pz;
                if (Math.Abs(ax) < 0.9) { px = 0; py = -az; pz = ay; }        // (1,0,0) x from
                else { px = az; py = 0; pz = -ax; }                           // (0,1,0) x from
                double pl = Math.Sqrt(px * px + py * py + pz * pz);
                return new Quaternion((float)(px / pl), (float)(py / pl), (float)(pz / pl), 0f);
            }
            // q = (a x b, 1 + a.b), normalised: half the angle between a and b
            double cx = ay * bz - az * by, cy = az * bx - ax * bz, cz = ax * by - ay * bx;
            double qw = 1.0 + d;
            double ql = Math.Sqrt(cx * cx + cy * cy + cz * cz + qw * qw);
            return new Quaternion((float)(cx / ql), (float)(cy / ql), (float)(cz / ql), (float)(qw / ql));
        }

        // ---- operations ----

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// <summary>Rotates the point by the rotation.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v' = v + 2w (u x v) + 2 u x (u x v), u = (x, y, z)
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float n = Dot(rotation, rotation);
            if (n < 1e-12f) return identity;
            return new Quaternion(-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float m = MathF.Sqrt(Dot(q, q));
            if (m < 1e-12f) return identity;
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return SlerpUnclamped(a, b, Mathf.Clamp01(t));
        }

        /// <summary>Constant-speed interpolation along the shorter arc.</summary>
        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            a = Normalize(a);
            b = Normalize(b);
            double d = Dot(a, b);
            if (d < 0)
            {
                d = -d;
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            double wa, wb;
            if (d > 0.9995)
            {
                wa = 1.0 - t;
                wb = t;
            }
            else
            {
                double theta = Math.Acos(d);
                double s = Math.Sin(theta);
                wa = Math.Sin((1.0 - t) * theta) / s;
                wb = Math.Sin(t * theta) / s;
            }
            Quaternion r = new Quaternion(
                (float)(wa * a.x + wb * b.x), (float)(wa * a.y + wb * b.y),
                (float)(wa * a.z + wb * b.z), (float)(wa * a.w + wb * b.w));
            return Normalize(r);
        }

        // ---- helpers ----

        private static Quaternion FromMatrix(double m00, double m01, double m02,
                                             double m10, double m11, double m12,
                                             double m20, double m21, double m22)
        {
            double qx, qy, qz, qw;
            double trace = m00 + m11 + m22;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                qw = 0.25 * s;
                qx = (m21 - m12) / s;
                qy = (m02 - m20) / s;
                qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
                qw = (m21 - m12) / s;
                qx = 0.25 * s;
                qy = (m01 + m10) / s;
                qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
                qw = (m02 - m20) / s;
                qx = (m01 + m10) / s;
                qy = 0.25 * s;
                qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
                qw = (m10 - m01) / s;
                qx = (m02 + m20) / s;
                qy = (m12 + m21) / s;
                qz = 0.25 * s;
            }
            double l = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
            return new Quaternion((float)(qx / l), (float)(qy / l), (float)(qz / l), (float)(qw / l));
        }

        // The matrix of R = Ry(b) * Rx(a) * Rz(g) has m12 = -sin a, m02 = sin b cos a,
        // m22 = cos b cos a, m10 = cos a sin g, m11 = cos a cos g.
        private static Vector3 ToEuler(Quaternion q)
        {
            double n = (double)q.x * q.x + (double)q.y * q.y + (double)q.z * q.z + (double)q.w * q.w;
            if (n < 1e-12) return Vector3.zero;
            double s = 2.0 / n;
            double x = q.x, y = q.y, z = q.z, w = q.w;
            double m00 = 1.0 - s * (y * y + z * z);
            double m02 = s * (x * z + y * w);
            double m10 = s * (x * y + z * w);
            double m11 = 1.0 - s * (x * x + z * z);
            double m12 = s * (y * z - x * w);
            double m20 = s * (x * z - y * w);
            double m22 = 1.0 - s * (x * x + y * y);

            double sinX = -m12;
            double ex, ey, ez;
            if (sinX >= 0.999999)
            {
                ex = Math.PI / 2;
                ey = Math.Atan2(-m20, m00);
                ez = 0;
            }
            else if (sinX <= -0.999999)
            {
                ex = -Math.PI / 2;
                ey = Math.Atan2(-m20, m00);
                ez = 0;
            }
            else
            {
                ex = Math.Asin(sinX);
                ey = Math.Atan2(m02, m22);
                ez = Math.Atan2(m10, m11);
            }
            return new Vector3(Wrap360(ex), Wrap360(ey), Wrap360(ez));
        }

        private static float Wrap360(double radians)
        {
            double deg = radians * 180.0 / Math.PI;
            deg %= 360.0;
            if (deg < 0) deg += 360.0;
            deg += 0.0; // -0 reads as 0
            float f = (float)deg;
            if (f >= 360f) f = 0f;
            // tiny negative rounding noise reads as 0, not 359.99999
            if (f > 360f - 1e-4f) f = 0f;
            return f;
        }

        public bool Equals(Quaternion other) { return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w); }
        public override bool Equals(object other) { return other is Quaternion && Equals((Quaternion)other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }

        public override string ToString() { return ToString("F1"); }

        public string ToString(string format)
        {
            return "(" + MathText.Num(x, format) + ", " + MathText.Num(y, format) + ", " + MathText.Num(z, format) + ", " + MathText.Num(w, format) + ")";
        }
    }
}
