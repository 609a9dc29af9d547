using System;
using System.Collections;
using System.Linq;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// Представление значений сервера в окне конфигуратора.
    /// </summary>
    public static class Utils {
        /// <summary>
        /// Текст значения OPC по формату отображения тега (пустой формат - обычный текст);
        /// элементы массива через пробел.
        /// </summary>
        public static string opcValueToString( object value, string format ) {
            if (value == null) return "";
            if (value is Array)
                return string.Join( " ", ((IEnumerable)value).Cast<object>().Select( v => opcValueToString( v, format ) ) );
            if (!string.IsNullOrEmpty( format ) && value is IFormattable)
                return ((IFormattable)value).ToString( format, null );
            return Convert.ToString( value );
        }
    }
}
