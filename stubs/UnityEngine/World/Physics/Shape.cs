// Stand-in geometry for Unity's physics: world-space capsules (spheres too) and oriented boxes, in plain C#.
namespace UnityEngine
{
    /// <summary>A collider's world shape: a capsule (segment A-B with Radius; a sphere when A == B) or an oriented box.</summary>
    internal struct Shape
    {
        public bool IsBox;
        public Vector3 A, B;
        public float Radius;
        public Vector3 Center;
        public Quaternion Rotation;
        public Vector3 Half;
        public Vector3 Min, Max;

        public static Shape Capsule(Vector3 a, Vector3 b, float radius)
        {
            var s = new Shape { A = a, B = b, Radius = radius, Center = (a + b) * 0.5f, Rotation = Quaternion.identity };
            var r = new Vector3(radius, radius, radius);
            s.Min = Vector3.Min(a, b) - r;
            s.Max = Vector3.Max(a, b) + r;
            return s;
        }

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            var s = new Shape { IsBox = true, Center = center, Rotation = rotation, Half = half };
            Vector3 x = rotation * new Vector3(half.x, 0f, 0f);
            Vector3 y = rotation * new Vector3(0f, half.y, 0f);
            Vector3 z = rotation * new Vector3(0f, 0f, half.z);
            var e = new Vector3(
                Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
            s.Min = center - e;
            s.Max = center + e;
            return s;
        }

        public Shape Moved(Vector3 delta)
        {
            Shape s = this;
            s.A += delta;
            s.B += delta;
            s.Center += delta;
            s.Min += delta;
            s.Max += delta;
            return s;
        }

        public bool BoundsOverlap(in Shape o, float margin = 0f) =>
            Min.x - margin <= o.Max.x && Max.x + margin >= o.Min.x &&
            Min.y - margin <= o.Max.y && Max.y + margin >= o.Min.y &&
            Min.z - margin <= o.Max.z && Max.z + margin >= o.Min.z;
    }

    /// <summary>Signed distances, closest points, separations and casts between shapes.</summary>
    internal static class Geo
    {
        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f)
            {
                return a;
            }
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        /// <summary>Signed distance from p to the shape (negative inside).</summary>
        public static float Sdf(in Shape s, Vector3 p)
        {
            if (!s.IsBox)
            {
                return (p - ClosestOnSegment(s.A, s.B, p)).magnitude - s.Radius;
            }
            Vector3 l = Quaternion.Inverse(s.Rotation) * (p - s.Center);
            float qx = Mathf.Abs(l.x) - s.Half.x, qy = Mathf.Abs(l.y) - s.Half.y, qz = Mathf.Abs(l.z) - s.Half.z;
            float outside = new Vector3(Mathf.Max(qx, 0f), Mathf.Max(qy, 0f), Mathf.Max(qz, 0f)).magnitude;
            return outside + Mathf.Min(Mathf.Max(qx, Mathf.Max(qy, qz)), 0f);
        }

        /// <summary>The point of the shape closest to p (p itself when inside), as Collider.ClosestPoint.</summary>
        public static Vector3 Closest(in Shape s, Vector3 p)
        {
            if (!s.IsBox)
            {
                Vector3 c = ClosestOnSegment(s.A, s.B, p);
                Vector3 d = p - c;
                return d.magnitude <= s.Radius ? p : c + d.normalized * s.Radius;
            }
            Vector3 l = Quaternion.Inverse(s.Rotation) * (p - s.Center);
            var clamped = new Vector3(
                Mathf.Clamp(l.x, -s.Half.x, s.Half.x),
                Mathf.Clamp(l.y, -s.Half.y, s.Half.y),
                Mathf.Clamp(l.z, -s.Half.z, s.Half.z));
            return s.Center + s.Rotation * clamped;
        }

