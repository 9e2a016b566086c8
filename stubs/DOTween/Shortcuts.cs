// Stand-in for DOTween's shortcut extensions (DG.Tweening): the DOxxx calls the game makes; each tween's target is its receiver.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue,
            float duration, System.Func<T, T, float, T> lerp)
        {
            return new ValueTweener<T>(getter, setter, endValue, duration, lerp).SetTarget(target);
        }

        private static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue,
            float duration)
        {
            return Make(target, getter, setter, endValue, duration, Mathf.LerpUnclamped);
        }

        private static Tweener Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter,
            Vector3 endValue, float duration)
        {
            return Make(target, getter, setter, endValue, duration, Vector3.LerpUnclamped);
        }

        private static Tweener Rotation(Transform target, bool local, Quaternion endValue, float duration)
        {
            return Make(target, () => local ? target.localRotation : target.rotation,
                q =>
                {
                    if (local) target.localRotation = q;
                    else target.rotation = q;
                }, endValue, duration, Quaternion.SlerpUnclamped);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, a =>
            {
                var c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Make(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, a =>
            {
                var c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration);
        }

        public static Tweener DOIntensity(this Light target, float endValue, float duration)
        {
            return Float(target, () => target.intensity, i => target.intensity = i, endValue, duration);
        }

        /// <summary>
        /// DOTween's DOMove and DOLocalMove also take an optional snapping flag; these have none,
        /// so values are never rounded.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.position, p => target.position = p, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localPosition, p => target.localPosition = p, endValue, duration);
        }

        /// <summary>Shortest-path rotation to the euler angles.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return Rotation(target, false, Quaternion.Euler(endValue), duration);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return Rotation(target, true, Quaternion.Euler(endValue), duration);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Rotation(target, false, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, s => target.localScale = s, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// No snapping argument, unlike DOTween's DOAnchorPos.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return Make(target, () => target.anchoredPosition, p => target.anchoredPosition = p, endValue, duration,
                Vector2.LerpUnclamped);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return Float(target, () => target.anchoredPosition.y, y =>
            {
                var p = target.anchoredPosition;
                p.y = y;
                target.anchoredPosition = p;
            }, endValue, duration);
        }
    }
}
