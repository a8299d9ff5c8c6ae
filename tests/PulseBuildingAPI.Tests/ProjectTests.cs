/*
 * xUnit tests that exercise PBProject end to end. One test fills a project with pulses, patterns,
 * correction flags and an event delay, saves it to a temporary file, and then reopens it in a
 * fresh PBProject to check that every value comes back unchanged. The other test points the signal
 * generator and spectrum analyzer at GPIB and TCPIP resources, checks Ping before and after, and
 * expects the type-specific exception when an address is empty.
 */
using System;
using System.IO;
using MireRia;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace PulseBuildingAPI.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void SavedProjectOpensWithEveryValue()
        {
            // A GUID-based name keeps parallel or repeated runs from sharing one project file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pbp");
            PBProject project = new PBProject();
            project.PulseLib.CreateNewPulse("Old");
            // NewProject clears the library, so the pulse created before it must be gone, which
            // the next assertion checks.
            project.NewProject("unnamed.pbp");
            Assert.Throws<InvalidParameterException>(delegate { project.PulseLib.GetPulse("Old"); });
            Pulse cosine = project.PulseLib.CreateNewPulse("Cosine");
            cosine.PulseType = PulseType.RaisedCosine;
            cosine.SetEnvelopeRaisedCosine(1, 2, 3, JitterType.Gaussian, 4);
            cosine.ModulationType = ModulationType.Barker;
            cosine.SetModulationBarker(7);
            Pulse iq = project.PulseLib.CreateNewPulse("IQ");
            iq.PulseType = PulseType.CustomIQ;
            iq.SetCustomIQ(50e6, new double[] { 0.5 }, new double[] { -0.5 });
            project.PatternLib.CreateNewPattern("Inner");
            Pattern pattern = project.PatternLib.CreateNewPattern("Outer");
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "Cosine").NumberOfRepeat = 3;
            pattern.CreateNewItem(PatternItemReferenceType.OffTime, "").DurationSec = 1e-6;
            pattern.CreateNewItem(PatternItemReferenceType.Pattern, "Inner");
            pattern.Properties.FrequencyHz = 2.5e9;
            project.ImageRejectionCorrectionEnabled = true;
            project.SaveCalibrationDataEnabled = true;
            project.SaveProjectAs(file);
            // This value is changed after SaveProjectAs and written only by SaveProject, so
            // reading 3e-9 back shows that SaveProject rewrites the same path.
            project.EventDelaySec = 3e-9;
            project.SaveProject();

            PBProject opened = new PBProject();
            opened.OpenProject(file);
            // The file is removed right after loading, so the final OpenProject must fail with an
            // IOException while the loaded values and FileName stay available.
            File.Delete(file);
            Assert.Equal(file, opened.FileName);
            double rise, fall, width, dev, rate;
            JitterType jitter;
            int length;
            double[] i, q;
            opened.PulseLib.GetPulse("Cosine").GetEnvelopeRaisedCosine(out rise, out fall, out width, out jitter, out dev);
            opened.PulseLib.GetPulse("Cosine").GetModulationBarker(out length);
            opened.PulseLib.GetPulse("IQ").GetCustomIQ(out rate, out i, out q);
            Assert.Equal(new double[] { 1, 2, 3, 4, 7, 50e6, 0.5, -0.5 }, new[] { rise, fall, width, dev, length, rate, i[0], q[0] });
            Pattern outer = opened.PatternLib.GetPattern("Outer");
            Assert.Equal(new double[] { 3, 1e-6, 2.5e9 }, new[] { outer.GetItemAt(0).NumberOfRepeat,
                outer.GetItemAt(1).DurationSec, outer.Properties.FrequencyHz });
            Assert.Equal("Inner", outer.GetItemAt(2).RefName);
            Assert.True(opened.ImageRejectionCorrectionEnabled && opened.SaveCalibrationDataEnabled);
            // This flag is never set, so it must reload as false.
            Assert.False(opened.RFFlatnessCorrectionEnabled);
            Assert.Equal(3e-9, opened.EventDelaySec);
            Assert.ThrowsAny<IOException>(delegate { opened.OpenProject(file); });
        }

        [Fact]
        public void InstrumentsConnectAtGpibAndTcpipAddresses()
        {
            PBProject project = new PBProject();
            IOConnection_SG generator = project.SignalGenerator;
            IOConnection_SA analyzer = project.SpectrumAnalyzer;
            // Neither instrument has a connection yet, so both pings must fail.
            Assert.False(generator.Ping() || analyzer.Ping());
            generator.SetConnectionGPIB(0, 10, 0);
            analyzer.SetConnectionGPIB(0, 11, 0);
            Assert.True(generator.Ping() && analyzer.Ping());
            // Changing the board and secondary address must still reach a responding generator.
            generator.SetConnectionGPIB(1, 10, 3);
            analyzer.SetConnectionTCPIP("127.0.0.1");
            Assert.True(generator.Ping() && analyzer.Ping());
            generator.SetConnectionTCPIP("localhost");
            generator.ClearCalibrationData();
            // A separate session to the generator's TCPIP resource must report correction OFF
            // after ClearCalibrationData.
            Assert.Equal("OFF", Agilent.SSPGU.Hardware.SignalGenerator.Connect("TCPIP0::localhost::INSTR", null, false).Query(":CORR?"));
            Assert.Throws<InvalidSGException>(delegate { generator.SetConnectionTCPIP(""); });
            Assert.Throws<InvalidSAException>(delegate { analyzer.SetConnectionTCPIP(""); });
        }
    }
}
