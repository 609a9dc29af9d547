using System;

namespace Galsanor.Comms.Protocols
{
    /// <summary>
    /// Сборка кадра из байтов, приходящих кусками (TCP). Байты перед началом кадра (например,
    /// keepalive шины - байт 0x00) пропускаются. Служит протоколам и имитатору приборов.
    /// </summary>
    public sealed class FrameReader
    {
        /// <summary>
        /// Длина кадра, начинающегося в buf[0], из count принятых байтов: больше 0 - кадр целиком
        /// принят, 0 - кадр еще не полон, меньше 0 - buf[0] не начало кадра.
        /// </summary>
        public delegate int Measure(byte[] buf, int count);

        private readonly Func<byte[], int, int, int> read;
        private byte[] buf = new byte[1024];
        private int count;

        /// <param name="read">чтение (буфер, позиция, максимум) - число принятых байтов, 0 - конец потока</param>
        public FrameReader(Func<byte[], int, int, int> read)
        {
            this.read = read;
        }

        /// <summary> очередной кадр; null - поток кончился </summary>
        public byte[] Next(Measure measure)
        {
            while (true)
            {
                while (count > 0)
                {
                    int len = measure(buf, count);
                    if (len == 0) { break; }
                    int taken = Math.Max(len, 1);
                    var frame = new byte[taken];
                    Array.Copy(buf, frame, taken);
                    count -= taken;
                    Array.Copy(buf, taken, buf, 0, count);
                    if (len > 0) { return frame; }
                }
                if (count == buf.Length) { Array.Resize(ref buf, buf.Length * 2); }
                int n = read(buf, count, buf.Length - count);
                if (n <= 0) { return null; }
                count += n;
            }
        }
    }
}
