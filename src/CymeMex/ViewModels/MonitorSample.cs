/*
 * Holds one monitoring read: status, input and output frames, and error text.
 */
namespace CymeMex.ViewModels;

using CymeMex.Device.Protocol;

public sealed record MonitorSample(DeviceStatus Status, FrameSnapshot Input, FrameSnapshot Output, string Error);
