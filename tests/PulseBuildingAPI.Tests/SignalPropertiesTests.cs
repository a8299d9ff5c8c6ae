using MireRia;
using Xunit;

namespace PulseBuildingAPI.Tests
{
    public class SignalPropertiesTests
    {
        [Fact]
        public void PropertiesAreKeptAndCopied()
        {
            PBProject project = new PBProject();
            SignalProperties properties = project.PatternLib.CreateNewPattern("A").Properties;
            Assert.Equal(EventType.PulseStart, properties.Event1);
            Assert.Equal(EventType.None, properties.Event2);
            Assert.Equal(40e6, properties.BasebandFilterHz);
            properties.FrequencyHz = 3e9;
            properties.AmplitudeDBm = -12.346;
            properties.SamplingRateHz = 50e6;
            properties.MarkerPolarityPositive = false;
            properties.PulseModulatorOn = true;
            properties.ALC_Active = true;
            properties.ALCLeveldBm = 1.234;
            properties.Attenuation = 20;
            properties.AttenuatorHold = true;
            properties.Description = "radar";
            properties.ModAttenuationDB = 3.456;
            properties.Event1 = EventType.CustomIQ;
            properties.Event2 = EventType.SweepStep;
            properties.Event3 = EventType.PulseStart;

            SignalProperties copy = project.PatternLib.CreateNewPattern("B").Properties;
            copy.Copy(properties);
            properties.FrequencyHz = 1e9;
            Assert.Equal(new double[] { 3e9, -12.35, 50e6, 20e6, 1.23, 20, 3.46 }, new double[] { copy.FrequencyHz,
                copy.AmplitudeDBm, copy.SamplingRateHz, copy.BasebandFilterHz, copy.ALCLeveldBm, copy.Attenuation,
                copy.ModAttenuationDB });
            Assert.Equal(new[] { false, true, true, true }, new[] { copy.MarkerPolarityPositive, copy.PulseModulatorOn,
                copy.ALC_Active, copy.AttenuatorHold });
            Assert.Equal("radar", copy.Description);
            Assert.Equal(new[] { EventType.CustomIQ, EventType.SweepStep, EventType.PulseStart },
                new[] { copy.Event1, copy.Event2, copy.Event3 });
        }
    }
}
