/*
 * Stores a bus address as an int, where -1 means the address is detected automatically, and lets
 * it be edited as text. An int converts to an address implicitly, and back only by an explicit
 * cast. ToString and the nested converter map -1 and the text "авто" onto each other, so an
 * address survives a trip through its text form.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Galsanor.Meters
{
    /// <summary>
    /// Сетевой адрес сервера на шине СПСеть; -1 (Auto) - узнать у адаптера шины.
    /// </summary>
    [TypeConverter(typeof(BusAddress.Converter))]
    public struct BusAddress
    {
        public static readonly BusAddress Auto = new BusAddress(-1);
        private const string AutoText = "авто";

        public BusAddress(int value)
        {
            Value = value;
        }

        public int Value { get; set; }

        public static explicit operator int(BusAddress address)
        {
            return address.Value;
        }

        public static implicit operator BusAddress(int value)
        {
            return new BusAddress(value);
        }

        public override string ToString()
        {
            return Value == -1 ? AutoText : Value.ToString();
        }

        /// <summary> правка в PropertyGrid: число или "авто" </summary>
        public class Converter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                var text = value as string;
                if (text == null) return base.ConvertFrom(context, culture, value);
                text = text.Trim();
                // Blank text or "авто" yields Auto. Other text goes to int.Parse, which throws on
                // non-numeric input; the text "-1" also gives an address equal to Auto.
                return text.Length == 0 || text == AutoText ? Auto : new BusAddress(int.Parse(text));
            }
        }
    }
}
