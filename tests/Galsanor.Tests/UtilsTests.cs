/*
 * Tests fix the exact text of display helpers: an enum converter that shows descriptions and reads
 * descriptions or names back, a Russian plural chooser for the word for records, and array
 * joining. Each test compares exact strings, so changing any description or plural rule breaks it.
 */
using System.ComponentModel;
using Galsanor.Meters;
using Galsanor.Utils;
using Xunit;

namespace Galsanor.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void EnumTypeConverterShowsDescriptionsAndTakesThemBack()
        {
            var conv = new EnumTypeConverter(typeof(TagKind));
            Assert.Equal("текущие значения", conv.ConvertToString(TagKind.Data));
            Assert.Equal(TagKind.Correction, conv.ConvertFromString("часы прибора"));
            // the value's name is still accepted
            Assert.Equal(TagKind.DataRW, conv.ConvertFromString("DataRW"));
            // a value with two names shows the description of the named one (bus names)
            Assert.Equal("СПСеть", BusProtocolType.Galsanor6.GetDescription());
            // Both names are expected to give the same description text.
            Assert.Equal(BusProtocolType.RS4.GetDescription(), EnumDescription.GetDescription(BusProtocolType.Galsanor4));
            Assert.Equal("Var", Tag6NodeType.Var.GetDescription());
        }

        [Fact]
        public void RecordsWordAgreesWithTheCount()
        {
            Assert.Equal("записей", 0.RecordsWord());
            Assert.Equal("запись", 1.RecordsWord());
            Assert.Equal("записи", 3.RecordsWord());
            Assert.Equal("записей", 5.RecordsWord());
            // 11 and 14 take the many form although they end in 1 and 4.
            Assert.Equal("записей", 11.RecordsWord());
            Assert.Equal("записей", 14.RecordsWord());
            // Past the teens, the last digit decides again, and 112 shows that the teens rule
            // still applies above 100.
            Assert.Equal("запись", 21.RecordsWord());
            Assert.Equal("записи", 102.RecordsWord());
            Assert.Equal("записей", 112.RecordsWord());
        }

        [Fact]
        public void ArrayToStringJoinsTextAndShowsBytesAsHex()
        {
            Assert.Equal("кг/см2 Гкал", new[] { "кг/см2", "Гкал" }.ArrayToString(" "));
            // Each byte becomes two uppercase hex digits, so 10 gives 0A and 0 keeps its leading
            // zero.
            Assert.Equal("0A,FF,00", Conversions.ArrayToString(new byte[] { 10, 255, 0 }, ","));
        }
    }
}
