// Stands in for UnityEngine.Renderer, SpriteRenderer and TrailRenderer: nothing is drawn. The trail keeps
// the points its transform passed through (at least minVertexDistance apart, for `time` seconds) while
// emitting, as the game reads them back through positionCount and GetPositions.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        // Kept outside the instance, so the field copy made by Instantiate does not share it.
        private static readonly ConditionalWeakTable<TrailRenderer, List<(Vector3 position, float time)>> _points =
            new ConditionalWeakTable<TrailRenderer, List<(Vector3 position, float time)>>();

        public float time { get; set; } = 5f;

        public float minVertexDistance { get; set; } = 0.1f;

        public bool emitting { get; set; } = true;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public int positionCount => Points.Count;

        private List<(Vector3 position, float time)> Points => _points.GetOrCreateValue(this);

        public int GetPositions(Vector3[] positions)
        {
            var count = Mathf.Min(positions.Length, Points.Count);
            for (var i = 0; i < count; i++)
            {
                positions[i] = Points[i].position;
            }
            return count;
        }

        public void Clear()
        {
            Points.Clear();
        }

        private void LateUpdate()
        {
            Points.RemoveAll(point => Time.time - point.time > time);
            var position = transform.position;
            if (enabled && emitting &&
                (Points.Count == 0 || Vector3.Distance(Points[Points.Count - 1].position, position) >= minVertexDistance))
            {
                Points.Add((position, Time.time));
            }
        }
    }
}
