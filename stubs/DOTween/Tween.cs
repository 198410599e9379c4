// Stand-in for the DOTween tweening library (DG.Tweening): tween types, eases and settings.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Unset means the default ease (OutQuad).</summary>
    public enum Ease { Unset, Linear }

    public enum PathType { CatmullRom }

    public enum AxisConstraint { None = 0 }

    /// <summary>
    /// A running tween on a transform. Start values are taken at its first update; it ends
    /// exactly on the end value and then calls OnComplete once.
    /// </summary>
    public abstract class Tween
    {
        internal Transform target;
        internal float duration;
        internal float elapsed;
        internal bool started;
        internal Ease ease = Ease.Unset;
        internal TweenCallback onComplete;

        internal bool TargetAlive() { return target != null; }

        /// <summary>Moves the tween on by dt; true when it has reached its end.</summary>
        internal bool Advance(float dt)
        {
            if (!started)
            {
                started = true;
                OnStart();
            }
            elapsed += dt;
            if (elapsed >= duration - 1e-5f)
            {
                Apply(1f);
                return true;
            }
            Apply(EaseValue(ease, elapsed / duration));
            return false;
        }

        protected abstract void OnStart();

        /// <summary>Sets the target for the eased fraction t (1 = exactly the end value).</summary>
        protected abstract void Apply(float t);

        internal static float EaseValue(Ease e, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            if (e == Ease.Linear) return t;
            return 1f - (1f - t) * (1f - t); // OutQuad
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>Chaining settings, as extension methods so the tween keeps its type.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }
    }

    /// <summary>Tweens one float (a y coordinate, world or local).</summary>
    internal sealed class FloatYTweener : Tweener
    {
        readonly float endY;
        readonly bool local;
        float startY;

        internal FloatYTweener(Transform target, float endY, float duration, bool local)
        {
            this.target = target; this.endY = endY; this.duration = duration; this.local = local;
        }

        protected override void OnStart()
        {
            startY = local ? target.localPosition.y : target.position.y;
        }

        protected override void Apply(float t)
        {
            float y = t >= 1f ? endY : startY + (endY - startY) * t;
            if (local)
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, y, p.z);
            }
            else
            {
                Vector3 p = target.position;
                target.position = new Vector3(p.x, y, p.z);
            }
        }
    }

    /// <summary>Tweens the world position in a straight line.</summary>
    internal sealed class MoveTweener : Tweener
    {
        readonly Vector3 end;
        Vector3 start;

        internal MoveTweener(Transform target, Vector3 end, float duration)
        {
            this.target = target; this.end = end; this.duration = duration;
        }

        protected override void OnStart() { start = target.position; }

        protected override void Apply(float t)
        {
            target.position = t >= 1f ? end : start + (end - start) * t;
        }
    }

    /// <summary>Turns the transform to face a point (end rotation fixed when the tween starts).</summary>
    internal sealed class LookAtTweener : Tweener
    {
        readonly Vector3 towards;
        readonly Vector3 up;
        Quaternion start, end;

        internal LookAtTweener(Transform target, Vector3 towards, float duration, Vector3 up)
        {
            this.target = target; this.towards = towards; this.duration = duration; this.up = up;
        }

        protected override void OnStart()
        {
            start = target.rotation;
            Vector3 dir = towards - target.position;
            if (dir.sqrMagnitude < 1e-12f)
                end = start;
            else
                end = Quaternion.LookRotation(dir, up);
        }

        protected override void Apply(float t)
        {
            target.rotation = t >= 1f ? end : Quaternion.Slerp(start, end, t);
        }
    }

    /// <summary>Moves from the current position through every waypoint, at even speed along the path.</summary>
    internal sealed class PathTweener : Tweener
    {
        const int SamplesPerSegment = 16;
        readonly Vector3[] waypoints;
        Vector3[] pts;        // start position followed by the waypoints
        Vector3[] samples;    // points along the whole path
        float[] lengths;      // cumulative length at each sample

        internal PathTweener(Transform target, Vector3[] waypoints, float duration)
        {
            this.target = target; this.duration = duration;
            this.waypoints = waypoints == null ? new Vector3[0] : (Vector3[])waypoints.Clone();
        }

        protected override void OnStart()
        {
            pts = new Vector3[waypoints.Length + 1];
            pts[0] = target.position;
            Array.Copy(waypoints, 0, pts, 1, waypoints.Length);

            int segs = pts.Length - 1;
            const int per = SamplesPerSegment;
            samples = new Vector3[segs * per + 1];
            lengths = new float[samples.Length];
            samples[0] = pts[0];
            int k = 1;
            for (int s = 0; s < segs; s++)
            {
                for (int j = 1; j <= per; j++)
                {
                    // The last sample of each segment is the waypoint itself.
                    samples[k] = j == per ? pts[s + 1] : Segment(s, (float)j / per);
                    lengths[k] = lengths[k - 1] + Vector3.Distance(samples[k - 1], samples[k]);
                    k++;
                }
            }
        }

        /// <summary>Catmull-Rom between pts[s] and pts[s+1], the end points repeated as outer controls.</summary>
        Vector3 Segment(int s, float t)
        {
            Vector3 p0 = pts[Math.Max(s - 1, 0)];
            Vector3 p1 = pts[s];
            Vector3 p2 = pts[s + 1];
            Vector3 p3 = pts[Math.Min(s + 2, pts.Length - 1)];
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        protected override void Apply(float t)
        {
            if (pts.Length == 1) return;
            if (t >= 1f)
            {
                target.position = pts[pts.Length - 1];
                return;
            }
            float total = lengths[lengths.Length - 1];
            if (total <= 0f)
            {
                target.position = pts[pts.Length - 1];
                return;
            }
            float d = total * t;
            int i = Array.BinarySearch(lengths, d);
            if (i >= 0) { target.position = samples[i]; return; }
            i = ~i; // first sample beyond d
            if (i >= samples.Length) { target.position = samples[samples.Length - 1]; return; }
            float a = lengths[i - 1], b = lengths[i];
            float f = b > a ? (d - a) / (b - a) : 0f;
            target.position = samples[i - 1] + (samples[i] - samples[i - 1]) * f;
        }
    }
}
