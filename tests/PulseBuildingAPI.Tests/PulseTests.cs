using MireRia;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace PulseBuildingAPI.Tests
{
    public class PulseTests
    {
        private double[] _a, _i, _q;
        private double _rise, _fall, _width, _dev, _rate;
        private JitterType _jitter;

        [Fact]
        public void EachPulseShapeKeepsItsParameters()
        {
            Pulse pulse = new PBProject().PulseLib.CreateNewPulse("P");
            pulse.SetEnvelopeTrapezoidal(1, 2, 3, JitterType.Uniform, 4);
            pulse.GetEnvelopeTrapezoidal(out _rise, out _fall, out _width, out _jitter, out _dev);
            Assert.Equal(new double[] { 1, 2, 3, 4 }, new[] { _rise, _fall, _width, _dev });
            Assert.Throws<NotCurrentPulseType>(delegate { pulse.GetCustomIQ(out _rate, out _i, out _q); });
            pulse.PulseType = PulseType.RaisedCosine;
            pulse.SetEnvelopeRaisedCosine(5, 6, 7, JitterType.Gaussian, 8);
            pulse.GetEnvelopeRaisedCosine(out _rise, out _fall, out _width, out _jitter, out _dev);
            Assert.Equal(new double[] { 5, 6, 7, 8 }, new[] { _rise, _fall, _width, _dev });
            Assert.Equal(JitterType.Gaussian, _jitter);
            pulse.PulseType = PulseType.CustomProfile;
            pulse.SetEnvelopeCustom(20, new double[] { 0.5 });
            pulse.GetEnvelopeCustom(out _rate, out _a);
            Assert.Equal(new double[] { 20, 0.5 }, new[] { _rate, _a[0] });
            pulse.PulseType = PulseType.CustomIQ;
            pulse.SetCustomIQ(30, new double[] { 1 }, new double[] { 2 });
            pulse.GetCustomIQ(out _rate, out _i, out _q);
            Assert.Equal(new double[] { 30, 1, 2 }, new[] { _rate, _i[0], _q[0] });
            Assert.Throws<InvalidParameterException>(delegate { pulse.SetCustomIQ(1, new double[2], new double[3]); });
        }

        [Fact]
        public void EachModulationKeepsItsParameters()
        {
            Pulse pulse = new PBProject().PulseLib.CreateNewPulse("P");
            pulse.ModulationType = ModulationType.AM;
            pulse.SetModulationAMStep(new double[] { 1 }, new double[] { -3 });
            pulse.GetModulationAMStep(out _a, out _i);
            Assert.Equal(new double[] { 1, -3 }, new[] { _a[0], _i[0] });
            Assert.Throws<NotCurrentModulationType>(delegate { pulse.GetModulationFMStep(out _a, out _i); });
            pulse.ModulationType = ModulationType.FM;
            pulse.SetModulationFMStep(new double[] { 2 }, new double[] { 5e6 });
            pulse.GetModulationFMStep(out _a, out _i);
            Assert.Equal(new double[] { 2, 5e6 }, new[] { _a[0], _i[0] });
            FMChirpDeviationType direction;
            pulse.ModulationType = ModulationType.Chirp;
            pulse.SetModulationFMChirp(20e6, FMChirpDeviationType.Down);
            pulse.GetModulationFMChirp(out _rate, out direction);
            Assert.Equal(20e6, _rate);
            Assert.Equal(FMChirpDeviationType.Down, direction);
            pulse.ModulationType = ModulationType.BPSK;
            pulse.SetModulationBPSK(4);
            pulse.GetModulationBPSK(out _rate);
            Assert.Equal(4, _rate);
            Assert.Throws<NotCurrentModulationType>(delegate { pulse.GetModulationQPSK(out _rate); });
            pulse.ModulationType = ModulationType.QPSK;
            pulse.SetModulationQPSK(5);
            pulse.GetModulationQPSK(out _rate);
            Assert.Equal(5, _rate);
            int length;
            int[] bits;
            pulse.ModulationType = ModulationType.Barker;
            pulse.SetModulationBarker(13);
            pulse.GetModulationBarker(out length);
            Assert.Equal(13, length);
            Assert.Throws<InvalidParameterException>(delegate { pulse.SetModulationBarker(6); });
            pulse.ModulationType = ModulationType.CustomBPSK;
            pulse.SetModulationCustomBPSK(new[] { 0, 1 });
            pulse.GetModulationCustomBPSK(out bits);
            Assert.Equal(new[] { 0, 1 }, bits);
            pulse.ModulationType = ModulationType.None;
            Assert.Throws<NotCurrentModulationType>(delegate { pulse.GetModulationCustomBPSK(out bits); });
        }

        [Fact]
        public void CopyOfAPulseFoundAgainTakesItsParametersAndSharesNothing()
        {
            PulseLibrary library = new PBProject().PulseLib;
            Pulse source = library.CreateNewPulse("Source");
            source.SetEnvelopeTrapezoidal(1, 2, 3, JitterType.None, 0);
            source.ModulationType = ModulationType.CustomBPSK;
            source.SetModulationCustomBPSK(new[] { 1, 0, 1 });
            Pulse copy = library.CreateNewPulse("Copy");
            copy.Copy(library.GetPulse("Source"));
            source.SetModulationCustomBPSK(new[] { 0 });

            int[] bits;
            copy.GetEnvelopeTrapezoidal(out _rise, out _fall, out _width, out _jitter, out _dev);
            copy.GetModulationCustomBPSK(out bits);
            Assert.Equal(new double[] { 1, 2, 3 }, new[] { _rise, _fall, _width });
            Assert.Equal(new[] { 1, 0, 1 }, bits);
        }
    }
}
