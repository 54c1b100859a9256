// Stands in for UnityEngine.AnimationCurve, Keyframe and WrapMode: cubic Hermite segments shaped by the
// keys' tangents, with the pre/post wrap modes applied outside the keys' time range.
using System;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    /// <summary>
    /// Unity's Keyframe also carries inWeight, outWeight and weightedMode; this one has none, so
    /// Evaluate always uses the plain, unweighted Hermite form.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public WrapMode preWrapMode = WrapMode.Clamp;
        public WrapMode postWrapMode = WrapMode.Clamp;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public int length => keys.Length;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            var tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent),
                new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            var first = keys[0];
            var last = keys[keys.Length - 1];
            var span = last.time - first.time;
            if (span <= 0f)
            {
                return first.value;
            }
            if (time < first.time)
            {
                time = Wrap(time, first.time, span, preWrapMode);
            }
            else if (time > last.time)
            {
                time = Wrap(time, first.time, span, postWrapMode);
            }
            var index = 1;
            while (index < keys.Length - 1 && keys[index].time < time)
            {
                index++;
            }
            var start = keys[index - 1];
            var end = keys[index];
            var duration = end.time - start.time;
            if (duration <= 0f)
            {
                return end.value;
            }
            var t = (time - start.time) / duration;
            var t2 = t * t;
            var t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * start.value + (t3 - 2f * t2 + t) * start.outTangent * duration +
                   (-2f * t3 + 3f * t2) * end.value + (t3 - t2) * end.inTangent * duration;
        }

        private static float Wrap(float time, float startTime, float span, WrapMode mode)
        {
            var offset = time - startTime;
            switch (mode)
            {
                case WrapMode.Loop:
                    return startTime + offset - MathF.Floor(offset / span) * span;
                case WrapMode.PingPong:
                    offset -= MathF.Floor(offset / (2f * span)) * 2f * span;
                    return startTime + span - MathF.Abs(offset - span);
                default:
                    return Math.Clamp(time, startTime, startTime + span);
            }
        }
    }
}
