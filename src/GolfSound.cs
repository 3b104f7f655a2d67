using System;
using UnityEngine;

namespace GameRoom;

// Three sounds for the course, built out of sine waves with envelopes,
// since there is no sound file in the mod. A putt is the stick hitting
// the ball, a clack is the ball against a wall or a post, and the cup is
// the ball dropping in.
internal static class GolfSound
{
    static AudioClip _putt, _clack, _cup;

    static AudioClip Make(string name, float seconds, Func<float, float> w)
    {
        const int rate = 22050;
        // At 22050 samples a second, a 0.2 s clip holds 4410 samples.
        int n = (int)(seconds * rate);
        float[] s = new float[n];
        for (int i = 0; i < n; i++)
            s[i] = Mathf.Clamp(w(i / (float)rate), -1f, 1f);
        var c = AudioClip.Create(name, n, 1, rate, false);
        // Il2Cpp's SetData takes an Il2Cpp array, not a managed float[].
        c.SetData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float>(s), 0);
        // Without this Unity unloads the clip when a scene loads, and the
        // sound silently never comes back.
        c.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return c;
    }

    // Builds the clips ahead of time, so the first sound does not cause
    // a pause.
    public static void Prewarm() { try { Ensure(); } catch { } }

    static void Ensure()
    {
        // The three clips are built together, so one check covers them.
        if (_putt != null) return;
        // The stick, then the ball coming away.
        _putt = Make("GR_Putt", 0.20f, t => Mathf.Exp(-t * 40f) * (Mathf.Sin(2f * Mathf.PI * 1500f * t) * 0.5f + Mathf.Sin(2f * Mathf.PI * 2700f * t) * 0.3f));
        // Against a post or along the wall.
        _clack = Make("GR_Clack", 0.12f, t => Mathf.Exp(-t * 60f) * Mathf.Sin(2f * Mathf.PI * 900f * t) * 0.5f);
        // The drop is two notes, a knock then a lower ring.
        _cup = Make("GR_Cup", 0.60f, t => Mathf.Exp(-t * 9f) * (Mathf.Sin(2f * Mathf.PI * 600f * t) * 0.4f + (t > 0.12f ? Mathf.Sin(2f * Mathf.PI * 450f * t) * 0.3f * Mathf.Exp(-(t - 0.12f) * 12f) : 0f)));
    }

    static void At(Vector3 p, AudioClip c, float v)
    {
        try
        {
            // One temporary object per sound, destroyed 0.1 s after the clip ends.
            var go = new GameObject("GR_GolfSound") { transform = { position = p } };
            var s = go.AddComponent<AudioSource>();
            // Mostly 3D, with some of the sound heard everywhere.
            s.spatialBlend = 0.7f;
            s.minDistance = 2f;
            s.maxDistance = 20f;
            // Halved, so a putt plays at 0.15 to 0.35 with power.
            s.volume = v * 0.5f;
            s.PlayOneShot(c);
            UnityEngine.Object.Destroy(go, c.length + 0.1f);
        }
        catch { }
    }

    /// <summary>
    /// The clips are built on first use if Prewarm did not.
    /// </summary>
    public static void Putt(Vector3 p, float power) { try { Ensure(); At(p, _putt, 0.3f + power * 0.4f); } catch { } }
    public static void Clack(Vector3 p) { try { Ensure(); At(p, _clack, 0.4f); } catch { } }
    public static void Cup(Vector3 p) { try { Ensure(); At(p, _cup, 0.8f); } catch { } }
}
