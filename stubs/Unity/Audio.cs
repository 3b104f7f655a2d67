// Stand-in for Unity's audio (UnityEngine): clips hold their samples, sources keep what they were asked to play.
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public sealed class AudioClip : Object
	{
		private float[] _data;
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };

		public bool SetData(Il2CppStructArray<float> data, int offsetSamples)
		{
			Array.Copy((float[])data, 0, _data, offsetSamples, Math.Min(data.Length, _data.Length - offsetSamples));
			return true;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float volume { get; set; } = 1f;
		/// <summary>The last clip asked for, so a host can tell what sounded.</summary>
		public AudioClip lastPlayed { get; private set; }
		/// <summary>
		/// Neither method makes a sound here; they only record the clip, whereas Unity plays it.
		/// </summary>
		public void PlayOneShot(AudioClip c) => lastPlayed = c;
		public void Play() => lastPlayed = clip;
	}
}
