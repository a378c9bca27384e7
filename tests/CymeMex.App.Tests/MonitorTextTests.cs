/*
 * Checks how MonitorViewModel.DescribeInput words the input line: with no channels it gives a hint
 * to connect a source, a time since the last frame shows as minutes or hours (120 s is "2 min",
 * 7200 s "2 h"), and a null time gets its own wording.
 */
using CymeMex.Device.Protocol;
using CymeMex.ViewModels;

namespace CymeMex.App.Tests;

public sealed class MonitorTextTests
{
    [Theory]
    [InlineData(0, 1.0, "No DMX received since the device started. Connect a DMX source to port A.")]
    [InlineData(3, 120.0, "3 channels · 0 frames/s · no signal for 2 min")]
    [InlineData(3, 7200.0, "3 channels · 0 frames/s · no signal for 2 h")]
    [InlineData(3, null, "3 channels · 0 frames/s · no signal now (the last frame received)")]
    public void Input_text_says_how_long_the_signal_is_gone(int channels, double? seconds, string text) =>
        Assert.Equal(text, MonitorViewModel.DescribeInput(
            new FrameSnapshot(SnapshotSource.Input, new byte[channels]),
            new PortStatus(0, channels, null, seconds is { } s ? TimeSpan.FromSeconds(s) : null)));
}
