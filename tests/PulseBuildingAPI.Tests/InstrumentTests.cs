using MireRia;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace PulseBuildingAPI.Tests
{
    public class InstrumentTests
    {
        [Fact]
        public void SignalGeneratorConnectsAtGpibAndTcpipAddresses()
        {
            PBProject project = new PBProject();
            IOConnection_SG generator = project.SignalGenerator;
            Assert.False(generator.Ping());
            generator.SetConnectionGPIB(0, 10, 0);
            Assert.True(generator.Ping());
            generator.SetConnectionGPIB(1, 10, 3);
            Assert.True(generator.Ping());
            generator.SetConnectionTCPIP("localhost");
            Assert.True(generator.Ping());
            generator.ClearCalibrationData();
            Assert.Throws<InvalidSGException>(delegate { generator.SetConnectionTCPIP(""); });
        }

        [Fact]
        public void SpectrumAnalyzerConnectsAtGpibAndTcpipAddresses()
        {
            IOConnection_SA analyzer = new PBProject().SpectrumAnalyzer;
            Assert.False(analyzer.Ping());
            analyzer.SetConnectionGPIB(0, 11, 0);
            Assert.True(analyzer.Ping());
            analyzer.SetConnectionGPIB(1, 11, 4);
            analyzer.SetConnectionTCPIP("127.0.0.1");
            Assert.True(analyzer.Ping());
            Assert.Throws<InvalidSAException>(delegate { analyzer.SetConnectionTCPIP(""); });
        }
    }
}
