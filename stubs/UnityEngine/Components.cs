// A stand-in for the game engine (see README.md): art, sound, camera, input, time and saved values.
// Nothing is drawn or played: sounds and opened addresses are recorded in Host. Not the engine's own
// code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
    }

    public class Material : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component
    {
        private Material[] shared = new Material[1];

        public Material material
        {
            get { return shared[0]; }
            set { shared[0] = value; }
        }

        /// <summary>Read and written as copies, as the array is the renderer's own.</summary>
        public Material[] materials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = (Material[])value.Clone(); }
        }
    }

    public class Light : Component
    {
        public float intensity = 1;
    }

    public class ParticleSystem : Component
    {
    }

    public class Animator : Component
    {
        [System.NonSerialized] private Dictionary<string, int> integers = new Dictionary<string, int>();

        public void SetInteger(string name, int value)
        {
            integers[name] = value;
        }

        public int GetInteger(string name)
        {
            return integers.TryGetValue(name, out int value) ? value : 0;
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public void Play()
        {
            Host.Sounds.Add(clip.name);
        }

        public void PlayOneShot(AudioClip clip)
        {
            Host.Sounds.Add(clip.name);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            Host.Sounds.Add(clip.name);
        }
    }

    /// <summary>A plain top-down camera: one screen unit is one world unit.</summary>
    public class Camera : Component
    {
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        /// <summary>Screen point (x, y) gives a ray straight down from the camera's height at world (x, z).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x, transform.position.y, position.y), Vector3.down);
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> values = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            Host.Addresses.Add(url);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time
        {
            get { return (float)Host.now; }
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    /// <summary>The touch of the frame that Host runs, if any; the device lies still.</summary>
    public static class Input
    {
        internal static Touch? touch;

        public static int touchCount
        {
            get { return touch.HasValue ? 1 : 0; }
        }

        public static Vector3 acceleration
        {
            get { return Vector3.zero; }
        }

        public static Touch GetTouch(int index)
        {
            return touch.Value;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Empty: the scripts only name this namespace.</summary>
    public static class SceneManager
    {
    }
}
