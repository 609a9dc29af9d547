using System;
using Galsanor.Comms.Connections;
using Galsanor.Meters;

namespace Galsanor.Comms.Protocols
{
    /// <summary>
    /// Протокол обмена с приборами шины: кадры запросов и ответов поверх соединения шины.
    /// Каждое событие обмена сообщается через OnEvent (шина ведет по ним счетчики).
    /// </summary>
    public abstract class Protocol
    {
        public enum ProtoEvent
        {
            PacketSent,
            PacketReceived,
            RxTimeout,
            RxCrcError,
            RxGeneralError
        }

        public delegate void ProtoEventHandler(ProtoEvent eventType);

        public event ProtoEventHandler OnEvent;

        /// <summary> соединение шины, через которое идет обмен </summary>
        public Connection connection;

        /// <summary>
        /// Проверка, что прибор с адресом dstNT - модель meter; иначе ECommException.
        /// </summary>
        public abstract void CheckMeterType(byte? srcNT, byte dstNT, Meter meter);

        protected void raise(ProtoEvent eventType)
        {
            var handler = OnEvent;
            if (handler != null) { handler(eventType); }
        }

        protected void send(byte[] frame)
        {
            connection.Write(frame, 0, frame.Length);
            raise(ProtoEvent.PacketSent);
        }

        /// <summary>
        /// Ответный кадр (байты до его начала пропускаются); нет ответа - RxTimeout и ECommException(Timeout).
        /// </summary>
        protected byte[] receive(FrameReader.Measure measure)
        {
            try
            {
                return new FrameReader(connection.Read).Next(measure);
            }
            catch (ECommException ex)
            {
                if (ex.Reason == CommError.Timeout) { raise(ProtoEvent.RxTimeout); }
                throw;
            }
        }

        /// <summary> принятый кадр с неверной контрольной суммой </summary>
        protected Exception crcError()
        {
            raise(ProtoEvent.RxCrcError);
            return new ECommException(ExcSeverity.Hardwear, CommError.BadCRC, "ошибка контрольной суммы ответа");
        }

        /// <summary> ответ не того вида, что ожидался </summary>
        protected Exception replyError(string message)
        {
            raise(ProtoEvent.RxGeneralError);
            return new ECommException(ExcSeverity.Hardwear, CommError.ProtocolError, "некорректный ответ прибора: " + message);
        }

        protected static Exception wrongMeter(byte dstNT, Meter meter)
        {
            return new ECommException(ExcSeverity.Hardwear, CommError.ProtocolError,
                string.Format("прибор NT={0} не является прибором {1}", dstNT, meter.Caption));
        }
    }
}
