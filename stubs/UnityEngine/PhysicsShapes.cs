// Stand-in for the geometry inside Unity's physics engine: collider shapes in world space and the tests between them.
using System;

namespace UnityEngine
{
    // A collider's solid in world space: a point (sphere), a segment (capsule) or an oriented box, grown by Radius.
    internal struct PhysicsShape
    {
        internal const int PointKind = 0, SegmentKind = 1, BoxKind = 2;

        internal int Kind;
        internal Vector3 A, B;
        internal Quaternion Rotation;
        internal Vector3 Half;
        internal float Radius;

        internal static PhysicsShape Sphere(Vector3 center, float radius) =>
            new PhysicsShape { Kind = PointKind, A = center, B = center, Rotation = Quaternion.identity, Radius = radius };

        internal static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius) =>
            new PhysicsShape { Kind = SegmentKind, A = a, B = b, Rotation = Quaternion.identity, Radius = radius };

        internal static PhysicsShape Cuboid(Vector3 center, Quaternion rotation, Vector3 half) =>
            new PhysicsShape { Kind = BoxKind, A = center, B = center, Rotation = rotation, Half = half };

        internal PhysicsShape Moved(Vector3 delta)
        {
            PhysicsShape s = this;
            s.A += delta;
            s.B += delta;
            return s;
        }

        internal Bounds Bounds
        {
            get
            {
                if (Kind == BoxKind)
                {
                    Vector3 ax = Abs(Rotation * new Vector3(Half.x, 0f, 0f));
                    Vector3 ay = Abs(Rotation * new Vector3(0f, Half.y, 0f));
                    Vector3 az = Abs(Rotation * new Vector3(0f, 0f, Half.z));
                    return new Bounds(A, (ax + ay + az) * 2f);
                }
                var b = new Bounds(A, Vector3.zero);
                b.Encapsulate(B);
                b.extents += Vector3.one * Radius;
                return b;
            }
        }

        // Closest point of the core (point, segment or solid box) to p.
        internal Vector3 CoreClosest(Vector3 p)
        {
            if (Kind == PointKind) return A;
            if (Kind == SegmentKind) return PhysicsGeometry.ClosestOnSegment(A, B, p);
            Vector3 local = Quaternion.Inverse(Rotation) * (p - A);
            return A + Rotation * ClampToHalf(local);
        }

