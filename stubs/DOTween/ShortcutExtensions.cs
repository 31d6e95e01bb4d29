// Stand-in for DOTween's DO* shortcut extensions on Unity components (headless): move, scale, rotate, punch, shake, jump, fade.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Shake offsets come from this generator with a fixed seed, so every run shakes the same
        /// way, unlike DOTween, whose shakes are random each time.
        /// </summary>
        static readonly System.Random s_Rnd = new System.Random(1);
        static readonly Func<float, float, float, float> s_F = (a, b, t) => a + (b - a) * t;
        static readonly Func<float, float, float> s_FAdd = (a, b) => a + b;
        static readonly Func<Vector2, Vector2, float, Vector2> s_V2 = (a, b, t) => a + (b - a) * t;
        static readonly Func<Vector2, Vector2, Vector2> s_V2Add = (a, b) => a + b;
        static readonly Func<Vector3, Vector3, float, Vector3> s_V3 = (a, b, t) => a + (b - a) * t;
        static readonly Func<Vector3, Vector3, Vector3> s_V3Add = (a, b) => a + b;
        static readonly Func<Vector3, Vector3, float, Vector3> s_Rot = (a, b, t) => a + new Vector3(Wrap(b.x - a.x), Wrap(b.y - a.y), Wrap(b.z - a.z)) * t;

        static float Wrap(float d)
        {
            d %= 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }

        static Tweener F(object target, DOGetter<float> get, DOSetter<float> set, float end, float duration)
        {
            return new TweenerCore<float>(target, get, set, end, duration, s_F, s_FAdd);
        }

        static Tweener V2(object target, DOGetter<Vector2> get, DOSetter<Vector2> set, Vector2 end, float duration)
        {
            return new TweenerCore<Vector2>(target, get, set, end, duration, s_V2, s_V2Add);
        }

        static Tweener V3(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration)
        {
            return new TweenerCore<Vector3>(target, get, set, end, duration, s_V3, s_V3Add);
        }

        static float Wave(float t, int vibrato, float elasticity)
        {
            if (t >= 1f) return 0f;
            float w = (float)Math.Sin(t * Math.PI * (vibrato + 1)) * (1f - t);
            return w < 0f ? w * elasticity : w;
        }

        static Tweener Punch(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            return new TweenerCore<Vector3>(target, get, set, punch, duration, (a, p, t) => a + p * Wave(t, vibrato, elasticity), null);
        }

        static Tweener Shake(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, float duration, Vector3 strength, int vibrato, bool fadeOut)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var pts = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                float k = fadeOut ? 1f - (float)i / n : 1f;
                pts[i] = new Vector3(R() * strength.x, R() * strength.y, R() * strength.z) * k;
            }
            return new TweenerCore<Vector3>(target, get, set, Vector3.zero, duration, (a, b, t) =>
            {
                float f = Math.Clamp(t, 0f, 1f) * n;
                int i = Math.Min((int)f, n - 1);
                return a + pts[i] + (pts[i + 1] - pts[i]) * (f - i);
            }, null).SetEase(Ease.Linear);
        }

        static float R()
        {
            return (float)(s_Rnd.NextDouble() * 2.0 - 1.0);
        }

        static Sequence Jump(Transform target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float power, int jumps, float duration)
        {
            var core = new TweenerCore<Vector3>(target, get, set, end, duration, (a, b, t) =>
            {
                float u = t * Math.Max(1, jumps);
                u -= (float)Math.Floor(u);
                var v = a + (b - a) * t;
                v.y += power * 4f * u * (1f - u);
                return v;
            }, null).SetEase(Ease.Linear);
            var seq = DOTween.Sequence().Append(core).SetEase(Ease.OutQuad);
            seq.m_Target = target;
            return seq;
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.ForTarget(target, t => t.Kill(complete));
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return DOTween.ForTarget(target, t => t.Complete(withCallbacks));
        }

        /// <summary>
        /// includeDelay is ignored here: the tween always goes back to position 0, before its
        /// delay, whereas DOTween skips the delay when includeDelay is false.
        /// </summary>
        public static int DORewind(this Component target, bool includeDelay = true)
        {
            return DOTween.ForTarget(target, t => t.Rewind());
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.position, x => target.position = x, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return F(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return F(target, () => target.position.y, x => { var p = target.position; p.y = x; target.position = p; }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(target, () => target.localPosition, x => target.localPosition = snapping ? new Vector3((float)Math.Round(x.x), (float)Math.Round(x.y), (float)Math.Round(x.z)) : x, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return F(target, () => target.localPosition.y, x => { var p = target.localPosition; p.y = x; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return F(target, () => target.localPosition.z, x => { var p = target.localPosition; p.z = x; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.localScale, x => target.localScale = x, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new TweenerCore<Vector3>(target, () => target.rotation.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration, mode == RotateMode.Fast ? s_Rot : s_V3, s_V3Add);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localRotation.eulerAngles, x => target.localRotation = Quaternion.Euler(x), punch, duration, vibrato, elasticity);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return target.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);
        }

        /// <summary>
        /// randomness and snapping are ignored here, unlike DOTween, where randomness varies the
        /// direction of each shake and snapping rounds the values.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, () => target.localPosition, x => target.localPosition = x, duration, strength, vibrato, fadeOut);
        }

        /// <summary>
        /// randomness is ignored here, unlike DOTween, where it varies the direction of each shake.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shake(target, () => target.localRotation.eulerAngles, x => target.localRotation = Quaternion.Euler(x), duration, strength, vibrato, fadeOut);
        }

        /// <summary>
        /// snapping is ignored here, unlike DOTween, which rounds the positions when it is set.
        /// </summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(target, () => target.position, x => target.position = x, endValue, jumpPower, numJumps, duration);
        }

        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(target, () => target.localPosition, x => target.localPosition = x, endValue, jumpPower, numJumps, duration);
        }

        /// <summary>
        /// randomness is ignored here, unlike DOTween, where it varies the direction of each shake.
        /// </summary>
        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            var tr = target.transform;
            return Shake(target, () => tr.localPosition, x => tr.localPosition = x, duration, new Vector3(strength, strength, 0f), vibrato, fadeOut);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return V2(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return F(target, () => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return F(target, () => target.anchoredPosition.y, x => { var p = target.anchoredPosition; p.y = x; target.anchoredPosition = p; }, endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return V2(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration);
        }

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return new TweenerCore<Vector2>(target, () => target.anchoredPosition, x => target.anchoredPosition = x, punch, duration, (a, p, t) => a + p * Wave(t, vibrato, elasticity), null);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return F(target, () => target.fillAmount, x => target.fillAmount = x, endValue, duration);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return new TweenerCore<Color>(target, () => target.color, x => target.color = x, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t), null);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return F(target, () => target.color.a, x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration);
        }
    }
}
