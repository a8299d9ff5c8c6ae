/*
 * Checks downloads end to end through PBProject. Each test builds pattern W in a new project,
 * downloads or plays it, and reads back the generator's I/Q samples, marker bits and written
 * settings. Pulse and PRI times are whole multiples of 10 ns, one sample at the default 100 MHz,
 * so the sample indexes in the asserts can be counted exactly. Marker bit value 1 is Event1, which
 * defaults to pulse starts; 2 is Event2 and 4 is Event3.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Agilent.SSPGU.Hardware;
using MireRia;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace PulseBuildingAPI.Tests
{
    // Patterns of pulses whose times are whole samples at the default 100 MHz.
    public class DownloadTests
    {
        private PBProject _project = new PBProject();
        private SignalGenerator _generator;
        private Pattern _pattern;

        public DownloadTests()
        {
            // A new host of 32 hex digits gives each test an address no other test uses. The
            // connection keeps one instrument per address, so no state carries over between tests.
            string host = Guid.NewGuid().ToString("N");
            _project.SignalGenerator.SetConnectionTCPIP(host);
            // No model check and no reset, so nothing the project has already set is cleared.
            _generator = SignalGenerator.Connect("TCPIP0::" + host + "::INSTR", null, false);
            _pattern = _project.PatternLib.CreateNewPattern("W");
        }

        // A trapezoidal pulse, times in samples, played once at a PRI of priSamples.
        private Pulse AddPulse(string name, int rise, int width, int fall, int priSamples)
        {
            Pulse pulse = _project.PulseLib.CreateNewPulse(name);
            // The setter takes rise, fall and then width, unlike this helper's rise, width, fall
            // order; 1e-8 s is one sample.
            pulse.SetEnvelopeTrapezoidal(rise * 1e-8, fall * 1e-8, width * 1e-8, JitterType.None, 0);
            _pattern.CreateNewItem(PatternItemReferenceType.Pulse, name).PRI_Second = priSamples * 1e-8;
            return pulse;
        }

        private Complex[] Download()
        {
            _project.DownloadPattern("W");
            Waveform waveform = _generator.GetWaveform("W");
            Complex[] samples = new Complex[waveform.I.Length];
            for (int k = 0; k < samples.Length; k++)
                samples[k] = new Complex(Math.Round(waveform.I[k], 6), Math.Round(waveform.Q[k], 6));
            return samples;
        }

        private List<int> Marked(int bit)
        {
            byte[] markers = _generator.GetWaveform("W").Markers;
            List<int> marked = new List<int>();
            for (int k = 0; k < markers.Length; k++)
                if ((markers[k] & bit) != 0)
                    marked.Add(k);
            return marked;
        }

        [Fact]
        public void VerifyPatternNamesEachProblemOnItsOwnLine()
        {
            // Builds these problems for W: a zero sampling rate, the deleted pulse P, an item
            // repeated zero times, and W reached again through Other. The expected line order
            // follows the order in which they are found: the rate before the walk, then W's items
            // in order, then Other's.
            AddPulse("P", 1, 1, 1, 0);
            _project.VerifyPattern("W");
            _project.PatternLib.CreateNewPattern("Other").CreateNewItem(PatternItemReferenceType.Pattern, "W");
            _pattern.CreateNewItem(PatternItemReferenceType.Pattern, "Other").NumberOfRepeat = 0;
            _project.PulseLib.DeletePulse("P");
            _pattern.Properties.SamplingRateHz = 0;
            // W does not refer to Empty, so Empty's missing items are reported only when it is
            // verified on its own.
            _project.PatternLib.CreateNewPattern("Empty");

            string[] lines = Assert.Throws<VerificationException>(delegate { _project.VerifyPattern("W"); }).Message.Split('\n');
            Assert.Equal(5, lines.Length);
            Assert.Contains("sampling rate", lines[0]);
            Assert.StartsWith(StringResource.CannotFindPulse, lines[1]);
            Assert.Contains("repeats fewer", lines[2]);
            Assert.Contains("holds itself", lines[3]);
            Assert.Contains("no items", Assert.Throws<VerificationException>(delegate { _project.VerifyPattern("Empty"); }).Message);
            Assert.StartsWith(StringResource.CannotFindPattern, Assert.Throws<VerificationException>(delegate { _project.VerifyPattern("None"); }).Message);
        }

        [Fact]
        public void DownloadPatternSendsTheWaveformTheSettingsAndTheCorrections()
        {
            AddPulse("P", 1, 8, 1, 100);
            _pattern.Properties.FrequencyHz = 2e9;
            _project.RFFlatnessCorrectionEnabled = true;
            // Rise 1 + width 8 + fall 1 makes 10 samples, and a PRI of 100 samples makes the
            // waveform 100 samples long.
            Assert.Equal(100, Download().Length);
            Assert.Equal(100e6, _generator.GetWaveform("W").SamplingRateHz);
            // 2 GHz is written in the invariant culture as 2000000000, IQ correction stays off,
            // and an untriggered download gives CONT.
            Assert.Equal(new[] { "2000000000", "ON", "OFF", "CONT" }, new[] { _generator.Query(":FREQ?"),
                _generator.Query(":CORR?"), _generator.Query(":DM:IQAD?"), _generator.Query(":RAD:ARB:TRIG:TYPE?") });

            _project.PatternLib.CreateNewPattern("Unsound");
            Assert.Throws<VerificationException>(delegate { _project.DownloadPattern("Unsound"); });
            // A failed verification sends nothing, so no waveform exists under that name.
            Assert.Throws<KeyNotFoundException>(delegate { _generator.GetWaveform("Unsound"); });
            PBProject unconnected = new PBProject();
            unconnected.PatternLib.CreateNewPattern("W").CreateNewItem(PatternItemReferenceType.OffTime, "");
            // A sound pattern with no generator connected still fails as a verification error.
            Assert.Throws<VerificationException>(delegate { unconnected.DownloadPattern("W"); });
        }

        [Fact]
        public void PlayedPatternStopsAndAnUnknownOneDoesNotPlay()
        {
            AddPulse("P", 1, 1, 1, 10);
            _project.DownloadAndPlayPattern("W");
            Assert.Equal("W", _generator.PlayingWaveform);
            _project.StopPattern();
            Assert.Null(_generator.PlayingWaveform);
            _project.PlayPattern("W");
            Assert.Equal("W", _generator.PlayingWaveform);
            // Playing a name that was never downloaded throws, and so does playing without a
            // generator.
            Assert.ThrowsAny<Exception>(delegate { _project.PlayPattern("Never"); });
            Assert.Throws<InvalidSGException>(delegate { new PBProject().PlayPattern("W"); });
        }

        [Fact]
        public void ItemsPlaceScaleAndTurnTheirPulses()
        {
            // Expected length: 3 repeats at a PRI of 50 give 150 samples. The turned pulse, with
            // PRI 0, adds only its 12 samples. The 3e-7 s off time adds 30, and the nested item
            // lasts 5e-7 s, or 50 samples, for 242 in all.
            AddPulse("P", 1, 10, 1, 50);
            _pattern.GetItemAt(0).NumberOfRepeat = 3;
            PatternItem turned = _pattern.CreateNewItem(PatternItemReferenceType.Pulse, "P");
            turned.PRI_Second = 0;
            turned.RelativeScale_dBPower = -6;
            turned.FrequencyOffset_Hz = 1e6;
            turned.PhaseOffset_Rad = 0.5;
            _pattern.CreateNewItem(PatternItemReferenceType.OffTime, "").DurationSec = 3e-7;
            Pattern inner = _project.PatternLib.CreateNewPattern("Inner");
            PatternItem innerItem = inner.CreateNewItem(PatternItemReferenceType.Pulse, "P");
            innerItem.PRI_Second = 0;
            innerItem.DurationSec = 2e-7;
            PatternItem nested = _pattern.CreateNewItem(PatternItemReferenceType.Pattern, "Inner");
            nested.NumberOfRepeat = 2;
            nested.PRI_Second = 1.5e-7;
            nested.DurationSec = 5e-7;

            Complex[] s = Download();
            Assert.Equal(150 + 12 + 30 + 50, s.Length);
            // Pulse starts fall at 0, 50 and 100, then at 150 right after them, at 192 after the
            // 30 off-time samples, and at 212 for the second inner repeat, 20 samples later.
            Assert.Equal(new[] { 0, 50, 100, 150, 192, 212 }, Marked(1));
            // −6 dB of power is 10^(−6/20) = 0.501187 in amplitude. Sample 157 is 7 samples, or 70
            // ns, into the turned pulse, so the 1 MHz offset adds 2π × 1e6 × 7e-8 = 2π × 0.07 to
            // the 0.5 rad phase offset.
            Assert.Equal(0.501187, s[157].Magnitude, 5);
            Assert.Equal(0.5 + 2 * Math.PI * 0.07, s[157].Phase, 5);
        }

        [Fact]
        public void EdgesFollowTheirShapesAndCustomIQIsResampledAndMarked()
        {
            AddPulse("T", 4, 2, 4, 0);
            Pulse cosine = AddPulse("C", 0, 0, 0, 0);
            cosine.PulseType = PulseType.RaisedCosine;
            cosine.SetEnvelopeRaisedCosine(4e-8, 4e-8, 2e-8, JitterType.None, 0);
            Pulse iq = AddPulse("I", 0, 0, 0, 0);
            iq.PulseType = PulseType.CustomIQ;
            iq.SetCustomIQ(50e6, new double[] { 0, 1 }, new double[] { 1, 0 });
            _pattern.Properties.Event3 = EventType.CustomIQ;
            _pattern.Properties.MarkerPolarityPositive = false;
            Complex[] s = Download();
            // On a 4-sample raised-cosine edge, sample 1 is 0.5 − 0.5 cos(π/4) ≈ 0.146447 (c),
            // sample 2 is 0.5 and sample 3 is d = 1 − c.
            double c = Math.Round(0.5 - 0.5 * Math.Cos(Math.PI / 4), 6), d = 1 - c;
            Assert.Equal(new double[] { 0, 0.25, 0.5, 0.75, 1, 1, 1, 0.75, 0.5, 0.25, 0, c, 0.5, d, 1, 1, 1, d, 0.5, c },
                Array.ConvertAll(s, delegate (Complex x) { return x.Real; })[0..20]);
            // Two custom I/Q points at 50 MHz become four samples at 100 MHz: the first point, the
            // midpoint, and then the last point twice.
            Assert.Equal(new[] { new Complex(0, 1), new Complex(0.5, 0.5), 1, 1 }, s[20..24]);
            // Negative polarity inverts the bit, so of the 24 samples, every one except the custom
            // I/Q start at 20 carries bit 4.
            Assert.Equal(23, Marked(4).Count);
            Assert.DoesNotContain(20, Marked(4));
        }

        [Fact]
        public void PhaseCodesAndChirpsTurnTheSamples()
        {
            Pulse barker = AddPulse("B", 0, 130, 0, 0);
            barker.ModulationType = ModulationType.Barker;
            barker.SetModulationBarker(13);
            // U keeps the chirp's default settings, while D is set to sweep down.
            AddPulse("U", 0, 100, 0, 0).ModulationType = ModulationType.Chirp;
            Pulse down = AddPulse("D", 0, 100, 0, 0);
            down.ModulationType = ModulationType.Chirp;
            down.SetModulationFMChirp(10e6, FMChirpDeviationType.Down);
            AddPulse("Q", 0, 100, 0, 0).ModulationType = ModulationType.QPSK;
            Complex[] s = Download();
            // Barker 13 over 130 samples gives 10 samples per chip, so sample 10c + 5 sits in the
            // middle of chip c.
            for (int c = 0; c < 13; c++)
                Assert.Equal("+++++--++-+-+"[c] == '+' ? 1 : -1, s[10 * c + 5].Real);
            // The phase step between neighbouring samples shows the instantaneous frequency. U
            // (samples 130 to 229) goes from negative to positive, and D (230 to 329) goes the
            // other way.
            Assert.True((s[131] / s[130]).Phase < 0 && (s[229] / s[228]).Phase > 0);
            Assert.True((s[231] / s[230]).Phase > 0 && (s[329] / s[328]).Phase < 0);
            // QPSK keeps every sample at a 45-degree angle: |I| = |Q| = 1/√2 ≈ 0.707107.
            for (int k = 330; k < 430; k++)
                Assert.Equal(new[] { 0.707107, 0.707107 }, new[] { Math.Abs(s[k].Real), Math.Abs(s[k].Imaginary) });
        }

        [Fact]
        public void StepsScaleAndShiftTheSamplesAndMarkEachStepAfterTheDelay()
        {
            Pulse am = AddPulse("A", 0, 30, 0, 0);
            am.ModulationType = ModulationType.AM;
            // Two 10-sample steps, 0 dB and then −6 dB, over a 30-sample pulse.
            am.SetModulationAMStep(new[] { 1e-7, 1e-7 }, new double[] { 0, -6 });
            Pulse fm = AddPulse("F", 0, 20, 0, 0);
            fm.ModulationType = ModulationType.FM;
            fm.SetModulationFMStep(new[] { 1e-7, 1e-7 }, new[] { 1e6, -2e6 });
            _pattern.Properties.Event2 = EventType.SweepStep;
            _project.EventDelaySec = 2e-8;
            Complex[] s = Download();
            Assert.Equal(new[] { 1, 0.501187, 1 }, new[] { s[5].Real, s[15].Real, s[25].Real });
            // The FM pulse starts at 30. A +1 MHz step gives a phase step per sample of 2π × 1e6 ×
            // 1e-8 = 2π × 0.01, and −2 MHz gives −2π × 0.02.
            Assert.Equal(2 * Math.PI * 0.01, (s[32] / s[31]).Phase, 4);
            Assert.Equal(-2 * Math.PI * 0.02, (s[42] / s[41]).Phase, 4);
            // Step events fall at 0, 10 and 20 in the AM pulse and at 30 and 40 in the FM pulse. A
            // 2e-8 s delay is 2 samples, which moves them to 2, 12, 22, 32 and 42.
            Assert.Equal(new[] { 2, 12, 22, 32, 42 }, Marked(2));
        }

        [Fact]
        public void WidthAndPriJitterStayWithinTheirBounds()
        {
            // W pulses have a width of 50 samples with ±10 samples of uniform jitter. With PRI 0,
            // consecutive starts differ by the width, so by 40 to 60.
            AddPulse("W", 0, 0, 0, 0).SetEnvelopeTrapezoidal(0, 0, 5e-7, JitterType.Uniform, 1e-7);
            AddPulse("P", 0, 10, 0, 100);
            PatternItem pri = _pattern.GetItemAt(1);
            pri.PRI_JitterType = JitterType.Uniform;
            pri.JitterDev_Second = 1e-7;
            _pattern.GetItemAt(0).NumberOfRepeat = pri.NumberOfRepeat = 50;
            Download();
            List<int> starts = Marked(1);
            HashSet<int> widths = new HashSet<int>(), intervals = new HashSet<int>();
            // Starts 0 to 50 belong to W, so differences 1 to 50 are widths, the last one ending
            // where P begins. The remaining differences are P's PRI of 100 ± 10 samples.
            for (int n = 1; n < 100; n++)
                (n <= 50 ? widths : intervals).Add(starts[n] - starts[n - 1]);
            // More than one distinct value shows that jitter was applied; since the draws are
            // random, this check is probabilistic.
            Assert.True(widths.Count > 1 && intervals.Count > 1);
            Assert.All(widths, delegate (int x) { Assert.InRange(x, 40, 60); });
            Assert.All(intervals, delegate (int x) { Assert.InRange(x, 90, 110); });
        }
    }
}
