/*
 * Exposes one engine PulseBuildingProject through a set of wrapper classes, most of them marked
 * ClassInterfaceType.None so that COM generates no automatic class interface for them. PBProject
 * owns the single engine project. Its library and instrument properties build a new wrapper on
 * every read, and each wrapper points back into that same project, so edits made through any of
 * them change shared state. The action methods turn an unsuccessful VerifyResultCollection into a
 * VerificationException. The instrument wrappers build VISA-style resource strings and store each
 * connected instrument on the project, and later calls such as Ping and ClearCalibrationData use
 * it.
 */
using System;
using System.Collections.Generic;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;

namespace MireRia
{
    [System.Runtime.InteropServices.ClassInterfaceAttribute
        (System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class PBProject
    {
        /// <summary>
        /// The one engine project behind this object. Every wrapper returned by the properties
        /// below holds a reference to this instance or to one of its libraries, so the wrappers
        /// stay tied to it.
        /// </summary>
        private PulseBuildingProject _project = new PulseBuildingProject();

        public PBProject()
        {
        }

        #region File Format
        public void NewProject(string filename)
        {
            _project.New(filename);
        }
        public void SaveProject()
        {
            _project.Save();
        }
        public void SaveProjectAs(string filename)
        {
            _project.SaveAs(filename);
        }

        public void OpenProject(string filename)
        {
            _project.Load(filename);
        }

        public string FileName
        {
            get
            {
                return _project.ProjectFileName;
            }
        }
        #endregion

        #region Signal Access
        /// <summary>
        /// A new wrapper is built on each read, so two reads return different objects that edit the
        /// same engine library.
        /// </summary>
        public PulseLibrary PulseLib
        {
            get
            {
                return new PulseLibrary(_project.RefPulseLibrary);
            }
        }
        public PatternLibrary PatternLib
        {
            get
            {
                return new PatternLibrary(_project.RefPatternLibrary);
            }
        }
        #endregion

        #region Instrument Configuration
        /// <summary>
        /// The connection wrapper gets the whole project rather than the instrument, because
        /// connecting replaces the project's SG. A new wrapper is made on each read, but all of
        /// them share that one slot.
        /// </summary>
        public IOConnection_SG SignalGenerator
        {
            get
            {
                return new IOConnection_SG(_project);
            }
        }
        public IOConnection_SA SpectrumAnalyzer
        {
            get
            {
                return new IOConnection_SA(_project);
            }
        }
        #endregion

        #region Project_Configuration
        /// <summary>
        /// The configuration properties read and write the engine project's settings directly and
        /// keep no state here.
        /// </summary>
        public bool ImageRejectionCorrectionEnabled
        {
            get { return _project.EnableIQImbalanceCorrection; }
            set { _project.EnableIQImbalanceCorrection = value; }
        }
        public bool RFFlatnessCorrectionEnabled
        {
            get { return _project.EnableRFFlatCorrection; }
            set { _project.EnableRFFlatCorrection = value; }
        }
        public bool SaveCalibrationDataEnabled
        {
            get { return _project.PersistCal; }
            set { _project.PersistCal = value; }
        }
        public double EventDelaySec
        {
            get { return _project.EventDelaySec; }
            set { _project.EventDelaySec = value; }
        }
        #endregion

        #region Action Functions
        /// <summary>
        /// Throws only when IsSucceed is false. The message joins Descriptions[0] up to
        /// Descriptions[Count - 1], each followed by "\n", so descriptions "A" and "B" give
        /// "A\nB\n". A failed result with Count 0 gives an empty message.
        /// </summary>
        public void VerifyPattern(string PatternName)
        {
            VerifyResultCollection result = _project.GetVerifySignalResult(PatternName);
            if (!result.IsSucceed)
            {
                string description = "";
                for (int i = 0; i < result.Count; i++)
                {
                    description = description + result.Descriptions[i] + "\n";
                }
                throw new VerificationException(description);
            }
        }

        public void DownloadPattern(string PatternName)
        {
            // Uses the same error handling as VerifyPattern, applied to the result of the engine's
            // download.
            VerifyResultCollection result = _project.DownloadPattern(PatternName, false);
            if (!result.IsSucceed)
            {
                string description = "";
                for (int i = 0; i < result.Count; i++)
                {
                    description = description + result.Descriptions[i] + "\n";
                }
                throw new VerificationException(description);
            }
        }

        public void DownloadAndPlayPattern(string PatternName)
        {
            VerifyResultCollection result = _project.DownloadAndPlay(PatternName, false);
            if (!result.IsSucceed)
            {
                string description = "";
                for (int i = 0; i < result.Count; i++)
                {
                    description = description + result.Descriptions[i] + "\n";
                }
                throw new VerificationException(description);
            }
        }
        /// <summary>
        /// The engine's return value is not checked here, so unlike the download methods this one
        /// raises no VerificationException.
        /// </summary>
        public void PlayPattern(string PatternName)
        {
            _project.Play(PatternName, false);
        }

        public void StopPattern()
        {
            _project.StopPlay();
        }

        public void DownloadSignal(string FileName)
        {
            throw new FunctionNotImplementedException("Download Signal");
        }

        #endregion

    }

    public class NotCurrentPulseType : InvalidTypeException
    {
        /// <summary>
        /// Must be static because it is called in the base constructor initializer, before the
        /// instance exists. For example, the argument "X" gives "X is Not the Current Pulse Type".
        /// </summary>
        private static string MakeMessage(string errorPulseType)
        {
            return errorPulseType + " is Not the Current Pulse Type";
        }

        public NotCurrentPulseType(string errorPulseType)
            : base(NotCurrentPulseType.MakeMessage(errorPulseType))
        { }
    }

    public class NotCurrentModulationType : InvalidTypeException
    {
        private static string MakeMessage(string errorModType)
        {
            // Builds the message the same way as NotCurrentPulseType, so "X" gives "X is Not the
            // Current Modulation Type".
            return errorModType + " is Not the Current Modulation Type";
        }

        public NotCurrentModulationType(string errorModType)
            : base(NotCurrentModulationType.MakeMessage(errorModType))
        { }
    }


    /// <summary>
    /// Manages the signal generator connection stored on the shared project as SG.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute
        (System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class IOConnection_SG
    {
        private PulseBuildingProject _project;

        internal IOConnection_SG(PulseBuildingProject project)
        {
            _project = project;
        }

        /// <summary>
        /// Sends the standard SCPI identification query "*IDN?" and discards the reply. The bare
        /// catch turns any exception into false, including the one thrown when no instrument is
        /// connected.
        /// </summary>
        public bool Ping()
        {
            try
            {
                _project.SG.Query("*IDN?");
            }
            catch
            {
                return false;
            }
            return true;
        }
        public void SetConnectionGPIB(
            int BoardIndex, int PrimaryAddress, int SecondaryAddress)
        {
            // Builds "GPIB<board>::<primary>[::<secondary>]::INSTR". A secondary address of 0 is
            // treated as absent, so board 0, primary 19, secondary 0 gives "GPIB0::19::INSTR", and
            // secondary 5 gives "GPIB0::19::5::INSTR".
            string address = "GPIB"
                + BoardIndex
                + "::"
                + PrimaryAddress;
            if (SecondaryAddress != 0)
                address = address + "::" + SecondaryAddress;
            address = address + "::INSTR";
            SetupConnection(address);
        }
        public void SetConnectionTCPIP(
            string TCPIPAddress)
        {
            // Always uses interface board 0, so host h becomes "TCPIP0::h::INSTR". The text is not
            // checked here.
            string address = "TCPIP0::" + TCPIPAddress;
            address = address + "::INSTR";
            SetupConnection(address);
        }
        /// <summary>
        /// SG is assigned only after Connect returns, so a failed connect leaves the earlier
        /// instrument in place. Any exception is rethrown as InvalidSGException, which keeps only
        /// the original message.
        /// </summary>
        private void SetupConnection(string address)
        {
            try
            {
                _project.SG = Agilent.SSPGU.Hardware.SignalGenerator.Connect(
                   address, _project.IsModelSupported, false);
            }
            catch (Exception e)
            {
                throw new InvalidSGException(e.Message);
            }
        }
        /// <summary>
        /// Acts on whichever generator is currently stored in the project's SG.
        /// </summary>
        public void ClearCalibrationData()
        {
            _project.SG.ClearCalibration();
        }

    }

    /// <summary>
    /// Mirrors IOConnection_SG for the spectrum analyzer held in the project's SA, building the
    /// address strings in the same way.
    /// </summary>
    public class IOConnection_SA
    {
        private PulseBuildingProject _project;

        internal IOConnection_SA(PulseBuildingProject project)
        {
            _project = project;
        }

        public bool Ping()
        {
            try
            {
                _project.SA.Query("*IDN?");
            }
            catch
            {
                return false;
            }
            return true;
        }
        public void SetConnectionGPIB(
            int BoardIndex, int PrimaryAddress, int SecondaryAddress)
        {
            string address = "GPIB"
                + BoardIndex
                + "::"
                + PrimaryAddress;
            if (SecondaryAddress != 0)
                address = address + "::" + SecondaryAddress;
            address = address + "::INSTR";
            SetupConnection(address);
        }
        public void SetConnectionTCPIP(
            string TCPIPAddress)
        {
            string address = "TCPIP0::" + TCPIPAddress;
            address = address + "::INSTR";
            SetupConnection(address);
        }
        private void SetupConnection(string address)
        {
            try
            {
                // Passes null where the generator connection passes the project's
                // IsModelSupported. The project's SA changes only if Connect returns. Any failure
                // is rethrown as InvalidSAException, which carries only the message.
                _project.SA = Agilent.SSPGU.Hardware.SpectrumAnalyzer.Connect(
                   address, null, false);
            }
            catch (Exception e)
            {
                throw new InvalidSAException(e.Message);
            }
        }
    }

    /// <summary>
    /// Wraps one engine PatternGenerator. A new PatternItem or SignalProperties wrapper is made on
    /// each request, and every one of them edits the same generator.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute
        (System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Pattern
    {
        private PatternGenerator _pattern = null;

        internal Pattern(PatternGenerator pattern)
        {
            // Rejects a null generator at construction, so a lookup that found nothing fails here
            // rather than on the first member access.
            if (pattern == null)
            {
                throw new NullReferenceException(
                    "Invalid pattern reference in Pattern's constructor");
            }
            _pattern = pattern;
        }

        public string Name
        {
            get { return _pattern.Name; }
            set { _pattern.Name = value; }
        }

        public int ItemCount
        {
            get { return _pattern.ItemCount; }
        }

        public SignalProperties Properties
        {
            get { return new SignalProperties(_pattern.SigProps); }
        }

        /// <summary>
        /// Passes the other wrapper's generator to the engine. A null argument throws
        /// NullReferenceException when its field is read.
        /// </summary>
        public void Copy(Pattern copy)
        {
            _pattern.Copy(copy._pattern);
        }

        public PatternItem CreateNewItem(
            PatternItemReferenceType refType, string refName)
        {
            return new PatternItem(_pattern.NewItem(refType, refName));
        }
        public PatternItem CreateNewItemAt(
            PatternItemReferenceType refType, string refName, int index)
        {
            // Note the argument order: the engine takes the index first.
            return new PatternItem(_pattern.NewItemAt(index, refType, refName));
        }

        public void MoveItem(int from, int to)
        {
            _pattern.MoveItem(from, to);
        }
        public void DeleteItemAt(int index)
        {
            _pattern.RemoveItemAt(index);
        }

        /// <summary>
        /// If the engine indexer returns null, the PatternItem constructor throws.
        /// </summary>
        public PatternItem GetItemAt(int index)
        {
            return new PatternItem(_pattern[index]);
        }
        public int[] GetItemIndex(PatternItemReferenceType RefType, string RefName)
        {
            return _pattern.IndexOf(RefType, RefName);
        }

    }

    /// <summary>
    /// Wraps one engine PatternItemGenerator. Each property reads and writes it directly and caches
    /// nothing.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute
        (System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class PatternItem
    {
        private PatternItemGenerator _patternItem = null;

        /// <summary>
        /// A null item is rejected so that later property access cannot fail on a missing
        /// reference.
        /// </summary>
        internal PatternItem(PatternItemGenerator patternItem)
        {
            if (patternItem == null)
            {
                throw new NullReferenceException(
                    "Invalid pattern reference in PatternItem's constructor");
            }
            _patternItem = patternItem;
        }

        public void Copy(PatternItem copy)
        {
            _patternItem.Copy(copy._patternItem);
        }

        public PatternItemReferenceType RefType
        {
            get { return _patternItem.RefType; }
        }

        public double DurationSec
        {
            get { return _patternItem.DurationSec; }
            set { _patternItem.DurationSec = value; }
        }

        public string RefName
        {
            get { return _patternItem.RefName; }
        }

        public void SetReference(
            PatternItemReferenceType RefType, string RefName)
        {
            _patternItem.SetReference(RefType, RefName);
        }

        public double PRI_Second
        {
            get { return _patternItem.PRISecond; }
            set { _patternItem.PRISecond = value; }
        }
        public JitterType PRI_JitterType
        {
            get { return _patternItem.JitterType; }
            set { _patternItem.JitterType = value; }
        }
        public double JitterDev_Second
        {
            get { return _patternItem.JitterDevSecond; }
            set { _patternItem.JitterDevSecond = value; }
        }
        public double FrequencyOffset_Hz
        {
            get { return _patternItem.FrequencyOffsetHz; }
            set { _patternItem.FrequencyOffsetHz = value; }
        }
        public double RelativeScale_dBPower
        {
            get { return _patternItem.ScaleDBPower; }
            set { _patternItem.ScaleDBPower = value; }
        }

        public double PhaseOffset_Rad
        {
            get { return _patternItem.PhaseOffsetRad; }
            set { _patternItem.PhaseOffsetRad = value; }
        }
        public int NumberOfRepeat
        {
            get { return _patternItem.NRepeat; }
            set { _patternItem.NRepeat = value; }
        }

    }

    /// <summary>
    /// Shares its name with the engine type it wraps, which is why the field and constructor use
    /// the fully qualified engine name.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute
        (System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class PatternLibrary
    {
        private SolleTix.Engine.PatternLibrary _patternLibrary = null;

        internal PatternLibrary(SolleTix.Engine.PatternLibrary patternLibrary)
        {
            _patternLibrary = patternLibrary;
        }

        /// <summary>
        /// Creates a pattern without supplying a name. It is internal, so only code in this
        /// assembly can call it.
        /// </summary>
        internal Pattern CreateNewPattern()
        {
            return new Pattern(_patternLibrary.NewPatternGenerator());
        }

        public Pattern CreateNewPattern(string PatternName)
        {
            return new Pattern(_patternLibrary.NewPatternGenerator(PatternName));
        }

        public Pattern GetPattern(string PatternName)
        {
            // A missing name gives null from the indexer. That case becomes
            // InvalidParameterException with the message CannotFindPattern + Space + ":\"" + name
            // + "\"", so the name P appears as :"P".
            PatternGenerator pattern = _patternLibrary[PatternName];
            if (pattern != null)
                return new Pattern(pattern);
            throw new InvalidParameterException(
                StringResource.CannotFindPattern + StringResource.Space + ":\"" + PatternName + "\"");
        }

        public Pattern GetPatternAt(int index)
        {
            // Has no null check of its own, unlike GetPattern. A null result surfaces as the
            // Pattern constructor's NullReferenceException.
            return new Pattern(_patternLibrary[index]);
        }

        public void DeletePattern(string PatternName)
        {
            // Removal by name or by index goes straight to the engine library. Pattern wrappers
            // already handed out still hold their generator.
            _patternLibrary.Remove(PatternName);
        }

        public void DeletePatternAt(int index)
        {
            _patternLibrary.Remove(index);
        }
    }

}
