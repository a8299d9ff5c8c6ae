// Stand-in for an Agilent vector signal generator (a device): it keeps the downloaded waveforms and
// its settings in memory and plays nothing.
using System;
using System.Collections.Generic;

namespace Agilent.SSPGU.Hardware
{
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
        private string _playingWaveform;

        private SignalGenerator() : base("N5182B")
        {
        }

        public static SignalGenerator Connect(string address, Predicate<string> isModelSupported, bool reset)
        {
            return Connect(address, isModelSupported, reset, delegate { return new SignalGenerator(); });
        }

        public string PlayingWaveform
        {
            get { return _playingWaveform; }
        }

        protected override void Reset()
        {
            base.Reset();
            _waveforms.Clear();
            _playingWaveform = null;
        }

        public void DownloadWaveform(string name, double[] i, double[] q, byte[] markers, double samplingRateHz)
        {
            Waveform waveform = new Waveform();
            waveform.I = (double[])i.Clone();
            waveform.Q = (double[])q.Clone();
            waveform.Markers = (byte[])markers.Clone();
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
            _playingWaveform = name;
        }

        public void Stop()
        {
            _playingWaveform = null;
        }

        public void ClearCalibration()
        {
            Write(":CORR OFF");
            Write(":DM:IQAD OFF");
        }
    }//End of class SignalGenerator
}