        // Closest point of the solid to p; p itself when p lies inside.
        internal Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = CoreClosest(p);
            if (Radius <= 0f) return c;
            Vector3 d = p - c;
            float m = d.magnitude;
            return m <= Radius ? p : c + d * (Radius / m);
        }

        internal Vector3 ClampToHalf(Vector3 local) => new Vector3(
            Mathf.Clamp(local.x, -Half.x, Half.x), Mathf.Clamp(local.y, -Half.y, Half.y), Mathf.Clamp(local.z, -Half.z, Half.z));

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    internal static class PhysicsGeometry
    {
        private const int SearchSteps = 48;
        private static readonly float GoldenRatio = (float)((Math.Sqrt(5.0) - 1.0) / 2.0);

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        private static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f) { s = 0f; t = 0f; }
            else if (a < 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f * a * e ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // Minimum of a convex function on [lo, hi] by golden-section search.
        private static float MinimiseConvex(Func<float, float> f, float lo, float hi, out float best)
        {
            float x1 = hi - GoldenRatio * (hi - lo), x2 = lo + GoldenRatio * (hi - lo);
            float f1 = f(x1), f2 = f(x2);
            for (int i = 0; i < SearchSteps; i++)
            {
                if (f1 <= f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - GoldenRatio * (hi - lo); f1 = f(x1); }
                else { lo = x1; x1 = x2; f1 = f2; x2 = lo + GoldenRatio * (hi - lo); f2 = f(x2); }
            }
            float x = (lo + hi) * 0.5f;
            best = f(x);
            return x;
        }

        private static void ClosestSegmentBox(Vector3 a, Vector3 b, PhysicsShape box, out Vector3 onSegment, out Vector3 onBox)
        {
            Quaternion inv = Quaternion.Inverse(box.Rotation);
            Vector3 la = inv * (a - box.A), lb = inv * (b - box.A);
            Func<float, float> dist = u =>
            {
                Vector3 p = Vector3.LerpUnclamped(la, lb, u);
                return (p - box.ClampToHalf(p)).sqrMagnitude;
            };
            float u0 = MinimiseConvex(dist, 0f, 1f, out float d0);
            if (dist(0f) <= d0) { u0 = 0f; d0 = dist(0f); }
            if (dist(1f) < d0) u0 = 1f;
            Vector3 lp = Vector3.LerpUnclamped(la, lb, u0);
            onSegment = Vector3.LerpUnclamped(a, b, u0);
            onBox = box.A + box.Rotation * box.ClampToHalf(lp);
        }

        // Closest points between the cores of two shapes that are not both boxes.
        internal static void ClosestCores(PhysicsShape s, PhysicsShape t, out Vector3 onS, out Vector3 onT)
        {
            if (s.Kind == PhysicsShape.PointKind) { onS = s.A; onT = t.CoreClosest(s.A); return; }
            if (t.Kind == PhysicsShape.PointKind) { onT = t.A; onS = s.CoreClosest(t.A); return; }
            if (s.Kind == PhysicsShape.SegmentKind && t.Kind == PhysicsShape.SegmentKind)
            {
                ClosestSegmentSegment(s.A, s.B, t.A, t.B, out onS, out onT);
                return;
            }
            if (s.Kind == PhysicsShape.SegmentKind) { ClosestSegmentBox(s.A, s.B, t, out onS, out onT); return; }
            if (t.Kind == PhysicsShape.SegmentKind) { ClosestSegmentBox(t.A, t.B, s, out onT, out onS); return; }
            // Two boxes have no distance query here, so any call with two boxes throws; Overlaps
            // and Contact send that pair to BoxBox before reaching this, whereas Unity's physics
            // measures any pair of box, sphere and capsule colliders.
            throw new InvalidOperationException("box-box distance is not supported");
        }

        internal static bool Overlaps(PhysicsShape s, PhysicsShape t)
        {
            if (!s.Bounds.Intersects(t.Bounds)) return false;
            if (s.Kind == PhysicsShape.BoxKind && t.Kind == PhysicsShape.BoxKind) return BoxBox(s, t, out _, out _);
            ClosestCores(s, t, out Vector3 a, out Vector3 b);
            float r = s.Radius + t.Radius;
            return (a - b).sqrMagnitude <= r * r;
        }

        // Contact between two shapes: normal points from t towards s; moving s by normal * depth separates them.
        internal static bool Contact(PhysicsShape s, PhysicsShape t, out Vector3 normal, out float depth, out Vector3 point)
        {
            normal = Vector3.up; depth = 0f; point = s.A;
            if (!s.Bounds.Intersects(t.Bounds)) return false;
            if (s.Kind == PhysicsShape.BoxKind && t.Kind == PhysicsShape.BoxKind)
            {
                if (!BoxBox(s, t, out normal, out depth)) return false;
                point = t.ClosestPoint(s.A);
                return true;
            }
            ClosestCores(s, t, out Vector3 onS, out Vector3 onT);
            float sum = s.Radius + t.Radius;
            Vector3 d = onS - onT;
            float dist = d.magnitude;
            if (dist > sum) return false;
            if (dist > 1e-5f)
            {
                normal = d / dist;
                depth = sum - dist;
            }
            else if (t.Kind == PhysicsShape.BoxKind)
            {
                depth = PushOutOfBox(t, onS, out normal) + sum;
            }
            else if (s.Kind == PhysicsShape.BoxKind)
            {
                depth = PushOutOfBox(s, onT, out Vector3 n) + sum;
                normal = -n;
            }
            else
            {
                Vector3 c = s.Bounds.center - t.Bounds.center;
                normal = c.sqrMagnitude > 1e-10f ? c.normalized : Vector3.up;
                depth = sum;
            }
            point = onT + normal * t.Radius;
            return true;
        }

        // For a point inside a box: the outward normal of the nearest face and the distance to it.
        private static float PushOutOfBox(PhysicsShape box, Vector3 p, out Vector3 normal)
        {
            Vector3 local = Quaternion.Inverse(box.Rotation) * (p - box.A);
            int axis = 0;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float pen = box.Half[i] - Math.Abs(local[i]);
                if (pen < best) { best = pen; axis = i; }
            }
            Vector3 n = Vector3.zero;
            n[axis] = local[axis] >= 0f ? 1f : -1f;
            normal = box.Rotation * n;
            return Math.Max(0f, best);
        }

        // Separating-axis test of two oriented boxes; normal points from t towards s.
        private static bool BoxBox(PhysicsShape s, PhysicsShape t, out Vector3 normal, out float depth)
        {
            normal = Vector3.up; depth = float.MaxValue;
            Vector3[] sa = { s.Rotation * Vector3.right, s.Rotation * Vector3.up, s.Rotation * Vector3.forward };
            Vector3[] ta = { t.Rotation * Vector3.right, t.Rotation * Vector3.up, t.Rotation * Vector3.forward };
            Vector3 between = s.A - t.A;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis = i < 3 ? sa[i] : i < 6 ? ta[i - 3] : Vector3.Cross(sa[(i - 6) / 3], ta[(i - 6) % 3]);
                float len = axis.magnitude;
                if (len < 1e-6f) continue;
                axis /= len;
                float rs = 0f, rt = 0f;
                for (int k = 0; k < 3; k++)
                {
                    rs += s.Half[k] * Math.Abs(Vector3.Dot(sa[k], axis));
                    rt += t.Half[k] * Math.Abs(Vector3.Dot(ta[k], axis));
                }
                float dist = Vector3.Dot(between, axis);
                float overlap = rs + rt - Math.Abs(dist);
                if (overlap < 0f) return false;
                if (overlap < depth)
                {
                    depth = overlap;
                    normal = dist >= 0f ? axis : -axis;
                }
            }
            return true;
        }

        // Entry and exit distances of a ray through an axis-aligned box; false when it misses.
        private static bool RayAabb(Vector3 origin, Vector3 dir, Bounds b, out float enter, out float exit)
        {
            enter = float.NegativeInfinity; exit = float.PositiveInfinity;
            Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-12f)
                {
                    if (origin[i] < mn[i] || origin[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - origin[i]) / dir[i], t2 = (mx[i] - origin[i]) / dir[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
                if (enter > exit) return false;
            }
            return true;
        }

        // A ray against a box: the entry distance and face normal. startsInside when the origin is in the box.
        private static bool RayBox(Vector3 origin, Vector3 dir, float maxDistance, PhysicsShape box, out float distance, out Vector3 normal, out bool startsInside)
        {
            distance = 0f; normal = -dir; startsInside = false;
            Quaternion inv = Quaternion.Inverse(box.Rotation);
            Vector3 lo = inv * (origin - box.A), ld = inv * dir;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-12f)
                {
                    if (Math.Abs(lo[i]) > box.Half[i]) return false;
                    continue;
                }
                float t1 = (-box.Half[i] - lo[i]) / ld[i], t2 = (box.Half[i] - lo[i]) / ld[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > enter) { enter = t1; axis = i; }
                exit = Math.Min(exit, t2);
                if (enter > exit) return false;
            }
            if (exit < 0f) return false;
            if (enter < 0f || axis < 0) { startsInside = true; return true; }
            if (enter > maxDistance) return false;
            Vector3 n = Vector3.zero;
            n[axis] = ld[axis] > 0f ? -1f : 1f;
            distance = enter;
            normal = box.Rotation * n;
            return true;
        }

        // Sweeps query (a point or segment grown by its radius) along dir (unit) against target.
        // True on a hit within maxDistance; startsInside when they already overlap at the start.
        internal static bool Sweep(PhysicsShape query, Vector3 dir, float maxDistance, PhysicsShape target,
            out float distance, out Vector3 point, out Vector3 normal, out bool startsInside)
        {
            distance = 0f; point = Vector3.zero; normal = -dir; startsInside = false;
            if (query.Kind == PhysicsShape.PointKind && query.Radius <= 0f && target.Kind == PhysicsShape.BoxKind)
            {
                if (!RayBox(query.A, dir, maxDistance, target, out distance, out normal, out startsInside)) return false;
                point = startsInside ? Vector3.zero : query.A + dir * distance;
                return true;
            }
            Bounds qb = query.Bounds, tb = target.Bounds;
            tb.extents += qb.extents;
            if (!RayAabb(qb.center, dir, tb, out float enter, out float exit)) return false;
            float lo = Math.Max(0f, enter), hi = Math.Min(maxDistance, exit);
            if (lo > hi) return false;
            float reach = query.Radius + target.Radius;
            // Each call goes through ClosestCores, so a box query against a box target throws
            // here, whereas Unity's BoxCast hits box colliders.
            Func<float, float> gap = t =>
            {
                ClosestCores(query.Moved(dir * t), target, out Vector3 a, out Vector3 b);
                return (a - b).magnitude - reach;
            };
            const float tolerance = 1e-5f;
            float hitAt;
            if (gap(lo) <= tolerance)
            {
                if (lo <= 0f && gap(0f) < -tolerance) { startsInside = true; return true; }
                hitAt = lo;
            }
            else
            {
                float tm = MinimiseConvex(gap, lo, hi, out float gm);
                if (gap(hi) < gm) { tm = hi; gm = gap(hi); }
                if (gm > tolerance) return false;
                float a = lo, b = tm;
                for (int i = 0; i < 40; i++)
                {
                    float m = (a + b) * 0.5f;
                    if (gap(m) <= tolerance) b = m; else a = m;
                }
                hitAt = b;
            }
            ClosestCores(query.Moved(dir * hitAt), target, out Vector3 onQuery, out Vector3 onTarget);
            Vector3 n = onQuery - onTarget;
            normal = n.sqrMagnitude > 1e-12f ? n.normalized : -dir;
            distance = hitAt;
            point = onTarget + normal * target.Radius;
            return true;
        }
    }
}
