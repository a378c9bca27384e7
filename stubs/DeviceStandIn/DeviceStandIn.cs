// A stand-in for the Re-Mapper, the USB serial device that is not here, for local runs and tests.
// It speaks the library's frame protocol on a pseudo-terminal linked at a /dev/ttyACM* path and
// answers every command RemapperDevice sends from its own state: a live and a saved mapping, a
// settings table, an input DMX frame that changes over time with the output computed from it through
// the live mapping, digital inputs, identify, the test transmitter and the licence. It starts not
// activated and nothing activates it: a stored licence record is checked against this board and then
// found invalid, since the stand-in holds no key.
// Restarted into its boot loader (command 149) it leaves the bus and shows a boot drive folder
// (INFO_UF2.TXT with Board-ID RP2350) under /media/<user>, where BootDrives.Find looks. A complete UF2
// image copied there is taken: the drive goes and the stand-in comes back on its port running the
// release the image names ("FW-RELEASE=<release>" and a NUL in its flash data), with the licence
// support only when the image holds the licence record magic. Anything else copied there is ignored.
//   dotnet run --project stubs/DeviceStandIn -- [/dev/ttyACM0] [--esta 0x1234] [--name TEXT]
//       [--drive-root DIR] [--boot-loader]
// The library opens a pty only with stubs/ptyshim preloaded, since System.IO.Ports sets DTR.
using System.Buffers.Binary;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CymeMex.Device;
using CymeMex.Device.Firmware;
using CymeMex.Device.Mappings;
using CymeMex.Device.Protocol;

namespace CymeMex.Stubs;

public sealed class DeviceStandIn(string link = "/dev/ttyACM0") : IDisposable
{
    // A new input frame every 40 ms: 25 frames a second.
    private const int FramePeriod = 40;

    private static readonly SettingDescriptor[] Table =
    [
        new(1, SettingType.Byte, 1, 44, 40, "Output frame rate"),
        new(2, SettingType.Byte, 0, 255, 200, "Identify brightness"),
        new(3, SettingType.Bool, 0, 1, 1, "Hold last frame on signal loss"),
        new(4, SettingType.Bool, 0, 1, 0, "Digital inputs active low"),
        new(5, SettingType.UInt16, 24, 512, 512, "Output channels"),
        new(6, SettingType.UInt16, 100, 10000, 2000, "Input timeout (ms)"),
        new(7, SettingType.UInt32, 88, 1000000, 176, "Output break (us)"),
        new(8, SettingType.UInt32, 8, 1000000, 12, "Output mark after break (us)"),
    ];

    // The board's unique id follows from its port, so a stand-in started again there is the same
    // board plugged back in.
    private readonly byte[] uid = SHA256.HashData(Encoding.UTF8.GetBytes(link))[..8];
    private readonly FrameParser parser = new();
    // Time since the firmware started: the uptime, and the clock of every timer below.
    private readonly Stopwatch clock = new();
    private readonly byte[] input = new byte[512], mapped = new byte[512], test = new byte[512];
    private Mapping live = Mapping.OneToOne(), saved = Mapping.OneToOne();
    private Dictionary<byte, uint> values = Table.ToDictionary(s => s.Id, s => s.Default);
    private Dictionary<byte, uint> savedValues = Table.ToDictionary(s => s.Id, s => s.Default);
    private uint sequence;
    private long frameAt, identifyUntil, testUntil, checkedAt, leaveAt = -1;
    private byte digitalInputs, digitalOutputs;
    private DeviceLicenseState license = DeviceLicenseState.NotActivated;
    private string release = "3.4.0";
    private DeviceCapabilities capabilities = Enum.GetValues<DeviceCapabilities>().Aggregate((a, b) => a | b);
    private int master = -1;
    private Thread? engine;
    private volatile bool stopping;

    /// <summary>The /dev/ttyACM* path the stand-in shows up at while it runs its firmware.</summary>
    public string Link => link;

    /// <summary>The ESTA id and name it answers with; another value makes it some other device.</summary>
    public ushort EstaId { get; init; } = RemapperDevice.EstaId;
    public string Name { get; init; } = RemapperDevice.NamePrefix + " Re-Mapper (stand-in)";

