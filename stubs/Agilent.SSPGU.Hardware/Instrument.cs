// Stand-in for the Agilent instrument driver: an instrument is a device, so this keeps its state in
// memory and talks to no hardware. Connecting again to an address reaches the same instrument.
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
            if (address == null || !_addressForm.IsMatch(address))
                throw new ArgumentException("Invalid instrument address: \"" + address + "\"");

            T instrument;
            lock (_bus)
            {
                if (!_bus.ContainsKey(address))
                    _bus[address] = create();
                instrument = _bus[address] as T;
            }
            if (instrument == null)
                throw new InvalidOperationException("Another kind of instrument answers at " + address);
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
            if (space < 0)
                throw new ArgumentException("A command needs a header and a value: \"" + command + "\"");
            _headerValues[command.Substring(0, space)] = command.Substring(space + 1);
        }

        public string Query(string command)
        {
            if (command == "*IDN?")
                return "Agilent Technologies," + _model + "," + _serial + ",B.01.01";
            string header = command.TrimEnd('?');
            if (!command.EndsWith("?") || !_headerValues.ContainsKey(header))
                throw new ArgumentException("Undefined header: \"" + command + "\"");
            return _headerValues[header];
        }
    }//End of class Instrument
}
