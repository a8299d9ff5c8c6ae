/*
 * Holds one pattern's RF and waveform settings, which are sent to the generator on download, and
 * chooses which event list drives each of the three marker outputs.
 */
using System;

namespace SolleTix.Engine
{
    [Serializable]
    public class SignalProperties
    {
        /// <summary>
        /// The values, 0 to 3, index the event lists built during a download.
        /// </summary>
        public enum MarkerType
        {
            NONE,
            PROFILE_EVENT,
            MODULATION_EVENT,
            CUSTIOMIQ_EVNET
        }

        public SignalProperties()
        {
            FrequencyHz = 1e9;
            AmplitudeDBm = -10;
            SamplingRateHz = 100e6;
            MarkerPolarityPos = true;
            Description = "";
            // Event2 and Event3 stay NONE, the enum's zero, so their markers get no events.
            MarkerTypeEvent1 = MarkerType.PROFILE_EVENT;
        }

        public double FrequencyHz { get; set; }

        public double AmplitudeDBm { get; set; }

        public double SamplingRateHz { get; set; }

        public double BasebandFilterHz
        {
            // Derived, not stored: 100 MHz gives 40 MHz and 50 MHz gives 20 MHz.
            get { return 0.4 * SamplingRateHz; }
        }

        public bool MarkerPolarityPos { get; set; }

        public bool PulseModulatorOn { get; set; }

        public bool ALCActive { get; set; }

        public double ALCLeveldBm { get; set; }

        public double Attenuation { get; set; }

        public bool AttenuatorHold { get; set; }

        public string Description { get; set; }

        public double ModAttenuation { get; set; }

        public MarkerType MarkerTypeEvent1 { get; set; }

        public MarkerType MarkerTypeEvent2 { get; set; }

        public MarkerType MarkerTypeEvent3 { get; set; }

        public void Copy(SignalProperties other)
        {
            // All fields are values or strings, so the shallow field copy shares nothing that can
            // change.
            PulseBuildingProject.CopySerializedFields(this, other);
        }
    }//End of class SignalProperties
}//End of namespace SolleTix.Engine
