using System;
using BGC.Audio.Visualization;

public partial class StimulusCollectionRenderer
{
    private PlotData GetSpectrogram(int minFreq, int maxFreq, bool logScale, int index) =>
        throw new NotImplementedException("waits for: assessment visualization");
}

/// <summary>Surfaces the exceptions that renderers building on worker threads queue up.</summary>
public static class SoundExceptionMonitor
{
    public static void QueueSoundForMonitoring(StimulusCollectionRenderer renderer) =>
        throw new NotImplementedException("waits for: audio synthesis");
}
