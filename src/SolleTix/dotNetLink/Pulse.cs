/*
 * Exposes one pulse library element's envelope shape and IQ modulation through two type switches
 * and typed get/set pairs. The wrapper holds one instance of each envelope generator and each IQ
 * modulator. Setting PulseType or ModulationType plugs the matching held instance into the
 * element's pulse generator, so a type that is not active keeps its parameters and brings them
 * back when it is chosen again. Each typed getter or setter first casts the generator's active
 * shape or modulation and throws if it is a different type, so callers must pick the type before
 * touching its parameters. Copy clones another wrapper's held instances and its active shape and
 * modulation.
 */
using System;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;

namespace MireRia
{
    /// <summary>
    /// COM interop generates no automatic class interface for this class.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Pulse
    {
        /// <summary>
        /// The element owns the name and the pulse generator. Every property and method below reads
        /// or writes through its RefPulseGenerator.
        /// </summary>
        private PulseGeneratorLibraryElement _pulse;

        /// <summary>
        /// Held modulators, one for each ModulationType except None. The ModulationType setter
        /// assigns these same objects to the generator, so typed setters edit these fields while
        /// their type is active.
        /// </summary>
        private IQModulator_AM_Step _modAMStep = new IQModulator_AM_Step();
        private IQModulator_BPSK _modBPSK = new IQModulator_BPSK();
        private IQModulator_QPSK _modQPSK = new IQModulator_QPSK();
        private IQModulator_PSK_Barker _modBarker = new IQModulator_PSK_Barker();
        private IQModulator_FM_Chirp _modFMChirp = new IQModulator_FM_Chirp();
        private IQModulator_FM_Step _modFMStep = new IQModulator_FM_Step();
        private IQModulator_BPSK_Custom _modCustomBPSK = new IQModulator_BPSK_Custom();

        /// <summary>
        /// Held envelopes, one for each PulseType. Until the first real type change, the
        /// generator's shape is whatever the element already held, not one of these instances.
        /// </summary>
        private EnvelopeGenerator_CustomIQ _envelopeCustomIQ = new EnvelopeGenerator_CustomIQ();
        private EnvelopeGenerator_Trapezoidal _envelopeTrapezoidal = new EnvelopeGenerator_Trapezoidal();
        private EnvelopeGenerator_RaisedCosine _envelopeRaisedCosine = new EnvelopeGenerator_RaisedCosine();
        private EnvelopeGenerator_CustomProfile _envelopeCustomProfile = new EnvelopeGenerator_CustomProfile();
        /// <summary>
        /// Each wrapper starts with freshly constructed held generators, even when it wraps an
        /// element that another wrapper already uses.
        /// </summary>
        internal Pulse(PulseGeneratorLibraryElement pulse)
        {
            _pulse = pulse;
        }

        public void Copy(Pulse copy)
        {
            //copy modulation parameters as the pulse library actually always holds these modulation related values
            _envelopeCustomIQ = copy._envelopeCustomIQ.Clone() as EnvelopeGenerator_CustomIQ;
            _envelopeTrapezoidal = copy._envelopeTrapezoidal.Clone() as EnvelopeGenerator_Trapezoidal;
            _envelopeRaisedCosine = copy._envelopeRaisedCosine.Clone() as EnvelopeGenerator_RaisedCosine;
            _envelopeCustomProfile = copy._envelopeCustomProfile.Clone() as EnvelopeGenerator_CustomProfile;
            _modAMStep = copy._modAMStep.Clone() as IQModulator_AM_Step;
            _modBPSK = copy._modBPSK.Clone() as IQModulator_BPSK;
            _modQPSK = copy._modQPSK.Clone() as IQModulator_QPSK;
            _modBarker = copy._modBarker.Clone() as IQModulator_PSK_Barker;
            _modFMChirp = copy._modFMChirp.Clone() as IQModulator_FM_Chirp;
            _modFMStep = copy._modFMStep.Clone() as IQModulator_FM_Step;
            _modCustomBPSK = copy._modCustomBPSK.Clone() as IQModulator_BPSK_Custom;

            //the library holds the current shape and modulation; the setters below skip a same type
            _pulse.RefPulseGenerator.ShapeGenerator = copy._pulse.RefPulseGenerator.ShapeGenerator.Clone();
            // Modulation is null when the type is None, so it is cloned only when present.
            IQModulator modulation = copy._pulse.RefPulseGenerator.Modulation;
            _pulse.RefPulseGenerator.Modulation = modulation == null ? null : modulation.Clone();

            // If the cloned shape and modulation have the same types as the copy's, these setters
            // stop at their equality checks. The clones then stay active rather than the held
            // instances.
            PulseType = copy.PulseType;
            ModulationType = copy.ModulationType;
        }

        public string Name
        {
            get { return _pulse.Name; }
            set { _pulse.Name = value; }
        }

        public PulseType PulseType
        {
            get
            {
                // Matching is on the exact runtime type, so any other shape type, including a
                // subclass of one of these, throws.
                Type t = _pulse.RefPulseGenerator.ShapeGenerator.GetType();
                if (t == typeof(EnvelopeGenerator_CustomIQ))
                    return PulseType.CustomIQ;
                else if (t == typeof(EnvelopeGenerator_CustomProfile))
                    return PulseType.CustomProfile;
                else if (t == typeof(EnvelopeGenerator_RaisedCosine))
                    return PulseType.RaisedCosine;
                else if (t == typeof(EnvelopeGenerator_Trapezoidal))
                    return PulseType.Trapezoidal;
                else
                    throw new InvalidPulseEnumValueException();
            }
            set
            {
                // Returning early keeps the active generator. Without it, re-selecting the current
                // type would replace a library-supplied shape with the held instance and drop its
                // settings.
                if (PulseType == value)
                    return;


                // The previous shape is only detached. If it was a held instance, its parameters
                // stay in its field for a later switch back.
                switch (value)
                {
                    case PulseType.CustomProfile:
                        _pulse.RefPulseGenerator.ShapeGenerator = _envelopeCustomProfile;
                        break;
                    case PulseType.CustomIQ:
                        _pulse.RefPulseGenerator.ShapeGenerator = _envelopeCustomIQ;
                        break;
                    case PulseType.RaisedCosine:
                        _pulse.RefPulseGenerator.ShapeGenerator = _envelopeRaisedCosine;
                        break;
                    case PulseType.Trapezoidal:
                        _pulse.RefPulseGenerator.ShapeGenerator = _envelopeTrapezoidal;
                        break;
                    default:
                        throw new InvalidPulseEnumValueException();
                }
            }
        }

        public ModulationType ModulationType
        {
            get
            {
                // A null modulation is how None is stored, so it must be checked before calling
                // GetType.
                if (_pulse.RefPulseGenerator.Modulation == null)
                    return ModulationType.None;

                Type t = _pulse.RefPulseGenerator.Modulation.GetType();
                if (t == typeof(IQModulator_AM_Step))
                    return ModulationType.AM;
                else if (t == typeof(IQModulator_PSK_Barker))
                    return ModulationType.Barker;
                else if (t == typeof(IQModulator_BPSK))
                    return ModulationType.BPSK;
                else if (t == typeof(IQModulator_QPSK))
                    return ModulationType.QPSK;
                else if (t == typeof(IQModulator_FM_Chirp))
                    return ModulationType.Chirp;
                else if (t == typeof(IQModulator_FM_Step))
                    return ModulationType.FM;
                else if (t == typeof(IQModulator_BPSK_Custom))
                    return ModulationType.CustomBPSK;
                else
                    throw new InvalidModulationEnumValueException();
            }
            set
            {
                // The same early return as PulseType keeps an active modulator that did not come
                // from the held fields.
                if (ModulationType == value)
                    return;

                switch (value)
                {
                    case ModulationType.AM:
                        _pulse.RefPulseGenerator.Modulation = _modAMStep;
                        break;
                    case ModulationType.Barker:
                        _pulse.RefPulseGenerator.Modulation = _modBarker;  
                        break;
                    case ModulationType.BPSK:
                        _pulse.RefPulseGenerator.Modulation = _modBPSK;
                        break;
                    case ModulationType.Chirp:
                        _pulse.RefPulseGenerator.Modulation = _modFMChirp;
                        break;
                    case ModulationType.FM:
                        _pulse.RefPulseGenerator.Modulation = _modFMStep;
                        break;
                    case ModulationType.None:
                        // Clearing to None leaves every held modulator's parameters intact.
                        _pulse.RefPulseGenerator.Modulation = null;
                        break;
                    case ModulationType.QPSK:
                        _pulse.RefPulseGenerator.Modulation = _modQPSK;
                        break;
                    case ModulationType.CustomBPSK:
                        _pulse.RefPulseGenerator.Modulation = _modCustomBPSK;
                        break;
                    default:
                        throw new InvalidModulationEnumValueException();
                }
            }
        }

        #region Pulse Type Setting and Getting
        /// <summary>
        /// Reads the trapezoid template's rise, fall and width times plus the width jitter
        /// settings. It throws unless the active shape is trapezoidal.
        /// </summary>
        public void GetEnvelopeTrapezoidal(out double RiseTime_Sec, out double FallTime_Sec, out double Width_Sec, out JitterType WidthJitterType, out double JitterDev_Sec)
        {
            var et = _pulse.RefPulseGenerator.ShapeGenerator as EnvelopeGenerator_Trapezoidal;
            if (et == null)
                throw new NotCurrentPulseType("Trapezoidal");

            RiseTime_Sec = et.Template.RiseTimeSec;
            FallTime_Sec = et.Template.FallTimeSec;
            Width_Sec = et.Template.WidthTimeAt100_Sec;
            // The enum cast goes by numeric value, so the public JitterType and the engine's
            // JitterType must keep the same numbering.
            WidthJitterType = (JitterType)et.WidthJitterType;
            JitterDev_Sec = et.WidthJitterDevSec;
        }

        public void SetEnvelopeTrapezoidal(double RiseTime_Sec, double FallTime_Sec, double Width_Sec, JitterType WidthJitterType, double JitterDev_Sec)
        {
            var et = _pulse.RefPulseGenerator.ShapeGenerator as EnvelopeGenerator_Trapezoidal;
            if (et == null)
                throw new NotCurrentPulseType("Trapezoidal");

            // Rise, fall and width go in as one call, and jitter type and deviation are set
            // afterwards.
            et.Template.SetProfileParams(RiseTime_Sec, FallTime_Sec, Width_Sec);
            et.WidthJitterType = (SolleTix.Engine.EnvelopeGenerator_Std.JitterType)WidthJitterType;
            et.WidthJitterDevSec = JitterDev_Sec;
        }

        /// <summary>
        /// Raised cosine uses the same template fields and jitter settings as the trapezoid, read
        /// from its own generator type.
        /// </summary>
        public void GetEnvelopeRaisedCosine(out double RiseTime_Sec, out double FallTime_Sec, out double Width_Sec, out JitterType WidthJitterType, out double JitterDev_Sec)
        {
            var et = _pulse.RefPulseGenerator.ShapeGenerator as EnvelopeGenerator_RaisedCosine;
            if (et == null)
                throw new NotCurrentPulseType("Raised Cosine");

            RiseTime_Sec = et.Template.RiseTimeSec;
            FallTime_Sec = et.Template.FallTimeSec;
            Width_Sec = et.Template.WidthTimeAt100_Sec;
            WidthJitterType = (JitterType)et.WidthJitterType;
            JitterDev_Sec = et.WidthJitterDevSec;
        }

        /// <summary>
        /// The cast and parameter order mirror SetEnvelopeTrapezoidal.
        /// </summary>
        public void SetEnvelopeRaisedCosine(double RiseTime_Sec, double FallTime_Sec, double Width_Sec, JitterType WidthJitterType, double JitterDev_Sec)
        {
            var et = _pulse.RefPulseGenerator.ShapeGenerator as EnvelopeGenerator_RaisedCosine;
            if (et == null)
                throw new NotCurrentPulseType("Raised Cosine");

            et.Template.SetProfileParams(RiseTime_Sec, FallTime_Sec, Width_Sec);
            et.WidthJitterType = (SolleTix.Engine.EnvelopeGenerator_Std.JitterType)WidthJitterType;
            et.WidthJitterDevSec = JitterDev_Sec;
        }

        /// <summary>
        /// A custom profile is a sampled amplitude array plus its sampling rate, both read from the
        /// template.
        /// </summary>
        public void GetEnvelopeCustom(out double SamplingRate_Hz, out double[] Amplitude)
        {
            var et = _pulse.RefPulseGenerator.ShapeGenerator as EnvelopeGenerator_CustomProfile;
            if (et == null)
                throw new NotCurrentPulseType("Custom Envelope");

            SamplingRate_Hz = et.Template.SamplingRateHz;
            Amplitude = et.Template.GetDataClone();
        }

        /// <summary>
        /// The rate is set before the data here, while SetCustomIQ sets the data first.
        /// </summary>
        public void SetEnvelopeCustom(double SamplingRate_Hz, double[] Amplitude)
        {
            var et = _pulse.RefPulseGenerator.ShapeGenerator as EnvelopeGenerator_CustomProfile;
            if (et == null)
                throw new NotCurrentPulseType("Custom Envelope");

            et.Template.SamplingRateHz = SamplingRate_Hz;
            et.Template.SetData(Amplitude);
        }
        #endregion

        #region Custom IQ Setting and Getting

        /// <summary>
        /// Custom IQ lives in the shape slot, not the modulation slot, so it needs
        /// PulseType.CustomIQ, not a modulation type.
        /// </summary>
        public void GetCustomIQ(out double SamplingRate_Hz, out double[] I, out double[] Q)
        {
            var et = _pulse.RefPulseGenerator.ShapeGenerator as EnvelopeGenerator_CustomIQ;
            if (et == null)
                throw new NotCurrentPulseType("Custom IQ");

            SamplingRate_Hz = et.Template.SamplingRateHz;
            I = et.Template.GetIClone();
            Q = et.Template.GetQClone();
        }

        public void SetCustomIQ(double SamplingRate_Hz, double[] I, double[] Q)
        {
            var et = _pulse.RefPulseGenerator.ShapeGenerator as EnvelopeGenerator_CustomIQ;
            if (et == null)
                throw new NotCurrentPulseType("Custom IQ");

            et.Template.SetIQData(I, Q);
            et.Template.SamplingRateHz = SamplingRate_Hz;
        }
        #endregion


        #region Modulation AM Step Setting and Getting

        /// <summary>
        /// Scale_dB is built by querying each step in dB. For example, NSteps 3 gives three values
        /// from GetDBScaleAt(0), (1) and (2). Periods come from their own array.
        /// </summary>
        public void GetModulationAMStep(out double[] Period_Second, out double[] Scale_dB)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_AM_Step;
            if (mod == null)
                throw new NotCurrentModulationType("AM Step");

            int n = mod.NSteps;

            Scale_dB = new double[n];
            for(int i = 0; i < n; ++i)
                Scale_dB[i] = mod.GetDBScaleAt(i);

            Period_Second = mod.GetPeriodSecClone();
        }

