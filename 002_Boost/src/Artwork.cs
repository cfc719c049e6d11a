/*
 * Turns a level's artwork into GPU geometry: flat polygons, stretched sprites and tiled
 * backgrounds, each tied to a layer and a base index. Callers and the XML readers add items first;
 * Build then normalizes layer depths, makes sprite rectangles relative to their base origin, and
 * emits geometry. Untextured polygons go into one shared P vertex/index buffer pair, and sprites,
 * tiles and textured polygon edge strips go into one shared S pair. Each DrawCall records a start
 * offset and count within those shared buffers. Large groups are split recursively by halving
 * their bounding box until each batch fits the per-call vertex budget.
 */
using System.Collections;
using System.Collections.Generic;
using Boost.Engine.Calculate;
using Boost.Engine.Lifetime;
using Boost.Engine.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Xml;
using System;

namespace Boost
{
    /// <summary>
    /// Holds a reference on Globals.BatchD from construction until Dispose. Its ArtworkPreload
    /// supplies every texture looked up here.
    /// </summary>
    internal class Artwork : IDisposable
    {
        /// <summary>
        /// Hollow polygons are stored already converted to solid ones by AddPolygon, so every entry
        /// here is triangulated the same way.
        /// </summary>
        public List<Polygon> Polygons = new List<Polygon>();
        public List<Sprite> Sprites = new List<Sprite>();
        /// <summary>
        /// Keyed by layer id. Geometry builders look up Layers[id] for each polygon or sprite
        /// layer, so a missing id throws KeyNotFoundException during Build.
        /// </summary>
        public Dictionary<int, Layer> Layers = new Dictionary<int, Layer>();
        /// <summary>
        /// Filled by NormalizeLayers and sorted by normalized depth ascending. BuildDrawCalls walks
        /// it, so textured draw calls are appended in this order.
        /// </summary>
        public List<Layer> LayerOrder = new List<Layer>();

        /// <summary>
        /// Keeps this default unless NormalizeLayers finds a layer flagged as the avatar layer.
        /// </summary>
        public float AvatarDepth = 0.95f;
        public int AvatarLayer;

        /// <summary>
        /// Set only when Build produced at least one polygon vertex and index; otherwise these stay
        /// null.
        /// </summary>
        public VertexDeclaration VertexDeclarationP;
        public VertexBuffer VerticesP;
        public IndexBuffer IndicesP;

        public VertexDeclaration VertexDeclarationS;
        public VertexBuffer VerticesS;
        public IndexBuffer IndicesS;

        /// <summary>
        /// DrawCallsP covers untextured polygons, DrawCallsSp covers stretched sprites and edge
        /// strips, and DrawCallsSg covers tiled backgrounds. Each entry indexes into its own shared
        /// buffer pair.
        /// </summary>
        public List<DrawCall> DrawCallsP = new List<DrawCall>();
        public List<DrawCall> DrawCallsSp = new List<DrawCall>();
        public List<DrawCall> DrawCallsSg = new List<DrawCall>();

        /// <summary>
        /// Two Vector2 fields, 16 bytes, which must match VertexSizeP and the element offsets 0 and
        /// 8 declared in BuildDrawCalls.
        /// </summary>
        public struct VertexP
        {
            public Vector2 Position;
            public Vector2 DepthInvParallax;

            public VertexP(Vector2 p, Vector2 l)
            {
                Position = p;
                DepthInvParallax = l;
            }
        }

        /// <summary>
        /// Three Vector2 fields, 24 bytes, which must match VertexSizeS and the offsets 0, 8 and 16
        /// in the S declaration.
        /// </summary>
        public struct VertexS
        {
            public Vector2 Position;
            public Vector2 DepthInvParallax;
            public Vector2 TexCoord;

            public VertexS(Vector2 p, Vector2 l, Vector2 t)
            {
                Position = p;
                DepthInvParallax = l;
                TexCoord = t;
            }
        }

        private BatchD batchD;

        public const int VertexSizeP = 16;
        public const int VertexSizeS = 24;
        /// <summary>
        /// Indices are stored as ushort. Any vertex offset written into a shared buffer is cast to
        /// 16 bits, so each buffer is addressable only up to 65535 vertices.
        /// </summary>
        public const int IndexSize = 2;
        /// <summary>
        /// Budget used by both recursive splitters: a group whose estimated vertex count exceeds
        /// this is divided in two before it is built.
        /// </summary>
        private const int VerticesPerDrawCall = 128;

        public Artwork()
        {
            // Every reference taken here needs a matching release, which Dispose performs.
            batchD = Globals.BatchD;
            batchD.AddRef();
        }

        /// <summary>
        /// Reads all attributes while the reader still sits on the start tag: layer defaults to 0
        /// and scale to 1. It then consumes the start tag and expects an end tag right after it.
        /// The b argument is passed through as the sprite's base index.
        /// </summary>
        public static void ReadSpriteXml(XmlReader r, Level l, int b)
        {
            int layer = r.GetInt32Attribute("layer", 0);
            string path = r.GetAttribute("path");
            Vector2 position = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));
            float scale = r.GetSingleAttribute("scale", 1);

            r.ReadStartElement("sprite");
            r.ReadEndElement();

