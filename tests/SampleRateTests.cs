/*
 * Checks the sample-rate rule of SystemGPS: 0.5 and 10 Hz give an empty answer, rates just outside
 * give a fixed message.
 */
using GPS;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using Xunit;

public class SampleRateTests
{
    private const string Invalid = "Sample rate between 1/2 bis 10 Hz..";

    [Theory]
    [InlineData(0.5, "")]
    [InlineData(10.0, "")]
    [InlineData(0.49, Invalid)]
    [InlineData(10.01, Invalid)]
    public void ValidateSampleRateAcceptsHalfToTenHz(double rate, string expected)
    {
        Assert.Equal(expected, new SystemGPS().OnValidateSampleRate(rate));
    }

    [Fact]
    public void SampleRateChangeAddsNote()
    {
        var system = new SystemGPS();
        // The HostNode constructor sets the extension's MalNode, which is where the status line
        // lands.
        var node = new HostNode("GPS", system, () => new PacketGPSChannel());

        system.OnSampleRateChanged(5.0);

        Assert.Equal(new[] { "If samplerate is changed Systembreite and Samplerate of GPS-Geraet is adapted to the specified value." }, node.StatusInformation);
    }
}
