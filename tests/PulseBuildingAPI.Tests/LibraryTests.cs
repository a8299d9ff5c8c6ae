using MireRia;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace PulseBuildingAPI.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void PulsesAreFoundByNameAndIndexAndDeleted()
        {
            PulseLibrary library = new PBProject().PulseLib;
            library.CreateNewPulse("A");
            library.CreateNewPulse("B");
            library.CreateNewPulse("C");
            Assert.Equal("B", library.GetPulse("B").Name);
            Assert.Equal("C", library.GetPulseAt(2).Name);
            Assert.Throws<InvalidParameterException>(delegate { library.CreateNewPulse("B"); });

            library.DeletePulse("B");
            library.DeletedPulseAt(0);
            Assert.Equal("C", library.GetPulseAt(0).Name);
            Assert.Throws<InvalidParameterException>(delegate { library.GetPulse("A"); });
        }

        [Fact]
        public void PatternsAreFoundRenamedCopiedAndDeleted()
        {
            MireRia.PatternLibrary library = new PBProject().PatternLib;
            Pattern source = library.CreateNewPattern("Source");
            source.CreateNewItem(PatternItemReferenceType.OffTime, "").DurationSec = 1e-6;
            source.Properties.AmplitudeDBm = -3;
            Pattern copy = library.CreateNewPattern("Copy");
            copy.Copy(source);
            source.GetItemAt(0).DurationSec = 2e-6;
            source.Properties.AmplitudeDBm = 0;

            Assert.Equal("Copy", copy.Name);
            Assert.Equal(1e-6, copy.GetItemAt(0).DurationSec);
            Assert.Equal(-3, copy.Properties.AmplitudeDBm);
            Assert.Throws<InvalidParameterException>(delegate { library.CreateNewPattern("Copy"); });

            library.GetPatternAt(1).Name = "Renamed";
            Assert.Equal(1e-6, library.GetPattern("Renamed").GetItemAt(0).DurationSec);
            library.DeletePattern("Source");
            Assert.Throws<InvalidParameterException>(delegate { library.GetPattern("Source"); });
            library.DeletePatternAt(0);
            Assert.Throws<InvalidParameterException>(delegate { library.GetPattern("Renamed"); });
        }

        [Fact]
        public void PatternItemsAreInsertedMovedFoundAndCopied()
        {
            Pattern pattern = new PBProject().PatternLib.CreateNewPattern("P");
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "A");
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "B");
            pattern.CreateNewItemAt(PatternItemReferenceType.Pattern, "A", 0);
            pattern.CreateNewItem(PatternItemReferenceType.Pulse, "A");
            Assert.Equal(new[] { 1, 3 }, pattern.GetItemIndex(PatternItemReferenceType.Pulse, "A"));

            pattern.MoveItem(0, 3);
            pattern.DeleteItemAt(0);
            Assert.Equal(3, pattern.ItemCount);
            Assert.Equal("B", pattern.GetItemAt(0).RefName);
            Assert.Equal(PatternItemReferenceType.Pattern, pattern.GetItemAt(2).RefType);

            PatternItem item = pattern.GetItemAt(0);
            item.SetReference(PatternItemReferenceType.OffTime, "");
            item.PRI_JitterType = JitterType.Uniform;
            item.DurationSec = 1;
            item.PRI_Second = 2;
            item.JitterDev_Second = 3;
            item.FrequencyOffset_Hz = 4;
            item.RelativeScale_dBPower = 5;
            item.PhaseOffset_Rad = 6;
            item.NumberOfRepeat = 7;
            PatternItem copy = pattern.GetItemAt(1);
            copy.Copy(item);
            Assert.Equal(PatternItemReferenceType.OffTime, copy.RefType);
            Assert.Equal(JitterType.Uniform, copy.PRI_JitterType);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6, 7 }, new[] { copy.DurationSec, copy.PRI_Second,
                copy.JitterDev_Second, copy.FrequencyOffset_Hz, copy.RelativeScale_dBPower, copy.PhaseOffset_Rad,
                copy.NumberOfRepeat });
        }
    }
}
