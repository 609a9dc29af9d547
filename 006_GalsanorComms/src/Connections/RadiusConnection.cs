using System;
using System.Collections.Generic;
using System.Threading;
using Radius;

namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// Соединение через шлюз Radius: шлюз делит физическую шину между клиентами по таймслотам.
    /// Открытие - вход на шлюз (Helper.OpenUserSession) и запрос шины (AcquireBus);
    /// запись - Send в своем таймслоте (при необходимости шина запрашивается снова и ожидается
    /// OnTimeslot); принятое шлюз отдает через OnData, чтение ждет его не дольше ReadTimeout.
    /// Шину отпускает поток шины (checkReleaseBus). Ошибки шлюза - ECommException с тяжестью
    /// SevereWaitRecover: поток шины выжидает и пробует снова.
    /// </summary>
    public class RadiusConnection : Connection, IUserSessionCallback
    {
        /// <summary> сколько ждать своего таймслота в очереди шлюза, мс </summary>
        private const int TIMESLOT_WAIT = 60000;

        private readonly string host;
        private readonly ushort port;
        private readonly string username;
        private readonly string password;
        private readonly string adapterId;
        private readonly string busId;

        // rx: принятое от шлюза; под его замком и состояние шины, его же ждут чтение и запись
        private readonly List<byte> rx = new List<byte>();
        private IUserSession session;
        private bool owned, queued;
        private DateTime timeslotEnd;

        /// <param name="adapterId">описание этого клиента для шлюза (clientDescription при входе)</param>
        /// <param name="busId">идентификатор шины на шлюзе</param>
        public RadiusConnection(int readTimeout, string host, ushort port, string username, string password, string adapterId, string busId)
            : base(readTimeout, host + ":" + port + "/" + busId)
        {
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
            this.adapterId = adapterId;
            this.busId = busId;
        }

        private static ECommException gatewayError(string message)
        {
            return new ECommException(ExcSeverity.SevereWaitRecover, CommError.BusStopped, message);
        }

        protected override void InternalOpen(out string connectionDetails)
        {
            string serverVersion;
            bool authenticated;
            try
            {
                session = Helper.OpenUserSession(this, host, port, username, password, adapterId, out serverVersion, out authenticated);
                if (session == null) { throw gatewayError("шлюз Radius " + host + ":" + port + " отказал пользователю " + username); }
                acquireBus();
            }
            catch (ECommException) { throw; }
            catch (Exception ex)
            {
                throw gatewayError("шлюз Radius " + host + ":" + port + " недоступен: " + ex.Message);
            }
            connectionDetails = string.Format("Radius {0}, версия шлюза {1}", address, serverVersion);
        }

        protected override void InternalClose()
        {
            IUserSession s;
            lock (rx)
            {
                s = session;
                session = null;
                owned = queued = false;
                Monitor.PulseAll(rx);
            }
            if (s == null) { return; }
            try
            {
                s.Disconnect();
            }
            finally
            {
                Helper.CloseUserSession(s);
            }
        }

        // встать в очередь за шиной (или сразу получить ее)
        private void acquireBus()
        {
            int queuePosition;
            CallResult r = session.AcquireBus(busId, out queuePosition);
            Mon(MonitorEventType.INFO, null, string.Format("AcquireBus {0}: {1}, очередь {2}", busId, r.result, queuePosition));
            lock (rx)
            {
                if (r.result == ResultCode.OK) { owned = true; timeslotEnd = DateTime.MaxValue; }
                else if (r.result == ResultCode.WAIT_FOR_TIMESLOT) { queued = true; }
                else { throw gatewayError(string.Format("шина Radius {0} недоступна: {1} {2}", busId, r.result, r.message)); }
            }
        }

        // дождаться своего таймслота; шлюз не вызывается под замком rx (его ждут обратные вызовы)
        private void takeBus()
        {
            bool ask;
            lock (rx) { ask = !owned && !queued && session != null; }
            if (ask) { acquireBus(); }
            lock (rx)
            {
                if (!waitRx(() => owned || session == null, TIMESLOT_WAIT)) {
                    throw gatewayError(string.Format("нет таймслота шины Radius {0} за {1} с", busId, TIMESLOT_WAIT / 1000));
                }
                if (!owned) { throw gatewayError("соединение со шлюзом Radius закрыто"); }
            }
        }

        // ждать (под замком rx) обратного вызова шлюза, после которого done() истинно; false - не дождались за timeout мс
        private bool waitRx(Func<bool> done, int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (!done())
            {
                int left = (int)(end - DateTime.Now).TotalMilliseconds;
                if (left <= 0 || !Monitor.Wait(rx, left)) { return false; }
            }
            return true;
        }

        protected override void InternalWrite(byte[] buf, int start, int count)
        {
            takeBus();
            var data = new byte[count];
            Array.Copy(buf, start, data, 0, count);
            CallResult r = session.Send(busId, data);
            if (r.result == ResultCode.OK) { return; }
            lock (rx) { owned = queued = false; }
            throw gatewayError(string.Format("шлюз Radius не принял передачу в шину {0}: {1} {2}", busId, r.result, r.message));
        }

        /// <exception cref="TimeoutException">шлюз ничего не передал за ReadTimeout</exception>
        protected override int InternalRead(byte[] buf, int start, int maxLength)
        {
            lock (rx)
            {
                if (!waitRx(() => rx.Count > 0, ReadTimeout)) { throw new TimeoutException(); }
                int n = Math.Min(maxLength, rx.Count);
                rx.CopyTo(0, buf, start, n);
                rx.RemoveRange(0, n);
                return n;
            }
        }

        protected override void InternalPurgeComms(PurgeFlags what)
        {
            if (what.HasFlag(PurgeFlags.RX)) { lock (rx) { rx.Clear(); } }
        }

        /// <summary>
        /// Отпустить шину шлюза, если поток шины простаивает (idle = true) или
        /// если кончился таймслот (вызов после кванта счетчика, idle = false).
        /// Следующая запись запросит шину снова.
        /// </summary>
        public void checkReleaseBus(bool idle)
        {
            IUserSession s;
            lock (rx)
            {
                s = session;
                if (s == null || !owned || (!idle && DateTime.Now < timeslotEnd)) { return; }
                owned = queued = false;
            }
            CallResult r = s.ReleaseBus(busId);
            Mon(MonitorEventType.INFO, null, string.Format("ReleaseBus {0}: {1}", busId, r.result));
        }

        void IUserSessionCallback.OnTimeslot(string busId, TimeSpan interval, bool busOwnerChanged)
        {
            lock (rx)
            {
                owned = true;
                queued = false;
                timeslotEnd = DateTime.Now + interval;
                Monitor.PulseAll(rx);
            }
            Mon(MonitorEventType.INFO, null, string.Format("таймслот {0}: {1}{2}", busId, interval, busOwnerChanged ? ", владелец шины сменился" : ""));
        }

        void IUserSessionCallback.OnData(string busId, byte[] data)
        {
            lock (rx)
            {
                rx.AddRange(data);
                Monitor.PulseAll(rx);
            }
        }
    }
}
