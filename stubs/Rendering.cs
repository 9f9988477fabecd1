// Stand-in for the Unity engine's renderers, cameras, canvases, animators, gizmos and screen (UnityEngine). Nothing is drawn; Unity itself is not rebuilt, just what this project's code calls.
namespace UnityEngine
{
    /// <summary>Draws nothing; its bounds are a local box around its transform.</summary>
    public class Renderer : Component
    {
        /// <summary>The local box (1x1x1 at the pivot unless set; the Resources placeholder sets 1x2x1 centred at y 1).</summary>
        [SerializeField] internal Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);

        public bool enabled { get; set; } = true;
        public Bounds bounds => Collider.WorldBox(transform, localBounds.center, localBounds.size);

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
        }
    }

    /// <summary>Nothing is drawn, so colours set on it are dropped.</summary>
    public sealed class MaterialPropertyBlock
    {
        public void SetColor(int nameID, Color value)
        {
        }
    }

    public class Shader : Object
    {
        public static int PropertyToID(string name) => Animator.StringToHash(name);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>The first enabled camera on an active scene object, else null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (camera.enabled) return camera;
                }
                return null;
            }
        }
    }

    public enum RenderMode
    {
        WorldSpace = 2
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public int nameHash;
        public AnimatorControllerParameterType type;
    }

    /// <summary>Plays nothing: there are no controllers, so it has no parameters and parameter writes are dropped.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorControllerParameter[] parameters { get; } = new AnimatorControllerParameter[0];

        /// <summary>A stable hash (FNV-1a), the same in every run.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void SetFloat(int id, float value)
        {
        }

        public void SetBool(int id, bool value)
        {
        }

        public void SetTrigger(int id)
        {
        }

        public void ResetTrigger(int id)
        {
        }
    }

    /// <summary>Editor drawing only; does nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    /// <summary>A fixed 1920x1080 screen with no notch.</summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }
}
