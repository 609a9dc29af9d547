namespace Galsanor.WinComms
{
    /// <summary>
    /// Типы VARIANT (VARTYPE) в описаниях атрибутов OPC HDA; ARRAY - флаг массива.
    /// </summary>
    public enum VT : ushort
    {
        BSTR = 8,
        UI2 = 18,
        UI4 = 19,
        ARRAY = 0x2000
    }
}
