/*
 * Stand-in for the LeanTween tweening library: a small tween runner with the calls the game makes.
 * Each tween takes its start value when made, moves towards its target over its time (scaled game
 * time) through its easing, then calls its completion. Tweens are stepped each frame by the hidden
 * SdkRunner (made again after EngineLoop.Reset, which also drops the old tweens). A tween whose
 * object was destroyed is dropped without completing.
 */
using System;
using System.Collections.Generic;
using SdkStandIns;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    notUsed,
    linear,
    easeInOutBack
}

public class LTDescrOptional
{
    public RectTransform ltRect;
}

public class LTDescr
{
    private static int _lastId;

    public int id;
    public int uniqueId;
    public LTDescrOptional _optional = new LTDescrOptional();

    internal GameObject Target;
    internal float Duration;
    internal float Passed;
    internal Action<float> Apply;
    internal Func<float, float> Ease = t => t;
    internal Action OnComplete;
    internal Action<float> OnUpdateFloat;
    internal Action<Vector2> OnUpdateVector2;
    internal Action<Color> OnUpdateColor;

    internal LTDescr(GameObject target, float duration)
    {
        id = uniqueId = ++_lastId;
        Target = target;
        Duration = duration;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        Ease = easeType == LeanTweenType.easeInOutBack ? InOutBack : t => t;
        return this;
    }

    public LTDescr setEaseInOutQuint()
    {
        Ease = t => t < 0.5f ? 16f * t * t * t * t * t : 1f - Pow(2f - 2f * t, 5f) / 2f;
        return this;
    }

    public LTDescr setEaseOutBack()
    {
        Ease = t => 1f + 2.70158f * Pow(t - 1f, 3f) + 1.70158f * Pow(t - 1f, 2f);
        return this;
    }

    public LTDescr setEaseInBack()
    {
        Ease = t => 2.70158f * t * t * t - 1.70158f * t * t;
        return this;
    }

    public LTDescr setEaseInCirc()
    {
        Ease = t => 1f - Mathf.Sqrt(1f - t * t);
        return this;
    }

    public LTDescr setEaseInOutCirc()
    {
        Ease = t => t < 0.5f
            ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f
            : (Mathf.Sqrt(1f - Pow(2f - 2f * t, 2f)) + 1f) / 2f;
        return this;
    }

    /// <summary>
    /// Out to the target and back to the start.
    /// </summary>
    public LTDescr setEasePunch()
    {
        // A single sine arc out and back; LeanTween's punch curve instead swings past the start
        // several times before settling there.
        Ease = t => Mathf.Sin(t * Mathf.PI);
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        OnComplete = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        OnUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Vector2> onUpdate)
    {
        OnUpdateVector2 = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Color> onUpdate)
    {
        OnUpdateColor = onUpdate;
        return this;
    }

    private static float Pow(float value, float power) => (float)Math.Pow(value, power);

    private static float InOutBack(float t)
    {
        const float c = 1.70158f * 1.525f;
        return t < 0.5f
            ? 4f * t * t * ((c + 1f) * 2f * t - c) / 2f
            : (Pow(2f * t - 2f, 2f) * ((c + 1f) * (2f * t - 2f) + c) + 2f) / 2f;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> Tweens = new List<LTDescr>();
    private static SdkRunner _runner;

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var transform = gameObject.transform;
        // The start value is read here when the tween is made. LeanTween reads it on the tween's
        // first update, so a move made in between is kept there but overwritten here.
        var from = transform.position;
        return Add(gameObject, time, t => transform.position = Lerp(from, to, t));
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        var transform = gameObject.transform;
        var from = transform.localPosition;
        return Add(gameObject, time, t => transform.localPosition = Lerp(from, to, t));
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        var transform = gameObject.transform;
        var from = transform.localPosition.x;
        return Add(gameObject, time, t =>
        {
            var position = transform.localPosition;
            position.x = Lerp(from, to, t);
            transform.localPosition = position;
        });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        var transform = gameObject.transform;
        var from = transform.localPosition.y;
        return Add(gameObject, time, t =>
        {
            var position = transform.localPosition;
            position.y = Lerp(from, to, t);
            transform.localPosition = position;
        });
    }

