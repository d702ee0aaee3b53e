// Stand-in for UnityEngine's Gizmos (the Unity engine is not here): nothing is drawn; the draw calls are counted.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // Stand-in-only counters of the lines and spheres drawn; reset by the caller.
        public static int LinesDrawn;
        public static int SpheresDrawn;

        public static void DrawLine(Vector3 from, Vector3 to) { LinesDrawn++; }
        public static void DrawSphere(Vector3 center, float radius) { SpheresDrawn++; }
        public static void DrawWireSphere(Vector3 center, float radius) { SpheresDrawn++; }
    }
}
