// Stand-in for the DOTween tweening library (DG.Tweening): the Transform shortcuts the game calls.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Start(new MoveTweener(target, endValue, duration));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Start(new FloatYTweener(target, endValue, duration, false));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Start(new FloatYTweener(target, endValue, duration, true));
        }

        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration,
            AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            // This stub ignores axisConstraint, so the turn is never limited to one axis, unlike
            // DOTween, which honours it.
            return Start(new LookAtTweener(target, towards, duration, up ?? Vector3.up));
        }

        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            return Start(new PathTweener(target, path, duration));
        }

        static Tweener Start(Tweener t)
        {
            DOTween.Add(t);
            return t;
        }
    }
}