    /// <summary>Where its boot drive folder appears; BootDrives.Find looks under /media/&lt;user&gt;.</summary>
    public string DriveRoot { get; init; } = Path.Combine("/media", Environment.UserName);
    public string Drive => Path.Combine(DriveRoot, "RP2350-" + Path.GetFileName(link));

    /// <summary>The board's unique id as the library shows it.</summary>
    public string Serial => Convert.ToHexString(uid);

    /// <summary>Reports what it does, for the program's console.</summary>
    public Action<string>? Log { get; init; }

    private bool Licensed => license == DeviceLicenseState.Valid;

    /// <summary>Comes up on its port, or with a bare boot drive waiting for an image.</summary>
    public DeviceStandIn Start(bool bootLoader = false)
    {
        if (bootLoader)
            ShowDrive();
        else
            Boot();
        engine = new Thread(Run) { IsBackground = true, Name = "Device stand-in" };
        engine.Start();
        return this;
    }

    public void Dispose()
    {
        stopping = true;
        engine?.Join();
        LeaveBus();
        if (Directory.Exists(Drive))
            Directory.Delete(Drive, true);
    }

    // One thread does everything, so the state needs no lock: it answers requests, makes the input
    // frames, runs the timers and, in the boot loader, watches the drive.
    private void Run()
    {
        var buffer = new byte[4096];
        while (!stopping)
        {
            if (master < 0)
            {
                TakeImage();
                Thread.Sleep(50);
                continue;
            }
            var fd = new PollFd { Fd = master, Events = 1 };
            if (poll(ref fd, 1, 10) > 0)
            {
                var n = (fd.Revents & 1) != 0 ? (int)read(master, buffer, buffer.Length) : -1;
                if (n > 0)
                {
                    foreach (var frame in parser.Push(buffer.AsSpan(0, n)))
                        Answer(frame);
                }
                else
                {
                    // Hung up: nobody has the port open, and there is nothing to read until someone does.
                    parser.Reset();
                    Thread.Sleep(10);
                }
            }
            if (clock.ElapsedMilliseconds - frameAt >= FramePeriod)
                NextFrame();
            if (leaveAt >= 0 && clock.ElapsedMilliseconds >= leaveAt)
            {
                Log?.Invoke("restarting into the boot loader");
                LeaveBus();
                ShowDrive();
            }
        }
    }

    // Starts the firmware: a new pty, raw, linked at the port path.
    private void Boot()
    {
        var old = new FileInfo(link);
        if (old.LinkTarget is not null)
            old.Delete();
        else if (old.Exists)
            throw new IOException($"{link} exists and is not a link the stand-in made");
        // O_RDWR | O_NOCTTY | O_CLOEXEC
        master = posix_openpt(0x2 | 0x100 | 0x80000);
        if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            throw new IOException("no pseudo-terminal: " + Marshal.GetLastPInvokeErrorMessage());
        var slave = Marshal.PtrToStringUTF8(ptsname(master))!;
        // On a pty the master's terminal settings are the slave's.
        var termios = new byte[256];
        tcgetattr(master, termios);
        cfmakeraw(termios);
        tcsetattr(master, 0, termios);
        File.CreateSymbolicLink(link, slave);
        clock.Restart();
        identifyUntil = testUntil = 0;
        leaveAt = -1;
        NextFrame();
        Log?.Invoke($"{Name} {Serial} running {release} on {link} ({slave})");
    }

    private void LeaveBus()
    {
        if (master < 0)
            return;
        close(master);
        master = -1;
        if (new FileInfo(link).LinkTarget is not null)
            File.Delete(link);
    }

    private void ShowDrive()
    {
        Directory.CreateDirectory(Drive);
        File.WriteAllText(Path.Combine(Drive, "INFO_UF2.TXT"), "UF2 Bootloader (device stand-in)\nModel: Re-Mapper stand-in\nBoard-ID: RP2350\n");
        Log?.Invoke("boot drive at " + Drive);
    }