            l.Artwork.AddSprite(l, path, b, layer, position, scale);
        }

        /// <summary>
        /// The four attributes are edge coordinates, not a size, in the same left, top, right,
        /// bottom order the RectangleF constructor takes throughout this class.
        /// </summary>
        public static void ReadBackgroundXml(XmlReader r, Level l, int b)
        {
            int layer = r.GetInt32Attribute("layer", 0);
            string path = r.GetAttribute("path");
            RectangleF relativeRectangle = new RectangleF(
                r.GetSingleAttribute("left"),
                r.GetSingleAttribute("top"),
                r.GetSingleAttribute("right"),
                r.GetSingleAttribute("bottom"));

            r.ReadStartElement("background");
            r.ReadEndElement();

            l.Artwork.AddBackground(l, path, b, layer, relativeRectangle);
        }

        /// <summary>
        /// A hollow polygon becomes a solid polygon filling the frame between its outline and a
        /// padded bounding box. A bridge runs from the leftmost vertex out to the box's left edge,
        /// around the four box corners, and back along the same bridge. The result is one outline
        /// with a zero-width slit. Example: square (0,0),(10,0),(10,10),(0,10) gets
        /// (-30,0),(-30,26.875),(40,26.875),(40,-16.875),(-30,-16.875),(-30,0),(0,0) inserted after
        /// index 0, giving 11 vertices. An empty vertex list leaves minIndex at -1, and indexing
        /// then throws.
        /// </summary>
        public void AddPolygon(Level l, Polygon polygon)
        {
            if (polygon.IsHollow)
            {
                List<Vector2> verts = new List<Vector2>(polygon.Vertices);
                RectangleF b = new RectangleF(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);
                int minIndex = -1;
                for (int i = 0; i < polygon.Vertices.Count; i++)
                {
                    var v = polygon.Vertices[i];
                    // The strict comparison keeps the first vertex among equal leftmost X values
                    // as the bridge anchor.
                    if (v.X < b.Left)
                    {
                        minIndex = i;
                        b.Left = v.X;
                    }
                    b.Top = Math.Min(b.Top, v.Y);
                    b.Right = Math.Max(b.Right, v.X);
                    b.Bottom = Math.Max(b.Bottom, v.Y);
                }
                // The box is padded by fixed margins on each axis, so the filled frame extends
                // beyond the outline's extremes on every side.
                b.Left -= 30.0f;
                b.Top -= 16.875f;
                b.Right += 30.0f;
                b.Bottom += 16.875f;
                var midSrc = polygon.Vertices[minIndex];
                var midDst = new Vector2(b.Left, midSrc.Y);
                verts.Insert(minIndex + 1, midDst);
                verts.Insert(minIndex + 2, new Vector2(b.Left, b.Bottom));
                verts.Insert(minIndex + 3, new Vector2(b.Right, b.Bottom));
                verts.Insert(minIndex + 4, new Vector2(b.Right, b.Top));
                verts.Insert(minIndex + 5, new Vector2(b.Left, b.Top));
                verts.Insert(minIndex + 6, midDst);
                verts.Insert(minIndex + 7, midSrc);
                // Reversing flips the winding, so the frame region between outline and box becomes
                // the polygon's interior for triangulation. The bridge and box edges then count as
                // ordinary edges for edge strips too.
                verts.Reverse();
                polygon = new Polygon { Vertices = verts, Base = polygon.Base, Layer = polygon.Layer, IsHollow = false, Edging = polygon.Edging };
            }
            Polygons.Add(polygon);
        }

        public void AddBackground(Level l, string path, int b, int layer, RectangleF rectangle)
        {
            // Texture paths in level XML are relative to the level file's directory.
            path = Path.Combine(Path.GetDirectoryName(l.Filename), path);

            // The rectangle is kept in level coordinates here; UnTransform later subtracts the
            // base origin.
            Sprites.Add(new Sprite(b, layer, path, SpriteType.Tile, rectangle));
        }

        public void AddSprite(Level l, string path, int b, int layer, Vector2 position, float scale)
        {
            path = Path.Combine(Path.GetDirectoryName(l.Filename), path);
            // The texture is fetched now, not at Build, because its pixel size fixes the sprite's
            // world rectangle. Example: a 256-pixel-wide texture at scale 2 spans 512 ×
            // MetersPerPixel.
            ArtworkTexture t = batchD.ArtworkPreload.GetTexture(path);

            Sprites.Add(new Sprite(b, layer, path, SpriteType.Stretch,
                new RectangleF(position.X, position.Y,
                               position.X + t.GetTexture2D().Width * Camera.MetersPerPixel * scale,
                               position.Y + t.GetTexture2D().Height * Camera.MetersPerPixel * scale)));
        }

        /// <summary>
        /// The order matters. NormalizeLayers fills LayerOrder, which BuildDrawCalls iterates.
        /// UnTransform must run before geometry is emitted so sprite vertices are base-relative.
        /// Polygons are not shifted here.
        /// </summary>
        public void Build(Level l, GraphicsDevice g)
        {
            NormalizeLayers();

            UnTransform(l);

            BuildDrawCalls(l, g);
        }

        /// <summary>
        /// Maps raw depths so the largest becomes 0 and the smallest 0.5. Example with depths 2, 5
        /// and 10: dd = 8, so 10 → 0, 5 → (5/8)·0.5 = 0.3125, and 2 → 0.5. If all depths are equal,
        /// ddinv is 0 and every layer gets 0. Layer.Depth is overwritten in place and LayerOrder is
        /// appended to, not cleared.
        /// </summary>
        private void NormalizeLayers()
        {
            float minDepth = float.PositiveInfinity, maxDepth = float.NegativeInfinity;

            foreach (Layer layer in Layers.Values)
            {
                minDepth = Math.Min(minDepth, layer.Depth);
                maxDepth = Math.Max(maxDepth, layer.Depth);
            }

            float dd = maxDepth - minDepth;
            // Guards a single layer or equal depths (dd = 0) and the empty case (dd = -infinity)
            // by using a zero scale instead of dividing.
            float ddinv = dd > 0 ? 1.0f / dd : 0;

            foreach (Layer layer in Layers.Values)
            {
                layer.Depth = (maxDepth - layer.Depth) * ddinv * 0.5f;
                if (layer.IsAvatarLayer)
                {
                    AvatarDepth = layer.Depth;
                    AvatarLayer = layer.Id;
                }
                LayerOrder.Add(layer);
            }

            // List.Sort is not stable, so layers with equal normalized depth can end up in either
            // order.
            LayerOrder.Sort(delegate(Layer a, Layer b)
            {
                return a.Depth.CompareTo(b.Depth);
            });
        }

        /// <summary>
        /// Makes each sprite rectangle relative to its base's origin by subtracting that origin
        /// from all four edges. Example: left 10 with origin (4,2) becomes 6.
        /// </summary>
        private void UnTransform(Level l)
        {
            for (int i = 0; i < Sprites.Count; i++)
            {
                Sprite s = Sprites[i];
                Vector2 o = l.Bases[s.Base].GetOrigin();
                Sprites[i] = new Sprite(s.Base, s.Layer, s.Texture, s.Type,
                    new RectangleF(s.Rectangle.Left - o.X, s.Rectangle.Top - o.Y,
                                   s.Rectangle.Right - o.X, s.Rectangle.Bottom - o.Y));
            }
        }

        /// <summary>
        /// The P declaration uses texture coordinate 0 for the packed depth and inverse parallax
        /// pair. The S declaration adds texture coordinate 1 for the real UV, matching the field
        /// order of VertexP and VertexS.
        /// </summary>
        private void BuildDrawCalls(Level level, GraphicsDevice g)
        {
            // Primitive artwork

            VertexDeclarationP = new VertexDeclaration(
                VertexSizeP, new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
                new VertexElement(8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));

            List<VertexP> verticesP = new List<VertexP>();
            List<ushort> indicesP = new List<ushort>();

            // Polygons are grouped per base regardless of layer. Each vertex carries its own
            // layer's depth, so one P draw call can mix layers.
            for (int i = 0; i < level.Bases.Count; i++)
            {
                var baseIndex = i;
                // A base with no polygons still reaches BuildDrawCallP with an empty list. That
                // adds a draw call with zero vertices and inverted bounds.
                BuildDrawCallsP(i, verticesP, indicesP, Polygons.FindAll((p) => p.Base == baseIndex));
            }

            if (verticesP.Count > 0 && indicesP.Count > 0)
            {
                VerticesP = new VertexBuffer(g, VertexDeclarationP, verticesP.Count, BufferUsage.WriteOnly);
                IndicesP = new IndexBuffer(g, IndexElementSize.SixteenBits, indicesP.Count, BufferUsage.WriteOnly);
                VerticesP.SetData(verticesP.ToArray());
                IndicesP.SetData(indicesP.ToArray());
            }

            // Sprite artwork

            VertexDeclarationS = new VertexDeclaration(
                VertexSizeS, new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
                new VertexElement(8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(16, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1));

            List<VertexS> verticesS = new List<VertexS>();
            List<ushort> indicesS = new List<ushort>();

            // Layers are walked outer and bases inner, so DrawCallsSp and DrawCallsSg list calls
            // grouped by layer in depth order.
            foreach (Layer layer in LayerOrder)
                for (int i = 0; i < level.Bases.Count; i++)
                {
                    var baseIndex = i;
                    // Only polygons with a non-empty Edging texture contribute edge strips; their
                    // fill is already in the P geometry.
                    var localPolygons = Polygons.FindAll((p) => (!string.IsNullOrEmpty(p.Edging)) && p.Layer == layer.Id && p.Base == baseIndex);
                    var localLayer = layer;
                    var localSprites = Sprites.FindAll((s) => s.Layer == localLayer.Id && s.Base == baseIndex);

                    BuildDrawCallsS(layer.Id, i, verticesS, indicesS, localPolygons, localSprites);
                }

            if (verticesS.Count > 0 || indicesS.Count > 0)
            {
                VerticesS = new VertexBuffer(g, VertexDeclarationS, verticesS.Count, BufferUsage.WriteOnly);
                IndicesS = new IndexBuffer(g, IndexElementSize.SixteenBits, indicesS.Count, BufferUsage.WriteOnly);
                VerticesS.SetData(verticesS.ToArray());
                IndicesS.SetData(indicesS.ToArray());
            }
        }

        /// <summary>
        /// Estimates three vertices per triangle, with n−2 triangles per polygon. Example: eight
        /// quads give 8 × 6 = 48, which fits in one call; thirty quads give 180 and force a split.
        /// The split line is the bounding box's center line across its longer side. Each plane
        /// vector (a,b,c) gives a signed distance a·x + b·y + c. Polygons wholly on one side go to
        /// that side, and straddling ones are cut by SplitPolygon.
        /// </summary>
        private void BuildDrawCallsP(int b, List<VertexP> vertices, List<ushort> indices, List<Polygon> polygons)
        {
            int numVertices = 0;

            foreach (Polygon p in polygons)
                numVertices += (p.Vertices.Count - 2) * 3;

            if (numVertices <= VerticesPerDrawCall)
            {
                BuildDrawCallP(b, vertices, indices, polygons);
            }
            else
            {
                RectangleF bounds = CalculateBoundsP(polygons);
                Vector3 split;
                if (bounds.Width > bounds.Height)
                    split = new Vector3(1, 0, -bounds.Center.X);
                else
                    split = new Vector3(0, 1, -bounds.Center.Y);

                List<Polygon> neg = new List<Polygon>();
                List<Polygon> pos = new List<Polygon>();

                foreach (Polygon p in polygons)
                {
                    bool n = false;
                    bool v = false;

                    foreach (Vector2 l in p.Vertices)
                    {
                        // A vertex exactly on the split line has d = 0 and counts as the positive
                        // side.
                        float d = split.X * l.X + split.Y * l.Y + split.Z;
                        if (d < 0)
                            n = true;
                        else
                            v = true;
                    }

                    if (n && !v)
                        neg.Add(p);
                    else if (v && !n)
                        pos.Add(p);
                    else
                        SplitPolygon(p, split, neg, pos);
                }
                BuildDrawCallsP(b, vertices, indices, neg);
                BuildDrawCallsP(b, vertices, indices, pos);
            }
        }

        /// <summary>
        /// Ear-clipping triangulation. For each polygon, all vertices are appended once, then the
        /// loop walks consecutive unused vertices a, b, c. It cuts triangle abc when c lies on or
        /// left of a→b and no other unused vertex is strictly inside. Cutting marks b used, so a
        /// polygon of n vertices yields n−2 triangles. Example: square (0,0),(1,0),(1,1),(0,1)
        /// emits (0,1,2) and then (0,2,3).
        /// </summary>
        private void BuildDrawCallP(int baseIndex, List<VertexP> vertices, List<ushort> indices, List<Polygon> polygons)
        {
            DrawCall drawCall = new DrawCall();
            drawCall.Base = baseIndex;
            // Layer and InvParallax are left at 0 because the draw call can mix layers; depth
            // comes from each vertex instead.
            drawCall.Layer = 0;
            drawCall.Bounds = CalculateBoundsP(polygons);
            drawCall.InvParallax = 0;
            drawCall.MinVertexIndex = vertices.Count;
            drawCall.StartIndex = indices.Count;

            foreach (Polygon p in polygons)
            {
                int offset = vertices.Count;
                // Each vertex of a polygon carries its own layer's packed depth and inverse
                // parallax, looked up once per polygon.
                Vector2 depthAndInvParallax = Layers[p.Layer].PackDepthInvParallax();
                for (int i = 0; i < p.Vertices.Count; i++)
                    vertices.Add(new VertexP(p.Vertices[i], depthAndInvParallax));
                BitArray used = new BitArray(p.Vertices.Count);

                int numRemaining = p.Vertices.Count;
                int lastClippedVertex = 0;
                int a = 0, b = 1, c = 2;
                while (numRemaining > 2)
                {
                    var pa = p.Vertices[a];
                    var pb = p.Vertices[b];
                    var pc = p.Vertices[c];

                    bool clipped = false;
                    // normal is a→b rotated a quarter turn toward its left, so a non-negative dot
                    // product means the corner at b turns left or is straight.
                    Vector2 normal = new Vector2(pa.Y - pb.Y, pb.X - pa.X);
                    Vector2 reverse = pc - pb;
                    if (Vector2.Dot(normal, reverse) >= 0)
                    {
                        Vector3 ab = ConstructPlane(pa, pb);
                        Vector3 bc = ConstructPlane(pb, pc);
                        Vector3 ca = ConstructPlane(pc, pa);
                        int i;
                        // Scans every vertex after c, wrapping around, up to a. Used vertices are
                        // skipped. A vertex inside all three edge lines by more than the 0.001
                        // tolerance stops the scan early with i ≠ a, rejecting the ear.
                        for (i = c + 1; i != a; i++)
                        {
                            if (i >= p.Vertices.Count)
                                i = 0;
                            if (i == a)
                                break;

                            if (used[i])
                                continue;

                            Vector3 v = new Vector3(p.Vertices[i].X, p.Vertices[i].Y, 1);
                            if (Vector3.Dot(ab, v) < -0.001f && Vector3.Dot(bc, v) < -0.001f && Vector3.Dot(ca, v) < -0.001f)
                                break;
                        }
                        if (i == a)
                        {
                            indices.Add((ushort)(offset + a));
                            indices.Add((ushort)(offset + b));
                            indices.Add((ushort)(offset + c));
                            used[b] = true;
                            numRemaining--;
                            lastClippedVertex = a;
                            b = c;
                            clipped = true;
                        }
                    }

                    if (!clipped)
                    {
                        // If the walk has come full circle back to the last cut without finding an
                        // ear, the current triangle is emitted without the tests. This guarantees
                        // numRemaining keeps shrinking and the loop ends.
                        if (b == lastClippedVertex)
                        {
                            indices.Add((ushort)(offset + a));
                            indices.Add((ushort)(offset + b));
                            indices.Add((ushort)(offset + c));
                            used[b] = true;
                            numRemaining--;
                            lastClippedVertex = a;
                            b = c;
                        }
                        else
                        {
                            a = b;
                            b = c;
                        }
                    }

                    // Advances c to the next unused vertex with wraparound, keeping a, b and c on
                    // consecutive unused vertices.
                    do
                    {
                        c++;
                        if (c >= p.Vertices.Count)
                            c = 0;
                    } while (used[c]);
                }
            }

            // These counts cover every polygon in this call, measured from the offsets recorded
            // before the first vertex and index were added.
            drawCall.NumVertices = vertices.Count - drawCall.MinVertexIndex;
            drawCall.PrimitiveCount = (indices.Count - drawCall.StartIndex) / 3;

            DrawCallsP.Add(drawCall);
        }

        /// <summary>
        /// Per-vertex records for SplitPolygon. Type tells whether a point is an original vertex on
        /// one side, or an inserted crossing entered from negative to positive or the reverse.
        /// Paired links two crossings that bound the same piece. Frozen parks an unfinished piece
        /// until the walk reaches its partner crossing.
        /// </summary>
        private class SplitVertex
        {
            public enum SplitVertexType
            {
                Neg,
                Pos,
                SplitNegPos,
                SplitPosNeg,
            }

            public SplitVertexType Type;
            public Vector2 Vertex;
            public int Paired;
            public Polygon Frozen;

            public SplitVertex(SplitVertexType type, Vector2 vertex)
            {
                Type = type;
                Vertex = vertex;
                Paired = -1;
                Frozen = null;
            }
        }

        /// <summary>
        /// Walks the outline once and inserts a crossing point wherever an edge changes side. It
        /// sorts the crossings along the line and pairs each with the next unpaired one of opposite
        /// direction. It then walks again, closing a piece at each crossing and resuming the piece
        /// parked there. Example: with plane (1,0,-5), neg vertices v0 and v1, then pos vertices v2
        /// and v3, it yields neg piece v0,v1,X1,X2 and pos piece X1,v2,v3,X2.
        /// </summary>
        private void SplitPolygon(Polygon polygon, Vector3 plane, List<Polygon> neg, List<Polygon> pos)
        {
            List<SplitVertex> verts = new List<SplitVertex>();
            List<int> splitVertIndices = new List<int>();

            // The first vertex's distance is computed before the loop; each iteration then reuses
            // the previous end distance as its start.
            float lastDistance = polygon.Vertices[0].X * plane.X + polygon.Vertices[0].Y * plane.Y + plane.Z;
            for (int i = 0; i < polygon.Vertices.Count; i++)
            {
                Vector2 vi = polygon.Vertices[i];
                float distance = lastDistance;
                if (distance < 0)
                    verts.Add(new SplitVertex(SplitVertex.SplitVertexType.Neg, vi));
                else
                    verts.Add(new SplitVertex(SplitVertex.SplitVertexType.Pos, vi));

                Vector2 vj = polygon.Vertices[(i + 1) % polygon.Vertices.Count];
                lastDistance = plane.X * vj.X + plane.Y * vj.Y + plane.Z;
                if ((distance < 0 && lastDistance >= 0) ||
                    (distance >= 0 && lastDistance < 0))
                {
                    splitVertIndices.Add(verts.Count);
                    // t is the fraction along vi→vj where the signed distance reaches zero.
                    // Example: plane (1,0,-5), vi = (2,0), vj = (8,0): d = −3 and the denominator
                    // is 6, so t = 0.5 and the crossing is (5,0). The signs differ, so the
                    // denominator is not zero.
                    float t = -distance / ((vj.X - vi.X) * plane.X + (vj.Y - vi.Y) * plane.Y);
                    var split = vi + t * (vj - vi);
                    if (distance < 0)
                        verts.Add(new SplitVertex(SplitVertex.SplitVertexType.SplitNegPos, split));
                    else
                        verts.Add(new SplitVertex(SplitVertex.SplitVertexType.SplitPosNeg, split));
                }
            }

            // pnormal runs along the split line, and point is the line's point nearest the origin.
            // Projecting each crossing onto pnormal orders the crossings along the line.
            Vector2 pnormal = new Vector2(plane.Y, -plane.X);
            float pd = plane.X * plane.X + plane.Y * plane.Y;
            Vector2 point = new Vector2(-plane.Z * plane.X / pd, -plane.Z * plane.Y / pd);

            splitVertIndices.Sort(delegate(int a, int b)
            {
                Vector2 v0 = verts[a].Vertex;
                Vector2 v1 = verts[b].Vertex;
                float d0 = Vector2.Dot(v0 - point, pnormal);
                float d1 = Vector2.Dot(v1 - point, pnormal);
                return d0.CompareTo(d1);
            });

            for (int i = 0; i < splitVertIndices.Count; i++)
            {
                int a = splitVertIndices[i];
                if (verts[a].Paired == -1)
                    for (int j = i + 1; j < splitVertIndices.Count; j++)
                    {
                        int b = splitVertIndices[j];
                        if (verts[b].Paired != -1)
                            continue;

                        // Greedy pairing: each crossing links to the first later unpaired
                        // crossing, in sorted order, that runs in the opposite direction.
                        if ((verts[a].Type == SplitVertex.SplitVertexType.SplitNegPos && verts[b].Type == SplitVertex.SplitVertexType.SplitPosNeg) ||
                            (verts[a].Type == SplitVertex.SplitVertexType.SplitPosNeg && verts[b].Type == SplitVertex.SplitVertexType.SplitNegPos))
                        {
                            verts[a].Paired = b;
                            verts[b].Paired = a;
                            break;
                        }
                    }
            }

            Polygon current = new Polygon { Base = polygon.Base, Layer = polygon.Layer, IsHollow = polygon.IsHollow, Edging = polygon.Edging };
            for (int i = 0; i < verts.Count; i++)
            {
                current.Vertices.Add(verts[i].Vertex);
                if (verts[i].Type == SplitVertex.SplitVertexType.SplitNegPos ||
                    verts[i].Type == SplitVertex.SplitVertexType.SplitPosNeg)
                {
                    int paired = verts[i].Paired;
                    // If the partner comes later, the piece being built is parked there to
                    // continue after the walk returns to that spot. Otherwise the piece closes
                    // here. A NegPos crossing means it was walking on the negative side.
                    if (paired > i)
                    {
                        /* Future half */
                        verts[paired].Frozen = current;
                    }
                    else
                    {
                        if (verts[i].Type == SplitVertex.SplitVertexType.SplitNegPos)
                            neg.Add(current);
                        else
                            pos.Add(current);
                    }

                    if (verts[i].Frozen != null)
                    {
                        current = verts[i].Frozen;
                        verts[i].Frozen = null;
                    }
                    else
                    {
                        current = new Polygon { Base = polygon.Base, Layer = polygon.Layer, IsHollow = polygon.IsHollow, Edging = polygon.Edging };
                    }

                    // The crossing point is shared: it ends the closed or parked piece and also
                    // begins the piece that continues.
                    current.Vertices.Add(verts[i].Vertex);
                }
            }
            // The piece still open at the end is the one that began at vertex 0, so it belongs to
            // vertex 0's side.
            if (verts[0].Type == SplitVertex.SplitVertexType.Neg)
                neg.Add(current);
            else
                pos.Add(current);
        }

        /// <summary>
        /// Axis-aligned bounds of all vertices in left, top, right, bottom form. An empty list
        /// returns the inverted MaxValue/MinValue rectangle.
        /// </summary>
        private RectangleF CalculateBoundsP(List<Polygon> polygons)
        {
            float minx = float.MaxValue, miny = float.MaxValue;
            float maxx = float.MinValue, maxy = float.MinValue;

            foreach (Polygon p in polygons)
                foreach (Vector2 l in p.Vertices)
                {
                    minx = Math.Min(minx, l.X);
                    miny = Math.Min(miny, l.Y);
                    maxx = Math.Max(maxx, l.X);
                    maxy = Math.Max(maxy, l.Y);
                }

            return new RectangleF(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Returns line coefficients (a,b,c) with a·x + b·y + c = 0 through both points. The normal
        /// (a,b) is p1→p2 rotated toward its right, so points left of p1→p2 give negative values.
        /// Example: (0,0)→(1,0) gives (0,−1,0), and point (0,1) evaluates to −1.
        /// </summary>
        private static Vector3 ConstructPlane(Vector2 p1, Vector2 p2)
        {
            /* 
             * Solve:
             * 
             * [ p1x p1y 1 ]   [ ax ]
             * [ p2x p2y 1 ] * [ ay ] = [ 0 ]
             * [ x   y   1 ]   [ az ]
             */
            Vector3 v;
            v.X = p2.Y - p1.Y;
            v.Y = p1.X - p2.X;
            v.Z = -v.X * p1.X - v.Y * p1.Y;
            return v;
        }

        /// <summary>
        /// Collects each distinct texture path used by edged polygons or sprites in this layer and
        /// base. Each texture gets up to one tiled batch and one stretched-plus-edge batch. HashSet
        /// enumeration order is unspecified, so the order of textures within a layer and base is
        /// not fixed.
        /// </summary>
        private void BuildDrawCallsS(int l, int b, List<VertexS> vertices, List<ushort> indices, List<Polygon> polygons, List<Sprite> sprites)
        {
            System.Collections.Generic.HashSet<string> textures = new System.Collections.Generic.HashSet<string>();
            foreach (Polygon p in polygons)
                textures.Add(p.Edging);
            foreach (Sprite s in sprites)
                textures.Add(s.Texture);

            foreach (string texture in textures)
            {
                ArtworkTexture t = batchD.ArtworkPreload.GetTexture(texture);

                {
                    string localTexture = texture;
                    var localBackgrounds = sprites.FindAll(s => s.Texture == localTexture && s.Type == SpriteType.Tile);
                    if (localBackgrounds.Count > 0)
                        BuildDrawCallsSg(l, b, vertices, indices, t, localBackgrounds);
                }

                {
                    string localTexture = texture;
                    var localSprites = sprites.FindAll(s => s.Texture == localTexture && s.Type == SpriteType.Stretch);
                    var localPolygons = polygons.FindAll(p => p.Edging == localTexture);
                    if (localSprites.Count > 0 || localPolygons.Count > 0)
                        BuildDrawCallsSp(l, b, vertices, indices, t, localSprites, localPolygons);
                }
            }
        }

        /// <summary>
        /// Builds one draw call for all tiled backgrounds sharing a texture in this layer and base.
        /// A tile is the texture's pixel size in world units, and texture coordinates run one unit
        /// per tile. The rectangle is snapped outward to the tile grid and then trimmed back, with
        /// coordinates shifted to match. Tiles therefore line up with world multiples of the tile
        /// size regardless of where the rectangle starts.
        /// </summary>
        private void BuildDrawCallsSg(int l, int b, List<VertexS> vertices, List<ushort> indices, ArtworkTexture t, List<Sprite> backgrounds)
        {
            Vector2 depthAndInvParallax = Layers[l].PackDepthInvParallax();
            Texture2D t2d = t.GetTexture2D();

            DrawCall drawCall = new DrawCall();
            drawCall.Layer = l;
            drawCall.Base = b;
            drawCall.Bounds = new RectangleF(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            drawCall.InvParallax = depthAndInvParallax.Y;
            drawCall.Texture = t;
            drawCall.MinVertexIndex = vertices.Count;
            drawCall.StartIndex = indices.Count;

            float backgroundWidth = t2d.Width * Camera.MetersPerPixel;
            float backgroundHeight = t2d.Height * Camera.MetersPerPixel;

            foreach (Sprite background in backgrounds)
            {
                Sprite s = background;

                /* Compute bounds aligned to whole tiles */
                float left = PreviousMultiple(s.Rectangle.Left, backgroundWidth);
                float right = NextMultiple(s.Rectangle.Right, backgroundWidth);
                float top = PreviousMultiple(s.Rectangle.Top, backgroundHeight);
                float bottom = NextMultiple(s.Rectangle.Bottom, backgroundHeight);

                /* Compute texture coords */
                float tleft = 0;
                // V is flipped: the top edge gets the tile count and the bottom gets 0. Example:
                // tile width 4 over left 5 and right 11 snaps to 4 and 12, so tright = 2 before
                // trimming.
                float tright = (right - left) / backgroundWidth;
                float ttop = (bottom - top) / backgroundHeight;
                float tbottom = 0;

                /* Adjust for cut off edges */
                if (left < s.Rectangle.Left)
                {
                    tleft += (s.Rectangle.Left - left) / backgroundWidth;
                    left = s.Rectangle.Left;
                }
                if (right > s.Rectangle.Right)
                {
                    tright -= (right - s.Rectangle.Right) / backgroundWidth;
                    right = s.Rectangle.Right;
                }
                if (top < s.Rectangle.Top)
                {
                    ttop -= (s.Rectangle.Top - top) / backgroundHeight;
                    top = s.Rectangle.Top;
                }
                if (bottom > s.Rectangle.Bottom)
                {
                    tbottom += (bottom - s.Rectangle.Bottom) / backgroundHeight;
                    bottom = s.Rectangle.Bottom;
                }

                drawCall.Bounds.Left = Math.Min(drawCall.Bounds.Left, left);
                drawCall.Bounds.Top = Math.Min(drawCall.Bounds.Top, top);
                drawCall.Bounds.Right = Math.Max(drawCall.Bounds.Right, right);
                drawCall.Bounds.Bottom = Math.Max(drawCall.Bounds.Bottom, bottom);

                int index = vertices.Count;
                vertices.Add(new VertexS(new Vector2(left, top), depthAndInvParallax, new Vector2(tleft, ttop)));
                vertices.Add(new VertexS(new Vector2(right, top), depthAndInvParallax, new Vector2(tright, ttop)));
                vertices.Add(new VertexS(new Vector2(left, bottom), depthAndInvParallax, new Vector2(tleft, tbottom)));
                vertices.Add(new VertexS(new Vector2(right, bottom), depthAndInvParallax, new Vector2(tright, tbottom)));

                indices.Add((ushort)index);
                indices.Add((ushort)(index + 1));
                indices.Add((ushort)(index + 2));
                indices.Add((ushort)(index + 2));
                indices.Add((ushort)(index + 1));
                indices.Add((ushort)(index + 3));
            }

            drawCall.NumVertices = vertices.Count - drawCall.MinVertexIndex;
            drawCall.PrimitiveCount = (indices.Count - drawCall.StartIndex) / 3;

            DrawCallsSg.Add(drawCall);
        }

        /// <summary>
        /// For positive values, an exact multiple still moves up a full step: 8 with 4 gives 12,
        /// and the trim in BuildDrawCallsSg removes that extra tile. Negative values round toward
        /// zero: −5 gives −4.
        /// </summary>
        private static float NextMultiple(float number, float multiple)
        {
            if (number >= 0)
                return number + (multiple - number % multiple);
            else
                return number - (number % multiple);
        }

        /// <summary>
        /// Floors positive values: 5 with 4 gives 4. For negatives, −5 gives −8, and an exact
        /// multiple also steps down: −8 gives −12.
        /// </summary>
        private static float PreviousMultiple(float number, float multiple)
        {
            if (number >= 0)
                return number - (number % multiple);
            else
                return number + (-multiple - (number % multiple));
        }

        /// <summary>
        /// Turns every polygon edge, including the closing edge, into a fragment with a U range so
        /// the texture repeats along the edge once per texture width in world units. xFrac carries
        /// the fractional U of the previous edge's start. This makes the U at this edge's start
        /// vertex equal, modulo 1, to the previous edge's U at that shared vertex. Example: period
        /// 2, lengths 5 then 3 give ranges 0.5→3 and 1→2.5; the shared vertex has U 0.5 and 2.5.
        /// </summary>
        private void BuildDrawCallsSp(int l, int b, List<VertexS> vertices, List<ushort> indices, ArtworkTexture t, List<Sprite> sprites, List<Polygon> polygons)
        {
            Texture2D t2d = t.GetTexture2D();
            float height = t2d.Width * Camera.MetersPerPixel;

            List<EdgeFragment> edges = new List<EdgeFragment>();
            foreach (Polygon p in polygons)
            {
                float xFrac = 0;
                for (int i = 0; i < p.Vertices.Count; i++)
                {
                    var src = p.Vertices[i];
                    var dst = p.Vertices[(i + 1) < p.Vertices.Count ? i + 1 : 0];

                    float d = (dst - src).Length();
                    float lo = d / height;
                    float fracStart = lo % 1;
                    float xEnd;
                    float xBegin;
                    if (xFrac > fracStart)
                    {
                        xEnd = lo - fracStart + xFrac;
                        xBegin = xEnd - lo;
                        xFrac = xBegin;
                    }
                    else
                    {
                        xEnd = lo - fracStart + 1 + xFrac;
                        xBegin = xEnd - lo;
                        xFrac = xBegin;
                    }

                    edges.Add(new EdgeFragment(src, dst, xBegin, xEnd, p.IsHollow));
                }
            }

            BuildDrawCallsSp(l, b, vertices, indices, t, sprites, edges);
        }

        /// <summary>
        /// One edge strip segment. TRight is applied at A and TLeft at B, and IsHollow swaps which
        /// side of the strip receives the texture's top.
        /// </summary>
        private struct EdgeFragment
        {
            public Vector2 A;
            public Vector2 B;
            public float TLeft;
            public float TRight;
            public bool IsHollow;

            public EdgeFragment(Vector2 a, Vector2 b, float tleft, float tright, bool h)
            {
                A = a;
                B = b;
                TLeft = tleft;
                TRight = tright;
                IsHollow = h;
            }
        }

        /// <summary>
        /// Every sprite and edge costs four vertices. Example: 20 sprites and 15 edges need 140 and
        /// force a split. Unlike polygons, items are never cut: each goes wholly to the side
        /// holding its center. The split line comes from the bounds of those centers.
        /// </summary>
        private void BuildDrawCallsSp(int l, int b, List<VertexS> vertices, List<ushort> indices, ArtworkTexture t, List<Sprite> sprites, List<EdgeFragment> edges)
        {
            int numVertices = sprites.Count * 4 + edges.Count * 4;

            if (numVertices <= VerticesPerDrawCall)
            {
                BuildDrawCallSp(l, b, vertices, indices, t, sprites, edges);
            }
            else
            {
                RectangleF bounds = CalculateSplitBoundsSp(sprites, edges);
                Vector3 split;
                if (bounds.Width > bounds.Height)
                    split = new Vector3(1, 0, -bounds.Center.X);
                else
                    split = new Vector3(0, 1, -bounds.Center.Y);

                List<Sprite> neg = new List<Sprite>();
                List<Sprite> pos = new List<Sprite>();

                foreach (Sprite sprite in sprites)
                {
                    float d = split.X * sprite.Rectangle.Center.X + split.Y * sprite.Rectangle.Center.Y + split.Z;

                    if (d < 0)
                        neg.Add(sprite);
                    else
                        pos.Add(sprite);
                }

                List<EdgeFragment> epos = new List<EdgeFragment>();
                List<EdgeFragment> eneg = new List<EdgeFragment>();

                foreach (EdgeFragment edge in edges)
                {
                    Vector2 center = (edge.A + edge.B) * 0.5f;
                    float d = split.X * center.X + split.Y * center.Y + split.Z;

                    if (d < 0)
                        eneg.Add(edge);
                    else
                        epos.Add(edge);
                }

                BuildDrawCallsSp(l, b, vertices, indices, t, neg, eneg);
                BuildDrawCallsSp(l, b, vertices, indices, t, pos, epos);
            }
        }

        /// <summary>
        /// Sprite UVs are inset half a texel from each border, so the sampled edges fall on texel
        /// centers. Example: a 64-pixel texture uses 0.0078125 and 0.9921875. Top corners take V
        /// near 1 and bottom corners near 0, matching the flipped V used for tiles.
        /// </summary>
        private void BuildDrawCallSp(int l, int b, List<VertexS> vertices, List<ushort> indices, ArtworkTexture t, List<Sprite> sprites, List<EdgeFragment> edges)
        {
            Vector2 depthAndInvParallax = Layers[l].PackDepthInvParallax();
            Texture2D t2d = t.GetTexture2D();

            DrawCall drawCall = new DrawCall();
            drawCall.Layer = l;
            drawCall.Base = b;
            drawCall.Bounds = CalculateBoundsSp(t, sprites, edges);
            drawCall.InvParallax = depthAndInvParallax.Y;
            drawCall.Texture = t;
            drawCall.MinVertexIndex = vertices.Count;
            drawCall.StartIndex = indices.Count;

            foreach (Sprite sprite in sprites)
            {
                Sprite s = sprite;

                int index = vertices.Count;
                vertices.Add(new VertexS(new Vector2(s.Rectangle.Left, s.Rectangle.Top), depthAndInvParallax, new Vector2(0.5f / t2d.Width, 1 - 0.5f / t2d.Height)));
                vertices.Add(new VertexS(new Vector2(s.Rectangle.Right, s.Rectangle.Top), depthAndInvParallax, new Vector2(1 - 0.5f / t2d.Width, 1 - 0.5f / t2d.Height)));
                vertices.Add(new VertexS(new Vector2(s.Rectangle.Left, s.Rectangle.Bottom), depthAndInvParallax, new Vector2(0.5f / t2d.Width, 0.5f / t2d.Height)));
                vertices.Add(new VertexS(new Vector2(s.Rectangle.Right, s.Rectangle.Bottom), depthAndInvParallax, new Vector2(1 - 0.5f / t2d.Width, 0.5f / t2d.Height)));

                indices.Add((ushort)index);
                indices.Add((ushort)(index + 1));
                indices.Add((ushort)(index + 2));
                indices.Add((ushort)(index + 2));
                indices.Add((ushort)(index + 1));
                indices.Add((ushort)(index + 3));
            }

            // Half the texture's height in world units, so each edge strip is as thick as the
            // texture is tall, centered on the edge. CalculateBoundsSp uses the same value and
            // must stay in step with it.
            float width = t.GetTexture2D().Height * Camera.MetersPerPixel * 0.5f;

            foreach (EdgeFragment edge in edges)
            {
                EdgeFragment e = edge;

                // The unit left normal of A→B offsets the strip sides; a zero-length edge has no
                // direction to normalize.
                Vector2 normal = Vector2.Normalize(new Vector2(e.A.Y - e.B.Y, e.B.X - e.A.X));
                float edgeTTop;
                float edgeTBottom;
                if (e.IsHollow)
                {
                    edgeTTop = 1 - 0.5f / t2d.Height;
                    edgeTBottom = 0 + 0.5f / t2d.Height;
                }
                else
                {
                    edgeTTop = 0 + 0.5f / t2d.Height;
                    edgeTBottom = 1 - 0.5f / t2d.Height;
                }

                int index = vertices.Count;
                vertices.Add(new VertexS(e.A + normal * width, depthAndInvParallax, new Vector2(e.TRight, edgeTBottom)));
                vertices.Add(new VertexS(e.A - normal * width, depthAndInvParallax, new Vector2(e.TRight, edgeTTop)));
                vertices.Add(new VertexS(e.B + normal * width, depthAndInvParallax, new Vector2(e.TLeft, edgeTBottom)));
                vertices.Add(new VertexS(e.B - normal * width, depthAndInvParallax, new Vector2(e.TLeft, edgeTTop)));

                indices.Add((ushort)index);
                indices.Add((ushort)(index + 1));
                indices.Add((ushort)(index + 2));
                indices.Add((ushort)(index + 2));
                indices.Add((ushort)(index + 1));
                indices.Add((ushort)(index + 3));
            }

            // These counts cover this call's sprites and edges together, starting from the offsets
            // recorded before the first vertex was added.
            drawCall.NumVertices = vertices.Count - drawCall.MinVertexIndex;
            drawCall.PrimitiveCount = (indices.Count - drawCall.StartIndex) / 3;

            DrawCallsSp.Add(drawCall);
        }

        /// <summary>
        /// Bounds of item centers only, matching how BuildDrawCallsSp assigns each sprite or edge
        /// by its center.
        /// </summary>
        private RectangleF CalculateSplitBoundsSp(List<Sprite> sprites, List<EdgeFragment> edges)
        {
            float minx = float.MaxValue, miny = float.MaxValue;
            float maxx = float.MinValue, maxy = float.MinValue;

            foreach (Sprite s in sprites)
            {
                minx = Math.Min(minx, s.Rectangle.Center.X);
                miny = Math.Min(miny, s.Rectangle.Center.Y);
                maxx = Math.Max(maxx, s.Rectangle.Center.X);
                maxy = Math.Max(maxy, s.Rectangle.Center.Y);
            }

            foreach (EdgeFragment e in edges)
            {
                var center = (e.A + e.B) * 0.5f;
                minx = Math.Min(minx, center.X);
                miny = Math.Min(miny, center.Y);
                maxx = Math.Max(maxx, center.X);
                maxy = Math.Max(maxy, center.Y);
            }

            return new RectangleF(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Full drawn extent: sprite rectangles plus both edge endpoints padded by the strip
        /// half-thickness on each axis. This box contains every strip corner the builder emits.
        /// </summary>
        private RectangleF CalculateBoundsSp(ArtworkTexture t, List<Sprite> sprites, List<EdgeFragment> edges)
        {
            float minx = float.MaxValue, miny = float.MaxValue;
            float maxx = float.MinValue, maxy = float.MinValue;

            foreach (Sprite s in sprites)
            {
                minx = Math.Min(minx, s.Rectangle.Left);
                miny = Math.Min(miny, s.Rectangle.Top);
                maxx = Math.Max(maxx, s.Rectangle.Right);
                maxy = Math.Max(maxy, s.Rectangle.Bottom);
            }

            float width = t.GetTexture2D().Height * Camera.MetersPerPixel * 0.5f;

            foreach (EdgeFragment e in edges)
            {
                minx = Math.Min(minx, e.A.X - width);
                minx = Math.Min(minx, e.B.X - width);
                miny = Math.Min(miny, e.A.Y - width);
                miny = Math.Min(miny, e.B.Y - width);
                maxx = Math.Max(maxx, e.A.X + width);
                maxx = Math.Max(maxx, e.B.X + width);
                maxy = Math.Max(maxy, e.A.Y + width);
                maxy = Math.Max(maxy, e.B.Y + width);
            }

            return new RectangleF(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Releases the reference taken in the constructor and disposes both buffer pairs and their
        /// declarations, including ones that Build never created.
        /// </summary>
        public void Dispose()
        {
            SafeRelease.Release(ref batchD);
            SafeDispose.Dispose(ref VerticesS);
            SafeDispose.Dispose(ref IndicesS);
            SafeDispose.Dispose(ref VertexDeclarationS);
            SafeDispose.Dispose(ref VerticesP);
            SafeDispose.Dispose(ref IndicesP);
            SafeDispose.Dispose(ref VertexDeclarationP);
        }
    }
}
