// Stand-in for Unity's audio: a clip is a length, a source "plays" it for that long on the engine
// clock (or until stopped; a looping one until stopped). Nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        bool _playing;
        float _start;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying => _playing && clip != null && (loop || Time.time < _start + clip.length - 1e-4f);

        public void Play()
        {
            _playing = true;
            _start = Time.time;
        }

        public void Stop() => _playing = false;
    }
}
