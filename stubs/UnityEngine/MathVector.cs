// Stand-in for the engine (Unity): the vector value types Vector2 and Vector3 with real math
// (left-handed: +x right, +y up, +z forward). Equals is exact. ToString prints one decimal,
// "(1.0, 2.0, 3.0)".
using System;

namespace UnityEngine
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(Vector2 other) { return x.Equals(other.x) && y.Equals(other.y); }
        public override bool Equals(object other) { return other is Vector2 && Equals((Vector2)other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }

        public override string ToString() { return ToString("F1"); }

        public string ToString(string format)
        {
            return "(" + MathText.Num(x, format) + ", " + MathText.Num(y, format) + ")";
        }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public const float kEpsilon = 1e-5f;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return MathF.Sqrt(x * x + y * y + z * z); } }

        public Vector3 normalized { get { return Normalize(this); } }

        public static Vector3 Normalize(Vector3 value)
        {
            float m = value.magnitude;
            if (m > kEpsilon) return value / m;
            return zero;
        }

        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return LerpUnclamped(a, b, Mathf.Clamp01(t));
        }

        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        /// <summary>Moves from current toward target by at most maxDistanceDelta, never past it.</summary>
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float dist = d.magnitude;
            if (dist <= maxDistanceDelta || dist == 0f) return target;
            return current + d / dist * maxDistanceDelta;
        }

        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);
        }

        /// <summary>
        /// Critically damped spring toward target: the offset x = current - target obeys
        /// x'' = -2w x' - w^2 x with w = 2 / smoothTime, solved exactly over deltaTime. The start
        /// offset is limited to maxSpeed * smoothTime; passing the target stops on it.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            if (deltaTime <= 0f) return current;
            double T = Math.Max(0.0001, smoothTime);
            double w = 2.0 / T;

            double x0 = current.x - target.x, y0 = current.y - target.y, z0 = current.z - target.z;
            double maxOffset = (double)maxSpeed * T;
            double len = Math.Sqrt(x0 * x0 + y0 * y0 + z0 * z0);
            if (len > maxOffset && len > 0)
            {
                double k = maxOffset / len;
                x0 *= k; y0 *= k; z0 *= k;
            }
            // the (possibly nearer) point the spring pulls toward
            double gx = current.x - x0, gy = current.y - y0, gz = current.z - z0;

            double t = deltaTime;
            // The decay factor here is the exact Math.Exp, computed in double. Unity instead uses
            // float and approximates exp(-x) for x = w*t with 1 / (1 + x + 0.48x² + 0.235x³).
            // Results here therefore drift slightly from Unity's for the same inputs, and the gap
            // grows as w*t gets larger.
            double e = Math.Exp(-w * t);
            double cx = currentVelocity.x + w * x0, cy = currentVelocity.y + w * y0, cz = currentVelocity.z + w * z0;
            double nx = (x0 + cx * t) * e, ny = (y0 + cy * t) * e, nz = (z0 + cz * t) * e;
            double vx = (currentVelocity.x - w * t * cx) * e;
            double vy = (currentVelocity.y - w * t * cy) * e;
            double vz = (currentVelocity.z - w * t * cz) * e;

            Vector3 result = new Vector3((float)(gx + nx), (float)(gy + ny), (float)(gz + nz));
            Vector3 toTarget = target - current;
            Vector3 past = result - target;
            if (Dot(toTarget, past) > 0f)
            {
                result = target;
                currentVelocity = zero;
                return result;
            }
            currentVelocity = new Vector3((float)vx, (float)vy, (float)vz);
            return result;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public bool Equals(Vector3 other) { return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z); }
        public override bool Equals(object other) { return other is Vector3 && Equals((Vector3)other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

        public override string ToString() { return ToString("F1"); }

        public string ToString(string format)
        {
            return "(" + MathText.Num(x, format) + ", " + MathText.Num(y, format) + ", " + MathText.Num(z, format) + ")";
        }
    }
}
