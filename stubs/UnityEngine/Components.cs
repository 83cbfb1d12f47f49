// Stand-in of the engine's plain components (rendering, audio, animation, UI): they draw and sound
// nothing, and keep the values set on them so that a test can read them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class Texture : Object { }
    public class RenderTexture : Texture { }
    public class MeshFilter : Component { }
    public class HingeJoint : Component { }
    public class Light : Behaviour { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureScale = Vector2.one;
        /// <summary>The values set through SetFloat, by property id.</summary>
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetFloat(int id, float value) { floats[id] = value; }
        public void SetTextureOffset(int id, Vector2 offset) { }
    }

    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = { new Material() };

        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { if (materials.Length == 0) materials = new Material[1]; materials[0] = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class LineRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;
    }

    public class TextMesh : Component
    {
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        /// <summary>How often Play was called, and how many particles were emitted.</summary>
        public int plays, emitted;

        public void Play(bool withChildren = true) { plays++; }
        public void Emit(int count) { emitted += count; }
    }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1
    }

    public class Camera : Behaviour
    {
        /// <summary>The screen size in pixels.</summary>
        internal static Vector2 screenSize = new Vector2(1920, 1080);

        public float fieldOfView = 60f;
        public DepthTextureMode depthTextureMode;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in World.objects)
                {
                    Camera c = go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>A ray from the camera through a screen point (pixels, origin at the bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            float x = (pos.x / screenSize.x * 2 - 1) * h * screenSize.x / screenSize.y;
            float y = (pos.y / screenSize.y * 2 - 1) * h;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public float volume = 1f;
        /// <summary>Set by a scene or prefab: the clip plays when the object wakes.</summary>
        public bool playOnAwake;
        /// <summary>The clips played, in order.</summary>
        public List<AudioClip> played = new List<AudioClip>();

        public void Play() { played.Add(clip); }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { played.Add(clip); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class Animator : Behaviour
    {
        /// <summary>The last state crossfaded to, and the triggers set.</summary>
        public string state;
        public List<int> triggers = new List<int>();

        public static int StringToHash(string name) => name.GetHashCode(StringComparison.Ordinal);

        public void CrossFade(string stateName, float duration, int layer = -1, float offset = float.NegativeInfinity, float transition = 0f) { state = stateName; }
        public void CrossFadeInFixedTime(string stateName, float duration, int layer = -1, float offset = 0f, float transition = 0f) { state = stateName; }
        public void SetTrigger(int id) { triggers.Add(id); }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    /// <summary>Added to a GameObject, it takes the place of its Transform, as in the engine.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        /// <summary>The names of the mixer's snapshots.</summary>
        public string[] snapshots = new string[0];
        /// <summary>The snapshot last transitioned to.</summary>
        public AudioMixerSnapshot current;
        readonly Dictionary<string, AudioMixerSnapshot> found = new Dictionary<string, AudioMixerSnapshot>();

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (Array.IndexOf(snapshots, name) < 0) return null;
            if (!found.TryGetValue(name, out AudioMixerSnapshot s)) found[name] = s = new AudioMixerSnapshot { name = name, mixer = this };
            return s;
        }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer mixer;

        public void TransitionTo(float time) { mixer.current = this; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class LayoutElement : Behaviour
    {
        public float flexibleHeight = -1f;
    }

    public class VerticalLayoutGroup : Behaviour { }
}

namespace UnityEngine.Rendering
{
    // The scripts name this namespace and use none of its types.
    internal static class Namespace { }
}
