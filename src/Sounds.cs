using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace KongStrong
{
    /// <summary>Turns the mod's own sound assets into clips the game's own sound system can play from a <see cref="ZSFX"/>.</summary>
    internal static class Sounds
    {
        /// <summary>
        /// Scales the loudness of a clip to its fullest value. A boost above 1 makes it louder
        /// still, with a tanh curve against clipping.
        /// </summary>
        public static AudioClip Normalize(AudioClip clip, float boost = 1f)
        {
            // Samples of all channels are interleaved, so the buffer holds samples times channels
            // values.
            float[] samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);

            float peak = 0f;
            foreach (float s in samples)
            {
                peak = Math.Max(peak, Math.Abs(s));
            }

            // Nearly silent clips are left unchanged, since scaling them would only raise noise.
            if (peak > 0.001f)
            {
                // Example: a peak of 0.5 with no boost gives a gain of 1.96, so the peak lands at
                // 0.98.
                float gain = 0.98f / peak * Math.Max(1f, boost);
                // Divides the tanh curve by its value at the boost, so a full-scale sample still
                // lands at 0.98.
                float limit = (float)Math.Tanh(Math.Max(1f, boost));
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = boost <= 1f ? samples[i] * gain : (float)Math.Tanh(samples[i] * gain / 0.98f) / limit * 0.98f;
                }

                clip.SetData(samples, 0);
            }

            return clip;
        }

        /// <summary>
        /// Reads a 16 bit PCM WAV file from disk. A broken file raises instead of playing silence,
        /// so the failure lands in the log next to the file name.
        /// </summary>
        public static AudioClip LoadWavFile(string path)
        {
            return FromWav(System.IO.Path.GetFileNameWithoutExtension(path), System.IO.File.ReadAllBytes(path));
        }

        /// <summary>Reads the data chunk out of a PCM WAV file, 16 bit only.</summary>
        private static AudioClip FromWav(string name, byte[] data)
        {
            int channels = 1;
            int rate = 22050;
            int bits = 16;
            // Skips the 12 byte RIFF header and starts at the first chunk.
            int position = 12;
            int start = -1;
            int length = 0;

            while (position + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, position, 4);
                int size = BitConverter.ToInt32(data, position + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(data, position + 10);
                    rate = BitConverter.ToInt32(data, position + 12);
                    bits = BitConverter.ToInt16(data, position + 22);
                }
                else if (id == "data")
                {
                    start = position + 8;
                    // A data chunk that claims more bytes than the file holds is cut to what is
                    // there.
                    length = Math.Min(size, data.Length - start);
                    break;
                }

                // Chunks are padded to an even length, so an odd size skips one extra byte.
                position += 8 + size + (size & 1);
            }

            // Raises both when no data chunk is found and when the sample width is not 16 bit.
            if (start < 0 || bits != 16)
            {
                throw new InvalidDataException($"{name}.wav is not 16 bit PCM");
            }

            // Two bytes per 16 bit sample; a trailing odd byte is dropped.
            int count = length / 2;
            float[] samples = new float[count];
            for (int i = 0; i < count; i++)
            {
                // Dividing by 32768 maps the signed 16 bit range onto -1 to just under 1.
                samples[i] = BitConverter.ToInt16(data, start + i * 2) / 32768f;
            }

            // The clip length is counted in frames, so the sample count is divided by the
            // channels.
            AudioClip clip = AudioClip.Create(name, count / channels, channels, rate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A SFX prefab that plays one clip and nothing else, cloned from the first prefab of the
        /// template that has a ZSFX.
        /// </summary>
        public static GameObject CreateSfx(string name, AudioClip clip, EffectList template, float volume, float delay)
        {
            GameObject source = template?.m_effectPrefabs?.Select(e => e.m_prefab).FirstOrDefault(p => p != null && p.GetComponent<ZSFX>() != null);
            if (source == null)
            {
                return null;
            }

            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(name, source);

            ZSFX sfx = prefab.GetComponent<ZSFX>();
            sfx.m_audioClips = new[] { clip };
            // Fixed pitch, volume and delay, so the clip plays the same every time.
            sfx.m_minPitch = sfx.m_maxPitch = 1f;
            sfx.m_minVol = sfx.m_maxVol = volume;
            sfx.m_minDelay = sfx.m_maxDelay = delay;
            // Empty caption tokens keep the template's subtitles from being shown for this sound.
            sfx.m_closedCaptionToken = "";
            sfx.m_secondaryCaptionToken = "";

            return prefab;
        }

        /// <summary>A list with the mod's sound added; the template is left untouched.</summary>
        public static EffectList With(EffectList template, GameObject extra)
        {
            List<EffectList.EffectData> list = (template?.m_effectPrefabs ?? new EffectList.EffectData[0]).ToList();
            if (extra != null)
            {
                // A variant of -1 plays the sound with every variant of the effect.
                list.Add(new EffectList.EffectData { m_prefab = extra, m_enabled = true, m_variant = -1 });
            }

            return new EffectList { m_effectPrefabs = list.ToArray() };
        }
    }
}
