/*
 * Checks that hardware detection on the configuration fills each system node under it with the
 * same ordered 21 channel nodes, each with a PacketGPSChannel extension. It also checks that
 * InitAfterUserCreate then sets special task and decimal places by channel type name. The tests
 * build the tree from HostNode and call PostDetectHardware through the configuration's extension
 * before InitAfterUserCreate, so the channels exist when they are set.
 */
using System.Linq;
using GPS;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using Xunit;

public class ChannelTests
{
    /// <summary>
    /// Assert.Equal compares these names with the children element by element, so a missing, extra
    /// or reordered channel fails the test.
    /// </summary>
    private static readonly string[] Channels =
    {
        "Latitude", "Longitude", "Speed", "TrackAngle", "MagneticVariation", "UTCDay", "UTCMonth",
        "UTCYear", "UTCHours", "UTCMinutes", "UTCSeconds", "FixStatus", "FixQuality", "TrackedSats",
        "HDOP", "Altitude", "GeoidHeight", "FixType", "PDOP", "VDOP", "VisibleSats"
    };

    private static HostNode AddSystem(HostNode configuration)
    {
        // The factory gives each component added to this node a new PacketGPSChannel, which the
        // detection test checks by type.
        var system = new HostNode("GPS", new SystemGPS(), () => new PacketGPSChannel());
        configuration.AddChild(system);
        return system;
    }

    private static HostNode Channel(HostNode system, string typeName)
    {
        // Single throws if no child or more than one child has this name, so a duplicated channel
        // fails here.
        return system.ChildMalNodeList.Cast<HostNode>().Single(n => n.TypeName == typeName);
    }

    [Fact]
    public void DetectionAddsTheChannelsToEveryChild()
    {
        var configuration = new HostNode("Configuration", new ConfigurationGPS(), null);
        var first = AddSystem(configuration);
        // Two systems under one configuration check that detection reaches each of them, not only
        // the first.
        var second = AddSystem(configuration);

        ((IMalConfigurationExtensionV3)configuration.Extension).PostDetectHardware();

        foreach (var system in new[] { first, second })
        {
            Assert.Equal(Channels, system.ChildMalNodeList.Select(n => n.TypeName));
            Assert.All(system.ChildExtensionList, e => Assert.IsType<PacketGPSChannel>(e));
        }
    }

    [Fact]
    public void UserCreateSetsTaskAndDecimals()
    {
        var configuration = new HostNode("Configuration", new ConfigurationGPS(), null);
        var system = AddSystem(configuration);
        ((IMalConfigurationExtensionV3)configuration.Extension).PostDetectHardware();

        ((SystemGPS)system.Extension).InitAfterUserCreate();

        // Expected: Latitude six decimals, Altitude and GeoidHeight one with Altitude mapped to
        // Height, UTCSeconds two with TimeStampSecond.
        Assert.Equal(SpecialTask.Latitude, Channel(system, "Latitude").SpecialTask);
        Assert.Equal(6, Channel(system, "Latitude").DigitsAfterDecimalPoint);
        Assert.Equal(SpecialTask.Height, Channel(system, "Altitude").SpecialTask);
        Assert.Equal(1, Channel(system, "Altitude").DigitsAfterDecimalPoint);
        Assert.Equal(SpecialTask.TimeStampSecond, Channel(system, "UTCSeconds").SpecialTask);
        Assert.Equal(2, Channel(system, "UTCSeconds").DigitsAfterDecimalPoint);
        Assert.Equal(1, Channel(system, "GeoidHeight").DigitsAfterDecimalPoint);
    }

    [Fact]
    public void UserCreateLeavesOtherTypesAndExtensionsAlone()
    {
        var system = new HostNode("GPS", new SystemGPS(), () => new PacketGPSChannel());
        // A child whose extension is not a channel must not stop InitAfterUserCreate from setting
        // the others.
        system.AddChild(new HostNode("Other", new ConfigurationGPS(), null));
        system.AddComponent("FixType");
        system.AddComponent("Longitude");

        ((SystemGPS)system.Extension).InitAfterUserCreate();

        // FixType keeps the defaults of no task and zero decimals, while Longitude still gets its
        // task.
        Assert.Equal(SpecialTask.None, Channel(system, "FixType").SpecialTask);
        Assert.Equal(0, Channel(system, "FixType").DigitsAfterDecimalPoint);
        Assert.Equal(SpecialTask.Longitude, Channel(system, "Longitude").SpecialTask);
    }
}
