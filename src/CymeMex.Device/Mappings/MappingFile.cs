using System.Collections.Generic;
using System.IO;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CymeMex.Device.Mappings;

/// <summary>
/// The suggested per-device YAML file: the installed mapping in the configuration file format
/// (<c>fixed-0 ... fixed-255</c>, <c>input-1 ... input-512</c>, <c>digitalinput-...</c>) under
/// keys <c>1</c>-<c>512</c>.
/// </summary>
/// <remarks>
/// Every one of the 512 outputs is written so a file round-trips exactly. The file's own tag is
/// <see cref="ConfigVersion"/>.
/// </remarks>
public static class MappingFile
{
    /// <summary>The configuration format tag this application's writers produce.</summary>
    public const string ConfigVersion = "1.0";

    /// <summary>
    /// Property names become the YAML keys through the camel-case convention, so renaming them
    /// changes the file format.
    /// </summary>
    public sealed class Model
    {
        public string ConfigVersion { get; set; } = MappingFile.ConfigVersion;
        public Dictionary<short, string> Output { get; set; } = new();
    }

    /// <summary>Write the mapping as a suggested per-device file.</summary>
    public static string Serialize(Mapping mapping)
    {
        var model = new Model();
        for (short channel = 1; channel <= Mapping.Channels; channel++)
        {
            // Invalid entries have no config text and are written as 1:1, so an unknown raw value
            // does not survive a save.
            model.Output[channel] = mapping[channel].ToConfigString() ?? $"input-{channel}";
        }

        return new SerializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance)
            .Build()
            .Serialize(model);
    }

    /// <summary>
    /// Read a suggested per-device file back into a mapping, keeping whatever the file held and
    /// reporting what it could not.
    /// </summary>
    public static LoadResult Deserialize(string yaml)
    {
        Model? model;
        try
        {
            model = new DeserializerBuilder()
                .WithNamingConvention(CamelCaseNamingConvention.Instance)
                .IgnoreUnmatchedProperties()
                .Build()
                .Deserialize<Model>(yaml);
        }
        catch (YamlException error)
        {
            throw new InvalidDataException("not a mapping file: " + error.Message, error);
        }

        // A file that parses but holds no outputs is refused rather than loaded as an all-1:1
        // mapping.
        if (model?.Output is null || model.Output.Count == 0)
        {
            throw new InvalidDataException("not a mapping file: it has no output channels");
        }

        var warnings = new List<string>();
        // A different version tag only warns; the file is still read.
        if (model.ConfigVersion != ConfigVersion)
        {
            warnings.Add($"The file is config version {model.ConfigVersion}; this app knows {ConfigVersion}.");
        }

        // Keys outside 1-512 are reported in ascending order and otherwise ignored.
        foreach (var channel in model.Output.Keys.Where(c => !Mapping.IsValidChannel(c)).Order())
        {
            warnings.Add($"Output channel {channel} is not 1-512 and was skipped.");
        }

        var mapping = Mapping.OneToOne();
        for (short channel = 1; channel <= Mapping.Channels; channel++)
        {
            // A missing channel becomes 1:1 silently, without a warning.
            if (!model.Output.TryGetValue(channel, out var text))
            {
                // Explicit 1:1 on a fresh OneToOne table changes nothing, but keeps every channel
                // set by this loop.
                mapping.Set(channel, MappingEntry.Input(channel));
                continue;
            }

            if (MappingEntry.TryParseConfigString(text, out var entry))
            {
                mapping.Set(channel, entry);
            }
            else
            {
                mapping.Set(channel, MappingEntry.Input(channel));
                warnings.Add($"Output channel {channel}: \"{text}\" is not a valid mapping, set to 1:1.");
            }
        }

        return new LoadResult(mapping, warnings);
    }

    /// <summary>A suggested file name for a device's mapping.</summary>
    public static string SuggestedFileName(string? shortSerial, DateTime now)
        => $"Mapping_{shortSerial ?? "device"}_{now:yyyyMMdd-HHmmss}.yaml";

    /// <summary>The outcome of reading a suggested per-device file back.</summary>
    public sealed record LoadResult(Mapping Mapping, IReadOnlyList<string> Warnings);
}
