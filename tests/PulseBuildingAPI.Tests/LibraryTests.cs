/*
 * Checks that the pulse and pattern libraries of the PBProject API find, rename, copy and delete
 * entries by name and by index. It also checks that each pulse shape, modulation, pattern item and
 * signal property reads back what was set, and that copies keep their values when the source
 * changes. The fields serve as out-parameter targets reused across asserts, so each value is
 * checked before a later call overwrites it.
 */
using MireRia;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace PulseBuildingAPI.Tests
{
    public class LibraryTests
    {
        private PBProject _project = new PBProject();
        private double[] _a, _b, _c, _d;
        private double _rise, _fall, _width, _dev, _rate;
        private JitterType _jitter;
        private int[] _bits;

        [Fact]
        public void PulsesAreFoundByNameAndIndexAndDeleted()
        {
            PulseLibrary library = _project.PulseLib;
            library.CreateNewPulse("A");
            library.CreateNewPulse("B");
            library.CreateNewPulse("C");
            Assert.Equal("B", library.GetPulse("B").Name);
            Assert.Throws<InvalidParameterException>(delegate { library.CreateNewPulse("B"); });
            // After B is deleted, A is at index 0 and C at 1; removing index 0 leaves C first.
            library.DeletePulse("B");
            library.DeletedPulseAt(0);
            Assert.Equal("C", library.GetPulseAt(0).Name);
            // Unlike the engine's indexer, looking up a missing name here throws instead of giving
            // nothing.
            Assert.Throws<InvalidParameterException>(delegate { library.GetPulse("A"); });
        }

        [Fact]
        public void EachPulseShapeKeepsItsParameters()
        {
            Pulse pulse = _project.PulseLib.CreateNewPulse("P");
            pulse.SetEnvelopeTrapezoidal(1, 2, 3, JitterType.Uniform, 4);
            // Read back in the order they were set: rise, fall, width, jitter kind, deviation.
            pulse.GetEnvelopeTrapezoidal(out _rise, out _fall, out _width, out _jitter, out _dev);
            Assert.Equal(new double[] { 1, 2, 3, 4 }, new[] { _rise, _fall, _width, _dev });
            // A getter for a shape other than the current one throws NotCurrentPulseType.
            Assert.Throws<NotCurrentPulseType>(delegate { pulse.GetCustomIQ(out _rate, out _a, out _b); });
            // Each later shape chooses its PulseType before its values are set.
            pulse.PulseType = PulseType.RaisedCosine;
            pulse.SetEnvelopeRaisedCosine(5, 6, 7, JitterType.Gaussian, 8);
            pulse.GetEnvelopeRaisedCosine(out _rise, out _fall, out _width, out _jitter, out _dev);
            // Gaussian jitter casts to 2.
            Assert.Equal(new double[] { 5, 6, 7, 8, 2 }, new[] { _rise, _fall, _width, _dev, (int)_jitter });
            pulse.PulseType = PulseType.CustomProfile;
            pulse.SetEnvelopeCustom(20, new double[] { 0.5 });
            pulse.GetEnvelopeCustom(out _rate, out _a);
            pulse.PulseType = PulseType.CustomIQ;
            pulse.SetCustomIQ(30, new double[] { 1 }, new double[] { 2 });
            // _width is reused as the rate target here, so it holds 30.
            pulse.GetCustomIQ(out _width, out _b, out _c);
            Assert.Equal(new double[] { 20, 0.5, 30, 1, 2 }, new[] { _rate, _a[0], _width, _b[0], _c[0] });
            Assert.Throws<InvalidParameterException>(delegate { pulse.SetCustomIQ(1, new double[2], new double[3]); });
        }

        [Fact]
        public void EachModulationKeepsItsParameters()
        {
            Pulse pulse = _project.PulseLib.CreateNewPulse("P");
            FMChirpDeviationType direction;
            int length;
            pulse.ModulationType = ModulationType.AM;
            pulse.SetModulationAMStep(new double[] { 1 }, new double[] { -3 });
            pulse.GetModulationAMStep(out _a, out _b);
            // As with shapes, only the current modulation's getter works.
            Assert.Throws<NotCurrentModulationType>(delegate { pulse.GetModulationFMStep(out _c, out _c); });
            pulse.ModulationType = ModulationType.FM;
            pulse.SetModulationFMStep(new double[] { 2 }, new double[] { 5 });
            pulse.GetModulationFMStep(out _c, out _d);
            pulse.ModulationType = ModulationType.Chirp;
            pulse.SetModulationFMChirp(20e6, FMChirpDeviationType.Down);
            pulse.GetModulationFMChirp(out _rate, out direction);
            pulse.ModulationType = ModulationType.BPSK;
            pulse.SetModulationBPSK(4);
            pulse.GetModulationBPSK(out _rise);
            pulse.ModulationType = ModulationType.QPSK;
            pulse.SetModulationQPSK(5);
            pulse.GetModulationQPSK(out _fall);
            pulse.ModulationType = ModulationType.Barker;
            pulse.SetModulationBarker(13);
            pulse.GetModulationBarker(out length);
            // Barker length 13 is accepted and 6 is rejected.
            Assert.Throws<InvalidParameterException>(delegate { pulse.SetModulationBarker(6); });
            // Down casts to 1, and _rise and _fall hold the BPSK and QPSK values 4 and 5.
            Assert.Equal(new double[] { 1, -3, 2, 5, 20e6, 1, 4, 5, 13 },
                new[] { _a[0], _b[0], _c[0], _d[0], _rate, (int)direction, _rise, _fall, length });
            pulse.ModulationType = ModulationType.CustomBPSK;
            pulse.SetModulationCustomBPSK(new[] { 0, 1 });
            pulse.GetModulationCustomBPSK(out _bits);
            Assert.Equal(new[] { 0, 1 }, _bits);
            pulse.ModulationType = ModulationType.None;
            // With ModulationType.None, no modulation getter works.
            Assert.Throws<NotCurrentModulationType>(delegate { pulse.GetModulationCustomBPSK(out _bits); });
        }

        [Fact]
        public void CopyOfAPulseFoundAgainTakesItsParametersAndSharesNothing()
        {
            Pulse source = _project.PulseLib.CreateNewPulse("Source");
            source.SetEnvelopeTrapezoidal(1, 2, 3, JitterType.None, 0);
            source.ModulationType = ModulationType.CustomBPSK;
            source.SetModulationCustomBPSK(new[] { 1, 0, 1 });
            Pulse copy = _project.PulseLib.CreateNewPulse("Copy");
            // Copies from the pulse found again by name, not from the source variable.
            copy.Copy(_project.PulseLib.GetPulse("Source"));
            // Changing the source after copying must not reach the copy. It still holds 1, 0, 1,
            // so the bit array is not shared.
            source.SetModulationCustomBPSK(new[] { 0 });
            copy.GetEnvelopeTrapezoidal(out _rise, out _fall, out _width, out _jitter, out _dev);
            copy.GetModulationCustomBPSK(out _bits);
            Assert.Equal(new double[] { 1, 2, 3 }, new[] { _rise, _fall, _width });
            Assert.Equal(new[] { 1, 0, 1 }, _bits);
        }

        [Fact]
        public void PatternsAreFoundRenamedCopiedAndDeleted()
        {
            MireRia.PatternLibrary library = _project.PatternLib;
            Pattern source = library.CreateNewPattern("Source");
            source.CreateNewItem(PatternItemReferenceType.OffTime, "").DurationSec = 1;
            source.Properties.AmplitudeDBm = -3;
            // The copy is second in creation order, so GetPatternAt(1) below finds it.
            library.CreateNewPattern("Copy").Copy(source);
            source.GetItemAt(0).DurationSec = 2;
            source.Properties.AmplitudeDBm = 0;
            library.GetPatternAt(1).Name = "Renamed";
            Pattern copy = library.GetPattern("Renamed");
            // The copy keeps 1 s and −3 dBm even though the source's item and properties changed
            // afterwards.
            Assert.Equal(new double[] { 1, -3 }, new[] { copy.GetItemAt(0).DurationSec, copy.Properties.AmplitudeDBm });
            Assert.Throws<InvalidParameterException>(delegate { library.CreateNewPattern("Renamed"); });
            // Deleting Source leaves Renamed at index 0, and deleting index 0 then removes it too.
            library.DeletePattern("Source");
            library.DeletePatternAt(0);
            Assert.Throws<InvalidParameterException>(delegate { library.GetPattern("Renamed"); });
        }

        [Fact]
        public void PatternItemsAreInsertedMovedFoundAndCopied()
        {
            Pattern pattern = _project.PatternLib.CreateNewPattern("P");
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "A");
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "B");
            // Trace: [Pulse A], then [Pulse A, Pulse B], then the Pattern A item inserted at 0,
            // then another Pulse A, giving [Pattern A, Pulse A, Pulse B, Pulse A], with Pulse A at
            // 1 and 3.
            pattern.CreateNewItemAt(PatternItemReferenceType.Pattern, "A", 0);
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "A");
            Assert.Equal(new[] { 1, 3 }, pattern.GetItemIndex(PatternItemReferenceType.Pulse, "A"));
            // Moving 0 to 3 gives [Pulse A, Pulse B, Pulse A, Pattern A]; deleting 0 leaves three
            // items, with Pattern A at 2.
            pattern.MoveItem(0, 3);
            pattern.DeleteItemAt(0);
            Assert.Equal(new[] { 2 }, pattern.GetItemIndex(PatternItemReferenceType.Pattern, "A"));
            Assert.Equal(3, pattern.ItemCount);

            PatternItem item = pattern.GetItemAt(0);
            // The first item, Pulse B, is turned into an off time before its values are set.
            item.SetReference(PatternItemReferenceType.OffTime, "");
            item.PRI_JitterType = JitterType.Uniform;
            item.DurationSec = 1;
            item.PRI_Second = 2;
            item.JitterDev_Second = 3;
            item.FrequencyOffset_Hz = 4;
            item.RelativeScale_dBPower = 5;
            item.PhaseOffset_Rad = 6;
            item.NumberOfRepeat = 7;
            PatternItem copy = pattern.GetItemAt(1);
            copy.Copy(item);
            // OffTime casts to 2 and Uniform to 1; every other value comes back as set.
            Assert.Equal(new double[] { 2, 1, 1, 2, 3, 4, 5, 6, 7 }, new[] { (int)copy.RefType, (int)copy.PRI_JitterType,
                copy.DurationSec, copy.PRI_Second, copy.JitterDev_Second, copy.FrequencyOffset_Hz,
                copy.RelativeScale_dBPower, copy.PhaseOffset_Rad, copy.NumberOfRepeat });
        }

        [Fact]
        public void SignalPropertiesAreKeptAndCopied()
        {
            MireRia.SignalProperties properties = _project.PatternLib.CreateNewPattern("A").Properties;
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
            MireRia.SignalProperties copy = _project.PatternLib.CreateNewPattern("B").Properties;
            copy.Copy(properties);
            // Amplitude, ALC level and modulation attenuation come back at two decimals: −12.346
            // becomes −12.35, 1.234 becomes 1.23 and 3.456 becomes 3.46. The baseband filter is
            // 0.4 × 50 MHz = 20 MHz.
            Assert.Equal(new double[] { 3e9, -12.35, 50e6, 20e6, 1.23, 20, 3.46 }, new[] { copy.FrequencyHz,
                copy.AmplitudeDBm, copy.SamplingRateHz, copy.BasebandFilterHz, copy.ALCLeveldBm, copy.Attenuation,
                copy.ModAttenuationDB });
            Assert.Equal(new[] { false, true, true, true }, new[] { copy.MarkerPolarityPositive, copy.PulseModulatorOn,
                copy.ALC_Active, copy.AttenuatorHold });
            Assert.Equal("radar", copy.Description);
            // Each event keeps its own choice, including CustomIQ on Event1.
            Assert.Equal(new[] { EventType.CustomIQ, EventType.SweepStep, EventType.PulseStart },
                new[] { copy.Event1, copy.Event2, copy.Event3 });
        }
    }
}
