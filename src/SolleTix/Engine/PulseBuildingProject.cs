/*
 * Keeps a project's pulse and pattern libraries together with its correction and event settings,
 * saves and loads them as a data-contract file, and turns a named pattern into a waveform for the
 * signal generator. Save, SaveAs, Load and DeepCopy use one serializer setup with the same known
 * types. New and Load replace the serialized fields in place through CopySerializedFields, so
 * references to this object stay valid and the instruments in SG and SA stay connected. A download
 * first verifies the pattern tree, then asks the pattern for samples and event indexes, packs the
 * events into marker bytes and sends the waveform and settings; Play then starts it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using System.Runtime.Serialization;
using Agilent.SSPGU.Hardware;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    public static class StringResource
    {
        public const string CannotFindPattern = "Cannot find pattern";
        public const string CannotFindPulse = "Cannot find pulse";
        public const string Space = " ";
        public const string NoSignalGenerator = "No signal generator is connected";
    }//End of class StringResource

    /// <summary>
    /// Problems found while verifying a pattern; no problems means success. Descriptions returns
    /// the live list, so callers add problems to it directly.
    /// </summary>
    public class VerifyResultCollection
    {
        private List<string> _descriptions = new List<string>();

        public bool IsSucceed
        {
            get { return _descriptions.Count == 0; }
        }

        public int Count
        {
            get { return _descriptions.Count; }
        }

        public List<string> Descriptions
        {
            get { return _descriptions; }
        }
    }//End of class VerifyResultCollection

    [Serializable]
    public class PulseBuildingProject
    {
        /// <summary>
        /// IsModelSupported compares against these exactly, case included.
        /// </summary>
        private static string[] _supportedModels = { "N5182A", "N5182B", "E4438C", "E8267D" };
        /// <summary>
        /// Where a base type is declared, the serializer accepts only the derived envelope and
        /// modulator types listed here, so writing an unlisted one fails.
        /// </summary>
        private static Type[] _knownTypes =
        {
            typeof(EnvelopeGenerator_Trapezoidal), typeof(EnvelopeGenerator_RaisedCosine),
            typeof(EnvelopeGenerator_CustomProfile), typeof(EnvelopeGenerator_CustomIQ),
            typeof(IQModulator_AM_Step), typeof(IQModulator_FM_Step), typeof(IQModulator_FM_Chirp),
            typeof(IQModulator_BPSK), typeof(IQModulator_QPSK), typeof(IQModulator_PSK_Barker),
            typeof(IQModulator_BPSK_Custom)
        };

        private PulseGeneratorLibrary _pulseLibrary = new PulseGeneratorLibrary();
        private PatternLibrary _patternLibrary = new PatternLibrary();
        /// <summary>
        /// Not written to the file; New, SaveAs and Load set it.
        /// </summary>
        [NonSerialized]
        private string _projectFileName = "";

        #region Properties
        public PulseGeneratorLibrary RefPulseLibrary
        {
            get { return _pulseLibrary; }
        }

        public PatternLibrary RefPatternLibrary
        {
            get { return _patternLibrary; }
        }

        public bool EnableIQImbalanceCorrection { get; set; }

        public bool EnableRFFlatCorrection { get; set; }

        public bool PersistCal { get; set; }

        public double EventDelaySec { get; set; }

        public string ProjectFileName
        {
            get { return _projectFileName; }
        }

        /// <summary>
        /// Instrument handles are not saved, and New and Load leave them as they are because
        /// CopySerializedFields skips non-serialized fields.
        /// </summary>
        [field: NonSerialized]
        public SignalGenerator SG { get; set; }

        [field: NonSerialized]
        public SpectrumAnalyzer SA { get; set; }
        #endregion

        #region Project Files
        public void New(string fileName)
        {
            // Resets libraries and settings in place by taking them from a fresh project, so
            // nothing is shared with the earlier state.
            CopySerializedFields(this, new PulseBuildingProject());
            _projectFileName = fileName;
        }

        public void Save()
        {
            // File.Create overwrites an existing file. New, SaveAs or Load must have set the path
            // before this is called.
            using (FileStream stream = File.Create(_projectFileName))
                new DataContractSerializer(typeof(PulseBuildingProject), _knownTypes).WriteObject(stream, this);
        }

        public void SaveAs(string fileName)
        {
            // The name is kept even if Save then throws, so a later Save tries the same path.
            _projectFileName = fileName;
            Save();
        }

        public void Load(string fileName)
        {
            // ReadObject finishes before any field is copied, so a file that fails to read leaves
            // both the project and its file name unchanged.
            using (FileStream stream = File.OpenRead(fileName))
                CopySerializedFields(this, new DataContractSerializer(
                    typeof(PulseBuildingProject), _knownTypes).ReadObject(stream));
            _projectFileName = fileName;
        }

        // Copies the serialized fields (for a project: its libraries and settings) of from to to.
        internal static void CopySerializedFields(object to, object from)
        {
            // Walks only the non-public instance fields of the runtime type of to, auto-property
            // backing fields included; private fields declared in a base class are not returned.
            // The copy is shallow, so reference fields end up shared with from.
            foreach (FieldInfo field in to.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                // Skips [NonSerialized] fields, including the backing fields of SG and SA.
                if (!field.IsNotSerialized)
                    field.SetValue(to, field.GetValue(from));
            }
        }

        // A deep copy of source through the project file's serializer.
        internal static T DeepCopy<T>(T source)
        {
            // Uses the same known types as the project file, so any type the file can hold can
            // also be copied.
            DataContractSerializer serializer = new DataContractSerializer(typeof(T), _knownTypes);
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                // Rewinds after writing; reading from the end position would find no data.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
        #endregion

        #region Instruments
        public bool IsModelSupported(string model)
        {
            return Array.IndexOf(_supportedModels, model) >= 0;
        }

        public VerifyResultCollection GetVerifySignalResult(string name)
        {
            VerifyResultCollection result = new VerifyResultCollection();
            // The library gives null for an unknown name.
            PatternGenerator pattern = _patternLibrary[name];
            if (pattern == null)
            {
                // Without the pattern there is nothing more to check, so this is the only problem
                // reported.
                result.Descriptions.Add(NotFound(StringResource.CannotFindPattern, name));
                return result;
            }
            // The negated comparison reports NaN as well as zero and negative rates.
            if (!(pattern.SigProps.SamplingRateHz > 0))
                result.Descriptions.Add("Pattern \"" + name + "\" needs a sampling rate above 0");
            Verify(pattern, new List<string>(), result);
            return result;
        }

        // Adds the problems of pattern and of the patterns it holds; path holds the patterns that hold it.
        private void Verify(PatternGenerator pattern, List<string> path, VerifyResultCollection result)
        {
            // Reported, but the walk still pushes the name; the loop below then does nothing.
            if (pattern.ItemCount == 0)
                result.Descriptions.Add("Pattern \"" + pattern.Name + "\" has no items");
            // The path works as a stack of the patterns currently being walked. It is pushed here
            // and popped at the end, so only an ancestor counts as a cycle, not a sibling visited
            // earlier. A pattern that two items refer to is walked twice, and its problems are
            // listed twice.
            path.Add(pattern.Name);
            for (int i = 0; i < pattern.ItemCount; i++)
            {
                PatternItemGenerator item = pattern[i];
                if (item.NRepeat < 1)
                    result.Descriptions.Add("Item " + i + " of pattern \"" + pattern.Name + "\" repeats fewer than once");
                // Only whether the pulse exists is checked here, not its settings.
                if (item.RefType == PatternItemReferenceType.Pulse && _pulseLibrary[item.RefName] == null)
                    result.Descriptions.Add(NotFound(StringResource.CannotFindPulse, item.RefName));
                // Any other kind of reference, such as an off time, has nothing more to check.
                if (item.RefType != PatternItemReferenceType.Pattern)
                    continue;
                // Example: W holds Other and Other holds W. Walking W pushes W, walking Other
                // pushes Other, and Other's item names W, which is already on the path. The line
                // then says W holds itself, and the walk stops there instead of recursing without
                // end.
                if (_patternLibrary[item.RefName] == null)
                    result.Descriptions.Add(NotFound(StringResource.CannotFindPattern, item.RefName));
                else if (path.Contains(item.RefName))
                    result.Descriptions.Add("Pattern \"" + item.RefName + "\" holds itself");
                else
                    Verify(_patternLibrary[item.RefName], path, result);
            }
            // Pops this pattern so that later siblings in the parent do not see it as an ancestor.
            path.RemoveAt(path.Count - 1);
        }

        private static string NotFound(string message, string name)
        {
            // NotFound(CannotFindPulse, "P") gives Cannot find pulse :"P", so the line starts with
            // the fixed message.
            return message + StringResource.Space + ":\"" + name + "\"";
        }

        public VerifyResultCollection DownloadPattern(string name, bool triggered)
        {
            VerifyResultCollection result = GetVerifySignalResult(name);
            // A missing generator is reported only when the pattern passed verification.
            if (result.IsSucceed && SG == null)
                result.Descriptions.Add(StringResource.NoSignalGenerator);
            if (!result.IsSucceed)
                return result;

            PatternGenerator pattern = _patternLibrary[name];
            SignalProperties props = pattern.SigProps;
            double samplingRateHz = props.SamplingRateHz;
            List<Complex> samples = new List<Complex>();
            // The events of each SignalProperties.MarkerType; NONE has none.
            List<int>[] events = { new List<int>(), new List<int>(), new List<int>(), new List<int>() };
            // Random.Shared drives the jitter, so two downloads of a jittered pattern give
            // different waveforms.
            pattern.AddSamples(this, samples, events, samplingRateHz, Random.Shared);

            // Marker bit k-1 is EventK: its events, moved later by EventDelaySec.
            byte[] markers = new byte[samples.Count];
            SignalProperties.MarkerType[] eventTypes =
                { props.MarkerTypeEvent1, props.MarkerTypeEvent2, props.MarkerTypeEvent3 };
            // Math.Round rounds halves to even. Example: 2e-8 s at 100 MHz is exactly 2 samples,
            // and 2.5 samples would also give 2.
            int delay = (int)Math.Round(EventDelaySec * samplingRateHz);
            for (int e = 0; e < eventTypes.Length; e++)
            {
                // Event1 sets bit value 1, Event2 value 2 and Event3 value 4. Events that choose
                // the same marker type set their bits on the same samples.
                foreach (int index in events[(int)eventTypes[e]])
                {
                    // Events moved past the last sample are dropped, not wrapped around.
                    if (index + delay < markers.Length)
                        markers[index + delay] |= (byte)(1 << e);
                }
            }
            double[] i = new double[samples.Count];
            double[] q = new double[samples.Count];
            for (int k = 0; k < samples.Count; k++)
            {
                i[k] = samples[k].Real;
                q[k] = samples[k].Imaginary;
                // For negative polarity all three bits of every sample are flipped. An unmarked
                // sample becomes 7, and one marked only by Event1 becomes 6.
                if (!props.MarkerPolarityPos)
                    markers[k] ^= 7;
            }
            // The waveform goes to the generator before the settings, and none of the writes below
            // run if this throws.
            SG.DownloadWaveform(name, i, q, markers, samplingRateHz);

            WriteSG(":FREQ", props.FrequencyHz);
            WriteSG(":POW", props.AmplitudeDBm);
            WriteSG(":RAD:ARB:SCL:RATE", samplingRateHz);
            // BasebandFilterHz is 0.4 of the sampling rate: 40 MHz at the default 100 MHz.
            WriteSG(":RAD:ARB:IQ:MOD:FILT", props.BasebandFilterHz);
            WriteSG(":RAD:ARB:IQ:MOD:ATT", props.ModAttenuation);
            WriteSG(":PULM:STAT", props.PulseModulatorOn);
            WriteSG(":POW:ALC", props.ALCActive);
            WriteSG(":POW:ALC:LEV", props.ALCLeveldBm);
            WriteSG(":POW:ATT", props.Attenuation);
            // Inverted: holding the attenuator means turning automatic attenuation off.
            WriteSG(":POW:ATT:AUTO", !props.AttenuatorHold);
            WriteSG(":CORR", EnableRFFlatCorrection);
            WriteSG(":DM:IQAD", EnableIQImbalanceCorrection);
            // Play writes the same header again, so the mode is set whether the pattern is only
            // downloaded or also played.
            WriteSG(":RAD:ARB:TRIG:TYPE", triggered ? "SING" : "CONT");
            return result;
        }

        public VerifyResultCollection DownloadAndPlay(string name, bool triggered)
        {
            VerifyResultCollection result = DownloadPattern(name, triggered);
            // Play runs only after a clean download, which already needed a generator, so its
            // exception for a missing one cannot happen here.
            if (result.IsSucceed)
                Play(name, triggered);
            return result;
        }

        public void Play(string name, bool triggered)
        {
            // Unlike DownloadPattern, which reports a missing generator in its result, playing
            // throws.
            if (SG == null)
                throw new InvalidSGException(StringResource.NoSignalGenerator);
            // The writes below run only if SG.Play returns normally.
            SG.Play(name);
            WriteSG(":RAD:ARB:TRIG:TYPE", triggered ? "SING" : "CONT");
            WriteSG(":OUTP", true);
            WriteSG(":OUTP:MOD", true);
        }

        public void StopPlay()
        {
            if (SG == null)
                throw new InvalidSGException(StringResource.NoSignalGenerator);
            // Only the waveform is stopped; the outputs that Play turned on are not written.
            SG.Stop();
        }

        private void WriteSG(string header, object value)
        {
            // Booleans become ON or OFF, and anything else is formatted in the invariant culture,
            // so 2e9 is sent as 2000000000 and decimals always use a point. Every caller returns
            // or throws before reaching this when SG is null.
            if (value is bool)
                value = (bool)value ? "ON" : "OFF";
            SG.Write(header + StringResource.Space + Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        #endregion
    }//End of class PulseBuildingProject
}//End of namespace SolleTix.Engine
