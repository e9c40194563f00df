// Stand-in for csDelaunay, which no registry serves: a small Voronoi of its own, written from
// game_controller's calls. Each cell is the bounds clipped by the half-planes of the other sites;
// Lloyd iterations move each site to its cell's centroid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace csDelaunay
{
    public struct Vector2f
    {
        public float x, y;

        public Vector2f(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rectf
    {
        public float x, y, width, height;

        public Rectf(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    /// <summary>
    /// Site here holds no data, unlike csDelaunay's, which keeps its coordinate; a site's location
    /// is only its key in SitesIndexedByLocation.
    /// </summary>
    public class Site { }

    /// <summary>
    /// Edge here holds no sites or ends, unlike csDelaunay's, which knows the sites on either side;
    /// one is added per pair of cells sharing a side, so only the count carries meaning.
    /// </summary>
    public class Edge { }

    public class Voronoi
    {
        public Dictionary<Vector2f, Site> SitesIndexedByLocation = new Dictionary<Vector2f, Site>();
        public List<Edge> Edges = new List<Edge>();

        public Voronoi(List<Vector2f> points, Rectf bounds, int lloydIterations)
        {
            // Coincident points make one site.
            List<Vector2f> sites = points.Distinct().ToList();
            HashSet<(int, int)> neighbours = new HashSet<(int, int)>();
            for (int it = 0; it <= lloydIterations; it++)
            {
                neighbours.Clear();
                List<Vector2f> centroids = sites.Select((s, i) => Centroid(Cell(sites, i, bounds, neighbours))).ToList();
                if (it < lloydIterations)
                {
                    sites = centroids;
                }
            }
            foreach (Vector2f s in sites)
            {
                SitesIndexedByLocation[s] = new Site();
            }
            foreach ((int, int) pair in neighbours)
            {
                Edges.Add(new Edge());
            }
        }

        // The cell of site i; each side keeps the index of the site across it (-1: the bounds).
        static List<Vector2f> Cell(List<Vector2f> sites, int i, Rectf b, HashSet<(int, int)> neighbours)
        {
            List<Vector2f> poly = new List<Vector2f> { new Vector2f(b.x, b.y), new Vector2f(b.x + b.width, b.y), new Vector2f(b.x + b.width, b.y + b.height), new Vector2f(b.x, b.y + b.height) };
            List<int> across = new List<int> { -1, -1, -1, -1 };
            for (int j = 0; j < sites.Count; j++)
            {
                if (j == i)
                {
                    continue;
                }
                float dx = sites[j].x - sites[i].x, dy = sites[j].y - sites[i].y;
                float mx = (sites[i].x + sites[j].x) / 2, my = (sites[i].y + sites[j].y) / 2;
                List<Vector2f> clipped = new List<Vector2f>();
                List<int> clippedAcross = new List<int>();
                for (int k = 0; k < poly.Count; k++)
                {
                    Vector2f p = poly[k], q = poly[(k + 1) % poly.Count];
                    float dp = (p.x - mx) * dx + (p.y - my) * dy, dq = (q.x - mx) * dx + (q.y - my) * dy;
                    if (dp <= 0)
                    {
                        clipped.Add(p);
                        clippedAcross.Add(across[k]);
                    }
                    if ((dp <= 0) != (dq <= 0))
                    {
                        float t = dp / (dp - dq);
                        clipped.Add(new Vector2f(p.x + t * (q.x - p.x), p.y + t * (q.y - p.y)));
                        clippedAcross.Add(dp <= 0 ? j : across[k]);
                    }
                }
                poly = clipped;
                across = clippedAcross;
            }
            for (int k = 0; k < poly.Count; k++)
            {
                Vector2f p = poly[k], q = poly[(k + 1) % poly.Count];
                if (across[k] >= 0 && Math.Abs(p.x - q.x) + Math.Abs(p.y - q.y) > 1e-4f)
                {
                    neighbours.Add((Math.Min(i, across[k]), Math.Max(i, across[k])));
                }
            }
            return poly;
        }

        static Vector2f Centroid(List<Vector2f> poly)
        {
            float area2 = 0, cx = 0, cy = 0;
            for (int k = 0; k < poly.Count; k++)
            {
                Vector2f p = poly[k], q = poly[(k + 1) % poly.Count];
                float cross = p.x * q.y - q.x * p.y;
                area2 += cross;
                cx += (p.x + q.x) * cross;
                cy += (p.y + q.y) * cross;
            }
            return new Vector2f(cx / (3 * area2), cy / (3 * area2));
        }
    }
}
