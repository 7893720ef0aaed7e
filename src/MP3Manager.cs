/*
 * Encodes interleaved float samples into an MP3 file through native calls into the LAME library.
 * One encoder handle is created, then given the sample rate, channel count and bitrate. The whole
 * buffer goes through one encode call, followed by a flush. The handle is closed in finally,
 * whether encoding succeeds or throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Writes audio samples as MP3 files with LAME (libmp3lame).
/// </summary>
public static class MP3Manager
{
    /// <summary>
    /// The runtime's native loader resolves this library name, so the shared object must be
    /// loadable on the host.
    /// </summary>
    const string Lame = "libmp3lame.so.0";

    [DllImport(Lame)] static extern IntPtr lame_init();
    [DllImport(Lame)] static extern int lame_set_in_samplerate(IntPtr flags, int rate);
    [DllImport(Lame)] static extern int lame_set_num_channels(IntPtr flags, int channels);
    [DllImport(Lame)] static extern int lame_set_brate(IntPtr flags, int kbps);
    [DllImport(Lame)] static extern int lame_init_params(IntPtr flags);
    [DllImport(Lame)] static extern int lame_encode_buffer_ieee_float(IntPtr flags, float[] left, float[] right, int samplesPerChannel, byte[] mp3, int mp3Size);
    [DllImport(Lame)] static extern int lame_encode_flush(IntPtr flags, byte[] mp3, int mp3Size);
    [DllImport(Lame)] static extern int lame_close(IntPtr flags);

    /// <summary>
    /// Writes sampleCount samples per channel of the interleaved samples to path, at bitrate kbps.
    /// </summary>
    public static void SaveMP3(float[] samples, int frequency, int channels, int sampleCount, string path, int bitrate)
    {
        IntPtr lame = lame_init();

        try
        {
            lame_set_in_samplerate(lame, frequency);
            lame_set_num_channels(lame, channels);
            lame_set_brate(lame, bitrate);

            // A negative result means the encoder rejected this rate, channel count or bitrate;
            // nothing has been written yet.
            if (lame_init_params(lame) < 0)
                throw new InvalidOperationException("LAME no acepta estos parámetros de audio.");

            // LAME takes each channel apart; a mono file uses the one channel for both.
            float[] left = new float[sampleCount];
            float[] right = new float[sampleCount];

            // With channels = 2, frame i = 3 gives left = samples[6] and right = samples[7]. With
            // channels = 1, both read samples[i]. With more than two channels, only the first and
            // last channel of each frame are kept.
            for (int i = 0; i < sampleCount; i++)
            {
                left[i] = samples[i * channels];
                right[i] = samples[i * channels + channels - 1];
            }

            // The buffer is 1.25 bytes per sample per channel plus 7200 bytes. For example, 44100
            // samples give 55125 + 7200 = 62325 bytes.
            byte[] mp3 = new byte[sampleCount * 5 / 4 + 7200];
            // The return value is the number of MP3 bytes produced, or a negative error code.
            int size = lame_encode_buffer_ieee_float(lame, left, right, sampleCount, mp3, mp3.Length);

            if (size < 0)
                throw new InvalidOperationException("LAME no pudo codificar el audio (" + size + ").");

            using (var file = File.Create(path))
            {
                file.Write(mp3, 0, size);
                // The flush output goes into the start of the same buffer. The first part has
                // already been written to the file, so overwriting it loses nothing.
                file.Write(mp3, 0, lame_encode_flush(lame, mp3, mp3.Length));
            }
        }
        finally
        {
            lame_close(lame);
        }
    }
}
