using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Galsanor.Utils
{
    /// <summary>
    /// Текст значения перечисления из его атрибута [Description].
    /// </summary>
    public static class EnumDescription
    {
        /// <summary>
        /// Описание значения ([Description]); без атрибута - имя значения.
        /// У значения с несколькими именами берется первое имя, имеющее описание.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null) return null;
            foreach (var f in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!value.Equals(f.GetValue(null))) continue;
                var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute));
                if (attr != null) return attr.Description;
            }
            return value.ToString();
        }
    }

    /// <summary>
    /// Показывает значения перечисления их описаниями ([Description]) и принимает обратно
    /// как описание, так и имя значения (для PropertyGrid).
    /// </summary>
    public class EnumTypeConverter : EnumConverter
    {
        public EnumTypeConverter(Type type) : base(type) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum)
                return ((Enum)value).GetDescription();
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null)
            {
                foreach (Enum v in Enum.GetValues(EnumType))
                {
                    if (v.GetDescription() == text) return v;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
