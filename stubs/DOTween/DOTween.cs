// Stand-in for DOTween (no registry here serves it): the tweens src/ starts, advanced on the engine's frame loop.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// A tween plays on its own from the next frame, unless a Sequence takes it. It ends exactly on its end value,
    /// then OnComplete runs.
    /// </summary>
    public abstract class Tween
    {
        internal Action onComplete;
        IDisposable ticking;

        protected Tween()
        {
            ticking = FrameLoop.EveryFrame(() =>
            {
                float left = 0;
                try { left = Advance(FrameLoop.DeltaTime); }
                finally { if (left >= 0) Detach(); }
            });
        }

        internal void Detach() => ticking?.Dispose();

        /// <summary>Moves the tween on by dt seconds; returns the time left over once it has ended, else -1.</summary>
        internal abstract float Advance(float dt);

        protected void Complete() => onComplete?.Invoke();
    }

    public class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly float duration;
        readonly Func<Action<float>> begin;
        Action<float> apply;
        float elapsed;

        /// <summary>begin runs on the first frame: it reads the start value and gives the setter for a progress 0..1.</summary>
        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        internal override float Advance(float dt)
        {
            if (!ReferenceEquals(target, null) && target == null) return 0;   // destroyed target: stops quietly
            apply ??= begin();
            elapsed += dt;
            bool done = elapsed >= duration - 1e-4f;
            apply(done ? 1 : elapsed / duration);
            if (!done) return -1;
            Complete();
            return Math.Max(0, elapsed - duration);
        }
    }

    /// <summary>Plays its appended tweens one after another; its OnComplete runs after the last.</summary>
    public class Sequence : Tween
    {
        readonly List<Tween> tweens = new List<Tween>();
        int current;

        public Sequence Append(Tween tween)
        {
            tween.Detach();
            tweens.Add(tween);
            return this;
        }

        internal override float Advance(float dt)
        {
            for (; current < tweens.Count; current++)
            {
                dt = tweens[current].Advance(dt);
                if (dt < 0) return -1;
            }
            Complete();
            return dt;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration) =>
            new Tweener(null, duration, () => { var a = getter(); return t => setter(Lerp(a, endValue, t)); });

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;
        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
    }

    public static class TweenExtensions
    {
        public static T OnComplete<T>(this T tween, Action action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static Tweener DOFade(this CanvasGroup group, float endValue, float duration) =>
            new Tweener(group, duration, () => { var a = group.alpha; return t => group.alpha = DOTween.Lerp(a, endValue, t); });

        public static Tweener DOScale(this Transform transform, Vector3 endValue, float duration) =>
            new Tweener(transform, duration, () => { var a = transform.localScale; return t => transform.localScale = DOTween.Lerp(a, endValue, t); });

        public static Tweener DOScaleY(this Transform transform, float endValue, float duration) =>
            new Tweener(transform, duration, () =>
            {
                var a = transform.localScale.y;
                return t => { var s = transform.localScale; s.y = DOTween.Lerp(a, endValue, t); transform.localScale = s; };
            });

        public static Tweener DOLocalMove(this Transform transform, Vector3 endValue, float duration) =>
            new Tweener(transform, duration, () => { var a = transform.localPosition; return t => transform.localPosition = DOTween.Lerp(a, endValue, t); });

        /// <summary>Types the text out over the duration.</summary>
        public static Tweener DOText(this Text text, string endValue, float duration) =>
            new Tweener(text, duration, () => t => text.text = endValue.Substring(0, (int)Math.Round(endValue.Length * t)));
    }
}
