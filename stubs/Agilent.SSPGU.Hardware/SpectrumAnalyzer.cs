// Stand-in for an Agilent spectrum analyzer (a device): it answers queries from memory and measures nothing.
using System;

namespace Agilent.SSPGU.Hardware
{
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
