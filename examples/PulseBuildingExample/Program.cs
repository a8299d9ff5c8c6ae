using System;
using MireRia;
using SolleTix.Engine;

namespace PulseBuildingExample
{
    // Builds two pulses and a pattern, plays it on the signal generator stand-in, then saves and reopens the project.
    class Program
    {
        static void Main(string[] args)
        {
            PBProject project = new PBProject();
            project.SignalGenerator.SetConnectionGPIB(0, 19, 0);

            Pulse chirp = project.PulseLib.CreateNewPulse("Chirp");
            chirp.SetEnvelopeTrapezoidal(20e-9, 20e-9, 2e-6, JitterType.None, 0);
            chirp.ModulationType = ModulationType.Chirp;
            chirp.SetModulationFMChirp(10e6, FMChirpDeviationType.Up);
            Pulse barker = project.PulseLib.CreateNewPulse("Barker");
            barker.PulseType = PulseType.RaisedCosine;
            barker.ModulationType = ModulationType.Barker;
            barker.SetModulationBarker(13);

            Pattern pattern = project.PatternLib.CreateNewPattern("Radar");
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "Chirp").NumberOfRepeat = 4;
            pattern.CreateNewItem(PatternItemReferenceType.OffTime, "").DurationSec = 20e-6;
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "Barker").PRI_Second = 5e-6;
            pattern.Properties.FrequencyHz = 3e9;

            project.VerifyPattern("Radar");
            project.DownloadAndPlayPattern("Radar");
            Agilent.SSPGU.Hardware.SignalGenerator generator =
                Agilent.SSPGU.Hardware.SignalGenerator.Connect("GPIB0::19::INSTR", null, false);
            Console.WriteLine("Samples: " + generator.GetWaveform("Radar").I.Length);
            Console.WriteLine("Frequency: " + generator.Query(":FREQ?") + " Hz");
            Console.WriteLine("Playing: " + generator.PlayingWaveform);
            project.StopPattern();
            Console.WriteLine("Playing after stop: " + (generator.PlayingWaveform ?? "nothing"));

            project.SaveProjectAs(args[0]);
            PBProject opened = new PBProject();
            opened.OpenProject(args[0]);
            Pattern reopened = opened.PatternLib.GetPattern("Radar");
            Console.WriteLine("Reopened " + opened.FileName + ": pattern " + reopened.Name + " with "
                + reopened.ItemCount + " items at " + reopened.Properties.FrequencyHz + " Hz");
        }
    }//End of class Program
}
