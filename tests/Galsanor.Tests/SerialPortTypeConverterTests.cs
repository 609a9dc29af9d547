/*
 * Checks that COM port names sort by their number, so COM10 follows COM2, where ordinal string
 * order would put it first.
 */
using System;
using Galsanor.WinUtils;
using Xunit;

namespace Galsanor.Tests
{
    public class SerialPortTypeConverterTests
    {
        [Fact]
        public void ComPortListSortsByPortNumber()
        {
            string[] names = { "COM10", "COM2", "COM1" };
            Array.Sort(names, new Comparison<string>(SerialPortTypeConverter.CompareSerialPortNames));
            Assert.Equal(new[] { "COM1", "COM2", "COM10" }, names);
        }
    }
}
