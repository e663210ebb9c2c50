using UnityEngine;

namespace ValheimBubble;

/// <summary>Synthesizes a two-note sine chime, so the mod ships no audio assets.</summary>
internal static class Chime
{
    private const int SampleRate = 44100;
    private const float ToneSeconds = 0.35f;

    public static AudioClip Build(string name, params float[] tones)
    {
        // 0.35 s at 44100 Hz gives 15435 samples per tone. Tones play back to back, so two tones
        // give 30870 samples.
        int samples = (int)(SampleRate * ToneSeconds);
        float[] data = new float[samples * tones.Length];
        for (int t = 0; t < tones.Length; t++)
        {
            for (int i = 0; i < samples; i++)
            {
                float time = i / (float)SampleRate;
                // Soft attack (to avoid a click) and an exponential decay.
                float envelope = Mathf.Min(1f, i / 220f) * Mathf.Exp(-time * 7f);
                // A second harmonic at 0.3 is added. With the 0.5 gain the peak stays at or below
                // 0.65, well inside ±1.
                float wave = Mathf.Sin(2f * Mathf.PI * tones[t] * time) +
                             0.3f * Mathf.Sin(4f * Mathf.PI * tones[t] * time);
                data[t * samples + i] = 0.5f * envelope * wave;
            }
        }

        int position = 0;
        // The reader callback hands out samples in order and pads with silence past the end.
        return AudioClip.Create(name, data.Length, 1, SampleRate, false, buffer =>
        {
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = position < data.Length ? data[position++] : 0f;
        });
    }

    /// <summary>A one-shot player on plain 2D audio, the way HUD sounds are played.</summary>
    public static AudioSource AddSource(GameObject host)
    {
        AudioSource source = host.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.spatialBlend = 0f;
        return source;
    }
}
