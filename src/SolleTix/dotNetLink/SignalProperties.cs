/*
 * Passes signal settings through to an engine SignalProperties object. On write, the three dB
 * levels (amplitude, ALC level and modulation attenuation) are rounded to two decimals. The marker
 * event types are translated between the public EventType and the engine MarkerType in both
 * directions, and values outside the four known ones throw either way. BasebandFilterHz is
 * read-only here, and Copy delegates to the engine object's Copy.
 */
using System;

using SolleTix.Engine.Exceptions;
namespace MireRia
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SignalProperties
    {
        /// <summary>
        /// The engine object is shared, not owned, so writes through this wrapper change the
        /// engine's settings directly.
        /// </summary>
        private SolleTix.Engine.SignalProperties _properties = null;

        internal SignalProperties(SolleTix.Engine.SignalProperties properties)
        {
            _properties = properties;
        }

        public void Copy(SignalProperties copy)
        {
            _properties.Copy(copy._properties);
        }

        public double FrequencyHz
        {
            get { return _properties.FrequencyHz; }
            set { _properties.FrequencyHz = value; }
        }

        public double AmplitudeDBm
        {
            get { return _properties.AmplitudeDBm; }
            // Math.Round with two digits uses round-half-to-even. For example, -10.125 is stored
            // as -10.12 and -3.456 as -3.46, so reading back may not equal what was written.
            set { _properties.AmplitudeDBm = Math.Round(value, 2); }
        }

        public double SamplingRateHz
        {
            get { return _properties.SamplingRateHz; }
            set { _properties.SamplingRateHz = value; }
        }

        public double BasebandFilterHz
        {
            get { return _properties.BasebandFilterHz; }
        }

        public bool MarkerPolarityPositive
        {
            get { return _properties.MarkerPolarityPos; }
            set { _properties.MarkerPolarityPos = value; }
        }

        public bool PulseModulatorOn
        {
            get { return _properties.PulseModulatorOn; }
            set { _properties.PulseModulatorOn = value; }
        }

        public bool ALC_Active
        {
            get { return _properties.ALCActive; }
            set { _properties.ALCActive = value; }
        }

        public double ALCLeveldBm
        {
            get { return _properties.ALCLeveldBm; }
            // The ALC level is rounded the same way as amplitude.
            set { _properties.ALCLeveldBm = Math.Round(value, 2); }
        }

        public double Attenuation
        {
            get { return _properties.Attenuation; }
            set { _properties.Attenuation = value; }
        }

        public bool AttenuatorHold
        {
            get { return _properties.AttenuatorHold; }
            set { _properties.AttenuatorHold = value; }
        }

        public string Description
        {
            get { return _properties.Description; }
            set { _properties.Description = value; }
        }

        public double ModAttenuationDB
        {
            get { return _properties.ModAttenuation; }
            // The public name has a DB suffix, and the value is rounded to two decimals like the
            // other levels.
            set { _properties.ModAttenuation = Math.Round(value, 2); }
        }

        public EventType Event1
        {
            get { return EnumFromEngine(_properties.MarkerTypeEvent1); }
            set { _properties.MarkerTypeEvent1 = EnumToEngine(value); } //input valid enum check is in EnumToEngine method.
        }

        public EventType Event2
        {
            get { return EnumFromEngine(_properties.MarkerTypeEvent2); }
            set { _properties.MarkerTypeEvent2 = EnumToEngine(value); }//input valid enum check is in EnumToEngine method.
        }

        public EventType Event3
        {
            get { return EnumFromEngine(_properties.MarkerTypeEvent3); }
            set { _properties.MarkerTypeEvent3 = EnumToEngine(value); }//input valid enum check is in EnumToEngine method.
        }

        /// <summary>
        /// Maps PulseStart to the profile event, SweepStep to the modulation event, and CustomIQ
        /// and None to their matching values. An EventType made by casting an undefined number
        /// throws.
        /// </summary>
        private SolleTix.Engine.SignalProperties.MarkerType EnumToEngine(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.PulseStart:
                    return SolleTix.Engine.SignalProperties.MarkerType.PROFILE_EVENT;
                case EventType.SweepStep:
                    return SolleTix.Engine.SignalProperties.MarkerType.MODULATION_EVENT;
                case EventType.CustomIQ:
                    return SolleTix.Engine.SignalProperties.MarkerType.CUSTIOMIQ_EVNET;
                case EventType.None:
                    return SolleTix.Engine.SignalProperties.MarkerType.NONE;
                default:
                    throw new InvalidEventEnumValueException();
            }
        }

        /// <summary>
        /// This is the exact inverse of EnumToEngine. An engine marker value outside these four
        /// makes the Event getters throw.
        /// </summary>
        private EventType EnumFromEngine(SolleTix.Engine.SignalProperties.MarkerType markerType)
        {
            switch (markerType)
            {
                case SolleTix.Engine.SignalProperties.MarkerType.PROFILE_EVENT:
                    return EventType.PulseStart;
                case SolleTix.Engine.SignalProperties.MarkerType.MODULATION_EVENT:
                    return  EventType.SweepStep;
                case SolleTix.Engine.SignalProperties.MarkerType.CUSTIOMIQ_EVNET:
                    return EventType.CustomIQ;
                case SolleTix.Engine.SignalProperties.MarkerType.NONE:
                    return EventType.None;
                default:
                    throw new InvalidEventEnumValueException();
            }
        }

    }//End of class SignalProperties
}//End of namespace MireRia
