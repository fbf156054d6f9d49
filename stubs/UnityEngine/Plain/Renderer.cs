// Stand-in for the Unity engine's renderer components and cameras: plain components that keep their materials, sorting and settings; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        private Material[] materialArray = new Material[0];

        public bool enabled { get; set; } = true;
        public Bounds bounds { get; set; }
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return materialArray.Length > 0 ? materialArray[0] : null; }
            set { materialArray = new[] { value }; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) propertyBlock.Clear();
            else propertyBlock.values.copyFrom(properties.values);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.values.copyFrom(propertyBlock.values); }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
        public float characterSize { get; set; } = 1f;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        private float? aspectOverride;
        private Matrix4x4? worldToCameraOverride;

        /// <summary>The first enabled camera tagged MainCamera, or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public bool hdr { get; set; }
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Only the target texture or the screen size counts here, unlike Unity, where the camera's
        /// viewport rect also scales these sizes.
        /// </summary>
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public float aspect
        {
            get { return aspectOverride ?? (float)pixelWidth / pixelHeight; }
            set { aspectOverride = value; }
        }

        /// <summary>The world to camera matrix: the one set, or else the camera's transform inverted and looking along -z as Unity's view space does.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (worldToCameraOverride.HasValue) return worldToCameraOverride.Value;
                return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)) * transform.localToWorldMatrix.inverse;
            }
            set { worldToCameraOverride = value; }
        }

        public void ResetWorldToCameraMatrix() { worldToCameraOverride = null; }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint(position);
            float depth = -v.z;
            float halfHeight = orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = v.x / (halfHeight * aspect);
            float y = v.y / halfHeight;
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, depth);
        }

        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        /// <summary>
        /// The shader and tag are dropped here, so later renders keep no replacement; in Unity the
        /// replacement stays on the camera until it is reset.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!commandBuffers.TryGetValue(evt, out list)) commandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffers(CameraEvent evt) { commandBuffers.Remove(evt); }
        public void RemoveAllCommandBuffers() { commandBuffers.Clear(); }
    }
}
