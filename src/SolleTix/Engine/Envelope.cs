/*
 * Envelope generators turn a pulse template into complex baseband samples at a requested sampling
 * rate. The trapezoidal and raised-cosine kinds build a rise, a flat top and a fall from an
 * Envelope_Std template, and draw a fresh jittered width on each MakeSamples call from the
 * caller's Random. The custom kinds store amplitude or I/Q arrays at their own rate and linearly
 * resample them to the requested one. Each generator owns one template and hands out that same
 * instance, so callers edit the generator through it.
 */
using System;
using System.Numerics;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    [Serializable]
    public abstract class EnvelopeGenerator
    {
        /// <summary>
        /// The result is typed as the base class; cast it back to reach a subclass's Template.
        /// </summary>
        public EnvelopeGenerator Clone()
        {
            return PulseBuildingProject.DeepCopy(this);
        }

        // The pulse's complex samples at the given sampling rate.
        internal abstract Complex[] MakeSamples(double samplingRateHz, Random random);

        // Data taken at fromRateHz, resampled to toRateHz by linear interpolation.
        protected static double[] Resample(double[] data, double fromRateHz, double toRateHz)
        {
            // Output length scales with the rate ratio, e.g. 4 samples at 100 MHz become round(4 *
            // 250 / 100) = 10 samples at 250 MHz; empty data gives an empty result.
            double[] result = new double[(int)Math.Round(data.Length * toRateHz / fromRateHz)];
            for (int k = 0; k < result.Length; k++)
            {
                // Position in source-sample units, e.g. k = 3 at 100 MHz to 250 MHz gives 1.2, so
                // the result is data[1] + 0.2 * (data[2] - data[1]).
                double position = k * fromRateHz / toRateHz;
                // Both neighbours are clamped to the last sample, so positions past the end repeat
                // that sample instead of extrapolating.
                int index = Math.Min((int)position, data.Length - 1);
                int next = Math.Min(index + 1, data.Length - 1);
                result[k] = data[index] + (data[next] - data[index]) * (position - index);
            }
            return result;
        }
    }//End of class EnvelopeGenerator

    [Serializable]
    public class Envelope_Std
    {
        public double RiseTimeSec { get; private set; }

        public double FallTimeSec { get; private set; }

        public double WidthTimeAt100_Sec { get; private set; }

        public void SetProfileParams(double riseTimeSec, double fallTimeSec, double widthTimeAt100_Sec)
        {
            RiseTimeSec = riseTimeSec;
            FallTimeSec = fallTimeSec;
            WidthTimeAt100_Sec = widthTimeAt100_Sec;
        }
    }//End of class Envelope_Std

    [Serializable]
    public abstract class EnvelopeGenerator_Std : EnvelopeGenerator
    {
        public enum JitterType
        {
            None,
            Uniform,
            Gaussian
        }

        private Envelope_Std _template = new Envelope_Std();

        protected EnvelopeGenerator_Std()
        {
            // Defaults: 50 ns rise and fall around a 1 µs flat top.
            _template.SetProfileParams(50e-9, 50e-9, 1e-6);
        }

        /// <summary>
        /// Returns the generator's own template, so SetProfileParams on it changes this generator.
        /// </summary>
        public Envelope_Std Template
        {
            get { return _template; }
        }

        /// <summary>
        /// Cast to the namespace-level JitterType in MakeSamples by underlying value; both enums
        /// list None, Uniform, Gaussian in the same order.
        /// </summary>
        public JitterType WidthJitterType { get; set; }

        public double WidthJitterDevSec { get; set; }

        // The rising edge at x, from 0 (its foot) to 1 (its top); the falling edge is its mirror.
        protected abstract double Edge(double x);

        // Jittered anew: within +-devSec (Uniform) or with standard deviation devSec (Gaussian); never below 0.
        internal static double Jitter(double valueSec, SolleTix.Engine.JitterType type, double devSec, Random random)
        {
            // The Gaussian case is a Box-Muller draw; 1 - NextDouble() lies in (0, 1], so the
            // logarithm never sees zero.
            if (type == SolleTix.Engine.JitterType.Uniform)
                valueSec += devSec * (2 * random.NextDouble() - 1);
            else if (type == SolleTix.Engine.JitterType.Gaussian)
                valueSec += devSec * Math.Sqrt(-2 * Math.Log(1 - random.NextDouble()))
                    * Math.Cos(2 * Math.PI * random.NextDouble());
            return Math.Max(0, valueSec);
        }

        internal override Complex[] MakeSamples(double samplingRateHz, Random random)
        {
            double riseSec = _template.RiseTimeSec;
            // Only the flat-top width is jittered; rise and fall always keep their template
            // values.
            double widthSec = Jitter(_template.WidthTimeAt100_Sec,
                (SolleTix.Engine.JitterType)WidthJitterType, WidthJitterDevSec, random);
            double totalSec = riseSec + widthSec + _template.FallTimeSec;
            // E.g. 50 ns + 1 µs + 50 ns at 100 MHz gives round(1.1e-6 * 100e6) = 110 samples.
            Complex[] samples = new Complex[(int)Math.Round(totalSec * samplingRateHz)];
            for (int k = 0; k < samples.Length; k++)
            {
                double t = k / samplingRateHz;
                // With a zero rise time no t is below it, so the rising edge is skipped and never
                // divides by zero.
                if (t < riseSec)
                    samples[k] = Edge(t / riseSec);
                else if (t < riseSec + widthSec)
                    samples[k] = 1;
                else
                    samples[k] = Edge((totalSec - t) / _template.FallTimeSec);
            }
            return samples;
        }
    }//End of class EnvelopeGenerator_Std

    [Serializable]
    public class EnvelopeGenerator_Trapezoidal : EnvelopeGenerator_Std
    {
        protected override double Edge(double x)
        {
            return x;
        }
    }//End of class EnvelopeGenerator_Trapezoidal

    [Serializable]
    public class EnvelopeGenerator_RaisedCosine : EnvelopeGenerator_Std
    {
        protected override double Edge(double x)
        {
            // Cosine taper: 0 at x = 0, 0.5 at x = 0.5 and 1 at x = 1.
            return 0.5 - 0.5 * Math.Cos(Math.PI * x);
        }
    }//End of class EnvelopeGenerator_RaisedCosine

    [Serializable]
    public class Envelope_CustomProfile
    {
        /// <summary>
        /// Until SetData is called the profile is empty and MakeSamples returns no samples.
        /// </summary>
        private double[] _data = new double[0];

        public Envelope_CustomProfile()
        {
            SamplingRateHz = 100e6;
        }

        public double SamplingRateHz { get; set; }

        public void SetData(double[] data)
        {
            // Stores a copy, so later changes to the caller's array do not reach the template.
            _data = (double[])data.Clone();
        }

        public double[] GetDataClone()
        {
            return (double[])_data.Clone();
        }
    }//End of class Envelope_CustomProfile

    [Serializable]
    public class EnvelopeGenerator_CustomProfile : EnvelopeGenerator
    {
        private Envelope_CustomProfile _template = new Envelope_CustomProfile();

        public Envelope_CustomProfile Template
        {
            get { return _template; }
        }

        internal override Complex[] MakeSamples(double samplingRateHz, Random random)
        {
            // The template is resampled from its own rate (100 MHz by default) to the requested
            // one.
            double[] amplitude = Resample(_template.GetDataClone(), _template.SamplingRateHz, samplingRateHz);
            // The profile becomes the real part only; Q is zero throughout.
            return Array.ConvertAll(amplitude, delegate (double a) { return (Complex)a; });
        }
    }//End of class EnvelopeGenerator_CustomProfile

    [Serializable]
    public class Envelope_CustomIQ
    {
        private double[] _i = new double[0];
        private double[] _q = new double[0];

        public Envelope_CustomIQ()
        {
            SamplingRateHz = 100e6;
        }

        public double SamplingRateHz { get; set; }

        public void SetIQData(double[] i, double[] q)
        {
            // Equal lengths keep the two resampled arrays equal in length, which the pairing loop
            // in EnvelopeGenerator_CustomIQ.MakeSamples relies on.
            if (i.Length != q.Length)
                throw new InvalidParameterException("I and Q must hold as many samples");
            _i = (double[])i.Clone();
            _q = (double[])q.Clone();
        }

        public double[] GetIClone()
        {
            return (double[])_i.Clone();
        }

        public double[] GetQClone()
        {
            return (double[])_q.Clone();
        }
    }//End of class Envelope_CustomIQ

    [Serializable]
    public class EnvelopeGenerator_CustomIQ : EnvelopeGenerator
    {
        private Envelope_CustomIQ _template = new Envelope_CustomIQ();

        public Envelope_CustomIQ Template
        {
            get { return _template; }
        }

        internal override Complex[] MakeSamples(double samplingRateHz, Random random)
        {
            double[] i = Resample(_template.GetIClone(), _template.SamplingRateHz, samplingRateHz);
            double[] q = Resample(_template.GetQClone(), _template.SamplingRateHz, samplingRateHz);
            Complex[] samples = new Complex[i.Length];
            for (int k = 0; k < samples.Length; k++)
                samples[k] = new Complex(i[k], q[k]);
            return samples;
        }
    }//End of class EnvelopeGenerator_CustomIQ
}//End of namespace SolleTix.Engine