        /// <summary>Outward surface normal nearest to p.</summary>
        public static Vector3 Normal(in Shape s, Vector3 p)
        {
            if (!s.IsBox)
            {
                Vector3 d = p - ClosestOnSegment(s.A, s.B, p);
                return d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;
            }
            Vector3 l = Quaternion.Inverse(s.Rotation) * (p - s.Center);
            float qx = Mathf.Abs(l.x) - s.Half.x, qy = Mathf.Abs(l.y) - s.Half.y, qz = Mathf.Abs(l.z) - s.Half.z;
            Vector3 local;
            if (qx > 0f || qy > 0f || qz > 0f)
            {
                local = new Vector3(qx > 0f ? Mathf.Sign(l.x) * qx : 0f, qy > 0f ? Mathf.Sign(l.y) * qy : 0f, qz > 0f ? Mathf.Sign(l.z) * qz : 0f);
            }
            else if (qy >= qx && qy >= qz)
            {
                local = new Vector3(0f, l.y >= 0f ? 1f : -1f, 0f);
            }
            else if (qx >= qz)
            {
                local = new Vector3(l.x >= 0f ? 1f : -1f, 0f, 0f);
            }
            else
            {
                local = new Vector3(0f, 0f, l.z >= 0f ? 1f : -1f);
            }
            return (s.Rotation * local).normalized;
        }

        /// <summary>
        /// Signed distance between two shapes (negative = penetration depth) and the direction n
        /// in which a must move to get away from b.
        /// </summary>
        public static float Separation(in Shape a, in Shape b, out Vector3 n)
        {
            if (!a.IsBox && !b.IsBox)
            {
                SegmentClosest(a.A, a.B, b.A, b.B, out Vector3 p, out Vector3 q);
                Vector3 d = p - q;
                float len = d.magnitude;
                n = len > 1e-6f ? d / len : Fallback(a.Center - b.Center);
                return len - a.Radius - b.Radius;
            }
            if (!a.IsBox)
            {
                Vector3 p = DeepestOnSegment(b, a.A, a.B);
                n = Normal(b, p);
                return Sdf(b, p) - a.Radius;
            }
            if (!b.IsBox)
            {
                float sep = Separation(b, a, out Vector3 m);
                n = -m;
                return sep;
            }
            return BoxBox(a, b, out n);
        }

        private static Vector3 Fallback(Vector3 d) => d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;

        /// <summary>The point of segment a-b deepest in (or nearest to) the box: golden-section search on the convex SDF.</summary>
        private static Vector3 DeepestOnSegment(in Shape box, Vector3 a, Vector3 b)
        {
            if ((b - a).sqrMagnitude < 1e-12f)
            {
                return a;
            }
            const float g = 0.618034f;
            float lo = 0f, hi = 1f;
            float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
            float f1 = Sdf(box, Vector3.LerpUnclamped(a, b, x1)), f2 = Sdf(box, Vector3.LerpUnclamped(a, b, x2));
            for (int i = 0; i < 28; i++)
            {
                if (f1 <= f2)
                {
                    hi = x2; x2 = x1; f2 = f1;
                    x1 = hi - g * (hi - lo);
                    f1 = Sdf(box, Vector3.LerpUnclamped(a, b, x1));
                }
                else
                {
                    lo = x1; x1 = x2; f1 = f2;
                    x2 = lo + g * (hi - lo);
                    f2 = Sdf(box, Vector3.LerpUnclamped(a, b, x2));
                }
            }
            float t = (lo + hi) * 0.5f;
            float ft = Sdf(box, Vector3.LerpUnclamped(a, b, t)), f0 = Sdf(box, a), fb = Sdf(box, b);
            if (f0 < ft && f0 <= fb)
            {
                return a;
            }
            if (fb < ft)
            {
                return b;
            }
            return Vector3.LerpUnclamped(a, b, t);
        }

