// Stand-in for the Unity engine (AudioSource, AudioClip, Camera, Collider, Renderer),
// written for this program: the audio source records and prints what it plays.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A sound asset; the host makes one with AudioClip.Create(name).</summary>
    public sealed partial class AudioClip : Object
    {
        AudioClip() { }

        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        public static AudioClip Create(string name) => new AudioClip { name = name };

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f,
            };
    }

    public partial class AudioBehaviour : Behaviour
    {
    }

    /// <summary>Plays clips: each start is recorded in playedClips and printed as "Sound: clip (object)".</summary>
    public sealed partial class AudioSource : AudioBehaviour
    {
        readonly List<AudioClip> m_played = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        /// <summary>True after Play() of a clip until Stop().</summary>
        public bool isPlaying { get; private set; }

        /// <summary>Every clip this source has started, in order.</summary>
        public IReadOnlyList<AudioClip> playedClips => m_played;

        public void Play()
        {
            if (!clip || !isActiveAndEnabled) return;
            isPlaying = true;
            Record(clip);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!clip || !isActiveAndEnabled) return;
            Record(clip);
        }

        public void Stop()
        {
            isPlaying = false;
            EngineHost.Print($"Sound stopped: {name}");
        }

        public void Pause() => isPlaying = false;

        /// <summary>A disabled or deactivated source falls silent.</summary>
        void OnDisable() => isPlaying = false;

        void Record(AudioClip c)
        {
            m_played.Add(c);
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

        /// <summary>World-space box around the collider.</summary>
        public Bounds bounds => GetWorldBounds();

        /// <summary>Without a shape: a point at the transform's position (shaped colliders override it).</summary>
        internal virtual Bounds GetWorldBounds() => new Bounds(transform.position, Vector3.zero);
    }

    /// <summary>Base of the renderers (mesh, skinned, line renderers are in the rendering stand-in file).</summary>
    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }
}
