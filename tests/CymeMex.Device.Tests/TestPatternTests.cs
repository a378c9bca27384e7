using CymeMex.Device.Test;
using Xunit;

namespace CymeMex.Device.Tests;

public class TestPatternTests
{
    [Theory]
    [InlineData(TestPattern.All, 10, 15, 10, 15, 1)]
    [InlineData(TestPattern.Red, 10, 15, 10, 15, 3)]
    [InlineData(TestPattern.Green, 10, 15, 11, 15, 3)]
    [InlineData(TestPattern.Blue, 10, 15, 12, 15, 3)]
    [InlineData(TestPattern.Red, 0, 3, 1, 3, 3)] // counted from the clamped start
    [InlineData(TestPattern.All, 600, 0, 1, 512, 1)] // reversed bounds, clamped at both ends
    [InlineData(TestPattern.Off, 1, 512, 0, -1, 1)]
    public void Levels_light_every_nth_channel_in_range(TestPattern pattern, int from, int to, int firstLit, int last, int every)
    {
        var levels = TestPatterns.Build(pattern, from, to, 200);
        Assert.Equal(TestPatterns.Channels, levels.Length);
        for (var channel = 1; channel <= TestPatterns.Channels; channel++)
        {
            var lit = channel >= firstLit && channel <= last && (channel - firstLit) % every == 0;
            Assert.True(levels[channel - 1] == (lit ? 200 : 0), $"channel {channel}");
        }
    }

    [Theory]
    [InlineData(1.0, 2, 4, 0)] // half a wave after 1 s at 0.5 Hz, less the half wave two channels lag
    [InlineData(1.0, 2, 0, 200)] // no length: every channel in step
    public void Sine_moves_with_time_and_channel(double seconds, int step, int sineLength, int level)
    {
        var levels = TestPatterns.Build(TestPattern.Sine, 10, 20, 200, TimeSpan.FromSeconds(seconds), 0.5, sineLength);
        Assert.Equal(level, levels[9 + step]);
        Assert.Equal(0, levels[8]);
    }
}