        public void SetModulationAMStep(double[] Period_Second, double[] Scale_dB)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_AM_Step;
            if (mod == null)
                throw new NotCurrentModulationType("AM Step");

            // The engine takes scales before periods, which is the reverse of this method's
            // parameter order. DB marks the scale values as decibels.
            mod.SetAMSteps(Scale_dB, Period_Second, IQModulator_AM.ScaleType.DB);
        }
        #endregion

        #region Modulation FM Setting and Getting
        public void GetModulationFMStep(out double[] Period_Second, out double[] FrequencyOffset_Hz)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_FM_Step;
            if (mod == null)
               throw new NotCurrentModulationType("FM Step");

            // Offsets and periods come from two separate arrays.
            FrequencyOffset_Hz = mod.GetOffsetHzClone();
            Period_Second = mod.GetOffsetPeriodSecClone();
        }

        public void SetModulationFMStep(double[] Period_Second, double[] FrequencyOffset_Hz)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_FM_Step;
            if (mod == null)
                throw new NotCurrentModulationType("FM Step");

            // SetFMStep also takes offsets before periods, reversed from this method's parameters.
            mod.SetFMStep(FrequencyOffset_Hz, Period_Second);
        }

        public void GetModulationFMChirp(out double ChirpDeviation_Hz, out FMChirpDeviationType DeviationType)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_FM_Chirp;
            if (mod == null)
                throw new NotCurrentModulationType("FM Chirp");

            ChirpDeviation_Hz = mod.ChirpDevHz;
            // ChirpDirection is cast by numeric value into FMChirpDeviationType, so both enums
            // must share numbering.
            DeviationType = (FMChirpDeviationType)mod.ChirpDirection;
        }

        public void SetModulationFMChirp(double ChirpDeviation_Hz, FMChirpDeviationType DeviationType)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_FM_Chirp;
            if (mod == null)
                throw new NotCurrentModulationType("FM Chirp");

            mod.ChirpDevHz = ChirpDeviation_Hz;
            // The reverse cast relies on the same numbering.
            mod.ChirpDirection = (IQModulator_FM_Chirp.DeviationType)DeviationType;
        }

        #endregion

        #region Modulation Custom BPSK Setting and Getting
        public void GetModulationCustomBPSK(out int[] Pattern)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_BPSK_Custom;
            if (mod == null)
                throw new NotCurrentModulationType("Custom BPSK");
            // The pattern is returned as int values, one per bit.
            Pattern = mod.GetBitsClone();
        }

        public void SetModulationCustomBPSK(int[] Pattern)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_BPSK_Custom;
            if (mod == null)
                throw new NotCurrentModulationType("Custom BPSK");

            // No length or value check is made here before the bits are handed to the modulator.
            mod.SetBits(Pattern);
        }
        #endregion

        #region Modulation BPSK Setting and Getting
        public void GetModulationBPSK(out double StepSize_Second)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_BPSK;
            if (mod == null)
                throw new NotCurrentModulationType("BPSK");

            // The public step size is the modulator's PeriodSec.
            StepSize_Second = mod.PeriodSec;
        }

        public void SetModulationBPSK(double StepSize_Second)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_BPSK;
            if (mod == null)
                throw new NotCurrentModulationType("BPSK");

            mod.PeriodSec = StepSize_Second;
        }
        #endregion

        #region Modulation QPSK Setting and Getting

        public void GetModulationQPSK(out double StepSize_Second)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_QPSK;
            if (mod == null)
                throw new NotCurrentModulationType("QPSK");

            // QPSK exposes the same single PeriodSec setting as BPSK, read from its own modulator
            // type.
            StepSize_Second = mod.PeriodSec;
        }

        public void SetModulationQPSK(double StepSize_Second)
        {

            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_QPSK;
            if (mod == null)
                throw new NotCurrentModulationType("QPSK");

            mod.PeriodSec = StepSize_Second;
        }
        #endregion

        #region Modulation Barker Setting and Getting

        public void GetModulationBarker(out int CodeLength)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_PSK_Barker;
            if (mod == null)
                throw new NotCurrentModulationType("Barker");

            // The code length passes straight through in both directions, and no range check is
            // made here.
            CodeLength = mod.BarkerCodeLength;
        }

        public void SetModulationBarker(int CodeLength)
        {
            var mod = _pulse.RefPulseGenerator.Modulation as IQModulator_PSK_Barker;
            if (mod == null)
                throw new NotCurrentModulationType("Barker");

            mod.BarkerCodeLength = CodeLength;
        }
        #endregion
    }//End of class Pulse
}//End of namespace MireRia
