using CymeMex.Device.Transport;

namespace CymeMex.Device.Test;

/// <summary>DMX test levels: all channels, one colour in every third channel, or a moving sine.</summary>
public static class TestPatterns
{
   public const int Channels = 512;

   /// Levels for channels from..to. Channels outside it are dark.
   /// A time-based test passes its own clock: a sine built against a fresh one each frame does not move at all.
   public static byte[] Build(TestPattern pattern, int from, int to, byte level, TimeSpan time = default, double sineHertz = 0.5, int sineLength = 32)
   {
      // Reversed bounds are swapped and both are clamped to 1..512; for from 600, to 0 the range
      // becomes 1..512.
      int first = Math.Clamp(Math.Min(from, to), 1, Channels);
      to = Math.Clamp(Math.Max(from, to), 1, Channels);
      from = first;
      var levels = new byte[Channels];
      for (int channel = from; channel <= to; ++channel)
      {
         // Step counts from the first lit channel, so Red always lands on the range's first
         // channel whatever its number.
         int step = channel - from;
         levels[channel - 1] = pattern switch
         {
            TestPattern.All => level,
            TestPattern.Red => step % 3 == 0 ? level : (byte)0,
            TestPattern.Green => step % 3 == 1 ? level : (byte)0,
            TestPattern.Blue => step % 3 == 2 ? level : (byte)0,
            // The wave moves forward one step per channel. One wave spans sineLength
            // channels: a full wave per channel would be a flicker.
            TestPattern.Sine => Sine(level, time.TotalSeconds * sineHertz - (sineLength > 0 ? (double)step / sineLength : 0)),
            TestPattern.Off => 0,
            _ => 0
         };
      }
      // Always 512 bytes; index 0 is channel 1.
      return levels;
   }

   /// <summary>
   /// At waves 0 the level is 0, at 0.5 it is the full level, so a level of 200 at a quarter wave
   /// gives 100.
   /// </summary>
   private static byte Sine(byte level, double waves)
      // Starting dark: the cosine is flipped so the test never opens lit.
      => (byte)Math.Round(level * (0.5 - 0.5 * Math.Cos(2 * Math.PI * waves)));
}

/// <summary>Sends the test levels and keeps sending them, for as long as the test runs.</summary>
public sealed class TestSender(RemapperDevice device, TimeSpan? resendInterval = null) : IAsyncDisposable
{
   private readonly RemapperDevice device = device;
   private readonly SemaphoreSlim sendGate = new(1, 1);
   private byte[] levels = [];
   private byte digitalOutputs;
   private CancellationTokenSource? resending;
   private volatile bool finished;

   /// <summary>
   /// Half the keepalive leaves room for one late refresh before the test would lapse.
   /// </summary>
   public TimeSpan ResendInterval { get; } = resendInterval ?? RemapperDevice.TestKeepalive / 2;

   public bool IsSending => resending is not null;

   /// The Re-Mapper stopped the test by itself, for the reason given. Not raised for the test we stop.
   public event EventHandler<string>? Ended;

   /// Sends now and re-sends until stopped. The first send surfaces a refusal, a
   /// disconnect, or a protocol error; the refreshes after it are best effort.
   public async Task SendAsync(byte digitalOutputs, byte[] levels, CancellationToken cancellationToken = default)
   {
      // Fields are replaced before the send so a running re-send loop picks up the new levels on
      // its next tick.
      this.digitalOutputs = digitalOutputs;
      // The levels are copied so later changes by the caller do not reach the refreshes.
      this.levels = [.. levels];
      if (!await SendCurrentAsync(cancellationToken).ConfigureAwait(false))
      {
         return;
      }
      // A later call after the loop runs reuses it; once stopped or ended no loop is restarted.
      if (resending is null && !finished)
      {
         resending = new CancellationTokenSource();
         // Not awaited: failures of the loop reach the caller only through Ended.
         _ = ResendAsync(resending.Token);
      }
   }

   /// Stops the sender and ends a test still being sent. Safe to call more than once.
   /// A refused send means there is no test to stop, and waiting out a reconnect is not possible here.
   public async Task StopAsync()
   {
      // Only the first call sends the Off; later calls just cancel.
      var wasActive = !finished;
      finished = true;
      // Its result is not needed: a stop we asked for raises no Ended.
      _ = StopResending();
      if (wasActive)
      {
         // A re-send still on the wire would be answered only after the Off: the Re-Mapper would be told to
         // test again after being told to stop. StopAsync does not cancel, so the pass still in flight completes.
         await sendGate.WaitAsync().ConfigureAwait(false);
         try
         {
            await device.StopTestAsync().ConfigureAwait(false);
         }
         catch (Exception ex) when (ex is TimeoutException or DeviceDisconnectedException or DeviceProtocolException)
         {
            // Nothing to stop, and nobody waiting on a failure that cancels nothing.
         }
         finally
         {
            sendGate.Release();
         }
      }
   }

   public async ValueTask DisposeAsync() => await StopAsync().ConfigureAwait(false);

   // One DMXTST at a time: the pass that stops the test must not interleave with a refresh of it.
   private async Task<bool> SendCurrentAsync(CancellationToken cancellationToken)
   {
      await sendGate.WaitAsync(cancellationToken).ConfigureAwait(false);
      try
      {
         // Checked under the gate, so no send can follow the Off sent by StopAsync.
         if (finished)
         {
            return false;
         }
         await device.SendTestAsync(digitalOutputs, levels, cancellationToken).ConfigureAwait(false);
         return true;
      }
      finally
      {
         sendGate.Release();
      }
   }

   private async Task ResendAsync(CancellationToken cancellationToken)
   {
      using var timer = new PeriodicTimer(ResendInterval);
      try
      {
         while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
         {
            // A refresh failing ends the loop; timeouts and protocol errors become an Ended reason
            // as well.
            await SendCurrentAsync(cancellationToken).ConfigureAwait(false);
         }
      }
      catch (OperationCanceledException)
      {
      }
      catch (DeviceTestRefusedException)
      {
         End("The Re-Mapper stopped the test: it is not activated.");
      }
      catch (DeviceDisconnectedException)
      {
         End("The Re-Mapper is gone, so the test stopped.");
      }
      catch (Exception ex) when (ex is TimeoutException or DeviceProtocolException)
      {
         End("The test stopped: " + ex.Message);
      }
   }

   // Raised as the sender settles itself: nobody called StopTestAsync for this one.
   private void End(string reason)
   {
      finished = true;
      // Only raised if the resend source was still held, so a racing StopAsync wins and Ended
      // stays silent.
      if (StopResending())
      {
         Ended?.Invoke(this, reason);
      }
   }

   private bool StopResending()
   {
      // Exchange lets only one of StopAsync and End cancel the source.
      var source = Interlocked.Exchange(ref resending, null);
      if (source is null)
      {
         return false;
      }
      source.Cancel();
      return true;
   }
}

/// The Re-Mapper refused the test, for example because it is not activated.
public sealed class DeviceTestRefusedException(string message) : Exception(message);

/// The patterns <see cref="TestPatterns.Build"/> renders.
public enum TestPattern
{
   All,
   Red,
   Green,
   Blue,
   Sine,
   Off
}
