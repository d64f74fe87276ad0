/*
 * Checks three compiler rules through ObroVel.Compiler.Instance and the static Compiler: how an
 * address text splits into its parts, how tag names in an operand are replaced by their values,
 * and which names are allowed.
 */
using TelvoTix;
using Xunit;

namespace VallaRio.Tests
{
    public class CompilerRulesTests
    {
        private static string[] Parse(string address)
        {
            string[] parsed;
            // No project is passed, so only the address text decides the parts.
            ObroVel.Compiler.Instance.ParsePrimitiveAddress(null, address, out parsed);
            return parsed;
        }

        [Fact]
        public void AddressesSplitIntoDeviceTypeIndexAndAttribute()
        {
            // Surrounding spaces are dropped; the bracketed part gives the device, the text before
            // ':' the type, up to '.' the index, and the rest the attribute.
            Assert.Equal(new[] { "192.168.1.5", "TMR", "3", "DN" }, Parse(" [192.168.1.5]TMR:3.DN "));
            Assert.Equal(new[] { "", "REG", "*4", "" }, Parse("REG:*4"));
            Assert.Equal(new[] { "", "BAR", "2,8", "" }, Parse("BAR:2,8"));
            Assert.Equal(new[] { "1.5" }, Parse("1.5"));
            Assert.Equal(new[] { "FIRST SCAN" }, Parse("FIRST SCAN"));
            // A leading "!" marks an address that was refused, as for these two inputs, unlike the
            // accepted ones above.
            Assert.StartsWith("!", Parse("[plc]REG:1")[0]);
            Assert.StartsWith("!", Parse("Conveyor")[0]);
        }

        [Fact]
        public void TagNamesAreReplacedByTheirValuesOutsideQuotes()
        {
            var project = new TelvoTix_Project { TagDB = new TagDB { TagList = new[] { new TagData { Name = "Count", Value = "REG:2" } } } };

            // The tag matches "count" whatever its case, while the same word inside the quoted
            // text is left alone.
            Assert.Equal("\"Count %d\", REG:2", Compiler.LookupAddressTags(project, "\"Count %d\", count"));
        }

        [Fact]
        public void NamesMustBeIdentifiersAndNotKeywords()
        {
            // An empty string means the name is accepted; otherwise the reason is returned.
            Assert.Equal("", ObroVel.Compiler.Instance.CheckValidName("Infeed_2"));
            Assert.NotEqual("", ObroVel.Compiler.Instance.CheckValidName("2Infeed"));
            Assert.Equal("Cannot use a TelvoTix keyword as a name", ObroVel.Compiler.Instance.CheckValidName("TMR"));
        }
    }
}
