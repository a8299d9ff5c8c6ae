/*
 * Patterns are ordered lists of items, and each item refers by name to a pulse, another pattern or
 * plain off time. Building a waveform walks the items in list order, appending to one shared
 * sample list and event lists that each item extends in turn. A pattern item recurses into the
 * referenced pattern through the project's pattern library. After its own samples are appended, an
 * item pads them to its PRI and duration and then applies its own scale, frequency offset and
 * phase offset.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace SolleTix.Engine
{
    /// <summary>
    /// Same member order as EnvelopeGenerator_Std.JitterType; casts between the two enums depend on
    /// it.
    /// </summary>
    public enum JitterType
    {
        None,
        Uniform,
        Gaussian
    }

    public enum PatternItemReferenceType
    {
        Pulse,
        Pattern,
        OffTime
    }

    [Serializable]
    public class PatternLibrary : NamedLibrary<PatternGenerator>
    {
        protected override string NameOf(PatternGenerator element)
        {
            return element.Name;
        }

        public PatternGenerator NewPatternGenerator()
        {
            return NewPatternGenerator(FreeName("Pattern"));
        }

        public PatternGenerator NewPatternGenerator(string name)
        {
            PatternGenerator pattern = new PatternGenerator();
            pattern.Name = name;
            return Add(pattern);
        }

        public void Remove(int index)
        {
            RemoveAt(index);
        }
    }//End of class PatternLibrary

    [Serializable]
    public class PatternGenerator
    {
        private List<PatternItemGenerator> _items = new List<PatternItemGenerator>();
        private SignalProperties _sigProps = new SignalProperties();

        public string Name { get; set; }

        public int ItemCount
        {
            get { return _items.Count; }
        }

        public SignalProperties SigProps
        {
            get { return _sigProps; }
        }

        public PatternItemGenerator this[int index]
        {
            get { return _items[index]; }
        }

        public void Copy(PatternGenerator other)
        {
            // Items are deep-copied and signal properties copied into the existing object, so a
            // reference taken from SigProps stays valid; Name is not copied.
            _items = PulseBuildingProject.DeepCopy(other._items);
            _sigProps.Copy(other._sigProps);
        }

        public PatternItemGenerator NewItem(PatternItemReferenceType type, string name)
        {
            return NewItemAt(_items.Count, type, name);
        }

        public PatternItemGenerator NewItemAt(int index, PatternItemReferenceType type, string name)
        {
            PatternItemGenerator item = new PatternItemGenerator();
            item.SetReference(type, name);
            // An index equal to ItemCount appends.
            _items.Insert(index, item);
            return item;
        }

        /// <summary>
        /// to is an index in the list after removal, e.g. A, B, C with MoveItem(0, 2) gives B, C,
        /// A.
        /// </summary>
        public void MoveItem(int from, int to)
        {
            PatternItemGenerator item = _items[from];
            _items.RemoveAt(from);
            _items.Insert(to, item);
        }

        public void RemoveItemAt(int index)
        {
            _items.RemoveAt(index);
        }

        /// <summary>
        /// Returns every matching position, or an empty array; names are compared exactly, with
        /// case.
        /// </summary>
        public int[] IndexOf(PatternItemReferenceType type, string name)
        {
            List<int> indices = new List<int>();
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].RefType == type && _items[i].RefName == name)
                    indices.Add(i);
            }
            return indices.ToArray();
        }

        internal void AddSamples(PulseBuildingProject project, List<Complex> samples, List<int>[] events,
            double samplingRateHz, Random random)
        {
            foreach (PatternItemGenerator item in _items)
                item.AddSamples(project, samples, events, samplingRateHz, random);
        }
    }//End of class PatternGenerator

    [Serializable]
    public class PatternItemGenerator
    {
        public PatternItemGenerator()
        {
            // Defaults: 10 µs PRI and a single repetition; DurationSec starts at 0, so it adds no
            // padding.
            PRISecond = 10e-6;
            NRepeat = 1;
        }

        public PatternItemReferenceType RefType { get; private set; }

        public string RefName { get; private set; }

        public double DurationSec { get; set; }

        public double PRISecond { get; set; }

        public JitterType JitterType { get; set; }

        public double JitterDevSecond { get; set; }

        public double FrequencyOffsetHz { get; set; }

        public double ScaleDBPower { get; set; }

        public double PhaseOffsetRad { get; set; }

        public int NRepeat { get; set; }

        public void SetReference(PatternItemReferenceType type, string name)
        {
            RefType = type;
            RefName = name;
        }

        public void Copy(PatternItemGenerator other)
        {
            PulseBuildingProject.CopySerializedFields(this, other);
        }

        // Adds what the item plays: NRepeat times its pulse or pattern, each at least PRI long, or silence;
        // padded to DurationSec, then scaled and turned by the frequency and phase offsets.
        internal void AddSamples(PulseBuildingProject project, List<Complex> samples, List<int>[] events,
            double samplingRateHz, Random random)
        {
            int start = samples.Count;
            // An OffTime item skips this loop and adds only the DurationSec padding.
            for (int r = 0; RefType != PatternItemReferenceType.OffTime && r < NRepeat; r++)
            {
                int repetitionStart = samples.Count;
                if (RefType == PatternItemReferenceType.Pulse)
                    project.RefPulseLibrary[RefName].RefPulseGenerator.AddSamples(samples, events, samplingRateHz, random);
                else
                    project.RefPatternLibrary[RefName].AddSamples(project, samples, events, samplingRateHz, random);
                // The PRI is jittered anew for each repetition, e.g. a 5 µs PRI at 100 MHz pads
                // each repetition to 500 samples.
                double priSec = EnvelopeGenerator_Std.Jitter(PRISecond, JitterType, JitterDevSecond, random);
                // A repetition already longer than the PRI gets no padding and keeps its full
                // length.
                PadTo(samples, repetitionStart + (int)Math.Round(priSec * samplingRateHz));
            }
            // Counted from the item's start, so a DurationSec shorter than the repetitions adds
            // nothing.
            PadTo(samples, start + (int)Math.Round(DurationSec * samplingRateHz));

            // Decibels on power turned into an amplitude factor, e.g. -6 dB gives about 0.501.
            double scale = Math.Pow(10, ScaleDBPower / 20);
            for (int k = start; k < samples.Count; k++)
            {
                // The offset phase restarts at the item's first sample; a nested pattern's samples
                // get this on top of its own items' offsets.
                double phase = 2 * Math.PI * FrequencyOffsetHz * (k - start) / samplingRateHz + PhaseOffsetRad;
                samples[k] *= Complex.FromPolarCoordinates(scale, phase);
            }
        }

        private static void PadTo(List<Complex> samples, int count)
        {
            while (samples.Count < count)
                samples.Add(Complex.Zero);
        }
    }//End of class PatternItemGenerator
}//End of namespace SolleTix.Engine
