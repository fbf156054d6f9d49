/*
 * Global switches and debug counters for spline mesh building and baking. skipBuildMesh decides
 * whether an Init build can keep an existing mesh. The Conditional("DEBUG") methods, and all calls
 * to them, are dropped from builds that lack that symbol.
 */
namespace Swing.Geometry
{
    using System.Diagnostics;

    using UnityEngine;

    public static class MeshManager
    {
        public static bool logBuildMeshDuration = false;
        public static Stopwatch buildMeshWatch = new Stopwatch();
        public static int buildMeshCount;
        public static int buildMeshSkipCount;
        public static bool skipBuildBakedMeshes = true;

        [Conditional("DEBUG")]
        public static void startBuildWatch(ISplineMeshComponent _component)
        {
            // Objects named "shadow carpet" are excluded from both the timing and the count.
            if (((Component)_component).name == "shadow carpet")
                return;

            buildMeshWatch.Start();
            buildMeshCount++;
        }

        [Conditional("DEBUG")]
        public static void stopBuildWatch()
        {
            buildMeshWatch.Stop();
        }

        // mesh = null value from unity deserializer if scene is not serialized
        public static bool skipBuildMesh(ISplineMeshComponent _component, Mesh _mesh)
        {
            // Skips whenever skipping is on and a mesh exists; the component argument is never
            // consulted.
            if (
                skipBuildBakedMeshes &&
                _mesh != null)
            {
                buildMeshSkipCount++;
                return true;
            }

            return false;
        }

        [Conditional("DEBUG")]
        public static void resetWatch()
        {
            buildMeshWatch.Reset();
            buildMeshCount = 0;
            buildMeshSkipCount = 0;
        }

        public static bool isBakingMeshes { get; set; }

        public static bool bakeMeshesOnBuild = false;
    }
}
