/*
 * Debounces a per-trace design-rule recheck by waiting 200 ms and then running it on the main
 * thread unless the token was cancelled first. It also focuses a violation by centring the
 * viewport on its marker and pulsing the marker's scale from 1 to 2.5 and back, invalidating the
 * canvas after each frame.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.ComponentEditor.Interfaces;
using ZenteVia.Presentation.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZenteVia.Presentation.ViewModels;

public partial class MainViewModel : ViewModelBase, IComponentEditorHost
{
    private async Task DebouncedTraceDrcAsync(string traceId, global::System.Threading.CancellationToken token)
    {
        try
        {
            // Cancelling during the wait throws TaskCanceledException, which is caught, so the
            // recheck is silently dropped.
            await Task.Delay(200, token);
            if (!token.IsCancellationRequested)
            {
                RunOnMainThread(() => RecheckTraceDrc(traceId));
            }
        }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// Centres the view on the violation at the index and bounces its marker.
    /// </summary>
    private Task FocusDrcViolationAsync(int index) => AnimateViolationBounceAsync(index);

    private async Task AnimateViolationBounceAsync(int index)
    {
        if (ViolationMarkers == null || index < 0 || index >= ViolationMarkers.Count) return;

        ActiveViolationIndex = index;
        var pos = ViolationMarkers[index];
        
        // Center the violation in the viewport
        float w = CanvasViewModel?.CanvasWidth > 0 ? CanvasViewModel.CanvasWidth : 800;
        float h = CanvasViewModel?.CanvasHeight > 0 ? CanvasViewModel.CanvasHeight : 600;
        // Zooms in to at least scale 15, but keeps a closer existing zoom.
        float scale = Math.Max(Viewport.Scale, 15);
        
        // Example: w=800, pos.X=10, scale=15 gives X = 400 - 150 = 250, which puts the marker at
        // the horizontal centre.
        Viewport = Viewport with { 
            X = (w / 2) - (pos.X * scale), 
            Y = (h / 2) - (pos.Y * scale), 
            Scale = scale 
        };

        // Bounce animation
        float peakScale = 2.5f;
        int steps = 15;
        // 300 / 30 = 10 ms per frame.
        int delay = 300 / (steps * 2);

        for (int i = 1; i <= steps; i++)
        {
            ActiveViolationScale = 1f + (peakScale - 1f) * ((float)i / steps);
            CanvasViewModel?.Invalidate();
            await Task.Delay(delay);
        }

        // Starts again at i=steps, so the peak frame shows twice, and ends at i=0 with scale 1.
        for (int i = steps; i >= 0; i--)
        {
            ActiveViolationScale = 1f + (peakScale - 1f) * ((float)i / steps);
            CanvasViewModel?.Invalidate();
            await Task.Delay(delay);
        }
        
        ActiveViolationScale = 1;
        CanvasViewModel?.Invalidate();
    }
}
