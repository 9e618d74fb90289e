// Working replacement of the maker's toolkit, called members only: plot data and line drawing.
using System;
using UnityEngine;

namespace BGC.Audio.Visualization
{
    public enum PlotType
    {
        Spectrogram,
        Waveform,
        Envelope
    }

    public class PlotData
    {
        public Texture2D plot;
    }

    public class EmptyPlotData : PlotData
    {
    }

    public class SimplePlotData : PlotData
    {
        public Vector2 xBounds;
        public Vector2 yBounds;
    }

    public readonly struct PlotPoint
    {
        public readonly double x;
        public readonly double y;

        public PlotPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class PlotUtility
    {
        /// <summary>Bresenham line; pixels outside the texture are skipped.</summary>
        public static void DrawLine(int x0, int y0, int x1, int y1, Texture2D tex, Color color)
        {
            int dx = Math.Abs(x1 - x0);
            int dy = -Math.Abs(y1 - y0);
            int stepX = x0 < x1 ? 1 : -1;
            int stepY = y0 < y1 ? 1 : -1;
            int error = dx + dy;

            while (true)
            {
                if (x0 >= 0 && x0 < tex.width && y0 >= 0 && y0 < tex.height)
                {
                    tex.SetPixel(x0, y0, color);
                }

                if (x0 == x1 && y0 == y1)
                {
                    return;
                }

                int doubled = 2 * error;
                if (doubled >= dy)
                {
                    error += dy;
                    x0 += stepX;
                }

                if (doubled <= dx)
                {
                    error += dx;
                    y0 += stepY;
                }
            }
        }
    }
}
