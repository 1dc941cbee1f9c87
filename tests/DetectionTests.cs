/*
 * Runs COM port auto-detection against receiver processes started from stubs/gps-receiver.py, each
 * given a port name and one line to send. Detect sets the serial parameters and calls
 * OnComAutoDetect. The tests expect the port number under comPort with one status line, or no
 * comPort and a not-found line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GPS;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using Xunit;

/// <summary>
/// COM port detection against receiver stand-ins (stubs/gps-receiver.py) linked as COMn in a
/// temporary current directory; needs the serial-lines shim preloaded and an X display.
/// </summary>
public class DetectionTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own random directory.
    /// </summary>
    private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly string previousDirectory = Environment.CurrentDirectory;
    private readonly List<Process> receivers = new List<Process>();

    public DetectionTests()
    {
        Directory.CreateDirectory(directory);
        // Port names such as COM7 are checked as bare file names, so the current directory must
        // point here before a receiver starts.
        Environment.CurrentDirectory = directory;
    }

    public void Dispose()
    {
        // Receivers are killed before the recursive delete removes the directory and its port
        // entries.
        receivers.ForEach(r => r.Kill());
        Environment.CurrentDirectory = previousDirectory;
        Directory.Delete(directory, true);
    }

    private void StartReceiver(string port, string line)
    {
        string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/gps-receiver.py"));
        receivers.Add(Process.Start(new ProcessStartInfo("python3", script + " " + port + " " + line) { UseShellExecute = false, WorkingDirectory = directory }));
        // Waits at most 100 × 50 ms = 5 s for the port; on timeout it goes on and the asserts
        // report the failure.
        for (int i = 0; i < 100 && !File.Exists(port); i++)
        {
            Thread.Sleep(50);
        }
    }

    private static HostNode Detect(int baudIndex)
    {
        var system = new SystemGPS();
        var node = new HostNode("GPS", system, () => new PacketGPSChannel());
        node.SetParameter("serialParity", 0);
        node.SetParameter("serialStopBits", 0);
        node.SetParameter("serialDataBits", 8);
        node.SetParameter("serialBaudRate", baudIndex);

        // An empty answer is expected even when nothing is found; the result shows only in comPort
        // and the status lines.
        Assert.Equal("", system.OnComAutoDetect(new IMalNode[0]));
        return node;
    }

    [Theory]
    [InlineData("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47")]
    [InlineData("$PGRMZ,246,f,3*1B")]
    public void FindsReceiverPastAnotherDevice(string sentence)
    {
        // COM3 sends a line that is not NMEA, so detection must pass over it and settle on COM7.
        StartReceiver("COM3", "hello");
        StartReceiver("COM7", sentence);

        HostNode node = Detect(2);

        // 7u because comPort is expected to hold a uint; a boxed int 7 would not be equal.
        Assert.Equal(7u, node.GetParameter("comPort"));
        Assert.Equal(new[] { "GPS device found at port: COM7" }, node.StatusInformation);
    }

    [Fact]
    public void ReceiverAtAnotherBaudRateIsNotFound()
    {
        StartReceiver("COM7", "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47");

        HostNode node = Detect(3);

        Assert.Null(node.GetParameter("comPort"));
        Assert.Equal(new[] { "No GPS device can be found, sample rate can not be adapted." }, node.StatusInformation);
    }
}
