/*
 * Modulators multiply a pulse's complex samples in place, after the envelope has produced them.
 * The kinds are stepped amplitude, stepped frequency, linear chirp, pseudo-random BPSK and QPSK,
 * Barker codes and custom bit patterns, all built on the shared helpers of IQModulator. Only the
 * stepped AM and FM kinds write into stepStarts: they record the sample index of each step
 * boundary, offset by firstIndex so the indices refer to the whole waveform. The other kinds leave
 * that list untouched.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    [Serializable]
    public abstract class IQModulator
    {
        public IQModulator Clone()
        {
            return PulseBuildingProject.DeepCopy(this);
        }

        // Multiplies the pulse's samples by the modulation; adds each step's first sample + firstIndex to stepStarts.
        internal abstract void Modulate(Complex[] samples, double samplingRateHz, List<int> stepStarts, int firstIndex);

        // The step each sample falls in, the steps of periodSec repeating to the end.
        protected static int[] StepIndices(int count, double samplingRateHz, double[] periodSec,
            List<int> stepStarts, int firstIndex)
        {
            // periodSec must hold at least one entry, since periodSec[0] is read at once.
            int[] steps = new int[count];
            int step = 0;
            double stepEndSec = periodSec[0];
            // The first step's start is recorded even when there are no samples.
            stepStarts.Add(firstIndex);
            for (int k = 0; k < count; k++)
            {
                // Boundaries are taken from accumulated time, so rounding does not drift; e.g.
                // periods {100 ns, 100 ns} at 100 MHz switch to step 1 at k = 10 and back to step
                // 0 at k = 20, recording firstIndex + 10 and firstIndex + 20.
                while (k >= Math.Round(stepEndSec * samplingRateHz))
                {
                    // A period shorter than one sample lets this loop pass several steps at one k,
                    // and each of them is still recorded.
                    step = (step + 1) % periodSec.Length;
                    stepEndSec += periodSec[step];
                    stepStarts.Add(firstIndex + k);
                }
                steps[k] = step;
            }
            return steps;
        }

        // Turns the samples by a phase continuous frequency, frequencyHz(k) at sample k.
        protected static void ApplyFrequency(Complex[] samples, double samplingRateHz, Func<int, double> frequencyHz)
        {
            double phase = 0;
            for (int k = 0; k < samples.Length; k++)
            {
                // Each sample is turned by the phase accumulated before it, so sample 0 is left
                // unturned and the phase does not jump when the frequency changes.
                samples[k] *= Complex.FromPolarCoordinates(1, phase);
                // E.g. 1 MHz at 100 MHz adds 2π/100 rad per sample.
                phase += 2 * Math.PI * frequencyHz(k) / samplingRateHz;
            }
        }

        // Turns each chip of samplesPerChip samples by its phase.
        protected static void ApplyChipPhases(Complex[] samples, double samplesPerChip, double[] phases)
        {
            for (int k = 0; k < samples.Length; k++)
                samples[k] *= Complex.FromPolarCoordinates(1, phases[Math.Min((int)(k / samplesPerChip), phases.Length - 1)]);
        }

        // The pulse in as many equal chips as bits, phase pi where the bit is 1.
        protected static void ApplyEqualChips(Complex[] samples, int[] bits)
        {
            // Only a bit of exactly 1 gives π; every other value gives 0.
            double[] phases = Array.ConvertAll(bits, delegate (int bit) { return bit == 1 ? Math.PI : 0; });
            // Chips may span a fractional number of samples, e.g. 110 samples over 7 chips is
            // about 15.7 samples each.
            ApplyChipPhases(samples, (double)samples.Length / bits.Length, phases);
        }

        // One chip each periodSec, its phase firstPhase + n stepPhase, n made of bitsPerChip bits of PRBS7.
        protected static void ApplyPseudoRandomChips(Complex[] samples, double samplingRateHz, double periodSec,
            int bitsPerChip, double firstPhase, double stepPhase)
        {
            double samplesPerChip = periodSec * samplingRateHz;
            // Rounded up so that a final partial chip still gets a phase.
            double[] phases = new double[(int)Math.Ceiling(samples.Length / samplesPerChip)];
            // The register restarts at all ones on every call, so every pulse gets the same chip
            // sequence.
            int register = 0x7F;
            for (int c = 0; c < phases.Length; c++)
            {
                int n = 0;
                for (int b = 0; b < bitsPerChip; b++)
                {
                    // Feedback from bits 6 and 5; from 0x7F the first six bits out are 0 and the
                    // seventh is 1, so the opening chips carry firstPhase.
                    int bit = ((register >> 6) ^ (register >> 5)) & 1;
                    register = ((register << 1) | bit) & 0x7F;
                    // Bits are packed most significant first, so two bits give n from 0 to 3.
                    n = 2 * n + bit;
                }
                phases[c] = firstPhase + n * stepPhase;
            }
            ApplyChipPhases(samples, samplesPerChip, phases);
        }
    }//End of class IQModulator

    [Serializable]
    public abstract class IQModulator_AM : IQModulator
    {
        public enum ScaleType
        {
            DB,
            Linear
        }
    }//End of class IQModulator_AM

    [Serializable]
    public class IQModulator_AM_Step : IQModulator_AM
    {
        /// <summary>
        /// Defaults: 0 dB for 100 ns, then -6 dB for 100 ns, repeating.
        /// </summary>
        private double[] _scaleDB = { 0, -6 };
        private double[] _periodSec = { 100e-9, 100e-9 };

        public int NSteps
        {
            get { return _scaleDB.Length; }
        }

        public double GetDBScaleAt(int index)
        {
            return _scaleDB[index];
        }

        public double[] GetPeriodSecClone()
        {
            return (double[])_periodSec.Clone();
        }

        public void SetAMSteps(double[] scale, double[] periodSec, ScaleType scaleType)
        {
            // Only dB values are stored; linear amplitude ratios are converted with 20·log10, e.g.
            // 0.5 becomes about -6.02 dB and 0 becomes -∞ dB, which scales back to 0.
            _scaleDB = Array.ConvertAll(scale,
                delegate (double s) { return scaleType == ScaleType.DB ? s : 20 * Math.Log10(s); });
            _periodSec = (double[])periodSec.Clone();
        }

        internal override void Modulate(Complex[] samples, double samplingRateHz, List<int> stepStarts, int firstIndex)
        {
            int[] steps = StepIndices(samples.Length, samplingRateHz, _periodSec, stepStarts, firstIndex);
            for (int k = 0; k < samples.Length; k++)
                samples[k] *= Math.Pow(10, _scaleDB[steps[k]] / 20);
        }
    }//End of class IQModulator_AM_Step

    [Serializable]
    public class IQModulator_FM_Step : IQModulator
    {
        /// <summary>
        /// Defaults: -1 MHz then +1 MHz offsets, 200 ns each.
        /// </summary>
        private double[] _offsetHz = { -1e6, 1e6 };
        private double[] _periodSec = { 200e-9, 200e-9 };

        public double[] GetOffsetHzClone()
        {
            return (double[])_offsetHz.Clone();
        }

        public double[] GetOffsetPeriodSecClone()
        {
            return (double[])_periodSec.Clone();
        }

        public void SetFMStep(double[] offsetHz, double[] periodSec)
        {
            _offsetHz = (double[])offsetHz.Clone();
            _periodSec = (double[])periodSec.Clone();
        }

        internal override void Modulate(Complex[] samples, double samplingRateHz, List<int> stepStarts, int firstIndex)
        {
            int[] steps = StepIndices(samples.Length, samplingRateHz, _periodSec, stepStarts, firstIndex);
            // Frequency follows the step each sample falls in, and ApplyFrequency keeps the phase
            // continuous across the hops.
            ApplyFrequency(samples, samplingRateHz, delegate (int k) { return _offsetHz[steps[k]]; });
        }
    }//End of class IQModulator_FM_Step

    [Serializable]
    public class IQModulator_FM_Chirp : IQModulator
    {
        public enum DeviationType
        {
            Up,
            Down
        }

        public IQModulator_FM_Chirp()
        {
            // ChirpDevHz is the full sweep span.
            ChirpDevHz = 10e6;
        }

        public double ChirpDevHz { get; set; }

        public DeviationType ChirpDirection { get; set; }

        internal override void Modulate(Complex[] samples, double samplingRateHz, List<int> stepStarts, int firstIndex)
        {
            double devHz = ChirpDirection == DeviationType.Up ? ChirpDevHz : -ChirpDevHz;
            ApplyFrequency(samples, samplingRateHz,
                delegate (int k) { return devHz * ((double)k / samples.Length - 0.5); });
        }
    }//End of class IQModulator_FM_Chirp

    [Serializable]
    public class IQModulator_BPSK : IQModulator
    {
        public IQModulator_BPSK()
        {
            PeriodSec = 100e-9;
        }

        public double PeriodSec { get; set; }

        internal override void Modulate(Complex[] samples, double samplingRateHz, List<int> stepStarts, int firstIndex)
        {
            // One bit per chip: phase 0 or π.
            ApplyPseudoRandomChips(samples, samplingRateHz, PeriodSec, 1, 0, Math.PI);
        }
    }//End of class IQModulator_BPSK

    [Serializable]
    public class IQModulator_QPSK : IQModulator
    {
        public IQModulator_QPSK()
        {
            PeriodSec = 100e-9;
        }

        public double PeriodSec { get; set; }

        internal override void Modulate(Complex[] samples, double samplingRateHz, List<int> stepStarts, int firstIndex)
        {
            // Two bits per chip: phases π/4, 3π/4, 5π/4 or 7π/4.
            ApplyPseudoRandomChips(samples, samplingRateHz, PeriodSec, 2, Math.PI / 4, Math.PI / 2);
        }
    }//End of class IQModulator_QPSK

    [Serializable]
    public class IQModulator_PSK_Barker : IQModulator
    {
        /// <summary>
        /// One code per allowed length; a '-' chip becomes bit 1, that is phase π.
        /// </summary>
        private static string[] _barkerCodes =
            { "+-", "++-", "++-+", "+++-+", "+++--+-", "+++---+--+-", "+++++--++-+-+" };
        private int _barkerCodeLength = 7;

        public int BarkerCodeLength
        {
            get { return _barkerCodeLength; }
            set
            {
                // The setter only accepts a length found in the table, which keeps the lookup in
                // Modulate from returning null.
                if (Array.Find(_barkerCodes, delegate (string code) { return code.Length == value; }) == null)
                    throw new InvalidParameterException("A Barker code is 2, 3, 4, 5, 7, 11 or 13 chips long, not " + value);
                _barkerCodeLength = value;
            }
        }

        internal override void Modulate(Complex[] samples, double samplingRateHz, List<int> stepStarts, int firstIndex)
        {
            string code = Array.Find(_barkerCodes, delegate (string c) { return c.Length == _barkerCodeLength; });
            // Chips are spread evenly over the whole pulse, whatever the sampling rate.
            ApplyEqualChips(samples, Array.ConvertAll(code.ToCharArray(), delegate (char chip) { return chip == '-' ? 1 : 0; }));
        }
    }//End of class IQModulator_PSK_Barker

    [Serializable]
    public class IQModulator_BPSK_Custom : IQModulator
    {
        private int[] _bits = { 1, 1, 0, 1 };

        public int[] GetBitsClone()
        {
            return (int[])_bits.Clone();
        }

        public void SetBits(int[] bits)
        {
            _bits = (int[])bits.Clone();
        }

        internal override void Modulate(Complex[] samples, double samplingRateHz, List<int> stepStarts, int firstIndex)
        {
            // The chip count is the number of bits, so chip length follows pulse length.
            ApplyEqualChips(samples, _bits);
        }
    }//End of class IQModulator_BPSK_Custom
}//End of namespace SolleTix.Engine
