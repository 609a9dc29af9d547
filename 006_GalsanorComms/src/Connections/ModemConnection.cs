/*
 * Dials a modem through its serial port. Opening first opens the port, checks that the modem
 * answers a plain AT, then dials and keeps the final reply as the connection details. Closing
 * hangs up and then closes the port, even when hanging up fails. Dialing and hangup both go
 * through command, which writes a command line and reads reply lines until a final reply or the
 * deadline. The online flag keeps Hangup from sending an escape sequence when no call was made.
 */
using System;
using System.Threading;

namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// Модемное соединение: AT-команды и набор номера через COM-порт модема (имя модема - имя
    /// его порта). Открытие - набор номера до CONNECT, закрытие - отбой.
    /// </summary>
    public class ModemConnection : SerialPortConnection
    {
        private const int DIAL_TIMEOUT = 60000;
        private static readonly string[] failReplies = { "ERROR", "NO CARRIER", "BUSY", "NO DIALTONE", "NO DIAL TONE", "NO ANSWER" };

        private readonly string phoneNumber;
        private bool online;

        public ModemConnection(int readTimeout, string modemName, string phoneNumber)
            : base(readTimeout, modemName, BaudRate.Baud9600, StopBits.One)
        {
            this.phoneNumber = phoneNumber;
        }

        protected override void InternalOpen(out string connectionDetails)
        {
            base.InternalOpen(out connectionDetails);
            command("AT", ReadTimeout);
            // For ATD the returned reply, such as a CONNECT line with the speed, becomes the
            // details that Connection.Open logs and shows in the monitor.
            connectionDetails = command("ATD" + phoneNumber, DIAL_TIMEOUT);
            online = true;
        }

        protected override void InternalClose()
        {
            try
            {
                Hangup();
            }
            finally
            {
                base.InternalClose();
            }
        }

        /// <summary>
        /// Положить трубку: выход в командный режим (+++) и ATH. Вне связи ничего не делает.
        /// </summary>
        public void Hangup()
        {
            if (!online) { return; }
            // The flag is cleared before anything can fail, so a second call does nothing.
            online = false;
            try
            {
                // The pauses around "+++" are the silence a Hayes modem needs before it treats the
                // escape as a command and not as data.
                Thread.Sleep(1100);
                port.Write("+++");
                Thread.Sleep(1100);
                // Drops the OK that answers the escape; otherwise command could take that stale OK
                // as the answer to ATH.
                port.DiscardInBuffer();
                command("ATH", ReadTimeout);
            }
            catch (Exception ex)
            {
                // Failures only reach the monitor, so InternalClose still goes on to close the
                // port.
                Mon(MonitorEventType.INFO, null, "ATH: " + ex.Message);
            }
        }

        // послать AT-команду и дождаться итогового ответа: OK или CONNECT (возвращается строкой)
        private string command(string cmd, int timeout)
        {
            Mon(MonitorEventType.INFO, null, cmd);
            port.Write(cmd + "\r");
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            try
            {
                while (true)
                {
                    // The remaining time is recomputed before each line. With 60000 ms and 59990
                    // ms already gone, the wait is 10 ms; after the deadline it stays at 1 ms, so
                    // the next ReadLine times out at once.
                    port.ReadTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    string reply = port.ReadLine().Trim();
                    // Skips blank lines and the modem's echo of the command itself.
                    if (reply.Length == 0 || reply.StartsWith("AT")) { continue; }
                    Mon(MonitorEventType.INFO, null, reply);
                    if (reply == "OK" || reply.StartsWith("CONNECT")) { return reply; }
                    if (Array.IndexOf(failReplies, reply) >= 0) {
                        // Any other line, such as RING, is ignored and reading goes on.
                        throw new ECommException(ExcSeverity.NonFatal, CommError.ProtocolError, "модем: " + reply);
                    }
                }
            }
            catch (TimeoutException)
            {
                throw new ECommException(ExcSeverity.NonFatal, CommError.Timeout, "модем не ответил на " + cmd);
            }
            finally
            {
                // Puts back the connection's own timeout on every exit path.
                port.ReadTimeout = ReadTimeout;
            }
        }
    }
}
