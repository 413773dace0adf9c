// Stand-in for the Unity engine's camera, sprite, audio and URP light components (Camera,
// SpriteRenderer, Sprite, AudioClip, AudioSource, AudioMixer, Light2D). Nothing is drawn or heard:
// they hold the values the game's scripts set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        public float orthographicSize = 5;

        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main => PlayerLoop.Live<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public void Play() { }
        public void Pause() { }
        public void UnPause() { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : Component
    {
        public float intensity = 1;
    }
}