    /// <summary>
    /// Moves a UI element's anchored position on Y.
    /// </summary>
    public static LTDescr moveY(RectTransform rectTransform, float to, float time)
    {
        var from = rectTransform.anchoredPosition.y;
        var descr = Add(rectTransform.gameObject, time, t =>
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, Lerp(from, to, t)));
        descr._optional.ltRect = rectTransform;
        return descr;
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        var transform = gameObject.transform;
        var from = transform.rotation.eulerAngles;
        return Add(gameObject, time, t => transform.rotation = Quaternion.Euler(
            from.x + DeltaAngle(from.x, to.x) * t, from.y + DeltaAngle(from.y, to.y) * t, from.z + DeltaAngle(from.z, to.z) * t));
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        var transform = gameObject.transform;
        var from = transform.localRotation.eulerAngles;
        var delta = DeltaAngle(from.z, to);
        return Add(gameObject, time, t => transform.localRotation = Quaternion.Euler(from.x, from.y, from.z + delta * t));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var transform = gameObject.transform;
        var from = transform.localScale;
        return Add(gameObject, time, t => transform.localScale = Lerp(from, to, t));
    }

    /// <summary>
    /// Fades the element's UI graphic and canvas group, where it has them.
    /// </summary>
    public static LTDescr alpha(RectTransform rectTransform, float to, float time)
    {
        var graphic = rectTransform.GetComponent<Graphic>();
        var canvasGroup = rectTransform.GetComponent<CanvasGroup>();
        var from = graphic != null ? graphic.color.a : canvasGroup != null ? canvasGroup.alpha : 1f;
        return Add(rectTransform.gameObject, time, t =>
        {
            var value = Lerp(from, to, t);
            if (graphic != null)
            {
                var color = graphic.color;
                color.a = value;
                graphic.color = color;
            }

            if (canvasGroup != null)
                canvasGroup.alpha = value;
        });
    }

    public static LTDescr textColor(RectTransform rectTransform, Color to, float time)
    {
        var text = rectTransform.GetComponent<Text>();
        var from = text.color;
        LTDescr descr = null;
        descr = Add(rectTransform.gameObject, time, t =>
        {
            var color = Lerp(from, to, t);
            text.color = color;
            descr.OnUpdateColor?.Invoke(color);
        });
        return descr;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr descr = null;
        descr = Add(gameObject, time, t => descr.OnUpdateFloat?.Invoke(Lerp(from, to, t)));
        return descr;
    }

    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
    {
        LTDescr descr = null;
        descr = Add(gameObject, time, t => descr.OnUpdateVector2?.Invoke(Lerp(from, to, t)));
        return descr;
    }

    public static bool isTweening(int uniqueId)
    {
        return Tweens.Exists(tween => tween.uniqueId == uniqueId);
    }

    public static void cancel(GameObject gameObject, int uniqueId, bool callOnComplete = false)
    {
        var tween = Tweens.Find(item => item.uniqueId == uniqueId && item.Target == gameObject);
        if (tween == null)
            return;

        Tweens.Remove(tween);
        if (callOnComplete)
            tween.OnComplete?.Invoke();
    }

    public static void cancel(RectTransform rectTransform, int uniqueId)
    {
        cancel(rectTransform.gameObject, uniqueId);
    }

    private static float Lerp(float from, float to, float t) => from + (to - from) * t;

    private static Vector2 Lerp(Vector2 from, Vector2 to, float t) => new Vector2(Lerp(from.x, to.x, t), Lerp(from.y, to.y, t));

    private static Vector3 Lerp(Vector3 from, Vector3 to, float t) =>
        new Vector3(Lerp(from.x, to.x, t), Lerp(from.y, to.y, t), Lerp(from.z, to.z, t));

    private static Color Lerp(Color from, Color to, float t) =>
        new Color(Lerp(from.r, to.r, t), Lerp(from.g, to.g, t), Lerp(from.b, to.b, t), Lerp(from.a, to.a, t));

    /// <summary>
    /// The shortest turn from one angle to another, in -180..180 degrees.
    /// </summary>
    private static float DeltaAngle(float from, float to)
    {
        var delta = (to - from) % 360f;
        if (delta > 180f)
            delta -= 360f;
        else if (delta < -180f)
            delta += 360f;
        return delta;
    }

    private static LTDescr Add(GameObject gameObject, float time, Action<float> apply)
    {
        if (_runner == null)
        {
            Tweens.Clear();
            _runner = SdkRunner.Instance;
            SdkRunner.Frame += Update;
        }

        var descr = new LTDescr(gameObject, time) { Apply = apply };
        Tweens.Add(descr);
        return descr;
    }

    private static void Update()
    {
        foreach (var tween in Tweens.ToArray())
        {
            if (!Tweens.Contains(tween))
                continue;

            if (tween.Target == null)
            {
                Tweens.Remove(tween);
                continue;
            }

            tween.Passed += Time.deltaTime;
            // A duration of zero or less completes on the first frame after the tween is made.
            var ratio = tween.Duration > 0f ? Math.Min(1f, tween.Passed / tween.Duration) : 1f;
            tween.Apply(tween.Ease(ratio));

            if (ratio < 1f)
                continue;

            Tweens.Remove(tween);
            tween.OnComplete?.Invoke();
        }
    }
}
