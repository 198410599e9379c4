// Stand-in for the DOTween tweening library (DG.Tweening): only the members the game calls.
// Tweens are advanced by a hidden persistent "[DOTween]" object's Update, one engine frame at a time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum LogBehaviour { ErrorsOnly }

    public delegate void TweenCallback();

    /// <summary>Global settings and the list of running tweens.</summary>
    public static class DOTween
    {
        public static bool useSafeMode = true;

        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent component;

        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            EnsureComponent();
        }

        /// <summary>Creates the driver object when it is missing (first use, or destroyed by a reset).</summary>
        static void EnsureComponent()
        {
            if (component != null) return;
            // Tweens left from a destroyed driver belong to a world that is gone.
            tweens.Clear();
            GameObject go = new GameObject("[DOTween]");
            component = go.AddComponent<DOTweenComponent>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        internal static void Add(Tween t)
        {
            EnsureComponent();
            tweens.Add(t);
        }

        /// <summary>Advances every running tween by deltaTime; called from the driver's Update.</summary>
        internal static void Update(float deltaTime)
        {
            if (tweens.Count == 0) return;
            // A copy: OnComplete callbacks start new tweens, which first run on the next frame.
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.TargetAlive())
                {
                    tweens.Remove(t);
                    continue;
                }
                bool done;
                try { done = t.Advance(deltaTime); }
                catch (Exception e) when (useSafeMode)
                {
                    Debug.LogWarning("DOTween: tween dropped after an error: " + e);
                    tweens.Remove(t);
                    continue;
                }
                if (!done) continue;
                tweens.Remove(t);
                TweenCallback cb = t.onComplete;
                t.onComplete = null;
                if (cb == null) continue;
                try { cb(); }
                catch (Exception e) when (useSafeMode) { Debug.LogWarning("DOTween: OnComplete callback error: " + e); }
            }
        }
    }

    /// <summary>The hidden driver: its Update advances all tweens by Time.deltaTime.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }
}
