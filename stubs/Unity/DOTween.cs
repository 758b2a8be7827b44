// Stand-in for the DOTween tweening library (DG.Tweening): tweens and sequences advanced by
// Engine.Step over their real durations, with delays, loops, eases, callbacks at their times and
// Kill. Values are read when a tween starts playing, as DOTween does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>Loops restart from the beginning.</summary>
    public enum LoopType { Restart }
    /// <summary>
    /// Only these six curves exist here, unlike DOTween's Ease, which also has sine, cubic, expo,
    /// elastic, bounce and other curves.
    /// </summary>
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, OutBack }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onStart, onComplete;
        internal bool killed, started, complete, nested;
        float delayLeft = -1f;
        float position;
        int loopsDone;
        internal float lastPos = -1f;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * Math.Max(1, loops); } }

        /// <summary>Advances a free-running tween; true when it is finished or killed.</summary>
        internal bool Advance(float dt)
        {
            if (killed) return true;
            if (delayLeft < 0) delayLeft = delay;
            if (delayLeft > 0)
            {
                delayLeft -= dt;
                if (delayLeft > 0) return false;
                dt = -delayLeft;
                delayLeft = 0;
            }
            if (!started) { started = true; Fire(onStart); }
            while (!killed)
            {
                if (position == 0f && lastPos < 0f) BeginLoop();
                float remain = duration - position;
                if (dt < remain)
                {
                    position += dt;
                    Render(position);
                    return false;
                }
                dt -= remain;
                position = duration;
                Render(duration);
                loopsDone++;
                if (loops >= 0 && loopsDone >= Math.Max(1, loops))
                {
                    complete = true;
                    Fire(onComplete);
                    return true;
                }
                position = 0f;
                lastPos = -1f;
                if (duration <= 0f && loops < 0) return false;
            }
            return true;
        }

        internal virtual void BeginLoop() { }
        /// <summary>Shows the tween at a time within one loop.</summary>
        internal abstract void Render(float t);

        /// <summary>Shows a tween nested in a sequence at its local time (loops unrolled).</summary>
        internal void RenderNested(float t)
        {
            if (killed || target is UnityEngine.Object o && o == null) return;
            if (!started) { started = true; Fire(onStart); }
            float d = duration;
            if (d > 0 && loops != 1)
            {
                int n = Math.Min((int)(t / d), loops < 0 ? int.MaxValue : Math.Max(1, loops) - 1);
                t -= n * d;
            }
            Render(Math.Min(t, d));
            if (t >= FullDuration && !complete) { complete = true; Fire(onComplete); }
        }

        internal static void Fire(TweenCallback cb)
        {
            if (cb != null) Engine.Safe(() => cb());
        }

        internal float Eased(float t)
        {
            if (duration <= 0) return 1f;
            float x = Math.Min(1f, Math.Max(0f, t / duration));
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InQuad: return x * x;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - (1 - x) * (1 - x);
                case Ease.InOutQuad: return x < 0.5f ? 2 * x * x : 1 - 2 * (1 - x) * (1 - x);
                case Ease.OutBack: { float y = x - 1; return y * y * ((s + 1) * y + s) + 1; }
                default: return x;
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 end;
        readonly bool[] axes;
        Vector3 from;
        bool captured;

        internal Tweener(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration, bool[] axes)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.axes = axes;
        }

        internal override void Render(float t)
        {
            if (!captured) { from = getter(); captured = true; }
            float k = Eased(t);
            Vector3 v = getter();
            if (axes[0]) v.x = from.x + (end.x - from.x) * k;
            if (axes[1]) v.y = from.y + (end.y - from.y) * k;
            if (axes[2]) v.z = from.z + (end.z - from.z) * k;
            setter(v);
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        float lastStart;

        internal Sequence() { ease = Ease.Linear; }

        void Add(float at, Tween t, TweenCallback cb)
        {
            if (t != null)
            {
                DOTween.running.Remove(t);
                t.nested = true;
                duration = Math.Max(duration, at + t.delay + t.FullDuration);
            }
            else duration = Math.Max(duration, at);
            items.Add((at, t, cb));
        }

        public Sequence Append(Tween t) { lastStart = duration; Add(duration, t, null); return this; }
        public Sequence Join(Tween t) { Add(lastStart, t, null); return this; }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { Add(duration, null, callback); return this; }

        internal override void BeginLoop()
        {
            foreach (var it in items)
                if (it.tween != null) it.tween.complete = false;
        }

        internal override void Render(float t)
        {
            foreach (var it in items.ToArray())
            {
                if (killed) return;
                if (it.callback != null)
                {
                    if (it.at <= t && it.at > lastPos) Fire(it.callback);
                }
                else
                {
                    float local = t - it.at - it.tween.delay;
                    if (local >= 0 && !it.tween.complete) it.tween.RenderNested(local);
                }
            }
            lastPos = t;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            running.Add(s);
            return s;
        }

        /// <summary>Kills the tweens with that target; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in running.ToArray())
                if (Equals(t.target, targetOrId) && !t.killed) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (Tween t in running.ToArray())
                if (!t.killed) { t.Kill(complete); n++; }
            return n;
        }

        /// <summary>Called by Engine.Step once a frame.</summary>
        internal static void Tick(float dt)
        {
            foreach (Tween t in running.ToArray())
            {
                if (t.target is UnityEngine.Object o && o == null) t.killed = true;   // its object was destroyed
                if (t.Advance(dt)) running.Remove(t);
            }
        }

        internal static Tweener Start(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration, bool x = true, bool y = true, bool z = true)
        {
            Tweener t = new Tweener(target, getter, setter, end, duration, new[] { x, y, z });
            running.Add(t);
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete, it first jumps to its end (callbacks included).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete && !t.complete && !float.IsInfinity(t.FullDuration)) t.Advance(t.delay + t.FullDuration + 1f);
            t.killed = true;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform tr, Vector3 endValue, float duration) { return DOTween.Start(tr, () => tr.position, v => tr.position = v, endValue, duration); }
        public static Tweener DOMoveX(this Transform tr, float endValue, float duration) { return DOTween.Start(tr, () => tr.position, v => tr.position = v, new Vector3(endValue, 0, 0), duration, true, false, false); }
        public static Tweener DOMoveY(this Transform tr, float endValue, float duration) { return DOTween.Start(tr, () => tr.position, v => tr.position = v, new Vector3(0, endValue, 0), duration, false, true, false); }
        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration) { return DOTween.Start(tr, () => tr.localPosition, v => tr.localPosition = v, endValue, duration); }
        public static Tweener DOLocalMoveX(this Transform tr, float endValue, float duration) { return DOTween.Start(tr, () => tr.localPosition, v => tr.localPosition = v, new Vector3(endValue, 0, 0), duration, true, false, false); }
        public static Tweener DOLocalMoveY(this Transform tr, float endValue, float duration) { return DOTween.Start(tr, () => tr.localPosition, v => tr.localPosition = v, new Vector3(0, endValue, 0), duration, false, true, false); }
        public static Tweener DOScale(this Transform tr, float endValue, float duration) { return DOTween.Start(tr, () => tr.localScale, v => tr.localScale = v, new Vector3(endValue, endValue, endValue), duration); }
        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration) { return DOTween.Start(tr, () => tr.localScale, v => tr.localScale = v, endValue, duration); }
        public static Tweener DOFade(this CanvasGroup cg, float endValue, float duration) { return DOTween.Start(cg, () => new Vector3(cg.alpha, 0, 0), v => cg.alpha = v.x, new Vector3(endValue, 0, 0), duration, true, false, false); }
        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            return DOTween.Start(g, () => new Vector3(g.color.a, 0, 0), v => { Color c = g.color; c.a = v.x; g.color = c; }, new Vector3(endValue, 0, 0), duration, true, false, false);
        }
    }
}
