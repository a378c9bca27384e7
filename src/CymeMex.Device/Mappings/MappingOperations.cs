namespace CymeMex.Device.Mappings;

/// <summary>
/// The multi-select fill, reset, patch and offset operations behind the output grid.
/// </summary>
public static class MappingOperations
{
    /// <summary>Give every selected output the same entry, returning the channels that changed.</summary>
    public static IReadOnlyList<int> Fill(Mapping mapping, IEnumerable<int> channels, MappingEntry entry)
    {
        // Duplicates are dropped and channels sorted, so each changed channel is reported once, in
        // ascending order.
        var changed = new List<int>();
        // An invalid channel throws from Set partway through, leaving earlier channels already
        // changed.
        foreach (var channel in channels.Distinct().Order())
        {
            if (mapping.Set(channel, entry))
            {
                changed.Add(channel);
            }
        }

        return changed;
    }

    /// <summary>Reset outputs to 1:1, returning the channels that changed.</summary>
    public static IReadOnlyList<int> Reset(Mapping mapping, IEnumerable<int> channels)
    {
        var changed = new List<int>();
        foreach (var channel in channels.Distinct().Order())
        {
            // Each output resets to its own number, not a shared entry.
            if (mapping.Set(channel, MappingEntry.Input(channel)))
            {
                changed.Add(channel);
            }
        }

        return changed;
    }

    /// <summary>
    /// Patch the selected outputs from consecutive inputs starting at <paramref name="firstInput"/>,
    /// in output order.
    /// </summary>
    public static IReadOnlyList<int> Patch(Mapping mapping, IEnumerable<int> channels, int firstInput)
    {
        // Inputs are handed out in ascending output order, whatever the order of the selection.
        var ordered = channels.Distinct().Order().ToList();
        if (ordered.Count == 0)
        {
            return [];
        }

        // The whole range is checked before any write: 3 outputs from input 511 would need 511-513
        // and throw with nothing changed.
        if (firstInput < 1 || firstInput + ordered.Count - 1 > Mapping.Channels)
        {
            throw new ArgumentOutOfRangeException(nameof(firstInput), $"inputs {firstInput}-{firstInput + ordered.Count - 1} are not all within 1-{Mapping.Channels}");
        }

        var changed = new List<int>();
        for (var index = 0; index < ordered.Count; index++)
        {
            if (mapping.Set(ordered[index], MappingEntry.Input(firstInput + index)))
            {
                changed.Add(ordered[index]);
            }
        }

        return changed;
    }

    /// <summary>
    /// Patch each selected output N from input N plus an offset. A move that does not fit inside
    /// 1-512 moves nothing.
    /// </summary>
    public static IReadOnlyList<int> Offset(Mapping mapping, IEnumerable<int> channels, int offset)
    {
        var ordered = channels.Distinct().Order().ToList();
        // Every target is checked first so an offset that fails for any output changes none; for
        // example offset +10 on output 505 targets 515 and throws.
        var outside = ordered.Where(c => !Mapping.IsValidChannel(c + offset)).ToList();
        if (outside.Count > 0)
        {
            // Only the first failing output, the lowest, is named in the message.
            throw new ArgumentOutOfRangeException(nameof(offset), $"offset {offset:+0;-0;0} puts output {outside[0]} on input {outside[0] + offset}, outside 1-{Mapping.Channels}");
        }

        var changed = new List<int>();
        foreach (var channel in ordered)
        {
            if (mapping.Set(channel, MappingEntry.Input(channel + offset)))
            {
                changed.Add(channel);
            }
        }

        return changed;
    }
}
