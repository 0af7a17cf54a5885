// Stand-in for Unity's Camera (projection math from its transform), Light, RenderSettings, QualitySettings, DynamicGI and the render pipeline hooks; they store settings and draw nothing.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox, SolidColor }
    public enum LightType { Spot, Directional, Point }
    public enum FogMode { Linear, Exponential, ExponentialSquared }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPostRender;

        private float? fixedAspect;

        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => FindObjectsOfType<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public int cullingMask { get; set; } = -1;
        public bool allowMSAA { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Covers the whole target or screen, as there is no viewport rect here; Unity scales these
        /// by the camera's rect.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => fixedAspect ?? (float)pixelWidth / Math.Max(1, pixelHeight); set => fixedAspect = value; }

        // Draws nothing; the built-in pipeline's callbacks run around the render.
        public void Render()
        {
            onPreCull?.Invoke(this);
            onPostRender?.Invoke(this);
        }

        // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
        private Vector2 HalfExtents()
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents();
            float div = 1f;
            if (!orthographic) div = Mathf.Abs(local.z) < 1e-6f ? (local.z < 0f ? -1e-6f : 1e-6f) : local.z;
            return new Vector3(local.x / (div * half.x) * 0.5f + 0.5f, local.y / (div * half.y) * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class DynamicGI
    {
        // Ambient lighting is not computed here, so there is nothing to refresh.
        public static void UpdateEnvironment() { }
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        /// <summary>
        /// Declared but never raised in this stub; Unity raises them around each camera's render
        /// under a scriptable pipeline.
        /// </summary>
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
    }
}
