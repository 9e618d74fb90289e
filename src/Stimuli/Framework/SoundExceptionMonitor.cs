using System;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>Surfaces the exceptions that renderers building on worker threads queue up.</summary>
public static class SoundExceptionMonitor
{
    /// <summary>Logs the renderer's queued exceptions once all its sounds are built.</summary>
    public static void QueueSoundForMonitoring(StimulusCollectionRenderer renderer) =>
        Task.Run(async () =>
        {
            while (!renderer.AllSoundsReady)
            {
                await Task.Delay(10);
            }

            while (renderer.cachedExceptions.TryDequeue(out Exception exception))
            {
                Debug.LogException(exception);
            }
        });
}
