/*
 * Builds a looping carriage road by sampling a Catmull-Rom spline through fixed stops, then levels
 * terrain toward it. Road heights are computed once, on the first GradeHeight call, from
 * Countryside raw heights; they are smoothed and slope-limited around the loop, and later calls
 * reuse them. GradeHeight blends each point's own height toward the height of the nearest road
 * segment, while Distance returns the plain distance to the road.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Podkova
{
public static class CarriageTrails
    {
        /// <summary>
        /// The last stop repeats the first, so the route closes into a loop.
        /// </summary>
        public static readonly Vector2[] Stops =
        {
            new Vector2(0f, 32f), new Vector2(0f, 48f), new Vector2(-28f, 66f),
            new Vector2(-35f, 92f), new Vector2(-20f, 126f), new Vector2(8f, 146f),
            new Vector2(45f, 164f), new Vector2(87f, 158f), new Vector2(117f, 137f),
            new Vector2(133f, 109f), new Vector2(113f, 80f), new Vector2(79f, 57f),
            new Vector2(43f, 37f), new Vector2(0f, 32f)
        };
        /// <summary>
        /// One name per stop, matched by index.
        /// </summary>
        public static readonly string[] Names = { "U statku", "Za pastvinami", "Polní rozcestí", "Pod duby", "Lesní vyhlídka", "Severní louky", "Široké louky", "Východní hřeben", "Pod kopcem", "Údolní cesta", "Kraj lesa", "Jižní louky", "Návrat k ohradám", "Statek Podkova" };
        /// <summary>
        /// Field initializers run in textual order, so Stops is already set when MakeRoad runs.
        /// </summary>
        public static readonly Vector2[] Road = MakeRoad();
        static float[] roadHeights;

        static Vector2[] MakeRoad()
        {
            var pts = new List<Vector2>();
            for (int i = 0; i < Stops.Length - 1; i++)
            {
                // Neighbours are clamped at the ends rather than wrapped.
                Vector2 p0 = Stops[Mathf.Max(0, i - 1)], p1 = Stops[i], p2 = Stops[i + 1], p3 = Stops[Mathf.Min(Stops.Length - 1, i + 2)];
                // This gives about one sample per 2 units; for example, the 16-unit hop from
                // (0,32) to (0,48) gives 8 samples.
                int steps = Mathf.CeilToInt(Vector2.Distance(p1, p2) / 2f);
                // t stays below 1, so the next segment's t=0 sample supplies the shared stop; the
                // final stop is appended afterwards.
                for (int s = 0; s < steps; s++)
                {
                    float t = s / (float)steps, t2 = t * t, t3 = t2 * t;
                    pts.Add(0.5f * (2f*p1 + (-p0 + p2) * t + (2f*p0 - 5f*p1 + 4f*p2 - p3) * t2 + (-p0 + 3f*p1 - 3f*p2 + p3) * t3));
                }
            }
            pts.Add(Stops[Stops.Length - 1]);
            return pts.ToArray();
        }

        public static float GradeHeight(Vector2 p, float original)
        {
            if (roadHeights == null)
            {
                // The last road point duplicates the first, so it is left out and indices wrap
                // modulo count.
                int count = Road.Length - 1;
                float[] raw = new float[count];
                roadHeights = new float[count + 1];
                for (int i = 0; i < count; i++) raw[i] = Countryside.RawTrainingHeight(Road[i].x, Road[i].y);
                for (int i = 0; i < count; i++)
                {
                    float sum = 0f, wgt = 0f;
                    // Triangular weights 1..11..1 over 21 neighbours, totalling 121.
                    for (int k = -10; k <= 10; k++) { float w = 11 - Mathf.Abs(k); sum += raw[(i + k + count) % count] * w; wgt += w; }
                    roadHeights[i] = sum / wgt;
                }
                // Caps the rise at 0.12 per unit of road length in both directions; for example, a
                // 2-unit step allows 0.24.
                for (int pass = 0; pass < 4; pass++)
                {
                    for (int i = 0; i < count; i++) { int prev = (i + count - 1) % count; float limit = Vector2.Distance(Road[i], Road[prev]) * 0.12f; roadHeights[i] = Mathf.Clamp(roadHeights[i], roadHeights[prev] - limit, roadHeights[prev] + limit); }
                    for (int i = count - 1; i >= 0; i--) { int next = (i + 1) % count; float limit = Vector2.Distance(Road[i], Road[next]) * 0.12f; roadHeights[i] = Mathf.Clamp(roadHeights[i], roadHeights[next] - limit, roadHeights[next] + limit); }
                }
                // The closing point copies index 0, so the last segment blends back to the start.
                roadHeights[count] = roadHeights[0];
            }
            // If no segment end lies within the 14-unit box, best stays 100 and the original
            // height is returned.
            float best = 100f, road = original;
            for (int i = 1; i < Road.Length; i++)
            {
                if (Mathf.Abs(p.x - Road[i].x) > 14f || Mathf.Abs(p.y - Road[i].y) > 14f) continue;
                Vector2 a = Road[i - 1], segment = Road[i] - a;
                float f = Mathf.Clamp01(Vector2.Dot(p - a, segment) / Mathf.Max(0.01f, segment.sqrMagnitude));
                float d = Vector2.Distance(p, a + segment * f);
                if (d < best) { best = d; road = Mathf.Lerp(roadHeights[i - 1], roadHeights[i], f); }
            }
            // Within 3 units the road height is used in full, and beyond 10 units the original
            // height is kept. For example, at best=6.5 the blend factor is 0.5, giving a halfway
            // mix.
            return Mathf.Lerp(road, original, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((best - 3f) / 7f)));
        }

        /// <summary>
        /// Checks every segment with no box filter.
        /// </summary>
        public static float Distance(Vector2 p)
        {
            float best = float.MaxValue;
            for (int i = 1; i < Road.Length; i++)
            {
                Vector2 a = Road[i - 1], b = Road[i] - a;
                float t = Mathf.Clamp01(Vector2.Dot(p - a, b) / Mathf.Max(0.01f, b.sqrMagnitude));
                best = Mathf.Min(best, Vector2.Distance(p, a + b * t));
            }
            return best;
        }
    }
}
