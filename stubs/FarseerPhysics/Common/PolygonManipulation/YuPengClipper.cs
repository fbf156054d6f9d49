// Stand-in for the Farseer physics library's polygon clipper (difference of two simple polygons, traced with the Greiner-Hormann method); vertices lying exactly on the other polygon's edges are not handled, a hole is not cut, and there is no dynamics solver.
using System.Collections.Generic;
using FarseerPhysics.Common.Transforms;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.PolygonManipulation
{
    public enum PolyClipError
    {
        None,
        DegeneratedOutput,
        NonSimpleInput,
        BrokenResult,
    }

    public static class YuPengClipper
    {
        private class Node
        {
            public Vector2 p;
            public Node next, prev, neighbor;
            public bool intersect, entry, visited;
            public float alpha;
        }

        /// <summary>
        /// polygon1 minus polygon2, each piece wound as polygon1. Disjoint polygons, or polygon2 inside polygon1, give polygon1
        /// unchanged; polygon1 inside polygon2 gives no polygon.
        /// </summary>
        public static List<Vertices> Difference(Vertices polygon1, Vertices polygon2, out PolyClipError error)
        {
            // This stub never checks that the inputs are simple, so NonSimpleInput and
            // BrokenResult are never set, unlike Farseer, which reports NonSimpleInput and returns
            // no polygons for self-intersecting input.
            error = PolyClipError.None;
            var result = new List<Vertices>();
            if (polygon1.Count < 3 || polygon2.Count < 3)
            {
                error = PolyClipError.DegeneratedOutput;
                result.Add(new Vertices(polygon1));
                return result;
            }

            Node subject = build(polygon1), clip = build(polygon2);
            bool any = false;
            for (Node s = subject; ; s = nextOriginal(s))
            {
                Node s2 = nextOriginal(s);
                for (Node c = clip; ; c = nextOriginal(c))
                {
                    Node c2 = nextOriginal(c);
                    if (intersect(s.p, s2.p, c.p, c2.p, out float a, out float b))
                    {
                        var ns = new Node { p = s.p + (s2.p - s.p) * a, alpha = a, intersect = true };
                        var nc = new Node { p = ns.p, alpha = b, intersect = true, neighbor = ns };
                        ns.neighbor = nc;
                        insert(ns, s, s2);
                        insert(nc, c, c2);
                        any = true;
                    }
                    if (c2 == clip) break;
                }
                if (s2 == subject) break;
            }

            if (!any)
            {
                if (!inside(polygon1[0], polygon2)) result.Add(new Vertices(polygon1));
                return result;
            }

            mark(subject, inside(polygon1[0], polygon2), true);
            mark(clip, inside(polygon2[0], polygon1), false);

            for (Node start = firstUnvisited(subject); start != null; start = firstUnvisited(subject))
            {
                var polygon = new Vertices();
                Node current = start;
                polygon.Add(current.p);
                do
                {
                    current.visited = current.neighbor.visited = true;
                    do
                    {
                        current = current.entry ? current.next : current.prev;
                        polygon.Add(current.p);
                    } while (!current.intersect);
                    current = current.neighbor;
                } while (!current.visited);

                polygon.RemoveAt(polygon.Count - 1);
                if ((polygon.signedArea2() < 0f) != (polygon1.signedArea2() < 0f)) polygon.Reverse();
                if (polygon.Count >= 3) result.Add(polygon);
                else error = PolyClipError.DegeneratedOutput;
            }
            return result;
        }

        private static Node build(Vertices _vertices)
        {
            Node first = null, last = null;
            foreach (var v in _vertices)
            {
                var node = new Node { p = v };
                if (first == null) first = node;
                else
                {
                    last.next = node;
                    node.prev = last;
                }
                last = node;
            }
            last.next = first;
            first.prev = last;
            return first;
        }

        private static Node nextOriginal(Node _node)
        {
            do _node = _node.next; while (_node.intersect);
            return _node;
        }

        private static void insert(Node _node, Node _from, Node _to)
        {
            Node after = _from;
            while (after.next != _to && after.next.alpha < _node.alpha) after = after.next;
            _node.next = after.next;
            _node.prev = after;
            after.next.prev = _node;
            after.next = _node;
        }

        // Subject nodes go forward where polygon1 leaves polygon2; clip nodes where polygon2 enters polygon1.
        private static void mark(Node _first, bool _startInside, bool _invert)
        {
            bool status = _startInside;
            Node node = _first;
            do
            {
                if (node.intersect)
                {
                    node.entry = _invert ? status : !status;
                    status = !status;
                }
                node = node.next;
            } while (node != _first);
        }

        private static Node firstUnvisited(Node _first)
        {
            Node node = _first;
            do
            {
                if (node.intersect && !node.visited) return node;
                node = node.next;
            } while (node != _first);
            return null;
        }

        private static bool intersect(Vector2 _a1, Vector2 _a2, Vector2 _b1, Vector2 _b2, out float _ta, out float _tb)
        {
            Vector2 r = _a2 - _a1, s = _b2 - _b1;
            float denominator = MathUtils.Cross(r, s);
            _ta = _tb = 0f;
            if (denominator == 0f) return false;
            Vector2 d = _b1 - _a1;
            _ta = MathUtils.Cross(d, s) / denominator;
            _tb = MathUtils.Cross(d, r) / denominator;
            return _ta > 0f && _ta < 1f && _tb > 0f && _tb < 1f;
        }

        private static bool inside(Vector2 _p, Vertices _polygon)
        {
            bool result = false;
            for (int i = 0, j = _polygon.Count - 1; i < _polygon.Count; j = i++)
            {
                Vector2 a = _polygon[i], b = _polygon[j];
                if ((a.Y > _p.Y) != (b.Y > _p.Y) && _p.X < (b.X - a.X) * (_p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    result = !result;
            }
            return result;
        }
    }
}
