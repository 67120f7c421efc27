// Part of the small DOTween replacement written for this project: a Catmull-Rom path through
// waypoints, walked at constant speed as DOTween does.
using System;
using System.Collections.Generic;

namespace DG.Tweening.Plugins.Core.PathCore
{
    internal sealed class TweenPath
    {
        private const int Subdivisions = 16;     // samples per curve segment for the length table

        private readonly List<float[]> points = new List<float[]>();   // sampled points (x, y, z)
        private readonly List<float> lengths = new List<float>();      // length walked up to each point

        /// <summary>Builds the path from its start through the waypoints.</summary>
        internal TweenPath(float[][] waypoints)
        {
            int n = waypoints.Length;
            points.Add(waypoints[0]);
            for (int i = 0; i + 1 < n; i++)
            {
                float[] p0 = waypoints[i == 0 ? 0 : i - 1];
                float[] p1 = waypoints[i];
                float[] p2 = waypoints[i + 1];
                float[] p3 = waypoints[i + 2 < n ? i + 2 : n - 1];
                for (int s = 1; s <= Subdivisions; s++)
                {
                    points.Add(CatmullRom(p0, p1, p2, p3, s / (float)Subdivisions));
                }
            }
            float total = 0f;
            lengths.Add(0f);
            for (int i = 1; i < points.Count; i++)
            {
                total += Distance(points[i - 1], points[i]);
                lengths.Add(total);
            }
        }

        /// <summary>The point at the share (0..1) of the path's length.</summary>
        internal float[] PointAt(float share)
        {
            float total = lengths[lengths.Count - 1];
            if (share <= 0f || total <= 0f) return share >= 1f ? points[points.Count - 1] : points[0];
            if (share >= 1f) return points[points.Count - 1];
            float want = share * total;
            int hi = lengths.BinarySearch(want);
            if (hi >= 0) return points[hi];
            hi = ~hi;
            int lo = hi - 1;
            float seg = lengths[hi] - lengths[lo];
            float f = seg <= 0f ? 0f : (want - lengths[lo]) / seg;
            return Lerp(points[lo], points[hi], f);
        }

        private static float[] CatmullRom(float[] p0, float[] p1, float[] p2, float[] p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            float[] r = new float[3];
            for (int k = 0; k < 3; k++)
            {
                r[k] = 0.5f * ((2f * p1[k]) + (-p0[k] + p2[k]) * t
                    + (2f * p0[k] - 5f * p1[k] + 4f * p2[k] - p3[k]) * t2
                    + (-p0[k] + 3f * p1[k] - 3f * p2[k] + p3[k]) * t3);
            }
            return r;
        }

        private static float Distance(float[] a, float[] b)
        {
            float dx = b[0] - a[0], dy = b[1] - a[1], dz = b[2] - a[2];
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        private static float[] Lerp(float[] a, float[] b, float f)
        {
            return new float[] { a[0] + (b[0] - a[0]) * f, a[1] + (b[1] - a[1]) * f, a[2] + (b[2] - a[2]) * f };
        }
    }
}