    // Takes the first complete UF2 image on the drive, as the boot loader does: a file is complete
    // once it holds all the blocks its first block counts. The copy may still be running; other
    // files are ignored.
    private void TakeImage()
    {
        if (!Directory.Exists(Drive))
            return;
        foreach (var file in Directory.EnumerateFiles(Drive, "*.uf2"))
        {
            byte[] image;
            try
            {
                image = File.ReadAllBytes(file);
            }
            catch (IOException)
            {
                continue;
            }
            if (!Uf2.IsUf2(image) || BinaryPrimitives.ReadUInt32LittleEndian(image.AsSpan(24)) != image.Length / 512)
                continue;
            // The release text is short and sits whole in one block's data, so the image is searched as it is.
            var text = Encoding.ASCII.GetString(image);
            var at = text.IndexOf("FW-RELEASE=", StringComparison.Ordinal);
            if (at >= 0 && text.IndexOf('\0', at) is var end and > 0)
                release = text[(at + 11)..end];
            capabilities = Enum.GetValues<DeviceCapabilities>().Aggregate((a, b) => a | b);
            if (!Uf2.HasDeviceLicense(image))
                capabilities &= ~DeviceCapabilities.DeviceLicense;
            Directory.Delete(Drive, true);
            Boot();
            return;
        }
    }

    private Version Version
    {
        get
        {
            var numbers = Regex.Matches(release, @"\d+").Select(m => int.Parse(m.Value) & 0xFF).Concat([0, 0]).ToArray();
            return new Version(numbers[0], numbers[1]);
        }
    }

    // The input port receives a frame whose levels move on each time; the digital inputs count up
    // once a second.
    private void NextFrame()
    {
        sequence++;
        frameAt = clock.ElapsedMilliseconds;
        for (var i = 0; i < input.Length; i++)
            input[i] = (byte)(i + sequence);
        digitalInputs = (byte)(frameAt / 1000 & 0x0F);
        Remap();
    }

    // Runs the input through the live mapping; a mapping change takes effect at once.
    private void Remap()
    {
        for (var channel = 1; channel <= Mapping.Channels; channel++)
        {
            var entry = live[channel];
            mapped[channel - 1] = entry.Kind switch
            {
                MappingKind.Input => input[entry.InputChannel - 1],
                MappingKind.Fixed => entry.Level,
                MappingKind.DigitalInput when ((digitalInputs >> (entry.DigitalInput - 1) & 1) != 0) != entry.Inverted => entry.Level,
                _ => 0,
            };
        }
    }

    private bool Testing => clock.ElapsedMilliseconds < testUntil;

    // While a test runs the output carries its levels, otherwise the mapped frame.
    private byte[] Output => Testing ? test : mapped;

    private void Answer(Frame frame)
    {
        // Leaving for the boot loader, it answers nothing more; a command of a module this firmware
        // lacks gets no answer either, as on older firmware.
        var needs = frame.Label switch
        {
            137 => DeviceCapabilities.Status,
            138 => DeviceCapabilities.Snapshot,
            >= 144 and <= 148 => DeviceCapabilities.Settings,
            149 => DeviceCapabilities.Bootloader,
            150 => DeviceCapabilities.Identify,
            151 or 152 => DeviceCapabilities.DeviceLicense,
            153 => DeviceCapabilities.Test,
            _ => DeviceCapabilities.None,
        };
        if (leaveAt >= 0 || (capabilities & needs) != needs)
            return;
        var reply = Handle(frame.Label, frame.Payload);
        if (reply is null)
            return;
        var bytes = Frame.Encode(frame.Label, reply);
        write(master, bytes, bytes.Length);
    }

