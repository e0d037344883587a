// Stand-in for the Unity engine (AudioSource, AudioClip, Camera, Collider, Renderer),
// written for this program: the audio source prints what it plays.
namespace UnityEngine
{
    /// <summary>A sound asset; the host makes one with AudioClip.Create(name).</summary>
    public sealed partial class AudioClip : Object
    {
        AudioClip() { }

        public static AudioClip Create(string name) => new AudioClip { name = name };
    }

    /// <summary>Plays clips: each start is printed as "Sound: clip (object)".</summary>
    public sealed partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        /// <summary>True after Play() of a clip until Stop().</summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!clip || !isActiveAndEnabled) return;
            isPlaying = true;
            Record(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (!clip || !isActiveAndEnabled) return;
            Record(clip);
        }

        public void Stop()
        {
            isPlaying = false;
            EngineHost.Print($"Sound stopped: {name}");
        }

        /// <summary>A disabled or deactivated source falls silent.</summary>
        void OnDisable() => isPlaying = false;

        void Record(AudioClip c)
        {
            EngineHost.Print($"Sound: {c.name} ({name})");
        }
    }

    /// <summary>The XR camera: only its transform is read.</summary>
    public sealed partial class Camera : Behaviour
    {
    }

    /// <summary>Base of the colliders (the shapes are in the physics stand-in file).</summary>
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    /// <summary>Base of the renderers (mesh, skinned, line renderers are in the rendering stand-in file).</summary>
    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }
}
