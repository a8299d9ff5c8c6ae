/*
 * Builds a project with a chirp pulse and a Barker pulse, and a pattern "Radar" that plays the
 * chirp four times and then the Barker pulse, at 3 GHz. The pattern is verified, downloaded and
 * played, then a second connection to the same instrument reports the sample count of the waveform
 * named "Radar", the frequency and what is playing, before the pattern is stopped. The project is
 * then saved and read back into a fresh project object, so the last line printed shows what the
 * file actually held.
 */
using System;
using Agilent.SSPGU.Hardware;
using MireRia;
using SolleTix.Engine;

namespace PulseBuildingExample
{
    // Plays a pattern on the stand-in signal generator, then saves the project to args[0] and opens it.
    class Program
    {
        static void Main(string[] args)
        {
            PBProject project = new PBProject();
            project.SignalGenerator.SetConnectionGPIB(0, 19, 0);
            Pulse chirp = project.PulseLib.CreateNewPulse("Chirp");
            chirp.ModulationType = ModulationType.Chirp;
            Pulse barker = project.PulseLib.CreateNewPulse("Barker");
            barker.ModulationType = ModulationType.Barker;
            Pattern pattern = project.PatternLib.CreateNewPattern("Radar");
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "Chirp").NumberOfRepeat = 4;
            // A 5e-6 s pulse repetition interval for the Barker item; the chirp item keeps its
            // default.
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "Barker").PRI_Second = 5e-6;
            pattern.Properties.FrequencyHz = 3e9;

            // Verification comes before the download so a pattern that fails it is never sent to
            // the instrument.
            project.VerifyPattern("Radar");
            project.DownloadAndPlayPattern("Radar");
            SignalGenerator generator = SignalGenerator.Connect("GPIB0::19::INSTR", null, false);
            Console.WriteLine(generator.GetWaveform("Radar").I.Length + " samples at " + generator.Query(":FREQ?")
                + " Hz, playing " + generator.PlayingWaveform);
            project.StopPattern();

            // args[0] must be given; running with no arguments throws IndexOutOfRangeException
            // here, after the pattern has already played.
            project.SaveProjectAs(args[0]);
            PBProject opened = new PBProject();
            opened.OpenProject(args[0]);
            Pattern reopened = opened.PatternLib.GetPattern("Radar");
            Console.WriteLine(opened.FileName + ": " + reopened.Name + ", " + reopened.ItemCount + " items at "
                + reopened.Properties.FrequencyHz + " Hz");
        }
    }//End of class Program
}
