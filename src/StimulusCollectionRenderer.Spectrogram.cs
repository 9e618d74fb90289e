/*
 * Computes a spectrogram for one cached stimulus by direct Fourier sums. 256 windows are spread
 * evenly over the clip, and each is correlated with sine and cosine tables for 128 frequencies.
 * Every level is then shaded relative to the loudest cell of the whole image.
 */
using System;
using BGC.Audio;
using BGC.Audio.Visualization;
using UnityEngine;

public partial class StimulusCollectionRenderer
{
    private const int spectrogramWidth = 256;
    private const int spectrogramHeight = 128;
    private const int spectrogramWindow = 512;
    private const double spectrogramRange = 60.0;

    /// <summary>
    /// Short-time spectrum of the stimulus (channels summed, Hann window): time across, minFreq to maxFreq upwards
    /// (spaced logarithmically if logScale), level as grey from white (60 dB below the peak or less) to black (the peak).
    /// </summary>
    private PlotData GetSpectrogram(int minFreq, int maxFreq, bool logScale, int index)
    {
        if (!SoundReady(index))
        {
            Debug.LogError("Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        SimpleAudioClip clip = stimuli[index].Cache();
        float[] samples = clip.Samples;
        int channels = clip.Channels;
        // Samples are interleaved by channel, so a frame holds one sample per channel.
        int frames = samples.Length / channels;

        double[] window = new double[spectrogramWindow];
        double[,] cosines = new double[spectrogramHeight, spectrogramWindow];
        double[,] sines = new double[spectrogramHeight, spectrogramWindow];
        for (int i = 0; i < spectrogramWindow; i++)
        {
            // This is a periodic Hann window, divided by the length rather than the length minus
            // 1: it is 0 at i = 0 and 1 at i = 256.
            window[i] = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / spectrogramWindow);
        }
        for (int y = 0; y < spectrogramHeight; y++)
        {
            double fraction = y / (spectrogramHeight - 1.0);
            // The fraction runs from 0 to 1 over the rows, so both minFreq and maxFreq get a row.
            // On the log scale, 100 to 10000 Hz puts 1000 Hz at fraction 0.5, and minFreq must be
            // above 0.
            double frequency = logScale ? minFreq * Math.Pow((double)maxFreq / minFreq, fraction) : minFreq + (maxFreq - minFreq) * fraction;
            for (int i = 0; i < spectrogramWindow; i++)
            {
                // The tables are built once and reused for every column; their phase is measured
                // from each window's start, which leaves the magnitude unchanged.
                cosines[y, i] = Math.Cos(2 * Math.PI * frequency * i / clip.SamplingRate);
                sines[y, i] = Math.Sin(2 * Math.PI * frequency * i / clip.SamplingRate);
            }
        }

        double[,] levels = new double[spectrogramWidth, spectrogramHeight];
        double peak = double.MinValue;
        double[] frame = new double[spectrogramWindow];
        for (int x = 0; x < spectrogramWidth; x++)
        {
            // Column 0 starts at frame 0 and column 255 at frames minus 512, so the last window
            // ends at the clip's end. The long product avoids int overflow on long clips. A clip
            // shorter than a window gives every column a start of 0.
            int start = (int)((long)x * Math.Max(frames - spectrogramWindow, 0) / (spectrogramWidth - 1));
            for (int i = 0; i < spectrogramWindow; i++)
            {
                double sum = 0;
                // Past the last frame the channel loop doesn't run, so the window is padded with
                // zeros.
                for (int channel = 0; start + i < frames && channel < channels; channel++)
                {
                    sum += samples[(start + i) * channels + channel];
                }
                frame[i] = sum * window[i];
            }
            for (int y = 0; y < spectrogramHeight; y++)
            {
                double re = 0, im = 0;
                for (int i = 0; i < spectrogramWindow; i++)
                {
                    re += frame[i] * cosines[y, i];
                    im += frame[i] * sines[y, i];
                }
                // The 1e-20 floor turns a silent window into -200 dB instead of negative infinity.
                levels[x, y] = 10 * Math.Log10(re * re + im * im + 1e-20);
                peak = Math.Max(peak, levels[x, y]);
            }
        }

        var plot = new Texture2D(spectrogramWidth, spectrogramHeight);
        for (int x = 0; x < spectrogramWidth; x++)
        {
            for (int y = 0; y < spectrogramHeight; y++)
            {
                // A peak of 10 dB and a cell at -20 dB give 0.5, mid grey; a cell 60 dB or more
                // below the peak gives 1, white.
                float shade = (float)Math.Clamp((peak - levels[x, y]) / spectrogramRange, 0.0, 1.0);
                plot.SetPixel(x, y, new Color(shade, shade, shade));
            }
        }
        // SetPixel changes reach the texture only after Apply.
        plot.Apply();

        return new SimplePlotData
        {
            plot = plot,
            xBounds = new Vector2(0, (float)clip.Duration()),
            yBounds = new Vector2(minFreq, maxFreq)
        };
    }
}
