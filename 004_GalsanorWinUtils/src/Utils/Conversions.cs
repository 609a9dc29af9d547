using System;
using System.Linq;

namespace Galsanor.Utils
{
    /// <summary>
    /// Преобразования значений в текст для журнала и интерфейса.
    /// </summary>
    public static class Conversions
    {
        /// <summary>
        /// Элементы массива через разделитель; байты - двумя шестнадцатеричными цифрами.
        /// </summary>
        public static string ArrayToString<T>(this T[] array, string separator)
        {
            if (array == null) return "";
            return string.Join(separator, array.Select(x => x is byte ? ((byte)(object)x).ToString("X2") : Convert.ToString(x)));
        }

        /// <summary>
        /// Слово "запись" в форме для числа записей: 1 запись, 2 записи, 5 записей.
        /// </summary>
        public static string RecordsWord(this int count)
        {
            int n = Math.Abs(count) % 100;
            if (n >= 11 && n <= 14) return "записей";
            switch (n % 10)
            {
                case 1: return "запись";
                case 2:
                case 3:
                case 4: return "записи";
                default: return "записей";
            }
        }
    }
}
