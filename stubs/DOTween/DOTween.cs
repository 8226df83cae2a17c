// Stand-in for DOTween (DG.Tweening): the tweens src/ calls really move, scale, rotate, fade and shake
// their targets over time with the called eases, on scaled time unless set to ignore it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only three eases exist here. DOTween defines many more, so code naming any other ease does
    /// not compile against this stub.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        InOutQuad
    }

    public enum UpdateType
    {
        Normal
    }

    public class Tween
    {
        private static readonly List<Tween> running = new List<Tween>();
        internal static System.Random shake = new System.Random(0);
        internal Component target;
        internal Ease ease = Ease.OutQuad;
        internal bool independentUpdate;
        private float duration, elapsed;
        private Action<float> apply;
        internal bool done;

        internal static T Run<T>(Component target, float duration, Action<float> apply) where T : Tween, new()
        {
            var tween = new T { target = target, duration = duration, apply = apply };
            running.Add(tween);
            return tween;
        }

        public CustomYieldInstruction WaitForCompletion() => new Completion { tween = this };

        private void Finish(bool complete)
        {
            if (complete && target)
                EngineHost.Guard(() => apply(1));
            done = true;
        }

        internal static void UpdateAll(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween tween in running.ToArray())
            {
                if (tween.done)
                    continue;
                if (!tween.target)
                {
                    tween.done = true;
                    continue;
                }
                tween.elapsed += tween.independentUpdate ? unscaledDeltaTime : deltaTime;
                float t = tween.duration <= 0 ? 1 : Math.Min(1, tween.elapsed / tween.duration);
                EngineHost.Guard(() => tween.apply(Eased(tween.ease, t)));
                tween.done = t >= 1;
            }
            running.RemoveAll(t => t.done);
        }

        internal static int Kill(Component target, bool complete)
        {
            int killed = 0;
            foreach (Tween tween in running.ToArray())
                if (!tween.done && tween.target == target)
                {
                    tween.Finish(complete);
                    killed++;
                }
            return killed;
        }

        internal static void KillAll()
        {
            running.Clear();
            shake = new System.Random(0);
        }

        private static float Eased(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2;
                default: return 1 - (1 - t) * (1 - t);
            }
        }

        private class Completion : CustomYieldInstruction
        {
            internal Tween tween;
            public override bool keepWaiting => !tween.done;
        }
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            return Tween.Run<Tweener>(target, duration, t => target.position = Vector3.Lerp(start, endValue, t));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            float start = target.position.y;
            return Tween.Run<Tweener>(target, duration, t => target.position = new Vector3(target.position.x, start + (endValue - start) * t, target.position.z));
        }

        /// <summary>
        /// DOTween's DOJump returns a Sequence rather than a Tweener. Here the whole arc is one
        /// tween that adds a sine height to a straight lerp.
        /// </summary>
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            Vector3 start = target.position;
            return Tween.Run<Tweener>(target, duration, t =>
                target.position = Vector3.Lerp(start, endValue, t) + new Vector3(0, jumpPower * Math.Abs(MathF.Sin(MathF.PI * numJumps * t))));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localScale;
            return Tween.Run<Tweener>(target, duration, t => target.localScale = Vector3.Lerp(start, endValue, t));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>
        /// DOTween's DORotate turns the world rotation, while this one turns the local rotation,
        /// the same as DOLocalRotate.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) => target.DOLocalRotate(endValue, duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localEulerAngles;
            return Tween.Run<Tweener>(target, duration, t => target.localEulerAngles = Vector3.Lerp(start, endValue, t));
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            target.DOShakePosition(duration, new Vector3(strength, strength, 0), vibrato, randomness, snapping, fadeOut);

        /// <summary>Moves the target off its place by random offsets up to the strength, fading out, and back.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = target.localPosition;
            return Tween.Run<Tweener>(target, duration, t => target.localPosition = start + Shake(strength, t, fadeOut)).SetEase(Ease.Linear);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            Vector3 start = target.localEulerAngles;
            return Tween.Run<Tweener>(target, duration, t => target.localEulerAngles = start + Shake(strength, t, fadeOut)).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Each frame draws a fresh offset from a generator seeded with 0, ignoring vibrato,
        /// randomness and snapping, unlike DOTween, which uses them to shape the shake.
        /// </summary>
        private static Vector3 Shake(Vector3 strength, float t, bool fadeOut)
        {
            if (t >= 1)
                return Vector3.zero;
            float scale = fadeOut ? 1 - t : 1;
            Func<float> unit = () => (float)Tween.shake.NextDouble() * 2 - 1;
            return new Vector3(strength.x * unit() * scale, strength.y * unit() * scale, strength.z * unit() * scale);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float start = target.color.a;
            return Tween.Run<Tweener>(target, duration, t => target.color = new Color(target.color.r, target.color.g, target.color.b, start + (endValue - start) * t));
        }

        public static int DOKill(this Component target, bool complete = false) => Tween.Kill(target, complete);
    }
}
