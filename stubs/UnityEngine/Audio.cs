// Stand-in for Unity's audio: clips, sources whose time moves with the frames, the listener's
// volume, MP3 loading (decoded by NLayer) and the microphone, a device: it hears the 16-bit PCM
// WAV file named by the environment variable MICROPHONE_WAV, and silence without it.
using System;
using System.Collections.Generic;
using System.IO;
using NLayer;

namespace UnityEngine
{
    public enum AudioType { MPEG }

    public sealed class AudioClip : Object
    {
        internal float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }

        internal static AudioClip LoadMP3(string path)
        {
            using var file = new MpegFile(path);
            var decoded = new List<float>();
            var buffer = new float[8192];
            int read;
            while ((read = file.ReadSamples(buffer, 0, buffer.Length)) > 0)
                decoded.AddRange(new ArraySegment<float>(buffer, 0, read));
            if (decoded.Count == 0)
                throw new InvalidDataException("No MPEG audio in " + path);

            var clip = Create(Path.GetFileNameWithoutExtension(path), decoded.Count / file.Channels, file.Channels, file.SampleRate, false);
            clip.SetData(decoded.ToArray(), 0);
            return clip;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip currentClip;
        bool paused;

        public bool loop;
        public float volume = 1;
        public float pitch = 1;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>A new clip stops what was playing.</summary>
        public AudioClip clip
        {
            get => currentClip;
            set
            {
                currentClip = value;
                Stop();
            }
        }

        public void Play()
        {
            time = 0;
            paused = false;
            isPlaying = clip;
        }

        public void Stop()
        {
            time = 0;
            isPlaying = paused = false;
        }

        public void Pause()
        {
            paused = isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying = paused || isPlaying;
            paused = false;
        }

        internal void Advance(float step)
        {
            if (!isPlaying)
                return;

            time += step;
            if (time < clip.length)
                return;
            if (loop)
                time %= clip.length;
            else
                Stop();
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }

    public static class Microphone
    {
        static bool recording;

        /// <summary>
        /// Unlike Unity, which lists the machine's recording devices, this stub always reports one
        /// fixed device name.
        /// </summary>
        public static string[] devices => new[] { "Micrófono" };

        /// <summary>
        /// The loop argument is ignored, and the clip is filled once from the WAV file instead of
        /// being recorded over time as in Unity. A longer file is cut at lengthSec * frequency
        /// samples.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var clip = AudioClip.Create(deviceName, lengthSec * frequency, 1, frequency, false);
            string wav = Environment.GetEnvironmentVariable("MICROPHONE_WAV");
            if (!string.IsNullOrEmpty(wav))
                clip.SetData(ReadWav(File.ReadAllBytes(wav)), 0);
            recording = true;
            return clip;
        }

        /// <summary>
        /// Unity returns the sample position the recording has reached in the clip, while this stub
        /// returns only 1 while recording and 0 otherwise.
        /// </summary>
        public static int GetPosition(string deviceName) => recording ? 1 : 0;

        public static void End(string deviceName) => recording = false;

        /// <summary>The first channel of a 16-bit PCM WAV file.</summary>
        static float[] ReadWav(byte[] wav)
        {
            int channels = 1;
            for (int chunk = 12; chunk + 8 <= wav.Length; chunk += 8 + BitConverter.ToInt32(wav, chunk + 4))
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, chunk, 4);
                if (id == "fmt ")
                    channels = BitConverter.ToInt16(wav, chunk + 10);
                if (id != "data")
                    continue;

                int count = Math.Min(BitConverter.ToInt32(wav, chunk + 4), wav.Length - chunk - 8) / (2 * channels);
                var samples = new float[count];
                for (int i = 0; i < count; i++)
                    samples[i] = BitConverter.ToInt16(wav, chunk + 8 + i * 2 * channels) / 32768f;
                return samples;
            }
            return new float[0];
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioClip clip;
        public bool streamAudio;

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clip;
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public sealed class UnityWebRequest
    {
        internal string url;
        public DownloadHandler downloadHandler { get; internal set; }
        public string error { get; private set; }

        /// <summary>Reads and decodes the file at once; error is set when it can't.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                ((DownloadHandlerAudioClip)downloadHandler).clip = AudioClip.LoadMP3(Engine.LocalPath(url));
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored, so every request is decoded as MP3, whereas Unity picks the
        /// decoder from this argument.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerAudioClip() };
    }
}
