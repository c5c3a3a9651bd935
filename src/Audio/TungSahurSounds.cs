using System;
using System.IO;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace TungTungTungSahur.Audio;

/// <summary>
/// The enemy's clips, each read from a 16-bit PCM WAV file named after its member (Knock.wav,
/// ..., CallVoice.wav) in the Sounds folder beside the plugin.
/// </summary>
internal sealed class TungSahurSounds
{
    public AudioClip Knock { get; private set; } = null!;
    public AudioClip Bonk { get; private set; } = null!;
    public AudioClip Footstep { get; private set; } = null!;
    public AudioClip ChaseCall { get; private set; } = null!;
    public AudioClip Death { get; private set; } = null!;

    /// <summary>Optional: without CallVoice.wav the call is knocks alone.</summary>
    public AudioClip? CallVoice { get; private set; }

    /// <summary>
    /// Throws, naming the file, when a required clip is missing or is not a 16-bit PCM WAV, so
    /// the plugin stops loading before it registers anything.
    /// </summary>
    public static TungSahurSounds Load(string directory, ManualLogSource logger)
    {
        var sounds = new TungSahurSounds
        {
            Knock = LoadRequired(directory, nameof(Knock)),
            Bonk = LoadRequired(directory, nameof(Bonk)),
            Footstep = LoadRequired(directory, nameof(Footstep)),
            ChaseCall = LoadRequired(directory, nameof(ChaseCall)),
            Death = LoadRequired(directory, nameof(Death))
        };

        string callVoicePath = Path.Combine(directory, nameof(CallVoice) + ".wav");
        if (File.Exists(callVoicePath))
        {
            sounds.CallVoice = ReadWav(callVoicePath);
        }
        else
        {
            logger.LogWarning($"No '{callVoicePath}'; the call will be knocks alone.");
        }

        return sounds;
    }

    private static AudioClip LoadRequired(string directory, string clipName)
    {
        string path = Path.Combine(directory, clipName + ".wav");
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"The required sound '{path}' is missing.", path);
        }

        return ReadWav(path);
    }

    /// <summary>Walks the RIFF chunks: "fmt " must say PCM at 16 bits, and "data" holds the samples.</summary>
    private static AudioClip ReadWav(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        bool isRiffWave = bytes.Length >= 12 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF"
                          && Encoding.ASCII.GetString(bytes, 8, 4) == "WAVE";
        bool isPcm16 = false;
        int channels = 0;
        int frequency = 0;
        int chunkStart = 12;

        while (isRiffWave && chunkStart + 8 <= bytes.Length)
        {
            string chunkId = Encoding.ASCII.GetString(bytes, chunkStart, 4);
            int body = chunkStart + 8;
            // A size past the end of the file is cut to what the file holds.
            int chunkSize = Math.Min(BitConverter.ToInt32(bytes, chunkStart + 4), bytes.Length - body);
            if (chunkSize < 0)
            {
                break;
            }

            if (chunkId == "fmt " && chunkSize >= 16)
            {
                isPcm16 = BitConverter.ToInt16(bytes, body) == 1 && BitConverter.ToInt16(bytes, body + 14) == 16;
                channels = BitConverter.ToInt16(bytes, body + 2);
                frequency = BitConverter.ToInt32(bytes, body + 4);
            }
            else if (chunkId == "data" && isPcm16 && channels > 0)
            {
                var samples = new float[chunkSize / 2 / channels * channels];
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = BitConverter.ToInt16(bytes, body + i * 2) / 32768f;
                }

                AudioClip clip = AudioClip.Create(
                    Path.GetFileNameWithoutExtension(path), samples.Length / channels, channels, frequency, false);
                clip.SetData(samples, 0);
                return clip;
            }

            // Chunks are padded to an even length.
            chunkStart = body + chunkSize + (chunkSize & 1);
        }

        throw new InvalidDataException($"'{path}' is not a 16-bit PCM WAV file.");
    }
}
