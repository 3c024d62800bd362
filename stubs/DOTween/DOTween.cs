// Stand-in for DOTween (DG.Tweening): float tweens that move their value with the frames. Not DOTween's code.
// A tween plays from creation, reads its start value on its first frame, eases linearly or by an AnimationCurve,
// calls onComplete at the end and is then killed, unless SetAutoKill(false) keeps it for a restart.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal bool playing = true, started, complete, killed, autoKill = true;
        internal float elapsed;

        internal abstract void Apply(float deltaTime);
        internal abstract void Rewind();
    }

    public class Tweener : Tween
    {
        private readonly DOGetter<float> _getter;
        private readonly DOSetter<float> _setter;
        private readonly float _end, _duration;
        private float _start;
        internal AnimationCurve ease;

        internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float end, float duration)
        {
            _getter = getter;
            _setter = setter;
            _end = end;
            _duration = duration;
        }

        internal override void Apply(float deltaTime)
        {
            if (!started)
            {
                started = true;
                _start = _getter();
            }
            elapsed += deltaTime;
            float progress = elapsed < _duration - 1e-4f ? elapsed / _duration : 1;
            float eased = ease != null ? ease.Evaluate(progress) : progress;
            _setter(_start + (_end - _start) * eased);
            if (progress < 1) return;
            playing = false;
            complete = true;
            DOTween.Active.Remove(this);
            onComplete?.Invoke();
            if (autoKill) this.Kill();
        }

        internal override void Rewind()
        {
            if (started) _setter(_start);
            elapsed = 0;
            complete = false;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new List<Tween>();

        static DOTween()
        {
            Host.FrameHooks += Update;
            Host.Resetting += Active.Clear;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var tweener = new Tweener(getter, setter, endValue, duration);
            Active.Add(tweener);
            return tweener;
        }

        private static void Update(float deltaTime)
        {
            foreach (var tween in Active.ToArray())
                if (tween.playing && !tween.killed) Host.Guard(() => tween.Apply(deltaTime));
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || t.killed || t.complete) return t;
            t.playing = true;
            if (!DOTween.Active.Contains(t)) DOTween.Active.Add(t);
            return t;
        }

        public static void Pause(this Tween t)
        {
            if (t != null) t.playing = false;
        }

        /// <summary>Back to the start value, paused.</summary>
        public static void Rewind(this Tween t)
        {
            if (t == null || t.killed) return;
            t.Rewind();
            t.playing = false;
        }

        public static void Restart(this Tween t)
        {
            if (t == null || t.killed) return;
            t.Rewind();
            t.Play();
        }

        /// <summary>Accepts null, as DOTween's does.</summary>
        public static void Kill(this Tween t)
        {
            if (t == null) return;
            t.killed = true;
            DOTween.Active.Remove(t);
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tweener
        {
            if (t != null) t.ease = animCurve;
            return t;
        }
    }
}