    private byte[]? Handle(byte label, byte[] p)
    {
        var now = clock.ElapsedMilliseconds;
        var age = (uint)(now - frameAt);
        switch (label)
        {
            case 77:
                return [(byte)EstaId, (byte)(EstaId >> 8), .. "Device stand-in"u8];
            case 78:
                // Two bytes of device model, then the name.
                return [1, 0, .. Encoding.ASCII.GetBytes(Name)];
            case 10:
                var licenseBlock = new byte[23];
                licenseBlock[0] = (byte)(Licensed ? 1 : 0);
                return [.. uid, (byte)Version.Major, (byte)Version.Minor, .. licenseBlock];
            case 11:
                var info = new byte[9];
                info[0] = 2;
                info[1] = (byte)Version.Major;
                info[2] = (byte)Version.Minor;
                BinaryPrimitives.WriteUInt32LittleEndian(info.AsSpan(3), (uint)capabilities);
                info[7] = 1;
                info[8] = (byte)release.Length;
                return [.. info, .. Encoding.ASCII.GetBytes(release)];
            case 81:
                return live.ToBytes();
            case 82 when p.Length == Mapping.ByteLength:
                live = Mapping.FromBytes(p);
                Remap();
                return [1];
            case 83 when p.Length == 4 && Mapping.IsValidChannel(BinaryPrimitives.ReadUInt16LittleEndian(p)):
                int channel = BinaryPrimitives.ReadUInt16LittleEndian(p);
                live.Set(channel, MappingEntry.Decode(BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(2)), channel));
                Remap();
                return [1];
            case 82 or 83:
                return [0];
            case 84:
                live = saved.Clone();
                Remap();
                return [1];
            case 85:
                saved = live.Clone();
                return [1];
            case 136:
                var legacy = new byte[18];
                BinaryPrimitives.WriteUInt32LittleEndian(legacy, age);
                BinaryPrimitives.WriteUInt32LittleEndian(legacy.AsSpan(4), uint.MaxValue);
                legacy[8] = 1000 / FramePeriod;
                BinaryPrimitives.WriteUInt16LittleEndian(legacy.AsSpan(10), 512);
                BinaryPrimitives.WriteUInt16LittleEndian(legacy.AsSpan(14), 1000 / FramePeriod);
                return legacy;
            case 137:
                return Status(now, age);
            case 138 when p.Length == 1 && p[0] <= (byte)SnapshotSource.Output2:
                var header = new byte[13];
                header[0] = p[0];
                // Bit 0: a frame is there; bit 1: the output is enabled; bit 2: licensed.
                header[1] = (byte)(1 | (Licensed ? 6 : 0));
                BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(2), sequence);
                BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(6), age);
                BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(10), 512);
                return [.. header, .. (SnapshotSource)p[0] switch { SnapshotSource.Input => input, SnapshotSource.Mapped => mapped, _ => Output }];
            case 138:
                // No such source.
                return [];
            case 129:
                return input;
            case 130:
                return mapped;
            case 131:
                return [(byte)(Licensed ? 3 : 0), .. Output];
            case 144:
                return SettingCodec.EncodeDescriptors(Table);
            case 145:
                return SettingCodec.EncodeValues(Table.Select(s => (s, values[s.Id])));
            case 146:
                return SetValues(p);
            case 147:
                savedValues = new(values);
                return [1];
            case 148:
                values = Table.ToDictionary(s => s.Id, s => s.Default);
                return [1];
            case 149:
                // Answers first, then leaves the bus.
                leaveAt = now + 100;
                return [];
            case 150:
                identifyUntil = now + Math.Min(p.Length > 0 ? p[0] : 5, 60) * 1000;
                return [1];
            case 151:
                // A stored record is checked for a moment; without a key its signature never holds.
                if (license == DeviceLicenseState.Checking && now >= checkedAt)
                    license = DeviceLicenseState.Invalid;
                var check = new byte[13];
                check[0] = 13;
                check[1] = (byte)license;
                check[2] = DeviceLicenseRecord.JalneTecPico2;
                check[3] = 0xFF; // no key id: no valid record is stored
                uid.CopyTo(check, 4);
                return check;
            case 152:
                // Taken only when it is for this board, device type and feature.
                var record = DeviceLicenseRecord.TryParse(p);
                var ours = record is { DeviceType: DeviceLicenseRecord.JalneTecPico2, HasRemapper: true } && record.UniqueId.AsSpan().SequenceEqual(uid);
                if (ours)
                {
                    license = DeviceLicenseState.Checking;
                    checkedAt = now + 300;
                }
                return [(byte)(ours ? 1 : 0)];
            case 153:
                // An empty payload stops the test; a test runs only on an activated board, until two
                // seconds pass without it being repeated.
                if (p.Length == 0)
                {
                    testUntil = 0;
                    return [1];
                }
                if (!Licensed)
                    return [0];
                testUntil = now + 2000;
                digitalOutputs = p[0];
                Array.Clear(test);
                p.AsSpan(1, Math.Min(p.Length - 1, 512)).CopyTo(test);
                return [1];
            default:
                return null;
        }
    }

    private byte[] Status(long now, uint age)
    {
        var status = new byte[44];
        var flags = (Licensed ? 1 : 0)
            | (live.SameAs(saved) ? 0 : 2)
            | (values.All(v => savedValues[v.Key] == v.Value) ? 0 : 4)
            | (Licensed ? 8 : 0)
            | (now < identifyUntil ? 64 : 0)
            | (Testing ? 128 : 0);
        status[1] = (byte)flags;
        status[2] = digitalInputs;
        status[3] = Testing ? digitalOutputs : (byte)0;
        // Ports: 0 the DMX input, 1 the second input (nothing connected), 2 the strand output, which
        // sends each frame the input brings.
        foreach (var (index, fed) in new[] { (0, true), (1, false), (2, true) })
        {
            BinaryPrimitives.WriteUInt16LittleEndian(status.AsSpan(4 + index * 2), (ushort)(fed ? 1000 / FramePeriod : 0));
            BinaryPrimitives.WriteUInt16LittleEndian(status.AsSpan(10 + index * 2), (ushort)(fed ? 512 : 0));
            BinaryPrimitives.WriteUInt32LittleEndian(status.AsSpan(16 + index * 4), fed ? sequence : 0);
            BinaryPrimitives.WriteUInt32LittleEndian(status.AsSpan(28 + index * 4), fed ? age : uint.MaxValue);
        }
        BinaryPrimitives.WriteUInt32LittleEndian(status.AsSpan(40), (uint)now);
        return status;
    }

    // Sets every value or none: the first unknown id or value out of range refuses the lot.
    private byte[] SetValues(byte[] payload)
    {
        IReadOnlyDictionary<byte, uint> asked;
        try
        {
            asked = SettingCodec.ParseValues(payload);
        }
        catch (InvalidDataException)
        {
            return [(byte)SetSettingsStatus.Malformed, 0];
        }
        foreach (var (id, value) in asked)
        {
            var setting = Table.FirstOrDefault(s => s.Id == id);
            if (setting is null || !setting.IsValid(value))
                return [(byte)(setting is null ? SetSettingsStatus.UnknownSetting : SetSettingsStatus.OutOfRange), id];
        }
        foreach (var (id, value) in asked)
            values[id] = value;
        return [(byte)SetSettingsStatus.Ok, asked.Keys.FirstOrDefault()];
    }

    public static void Main(string[] args)
    {
        string? Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
        var path = args.FirstOrDefault(a => a.StartsWith("/dev/", StringComparison.Ordinal)) ?? "/dev/ttyACM0";
        var esta = Option("--esta");
        using var standIn = new DeviceStandIn(path)
        {
            EstaId = esta is null ? RemapperDevice.EstaId : Convert.ToUInt16(esta, esta.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? 16 : 10),
            Name = Option("--name") ?? RemapperDevice.NamePrefix + " Re-Mapper (stand-in)",
            DriveRoot = Option("--drive-root") ?? Path.Combine("/media", Environment.UserName),
            Log = Console.WriteLine,
        };
        standIn.Start(args.Contains("--boot-loader"));
        using var stop = new ManualResetEventSlim();
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
        using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        stop.Wait();
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd
    {
        public int Fd;
        public short Events;
        public short Revents;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int posix_openpt(int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int grantpt(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern int unlockpt(int fd);

    [DllImport("libc")]
    private static extern nint ptsname(int fd);

    [DllImport("libc")]
    private static extern int tcgetattr(int fd, byte[] termios);

    [DllImport("libc")]
    private static extern void cfmakeraw(byte[] termios);

    [DllImport("libc")]
    private static extern int tcsetattr(int fd, int when, byte[] termios);

    [DllImport("libc")]
    private static extern int poll(ref PollFd fd, nuint count, int timeout);

    [DllImport("libc")]
    private static extern nint read(int fd, byte[] buffer, nint count);

    [DllImport("libc")]
    private static extern nint write(int fd, byte[] buffer, nint count);

    [DllImport("libc")]
    private static extern int close(int fd);
}
