/*
 * Stores pulses as named elements in an ordered list and turns one pulse into samples and event
 * indexes for a download. NamedLibrary keeps names unique when elements are added and finds them
 * by linear search. PulseGeneratorLibrary names new elements Pulse N, taking the first free
 * number. Each element owns one PulseGenerator, whose envelope makes the samples and whose
 * optional modulator changes them.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    // An ordered list of elements found by their names; a name stands once.
    [Serializable]
    public abstract class NamedLibrary<T> where T : class
    {
        private List<T> _elements = new List<T>();

        protected abstract string NameOf(T element);

        public T this[string name]
        {
            // Returns the first element whose name is equal, compared ordinally and
            // case-sensitively, or null when none matches.
            get { return _elements.Find(delegate (T element) { return NameOf(element) == name; }); }
        }

        public T this[int index]
        {
            get { return _elements[index]; }
        }

        public void Remove(string name)
        {
            // An unknown name finds null, and removing null from the list changes nothing.
            _elements.Remove(this[name]);
        }

        public void RemoveAt(int index)
        {
            _elements.RemoveAt(index);
        }

        protected T Add(T element)
        {
            // Names are checked only here; renaming an element later through its own property
            // skips this check.
            if (this[NameOf(element)] != null)
                throw new InvalidParameterException("The name \"" + NameOf(element) + "\" is already used");
            _elements.Add(element);
            return element;
        }

        // "<prefix> N", N the smallest free number.
        protected string FreeName(string prefix)
        {
            // Example: with Pulse 1 and Pulse 2 taken and Pulse 1 then removed, the loop stops at
            // 1 and Pulse 1 is reused.
            int n = 1;
            while (this[prefix + StringResource.Space + n] != null)
                n++;
            return prefix + StringResource.Space + n;
        }
    }//End of class NamedLibrary

    [Serializable]
    public class PulseGenerator
    {
        public PulseGenerator()
        {
            ShapeGenerator = new EnvelopeGenerator_Trapezoidal();
        }

        public EnvelopeGenerator ShapeGenerator { get; set; }

        public IQModulator Modulation { get; set; }

        // Adds the pulse's samples; marks its start, its modulation steps and a custom I/Q pulse.
        internal void AddSamples(List<Complex> samples, List<int>[] events, double samplingRateHz, Random random)
        {
            Complex[] pulse = ShapeGenerator.MakeSamples(samplingRateHz, random);
            // samples.Count before appending is the index of this pulse's first sample in the
            // whole waveform, so events are absolute.
            events[(int)SignalProperties.MarkerType.PROFILE_EVENT].Add(samples.Count);
            if (ShapeGenerator is EnvelopeGenerator_CustomIQ)
                events[(int)SignalProperties.MarkerType.CUSTIOMIQ_EVNET].Add(samples.Count);
            // Without a modulator the envelope is appended unchanged. Modulate gets the array
            // before AddRange, so whatever it writes into the array is what gets appended. The
            // offset lets it record step events as waveform indexes.
            if (Modulation != null)
                Modulation.Modulate(pulse, samplingRateHz, events[(int)SignalProperties.MarkerType.MODULATION_EVENT], samples.Count);
            samples.AddRange(pulse);
        }
    }//End of class PulseGenerator

    [Serializable]
    public class PulseGeneratorLibraryElement
    {
        private PulseGenerator _refPulseGenerator = new PulseGenerator();

        public string Name { get; set; }

        public PulseGenerator RefPulseGenerator
        {
            get { return _refPulseGenerator; }
        }
    }//End of class PulseGeneratorLibraryElement

    [Serializable]
    public class PulseGeneratorLibrary : NamedLibrary<PulseGeneratorLibraryElement>
    {
        protected override string NameOf(PulseGeneratorLibraryElement element)
        {
            return element.Name;
        }

        public PulseGeneratorLibraryElement AddNewPulseGeneratorElement()
        {
            return AddNewPulseGeneratorElement(FreeName("Pulse"));
        }

        public PulseGeneratorLibraryElement AddNewPulseGeneratorElement(string name)
        {
            // The element is built before the duplicate check; if the name is taken, Add throws
            // and the element is discarded.
            PulseGeneratorLibraryElement element = new PulseGeneratorLibraryElement();
            element.Name = name;
            return Add(element);
        }
    }//End of class PulseGeneratorLibrary
}//End of namespace SolleTix.Engine
