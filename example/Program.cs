// Does the host program's part for the GPS plug-in: registers its extensions on host nodes, runs
// hardware detection and the user's creation of the system, checks the sample rates given on the
// command line (Hz) and auto-detects the receiver's COM port.
using System;
using System.Globalization;
using GPS;
using IPETRONIK.IPEmotion.Acquisition.MalApi;

public static class Program
{
    public static void Main(string[] args)
    {
        var configuration = new HostNode("Configuration", new ConfigurationGPS(), null);
        var system = new SystemGPS();
        var systemNode = new HostNode("GPS", system, () => new PacketGPSChannel());
        configuration.AddChild(systemNode);

        ((IMalConfigurationExtensionV3)configuration.Extension).PostDetectHardware();
        system.InitAfterUserCreate();
        foreach (IMalChannel channel in systemNode.ChildMalNodeList)
        {
            Console.WriteLine("{0,-18} {1,-16} {2}", channel.TypeName, channel.SpecialTask, channel.DigitsAfterDecimalPoint);
        }

        foreach (string arg in args)
        {
            double rate = double.Parse(arg, CultureInfo.InvariantCulture);
            string answer = system.OnValidateSampleRate(rate);
            Console.WriteLine("{0} Hz: {1}", arg, answer == "" ? "valid" : answer);
            if (answer == "")
            {
                system.OnSampleRateChanged(rate);
            }
        }

        systemNode.SetParameter("serialParity", 0);
        systemNode.SetParameter("serialStopBits", 0);
        systemNode.SetParameter("serialDataBits", 8);
        systemNode.SetParameter("serialBaudRate", 2);
        system.OnComAutoDetect(new IMalNode[0]);
        Console.WriteLine("comPort: {0}", systemNode.GetParameter("comPort") ?? "not set");
    }
}
