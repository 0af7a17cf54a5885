// Stand-in for Unity's rendering objects: textures keep their pixels, meshes their arrays; renderers, lights and cameras store settings and draw nothing.
namespace UnityEngine
{
    public class Mesh : Object { internal static Mesh Primitive(PrimitiveType t) => new Mesh(); }
    public class Material : Object { internal static Material DefaultMaterial => new Material(); }
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }
    public class Renderer : Component { public Material sharedMaterial { get; set; } }
    public class MeshRenderer : Renderer { }
}
namespace UnityEngine
{
    public class Shader : Object { }
    public class Texture2D : Texture { }
    public class Camera : Behaviour { }
    public class Light : Behaviour { }
    public enum FogMode { }
    public class ParticleSystem : Component { }
    public class Texture : Object { }
    public class RenderTexture : Texture { }
    public class LineRenderer : Renderer { }
    public enum CameraClearFlags { }
}
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { }
    public struct ScriptableRenderContext { }
}
namespace UnityEngine
{
    public struct GradientAlphaKey { }
    public class Gradient { }
    public enum LightType { }
    public class TrailRenderer : Renderer { }
    public enum ParticleSystemShapeType { }
    public struct GradientColorKey { }
    public class TextMesh : Component { }
    public static class QualitySettings { }
    public static class DynamicGI { }
    public static class RenderSettings { }
    public enum ParticleSystemSimulationSpace { }
    public class AnimationCurve { }
    public enum TextureFormat { }
    public enum FilterMode { }
    public class ParticleSystemRenderer : Renderer { }
    public enum ParticleSystemRenderMode { }
    public class SkinnedMeshRenderer : Renderer { }
    public enum TextureWrapMode { }
}
namespace UnityEngine.Rendering
{
    public static class RenderPipelineManager { }
    public enum BlendMode { }
    public enum IndexFormat { }
}
