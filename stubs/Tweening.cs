// Stand-in for the DG.Tweening library: tweens of scale, local position, local angles and colour,
// and sequences of them, that run by themselves once made, ticked by the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InOutSine }

    public enum RotateMode { FastBeyond360 }

    public class Tween
    {
        internal float duration, elapsed;
        /// <summary>
        /// A tween made without SetEase runs linearly here, since Linear is the enum's default
        /// value, whereas DOTween's default ease is OutQuad.
        /// </summary>
        internal Ease ease;
        internal Func<bool> alive = () => true;
        internal Action begin;
        internal Action<float> apply;
        internal object target;
        bool begun;

        public void Kill() => DOTween.running.Remove(this);

        /// <summary>Runs dt seconds more; gives the time left over once done, or -1 while running.</summary>
        internal virtual float Run(float dt)
        {
            if (!begun)
            {
                begun = true;
                begin?.Invoke();
            }
            elapsed += dt;
            float k = duration > 0 ? Math.Min(elapsed / duration, 1) : 1;
            apply?.Invoke(ease == Ease.InOutSine ? (1 - MathF.Cos(MathF.PI * k)) / 2 : k);
            return elapsed >= duration ? elapsed - duration : -1;
        }

        internal virtual void Rewind()
        {
            elapsed = 0;
            begun = false;
        }

        internal virtual bool Alive() => alive();
    }

    public class Sequence : Tween
    {
        readonly List<Tween> items = new List<Tween>();
        int index, loops = 1, done;

        public Sequence Append(Tween t)
        {
            DOTween.running.Remove(t);
            items.Add(t);
            return this;
        }

        public Sequence AppendInterval(float interval) => Append(new Tween { duration = interval });
        public Sequence AppendCallback(Action callback) => Append(new Tween { begin = callback });

        /// <summary>-1 loops for ever.</summary>
        public Sequence SetLoops(int loops)
        {
            this.loops = loops;
            return this;
        }

        public Sequence Play() => this;

        internal override float Run(float dt)
        {
            while (dt >= 0)
            {
                if (index == items.Count)
                {
                    if (++done == loops)
                        return dt;
                    Rewind(done);
                }
                dt = items[index].Run(dt);
                if (dt >= 0)
                    index++;
            }
            return -1;
        }

        void Rewind(int loopsDone)
        {
            index = 0;
            done = loopsDone;
            items.ForEach(t => t.Rewind());
        }

        internal override void Rewind() => Rewind(0);
        internal override bool Alive() => items.TrueForAll(t => t.Alive());
    }

    public static class DOTween
    {
        internal static List<Tween> running = new List<Tween>();

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills every tween.</summary>
        public static void Clear() => running.Clear();

        internal static T Add<T>(T t) where T : Tween
        {
            running.Add(t);
            return t;
        }

        internal static void Tick(float dt)
        {
            foreach (var t in running.ToArray())
                if (running.Contains(t) && (!t.Alive() || t.Run(dt) >= 0))
                    running.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);

        public static Tween DOScale(this Transform t, Vector3 endValue, float duration) =>
            To(t, () => t.localScale, v => t.localScale = v, endValue, duration);

        public static Tween DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
            To(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);

        public static Tween DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode) =>
            To(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration);

        public static Tween DOColor(this Material m, Color endValue, float duration)
        {
            var from = m.color;
            return DOTween.Add(new Tween { target = m, duration = duration, begin = () => from = m.color, apply = k => m.color = Color.Lerp(from, endValue, k) });
        }

        public static void DOKill(this Material m) => DOTween.running.RemoveAll(t => t.target == m);

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        static Tween To(Transform t, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
        {
            var from = get();
            return DOTween.Add(new Tween { duration = duration, alive = () => t, begin = () => from = get(), apply = k => set(from + (endValue - from) * k) });
        }
    }
}
