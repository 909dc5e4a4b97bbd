/*
 * Builds three mono sound clips from formulas at 44100 samples per second, with no audio assets.
 * Each public getter builds its clip on the first call and caches it in a static field, so later
 * calls return the same clip.
 */
using UnityEngine;

// Звуки, синтезируемые в коде (без аудиофайлов).
public static class Sfx
{
    const int Freq = 44100;

    static AudioClip engine;
    static AudioClip shot;
    static AudioClip boom;

    public static AudioClip Engine()
    {
        // Unity's null comparison is also true for a destroyed clip, so a destroyed cache entry
        // gets rebuilt.
        if (engine != null)
            return engine;
        return engine = BuildEngine();
    }

    public static AudioClip Shot()
    {
        if (shot != null)
            return shot;
        return shot = BuildShot();
    }

    public static AudioClip Boom()
    {
        if (boom != null)
            return boom;
        return boom = BuildBoom();
    }

    static AudioClip BuildEngine()
    {
        // One second of samples; TankAudio plays this clip in a loop.
        int samples = Freq;
        float[] data = new float[samples];
        for (int i = 0; i < samples; i++)
        {
            float t = i / (float)Freq;
            float v = 0.5f * Mathf.Sin(301.5929f * t)
                    + 0.3f * Mathf.Sin(603.1858f * t)
                    + 0.2f * Mathf.Sin(452.38934f * t)
                    + 0.1f * Mathf.Sin(150.79645f * t);
            // The four weights add up to 1.1, so scaling by 0.25 keeps each sample within ±0.275.
            data[i] = v * 0.25f;
        }
        AudioClip clip = AudioClip.Create("Engine", samples, 1, Freq, false);
        clip.SetData(data, 0);
        return clip;
    }

    static AudioClip BuildShot()
    {
        // Half a second at the 44100 rate.
        int samples = 22050;
        float[] data = new float[samples];
        // A fixed seed gives the same noise every time the clip is built.
        System.Random rng = new System.Random(1337);
        for (int i = 0; i < samples; i++)
        {
            float t = i / (float)Freq;
            // By the last sample (t near 0.5 s) the envelope has fallen to about 0.0025, so the
            // shot dies away within the clip.
            float env = Mathf.Exp(-t * 12f);
            float noise = (float)(rng.NextDouble() * 2d - 1d);
            float tone = Mathf.Sin(439.823f * t) * Mathf.Exp(-t * 8f);
            data[i] = (noise * 0.6f + tone * 0.9f) * env;
        }
        AudioClip clip = AudioClip.Create("Shot", samples, 1, Freq, false);
        clip.SetData(data, 0);
        return clip;
    }

    static AudioClip BuildBoom()
    {
        int samples = Freq;
        float[] data = new float[samples];
        System.Random rng = new System.Random(909);
        for (int i = 0; i < samples; i++)
        {
            float t = i / (float)Freq;
            float env = Mathf.Exp(-t * 4.5f);
            float tone = Mathf.Sin(263.8938f * t) * Mathf.Exp(-t * 3f) + Mathf.Sin(175.9292f * t) * Mathf.Exp(-t * 2f);
            // The noise decays faster than the tones, so the tail of the clip is mostly tone.
            float noise = (float)(rng.NextDouble() * 2d - 1d) * Mathf.Exp(-t * 9f);
            data[i] = (tone * 0.7f + noise * 0.55f) * env;
        }
        AudioClip clip = AudioClip.Create("Boom", samples, 1, Freq, false);
        clip.SetData(data, 0);
        return clip;
    }
}
