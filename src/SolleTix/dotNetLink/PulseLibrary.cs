/*
 * Gives access to pulses in the engine's pulse generator library by name or index, wrapping each
 * element in a new Pulse on every call. Because each wrapper has its own held generators, two
 * lookups of one pulse share the element but not each other's inactive settings.
 */
using System.Collections.Generic;

using SolleTix.Engine;
using SolleTix.Engine.Exceptions;

namespace MireRia
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class PulseLibrary
    {
        PulseGeneratorLibrary _pulseLibrary;
        internal PulseLibrary(PulseGeneratorLibrary pulseLibrary)
        {
            _pulseLibrary = pulseLibrary;
        }

        internal Pulse CreateNewPulse()
        {
            return new Pulse(_pulseLibrary.AddNewPulseGeneratorElement());
        }

        public Pulse CreateNewPulse(string PulseName)
        {
            return new Pulse(_pulseLibrary.AddNewPulseGeneratorElement(PulseName));
        }

        public Pulse GetPulse(string PulseName)
        {
            PulseGeneratorLibraryElement p = _pulseLibrary[PulseName];
            if(p != null)
                return new Pulse(p);

            // A null lookup result means the name was not found, and the error message quotes the
            // name.
            throw new InvalidParameterException(StringResource.CannotFindPulse + StringResource.Space + ":\"" + PulseName + "\"");
        }

        public Pulse GetPulseAt(int index)
        {
            // There is no null or range check here. Whatever the library indexer returns or throws
            // passes through.
            return new Pulse(_pulseLibrary[index]);
        }

        public void DeletePulse(string PulseName)
        {
            _pulseLibrary.Remove(PulseName);
        }

        public void DeletedPulseAt(int index)
        {
            _pulseLibrary.RemoveAt(index);
        }
    }//End of class PulseLibrary
}//End of namespace MireRia
