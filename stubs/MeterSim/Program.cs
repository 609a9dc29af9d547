/*
 * MeterSim - stand-in for the meters on the buses (not a meter): lets the server run and be checked
 * without devices. It listens on 127.0.0.1 (TCP and UDP, the same port number) and answers the frames
 * of the RS bus (M4: families 4L and 4M) and of the SP bus (family 6) as the meters of a configuration
 * would: 4L RAM and flash laid out from the Galsanor.Meters addresses, 4M and family-6 parameters by
 * channel and number, a clock, writes that change later reads, and archives generated from the clock
 * (values are a plain function of the record time). The frame codecs are Galsanor.Comms' own
 * (M4.Packet, Galsanor6.Packet, FrameReader).
 *
 *   MeterSim.exe [port:model@NT[,model@NT...]]...
 * One argument per bus; the models' family chooses RS or SP. Without arguments: the sample setup
 * 4001:SPT943@1,SPT944@2 4002:X601@1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Galsanor.Comms.Protocols;
using Galsanor.Comms.Protocols.M4;
using Galsanor.Meters;

// the tests run the buses in-process
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Galsanor.Tests")]

namespace MeterSim
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0) { args = new[] { "4001:SPT943@1,SPT944@2", "4002:X601@1" }; }
            foreach (var arg in args)
            {
                int colon = arg.IndexOf(':');
                int port = int.Parse(arg.Substring(0, colon));
                var meters = arg.Substring(colon + 1).Split(',').Select(SimMeter.Create).ToList();
                var bus = meters[0] is Meter6 ? (SimBus)new SpBus(meters) : new M4Bus(meters);
                bus.Listen(port);
                Console.WriteLine("127.0.0.1:{0} (TCP, UDP): {1}", port, string.Join(", ", meters));
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// A bus: takes request frames (over TCP and UDP) and sends the answer of the meter addressed.
    /// </summary>
    abstract class SimBus
    {
        protected readonly List<SimMeter> meters;

        protected SimBus(List<SimMeter> meters)
        {
            this.meters = meters;
        }

        /// <summary> FrameReader.Measure for the bus's requests </summary>
        protected abstract int Measure(byte[] buf, int count);

        /// <summary> the reply frame; null: no reply (no such address, bad checksum) </summary>
        protected abstract byte[] Answer(byte[] request);

        private TcpListener tcp;
        private UdpClient udp;

        public void Listen(int port)
        {
            tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            run(() => { while (true) { var client = tcp.AcceptTcpClient(); run(() => serveTcp(client)); } });
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            run(() =>
            {
                while (true)
                {
                    IPEndPoint from = null;
                    var datagram = udp.Receive(ref from);
                    serve(new FrameReader(new MemoryStream(datagram).Read), reply => udp.Send(reply, reply.Length, from));
                }
            });
        }

        private void serveTcp(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    serve(new FrameReader(stream.Read), reply => stream.Write(reply, 0, reply.Length));
                }
                catch (IOException) { }
            }
        }

        private void serve(FrameReader reader, Action<byte[]> send)
        {
            byte[] request;
            while ((request = reader.Next(Measure)) != null)
            {
                byte[] reply = null;
                lock (meters)
                {
                    try { reply = Answer(request); }
                    catch (Exception ex) { Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message); }
                }
                if (reply != null) { send(reply); }
            }
        }

        /// <summary> stops listening: the listening threads end </summary>
        public void Stop()
        {
            tcp.Stop();
            udp.Close();
        }

        private static void run(ThreadStart body)
        {
            new Thread(() =>
            {
                try { body(); }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary> RS bus: M4 frames </summary>
    class M4Bus : SimBus
    {
        public M4Bus(List<SimMeter> meters) : base(meters) { }

        protected override int Measure(byte[] buf, int count)
        {
            return Packet.FrameLength(buf, count, Packet.RequestDataLength);
        }

        protected override byte[] Answer(byte[] request)
        {
            bool checksumOk;
            var req = Packet.Parse(request, out checksumOk);
            var meter = meters.OfType<Meter4>().FirstOrDefault(m => m.NT == req.NT);
            return checksumOk && meter != null ? meter.Answer(req).ToBytes() : null;
        }
    }

    /// <summary> SP bus: Galsanor6.Packet frames; ReadParamDirect (no address) goes to the bus adapter </summary>
    class SpBus : SimBus
    {
        public SpBus(List<SimMeter> meters) : base(meters) { }

        protected override int Measure(byte[] buf, int count)
        {
            return Galsanor6.Packet.FrameLength(buf, count);
        }

        protected override byte[] Answer(byte[] request)
        {
            if (!Galsanor6.Packet.CrcOk(request)) { return null; }
            var req = Galsanor6.Packet.Parse(request, 0);
            var reply = new Galsanor6.Packet { Func = req.Func, DataHead = req.DataHead };
            if (req.Func == Galsanor6.Function.ReadParamDirect)
            {
                // the adapter's parameter 3: its network number (the server becomes NT 128 | number)
                reply.Records.Add(new Galsanor6.Packet.Record { Fields = new[] { req.Records[0].Fields[0] == "3" ? "NT = 00" : "?" } });
                return reply.ToBytes();
            }
            var meter = meters.Cast<Meter6>().FirstOrDefault(m => req.DAD == null || req.DAD == 0xFF || m.NT == req.DAD);
            if (meter == null) { return null; }
            if (req.DAD != null)
            {
                reply.DAD = req.SAD;
                reply.SAD = meter.NT;
            }
            reply.Records.AddRange(meter.Answer(req).Select(f => new Galsanor6.Packet.Record { Fields = f }));
            return reply.ToBytes();
        }
    }
}
