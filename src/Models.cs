/*
 * Generates the prop meshes procedurally from hard-coded numbers. Lathe sweeps a bottom-to-top
 * Ring profile around the vertical axis, and Box emits six separately textured quads; both hand
 * their lists to Build. Combine merges built meshes into one single-submesh mesh, placing each by
 * an At matrix. The named factories only pick profiles, segment counts, atlas rectangles and
 * offsets. Each call returns a new Mesh, so PyramidRow and TapCanister rebuild the can and
 * canister they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KongStrong
{
    /// <summary>
    /// One profile sample: R is the distance from the vertical axis, Y the height, and V the
    /// texture v of every vertex in that ring.
    /// </summary>
    internal readonly struct Ring
    {
        public readonly float R, Y, V;
        public Ring(float r, float y, float v) { R = r; Y = y; V = v; }
    }

    /// <summary>
    /// All meshes are procedural; the atlas supplies colour and texture detail.
    /// Rings run bottom to top; coincident first and last columns form the vertical seam.
    /// </summary>
    internal static class Models
    {
        public const float FridgeWidth = 0.9f, FridgeHeight = 1.6f, FridgeDepth = 0.75f, DoorThickness = 0.06f;
        /// <summary>
        /// Atlas regions: the door art takes the left half, the sides the top right quarter, and
        /// top and inside split the bottom right quarter.
        /// </summary>
        private static readonly Rect FridgeDoorUv = new Rect(0, 0, 0.5f, 1), FridgeSide = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
        private static readonly Rect FridgeTop = new Rect(0.5f, 0, 0.25f, 0.5f), FridgeInside = new Rect(0.75f, 0, 0.25f, 0.5f);

        /// <summary>
        /// Makes count rings of segments + 1 vertices; shape scales the section radius per angle,
        /// depth squashes its Z, and uMin to uMax is the atlas strip wrapped around once.
        /// </summary>
        public static Mesh Lathe(string name, Ring[] profile, int segments = 32, Func<float, float> shape = null, float depth = 1, float uMin = 0, float uMax = 1)
        {
            // A null shape keeps the radius at 1; the second component becomes the mesh Z.
            Vector2 Section(float a) { float scale = shape?.Invoke(a) ?? 1; return new Vector2(Mathf.Cos(a) * scale, Mathf.Sin(a) * scale * depth); }
            Vector2 Point(int i) => new Vector2(profile[i].R, profile[i].Y);
            int count = profile.Length;
            var normals = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                // Degenerate rings end a taper as zero-area ribbons that would
                // chase the line across the surface. Follow the actual wall,
                // and shade those rims as upright, not flayed.
                bool collapses = i > 0 && Point(i) == Point(i - 1);
                bool widens = i < count - 1 && Point(i) == Point(i + 1);
                // Wall direction in the R/Y plane: a forward difference at the start or after a
                // repeated point, a backward one at the end or before a repeat, otherwise the
                // central difference over both neighbours.
                Vector2 wall = (i == 0 || collapses) ? Point(Math.Min(i + 1 + (widens ? 1 : 0), count - 1)) - Point(i)
                             : (i == count - 1 || widens) ? Point(i) - Point(i - 1)
                             : Point(i + 1) - Point(i - 1);
                // A quarter turn clockwise points outward: an upward wall (0, 1) gives (1, 0), and
                // Can's first ring, heading along (0.04, -0.006), gets a mostly downward normal.
                normals[i] = new Vector2(wall.y, -wall.x).normalized;
            }
            var vertices = new List<Vector3>();
            var shading = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            for (int f = 0; f < count; f++)
            {
                // Inclusive bound, so the first and last column share a position but keep u = uMin
                // and u = uMax.
                for (int j = 0; j <= segments; j++)
                {
                    float t = (float)j / segments, angle = t * Mathf.PI * 2;
                    Vector2 here = Section(angle);
                    // Numerical tangent of the section; its perpendicular is the outward
                    // horizontal normal, which on non-circular shapes is not radial.
                    Vector2 around = Section(angle + 0.001f) - Section(angle - 0.001f);
                    Vector2 ring = new Vector2(around.y, -around.x).normalized;
                    vertices.Add(new Vector3(here.x * profile[f].R, profile[f].Y, here.y * profile[f].R));
                    // Spreads the profile normal's horizontal part along that ring normal and
                    // keeps its vertical part.
                    shading.Add(new Vector3(ring.x * normals[f].x, normals[f].y, ring.y * normals[f].x).normalized);
                    uvs.Add(new Vector2(uMin + (uMax - uMin) * t, profile[f].V));
                }
            }
            int row = segments + 1;
            for (int f = 0; f < count - 1; f++)
                for (int j = 0; j < segments; j++)
                {
                    // Two triangles per quad between rings f and f + 1; Can's 10 rings at 32
                    // segments give row 33, 330 vertices and 9 × 32 × 2 = 576 triangles.
                    int a = f * row + j, b = (f + 1) * row + j, c = a + 1, d = b + 1;
                    triangles.AddRange(new[] { a, b, c, b, d, c });
                }
            return Build(name, vertices, shading, uvs, triangles);
        }

        public static Mesh Box(string name, Vector3 center, Vector3 size, Rect front, Rect back, Rect left, Rect right, Rect top, Rect bottom)
        {
            var vertices = new List<Vector3>(); var normals = new List<Vector3>(); var uvs = new List<Vector2>(); var triangles = new List<int>();
            // Quad centred distance along normal from center, with its own four vertices so each
            // face is flat-shaded.
            void Face(Vector3 normal, Vector3 up, float width, float height, float distance, Rect uv)
            {
                // For the front face Cross(up, back) is (-1, 0, 0); the uv xMin edge lands on the
                // -side edge.
                Vector3 side = Vector3.Cross(up, -normal);
                Vector3 c = center + normal * distance;
                int start = vertices.Count;
                vertices.Add(c - side * width / 2 - up * height / 2); vertices.Add(c + side * width / 2 - up * height / 2);
                vertices.Add(c + side * width / 2 + up * height / 2); vertices.Add(c - side * width / 2 + up * height / 2);
                uvs.Add(new Vector2(uv.xMin, uv.yMin)); uvs.Add(new Vector2(uv.xMax, uv.yMin));
                uvs.Add(new Vector2(uv.xMax, uv.yMax)); uvs.Add(new Vector2(uv.xMin, uv.yMax));
                for (int i = 0; i < 4; i++) normals.Add(normal);
                triangles.AddRange(new[] { start, start + 3, start + 2, start, start + 2, start + 1 });
            }
            var half = size * 0.5f;
            Face(Vector3.forward, Vector3.up, size.x, size.y, half.z, front);
            Face(Vector3.back, Vector3.up, size.x, size.y, half.z, back);
            Face(Vector3.left, Vector3.up, size.z, size.y, half.x, left);
            Face(Vector3.right, Vector3.up, size.z, size.y, half.x, right);
            // Top and bottom use forward and back as their up axis, so width runs along X and
            // height along Z.
            Face(Vector3.up, Vector3.forward, size.x, size.z, half.y, top);
            Face(Vector3.down, Vector3.back, size.x, size.z, half.y, bottom);
            return Build(name, vertices, normals, uvs, triangles);
        }

        public static Mesh Box(string name, Vector3 center, Vector3 size, Rect all) => Box(name, center, size, all, all, all, all, all, all);

        /// <summary>
        /// One mesh may fill several parts with different matrices, as the canister post does.
        /// </summary>
        public static Mesh Combine(string name, params (Mesh mesh, Matrix4x4 at)[] parts)
        {
            var instances = parts.Select(p => new CombineInstance { mesh = p.mesh, transform = p.at }).ToArray();
            var mesh = new Mesh { name = name };
            // Merges everything into one submesh and applies each part's matrix.
            mesh.CombineMeshes(instances, true, true);
            mesh.RecalculateBounds();
            return mesh;
        }

        private static Mesh Build(string name, List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles)
        {
            var mesh = new Mesh { name = name };
            mesh.SetVertices(vertices); mesh.SetNormals(normals); mesh.SetUVs(0, uvs); mesh.SetTriangles(triangles, 0); mesh.RecalculateBounds();
            return mesh;
        }

        private static Matrix4x4 At(float x, float y, float z, float yaw = 0, float pitch = 0) => Matrix4x4.TRS(new Vector3(x, y, z), Quaternion.Euler(pitch, yaw, 0), Vector3.one);
        /// <summary>
        /// Exponent-4 superellipse: radius 1 on the axes and 1 / (0.25 + 0.25)^0.25 ≈ 1.19 at 45
        /// degrees, giving a rounded square.
        /// </summary>
        private static float RoundedSquare(float a) => 1f / Mathf.Pow(Mathf.Pow(Mathf.Abs(Mathf.Cos(a)), 4f) + Mathf.Pow(Mathf.Abs(Mathf.Sin(a)), 4f), 0.25f);

        /// <summary>
        /// Every profile here starts and ends at radius 0, closing bottom and top; this wall runs
        /// straight at 0.05 from y 0.018 to 0.208.
        /// </summary>
        public static Mesh Can() => Lathe("kong_can", new[] {
            new Ring(0, 0.006f, 0), new Ring(0.040f, 0, 0.03f), new Ring(0.050f, 0.010f, 0.06f), new Ring(0.050f, 0.018f, 0.08f),
            new Ring(0.050f, 0.208f, 0.88f), new Ring(0.046f, 0.226f, 0.92f), new Ring(0.042f, 0.236f, 0.95f), new Ring(0.043f, 0.240f, 0.96f), new Ring(0.038f, 0.236f, 0.98f), new Ring(0, 0.232f, 1) });

        /// <summary>
        /// Whole-number frequencies repeat every full turn, so the seam still meets; the radius
        /// changes by at most 11 % either way.
        /// </summary>
        public static Mesh CrushedCan() => Lathe("kong_can_crushed", new[] {
            new Ring(0, 0.006f, 0), new Ring(0.044f, 0, 0.03f), new Ring(0.054f, 0.010f, 0.06f), new Ring(0.058f, 0.040f, 0.30f), new Ring(0.050f, 0.075f, 0.50f),
            new Ring(0.060f, 0.110f, 0.70f), new Ring(0.050f, 0.140f, 0.92f), new Ring(0.043f, 0.150f, 0.96f), new Ring(0, 0.146f, 1) },
            24, a => 1f + 0.07f * Mathf.Sin(a * 3f) + 0.04f * Mathf.Sin(a * 7f + 1f));

        public static Mesh SkyrBottle() => Lathe("kong_skyr", new[] { new Ring(0, 0.004f, 0), new Ring(0.050f, 0, 0.02f), new Ring(0.055f, 0.012f, 0.05f),
            new Ring(0.055f, 0.080f, 0.30f), new Ring(0.048f, 0.095f, 0.36f), new Ring(0.055f, 0.110f, 0.42f), new Ring(0.055f, 0.150f, 0.58f), new Ring(0.055f, 0.158f, 0.61f),
            new Ring(0.050f, 0.185f, 0.72f), new Ring(0.036f, 0.205f, 0.82f), new Ring(0.024f, 0.215f, 0.86f), new Ring(0.024f, 0.222f, 0.9f), new Ring(0.029f, 0.222f, 0.9f), new Ring(0.029f, 0.255f, 0.98f), new Ring(0, 0.258f, 1) });

        public static Mesh MeadBottle() => Lathe("kong_meadbottle", new[] { new Ring(0, 0.005f, 0), new Ring(0.058f, 0, 0.03f), new Ring(0.065f, 0.015f, 0.08f),
            new Ring(0.065f, 0.050f, 0.2f), new Ring(0.065f, 0.170f, 0.62f), new Ring(0.060f, 0.195f, 0.70f), new Ring(0.035f, 0.225f, 0.80f),
            new Ring(0.022f, 0.250f, 0.88f), new Ring(0.022f, 0.265f, 0.92f), new Ring(0.026f, 0.265f, 0.93f), new Ring(0.026f, 0.295f, 0.99f), new Ring(0, 0.298f, 1) });

        public static Mesh Barrel() => Lathe("kong_barrel", new[] { new Ring(0, 0.004f, 0), new Ring(0.105f, 0, 0.02f), new Ring(0.110f, 0.010f, 0.03f),
            new Ring(0.125f, 0.070f, 0.20f), new Ring(0.132f, 0.140f, 0.50f), new Ring(0.125f, 0.210f, 0.80f), new Ring(0.110f, 0.270f, 0.97f), new Ring(0.100f, 0.274f, 0.985f), new Ring(0, 0.270f, 1) }, 20);

        public static Mesh Cup() => Lathe("kong_cup", new[] {
            new Ring(0, 0.003f, 0), new Ring(0.050f, 0, 0.03f), new Ring(0.050f, 0.006f, 0.05f),
            new Ring(0.063f, 0.112f, 0.95f), new Ring(0.067f, 0.118f, 0.955f), new Ring(0.066f, 0.120f, 0.97f), new Ring(0, 0.118f, 1) });

        public static Mesh Canister()
        {
            // RoundedSquare with depth 0.7 makes a rounded rectangle whose Z extent is 70 % of its
            // X extent.
            var body = Lathe("kong_canister_body", new[] { new Ring(0, 0.004f, 0), new Ring(0.150f, 0, 0.02f), new Ring(0.170f, 0.020f, 0.05f),
                new Ring(0.170f, 0.430f, 0.80f), new Ring(0.150f, 0.470f, 0.86f), new Ring(0.060f, 0.490f, 0.86f), new Ring(0, 0.492f, 0.86f) }, 40, RoundedSquare, 0.7f);

            // Cap and spigot wrap only the 0.62 to 0.98 atlas strip.
            var cap = Lathe("kong_canister_cap", new[] { new Ring(0, 0.470f, 0.9f), new Ring(0.035f, 0.470f, 0.9f), new Ring(0.035f, 0.530f, 0.97f), new Ring(0, 0.532f, 1) },
                16, null, 1f, 0.62f, 0.98f);
            var handleUv = new Rect(0.45f, 0.40f, 0.05f, 0.05f);
            // Raised by half its 0.07 height, so its origin is its base; placed at y 0.47, each
            // post tops out at 0.54.
            var post = Box("kong_canister_post", new Vector3(0, 0.035f, 0), new Vector3(0.03f, 0.07f, 0.045f), handleUv);
            var bar = Box("kong_canister_bar", Vector3.zero, new Vector3(0.15f, 0.03f, 0.045f), handleUv);

            // The bar is centred at x 0.085, midway between the posts at 0.02 and 0.15; its 0.03
            // height around 0.555 spans 0.54 to 0.57, resting on them.
            return Combine("kong_canister",
                (body, Matrix4x4.identity), (cap, At(-0.085f, 0, 0)),
                (post, At(0.02f, 0.47f, 0, 0)), (post, At(0.15f, 0.47f, 0, 0)),
                (bar, At(0.085f, 0.555f, 0)));
        }

        public static Mesh FridgeBody() => Box("kong_fridge_body", new Vector3(0, 0.8f, 0), new Vector3(FridgeWidth, FridgeHeight, FridgeDepth),
            FridgeInside, FridgeSide, FridgeSide, FridgeSide, FridgeTop, FridgeTop);
        /// <summary>
        /// Centred at (-0.45, 0.8, 0.03), the door spans x -0.9 to 0 and z 0 to 0.06, so its origin
        /// sits at the bottom of one vertical back edge.
        /// </summary>
        public static Mesh FridgeDoor() => Box("kong_fridge_door", new Vector3(-0.45f, 0.8f, 0.03f), new Vector3(FridgeWidth, FridgeHeight, DoorThickness),
            FridgeDoorUv, FridgeSide, FridgeSide, FridgeSide, FridgeTop, FridgeTop);

        public static Mesh Automat()
        {
            var front = new Rect(0, 0, 0.5f, 1);
            var sides = new Rect(0.5f, 0, 0.42f, 1);
            var ends = new Rect(0.96f, 0.3f, 0.03f, 0.3f);
            // Centre height 0.95 is half of 1.9, putting the base at y 0.
            return Box("kong_automat", new Vector3(0f, 0.95f, 0f), new Vector3(1f, 1.9f, 0.8f), front, sides, sides, sides, ends, ends);
        }

        /// <summary>
        /// Row 0 holds four cans and each higher row one fewer; row 4 or above adds none.
        /// </summary>
        public static Mesh PyramidRow(int row)
        {
            var can = Can();
            int count = 4 - row;
            var parts = new List<(Mesh, Matrix4x4)>();
            for (int c = 0; c < count; c++)
            {
                // Spacing 0.104 just exceeds the can's 0.1 diameter; four cans sit at ±0.052 and
                // ±0.156.
                float x = (c - (count - 1) / 2f) * 0.104f;
                // Rows rise 0.241, just over the 0.240 rim, and yaw steps 37 degrees per can.
                parts.Add((can, At(x, row * 0.241f, 0, 37f * (c + row))));
            }
            return Combine("kong_pyramid_row" + row, parts.ToArray());
        }

        public static Mesh TapStand()
        {
            var whole = new Rect(0, 0, 1, 1);
            var plate = Box("kong_tap_plate", Vector3.zero, new Vector3(0.48f, 0.04f, 0.36f), whole);
            var leg = Box("kong_tap_leg", Vector3.zero, new Vector3(0.05f, 0.6f, 0.05f), whole);
            // Legs 0.6 tall centred at 0.3 reach from the floor to the plate's centre, inside its
            // ±0.24 by ±0.18 extent.
            return Combine("kong_tap_stand", (plate, At(0, 0.6f, 0)),
                (leg, At(0.2f, 0.3f, 0.14f)), (leg, At(-0.2f, 0.3f, 0.14f)),
                (leg, At(0.2f, 0.3f, -0.14f)), (leg, At(-0.2f, 0.3f, -0.14f)));
        }

        public static Mesh TapCanister()
        {
            var spigot = Lathe("kong_spigot", new[] { new Ring(0, 0, 0.9f), new Ring(0.016f, 0, 0.9f), new Ring(0.016f, 0.090f, 0.97f), new Ring(0, 0.092f, 1) }, 12, null, 1, 0.62f, 0.98f);
            // 0.62 is the stand plate's top (0.6 + 0.02); pitch 90 lays the spigot's axis
            // horizontal from z 0.10, just inside the body's 0.119 front wall (0.17 × 0.7).
            return Combine("kong_tap_canister",
                (Canister(), At(0, 0.62f, 0)),
                (spigot, At(0f, 0.68f, 0.10f, 0, 90)));
        }
    }
}
