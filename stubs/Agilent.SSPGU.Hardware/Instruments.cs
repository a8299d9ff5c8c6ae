// Stand-in for the Agilent instrument driver and its instruments (devices): it keeps their settings and waveforms
// in memory and talks to no hardware. Connecting again to an address reaches the same instrument, as on a bus.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Agilent.SSPGU.Hardware
{
    public class Instrument
    {
        private static Dictionary<string, Instrument> _bus = new Dictionary<string, Instrument>();
        private static Regex _addressForm = new Regex(@"^(GPIB\d+::\d+(::\d+)?|TCPIP\d+::[^:\s]+)::INSTR$");

        private Dictionary<string, string> _headerValues =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _model;
        private string _serial;

        protected Instrument(string model)
        {
            _model = model;
            _serial = "MY" + (49000000 + _bus.Count);
        }

        protected static T Connect<T>(string address, Predicate<string> isModelSupported, bool reset,
            Func<T> create) where T : Instrument
        {
            if (!_addressForm.IsMatch(address))
                throw new ArgumentException("Invalid instrument address: \"" + address + "\"");

            T instrument;
            lock (_bus)
            {
                if (!_bus.ContainsKey(address))
                    _bus[address] = create();
                instrument = (T)_bus[address];
            }
            if (isModelSupported != null && !isModelSupported(instrument._model))
                throw new NotSupportedException("Model " + instrument._model + " is not supported");
            if (reset)
                instrument.Reset();
            return instrument;
        }

        protected virtual void Reset()
        {
            _headerValues.Clear();
        }

        public void Write(string command)
        {
            int space = command.IndexOf(' ');
            _headerValues[command.Substring(0, space)] = command.Substring(space + 1);
        }

        public string Query(string command)
        {
            if (command == "*IDN?")
                return "Agilent Technologies," + _model + "," + _serial + ",B.01.01";
            return _headerValues[command.TrimEnd('?')];
        }
    }//End of class Instrument

    public class Waveform
    {
        public double[] I { get; set; }
        public double[] Q { get; set; }
        public byte[] Markers { get; set; }
        public double SamplingRateHz { get; set; }
    }//End of class Waveform

    public class SignalGenerator : Instrument
    {
        private Dictionary<string, Waveform> _waveforms = new Dictionary<string, Waveform>();

        private SignalGenerator() : base("N5182B")
        {
        }

        public static SignalGenerator Connect(string address, Predicate<string> isModelSupported, bool reset)
        {
            return Connect(address, isModelSupported, reset, delegate { return new SignalGenerator(); });
        }

        public string PlayingWaveform { get; private set; }

        protected override void Reset()
        {
            base.Reset();
            _waveforms.Clear();
            PlayingWaveform = null;
        }

        public void DownloadWaveform(string name, double[] i, double[] q, byte[] markers, double samplingRateHz)
        {
            Waveform waveform = new Waveform();
            waveform.I = i;
            waveform.Q = q;
            waveform.Markers = markers;
            waveform.SamplingRateHz = samplingRateHz;
            _waveforms[name] = waveform;
        }

        public Waveform GetWaveform(string name)
        {
            return _waveforms[name];
        }

        public void Play(string name)
        {
            if (!_waveforms.ContainsKey(name))
                throw new ArgumentException("No waveform downloaded as \"" + name + "\"");
            PlayingWaveform = name;
        }

        public void Stop()
        {
            PlayingWaveform = null;
        }

        public void ClearCalibration()
        {
            Write(":CORR OFF");
            Write(":DM:IQAD OFF");
        }
    }//End of class SignalGenerator

    public class SpectrumAnalyzer : Instrument
    {
        private SpectrumAnalyzer() : base("N9020A")
        {
        }

        public static SpectrumAnalyzer Connect(string address, Predicate<string> isModelSupported, bool reset)
        {
            return Connect(address, isModelSupported, reset, delegate { return new SpectrumAnalyzer(); });
        }
    }//End of class SpectrumAnalyzer
}
