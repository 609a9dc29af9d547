namespace Galsanor.Core
{
    /// <summary>
    /// Коды HRESULT, которые сервер возвращает клиентам: общие коды COM (Radius.HRESULTS) и коды OPC DA/HDA.
    /// </summary>
    public class HRESULTS : Radius.HRESULTS
    {
        /// <summary> OPC_E_BADTYPE: значение не приводится к типу тега </summary>
        public const int E_BADTYPE = unchecked((int)0xC0040004);
        public const int OPC_E_BADRIGHTS = unchecked((int)0xC0040006);
        public const int OPC_E_RANGE = unchecked((int)0xC004000B);
        public const int OPC_S_NODATA = 0x40041002;
        public const int OPC_E_INVALIDATTRID = unchecked((int)0xC004100C);
    }
}