        /// <summary>Closest points between segments p1-q1 and p2-q2.</summary>
        private static void SegmentClosest(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a < 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        /// <summary>Separating-axis test between oriented boxes; face axes are preferred over edge axes.</summary>
        private static float BoxBox(in Shape a, in Shape b, out Vector3 n)
        {
            var ax = new[] { a.Rotation * Vector3.right, a.Rotation * Vector3.up, a.Rotation * Vector3.forward };
            var bx = new[] { b.Rotation * Vector3.right, b.Rotation * Vector3.up, b.Rotation * Vector3.forward };
            Vector3 d = a.Center - b.Center;
            float best = float.NegativeInfinity;
            n = Vector3.up;
            for (int i = 0; i < 6; i++)
            {
                TryAxis(i < 3 ? ax[i] : bx[i - 3], 0f, ax, a.Half, bx, b.Half, d, ref best, ref n);
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Vector3 l = Vector3.Cross(ax[i], bx[j]);
                    if (l.sqrMagnitude > 1e-6f)
                    {
                        TryAxis(l.normalized, 1e-3f, ax, a.Half, bx, b.Half, d, ref best, ref n);
                    }
                }
            }
            return best;
        }

        private static void TryAxis(Vector3 l, float bias, Vector3[] ax, Vector3 ha, Vector3[] bx, Vector3 hb, Vector3 d,
            ref float best, ref Vector3 n)
        {
            float ra = Mathf.Abs(Vector3.Dot(ax[0], l)) * ha.x + Mathf.Abs(Vector3.Dot(ax[1], l)) * ha.y + Mathf.Abs(Vector3.Dot(ax[2], l)) * ha.z;
            float rb = Mathf.Abs(Vector3.Dot(bx[0], l)) * hb.x + Mathf.Abs(Vector3.Dot(bx[1], l)) * hb.y + Mathf.Abs(Vector3.Dot(bx[2], l)) * hb.z;
            float dist = Vector3.Dot(d, l);
            float sep = Mathf.Abs(dist) - ra - rb;
            if (sep > best + bias)
            {
                best = sep;
                n = dist >= 0f ? l : -l;
            }
        }

        /// <summary>
        /// Casts a sphere of the given radius (0 for a ray) from o along unit d, by sphere tracing
        /// the shape's distance. A shape that already contains the start is not hit, as in Unity.
        /// </summary>
        public static bool Cast(in Shape s, Vector3 o, Vector3 d, float radius, float maxDistance, out float t)
        {
            t = 0f;
            if (!SlabEntry(s.Min - Vector3.one * radius, s.Max + Vector3.one * radius, o, d, out float enter, out float exit) ||
                enter > maxDistance || exit < 0f)
            {
                return false;
            }
            float dist = Sdf(s, o) - radius;
            if (dist <= 0f)
            {
                return false;
            }
            t = Mathf.Max(0f, enter);
            if (t > 0f)
            {
                dist = Sdf(s, o + d * t) - radius;
            }
            for (int i = 0; i < 256; i++)
            {
                if (dist < 1e-4f)
                {
                    return t <= maxDistance;
                }
                t += dist;
                if (t > maxDistance || t > exit + 1e-3f)
                {
                    return false;
                }
                dist = Sdf(s, o + d * t) - radius;
            }
            // After 256 tracing steps without reaching the surface, the cast reports no hit.
            // Unity's exact casts have no such step limit, so on a grazing path they may still
            // report a hit.
            return false;
        }

        private static bool SlabEntry(Vector3 min, Vector3 max, Vector3 o, Vector3 d, out float enter, out float exit)
        {
            enter = float.NegativeInfinity;
            exit = float.PositiveInfinity;
            return Slab(min.x, max.x, o.x, d.x, ref enter, ref exit) &&
                Slab(min.y, max.y, o.y, d.y, ref enter, ref exit) &&
                Slab(min.z, max.z, o.z, d.z, ref enter, ref exit);
        }

        private static bool Slab(float min, float max, float o, float d, ref float enter, ref float exit)
        {
            if (Mathf.Abs(d) < 1e-9f)
            {
                return o >= min && o <= max;
            }
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2)
            {
                (t1, t2) = (t2, t1);
            }
            enter = Mathf.Max(enter, t1);
            exit = Mathf.Min(exit, t2);
            return enter <= exit;
        }
    }
}
