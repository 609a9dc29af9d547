/*
 * The binding the server is hosted with (and the configurator's own client channel uses): net.tcp
 * without security, with the message size, reader quotas and timeouts of the toolkits' binding,
 * plus one layer of our own on the service side that works around Mono's WCF (6.8) duplex faults.
 *
 * Under Mono a service calls its clients back through a plain Send on the session channel followed
 * by a Receive that takes whatever message comes next, while the dispatcher keeps a TryReceive of
 * its own pending on the same channel. A callback made outside a request (a timer, a bus thread)
 * therefore loses its reply to the dispatcher ("DispatchOperation '*' requires Invoker") or takes
 * another callback's reply or the client's next request as its own. The layer reads the session on
 * one thread and hands each reply (RelatesTo) to the callback that waits for it, and every other
 * message to the dispatcher. Mono also never closes the OperationContext.Channel of a session
 * whose client has gone, so its Closed event would not fire: the layer closes it when the session
 * ends. It also keeps two sessions of one endpoint from sending at once (they share an encoder),
 * and the binding raises the thread pool's minimum (see the static constructor). The client side
 * needs no layer: Mono's client tells replies from callbacks by action.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace Galsanor.DAS {
    public class DuplexTcpBinding : CustomBinding {

        static DuplexTcpBinding() {
            // Mono's WCF holds a pool thread for good in each listener's accept and each client
            // channel's receive loop, and a callback waiting for its reply holds one too; with the
            // default minimum (one thread a core) the pool grows slowly and the requests wait
            // behind the timers.
            int workers, ports;
            ThreadPool.GetMinThreads(out workers, out ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), Math.Max(ports, 32));
        }

        public DuplexTcpBinding() : base(CreateElements()) {
            // a synchronous archive read waits for the meters; the callbacks may be far apart
            SendTimeout = TimeSpan.FromMinutes(10);
            ReceiveTimeout = TimeSpan.FromDays(1);
        }

        private static BindingElementCollection CreateElements() {
            var tcp = new NetTcpBinding(SecurityMode.None) {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max,
            };
            BindingElementCollection elements = tcp.CreateBindingElements();
            elements.Insert(0, new CallbackRepliesElement());
            return elements;
        }

        private class CallbackRepliesElement : BindingElement {
            public override BindingElement Clone() {
                return new CallbackRepliesElement();
            }

            public override T GetProperty<T>(BindingContext context) {
                return context.GetInnerProperty<T>();
            }

            public override bool CanBuildChannelListener<TChannel>(BindingContext context) {
                return context.CanBuildInnerChannelListener<TChannel>();
            }

            public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context) {
                IChannelListener<TChannel> inner = context.BuildInnerChannelListener<TChannel>();
                if (typeof(TChannel) != typeof(IDuplexSessionChannel)) {
                    return inner;
                }
                return (IChannelListener<TChannel>)new Listener((IChannelListener<IDuplexSessionChannel>)inner, context.Binding);
            }
        }

        private class Listener : ChannelListenerBase<IDuplexSessionChannel> {
            private readonly IChannelListener<IDuplexSessionChannel> inner;
            // Mono's sessions of one listener share its message encoder, whose binary dictionary
            // session a send sets for the time it writes: two sessions sending at once garble
            // each other's names (a parameter then arrives as 0)
            public readonly object SendLock = new object();

            public Listener(IChannelListener<IDuplexSessionChannel> inner, IDefaultCommunicationTimeouts timeouts) : base(timeouts) {
                this.inner = inner;
            }

            public override Uri Uri { get { return inner.Uri; } }
            public override T GetProperty<T>() { return inner.GetProperty<T>(); }

            private IDuplexSessionChannel Wrap(IDuplexSessionChannel channel) {
                return channel == null ? null : new Channel(this, channel);
            }
            protected override IDuplexSessionChannel OnAcceptChannel(TimeSpan timeout) { return Wrap(inner.AcceptChannel(timeout)); }
            protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginAcceptChannel(timeout, callback, state); }
            protected override IDuplexSessionChannel OnEndAcceptChannel(IAsyncResult result) { return Wrap(inner.EndAcceptChannel(result)); }
            protected override bool OnWaitForChannel(TimeSpan timeout) { return inner.WaitForChannel(timeout); }
            protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginWaitForChannel(timeout, callback, state); }
            protected override bool OnEndWaitForChannel(IAsyncResult result) { return inner.EndWaitForChannel(result); }
            protected override void OnOpen(TimeSpan timeout) { inner.Open(timeout); }
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginOpen(timeout, callback, state); }
            protected override void OnEndOpen(IAsyncResult result) { inner.EndOpen(result); }
            protected override void OnClose(TimeSpan timeout) { inner.Close(timeout); }
            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginClose(timeout, callback, state); }
            protected override void OnEndClose(IAsyncResult result) { inner.EndClose(result); }
            protected override void OnAbort() { inner.Abort(); }
        }

        /// <summary>
        /// A service-side session channel: one thread reads the inner channel; a reply goes to the
        /// callback waiting in Receive (the thread that has just sent the request), the rest to the
        /// dispatcher's pending TryReceive, whose callback runs on the thread pool. The dispatcher
        /// then holds no pool thread while it waits (Mono's own receive does, and a pool thread
        /// that queues its next receive runs it before any timer callback, starving the timers).
        /// </summary>
        private class Channel : ChannelBase, IDuplexSessionChannel {
            private readonly Listener listener;
            private readonly IDuplexSessionChannel inner;
            private readonly object sync = new object();
            private readonly Queue<Message> requests = new Queue<Message>();
            private readonly Dictionary<UniqueId, Message> replies = new Dictionary<UniqueId, Message>();
            private Receipt receipt;
            private bool ended;
            private IContextChannel serviceChannel;
            private readonly Action<TimeSpan> open, close;
            private readonly Action<Message, TimeSpan> send;
            private readonly Func<TimeSpan, Message> receive;
            private readonly Func<TimeSpan, bool> waitForMessage;
            [ThreadStatic]
            private static UniqueId sentRequest;

            /// <summary>
            /// The dispatcher's pending TryReceive.
            /// </summary>
            private class Receipt : IAsyncResult {
                public readonly ManualResetEvent Done = new ManualResetEvent(false);
                public AsyncCallback Callback;
                public object AsyncState { get; set; }
                public Timer Timer;
                public bool Received;
                public Message Message;
                public WaitHandle AsyncWaitHandle { get { return Done; } }
                public bool CompletedSynchronously { get { return false; } }
                public bool IsCompleted { get { return Done.WaitOne(0); } }
            }

            public Channel(Listener listener, IDuplexSessionChannel inner) : base(listener) {
                this.listener = listener;
                this.inner = inner;
                open = OnOpen;
                close = OnClose;
                send = Send;
                receive = Receive;
                waitForMessage = WaitForMessage;
            }

            public IDuplexSession Session { get { return inner.Session; } }
            public EndpointAddress LocalAddress { get { return inner.LocalAddress; } }
            public EndpointAddress RemoteAddress { get { return inner.RemoteAddress; } }
            public Uri Via { get { return inner.Via; } }
            public override T GetProperty<T>() { return inner.GetProperty<T>() ?? base.GetProperty<T>(); }

            private void Pump() {
                try {
                    Message message;
                    while (inner.TryReceive(TimeSpan.FromMilliseconds(int.MaxValue), out message) && message != null) {
                        lock (sync) {
                            UniqueId relatesTo = message.Headers.RelatesTo;
                            if (relatesTo != null) {
                                replies[relatesTo] = message;
                                Monitor.PulseAll(sync);
                            } else {
                                requests.Enqueue(message);
                                Deliver(null);
                            }
                        }
                    }
                } catch (Exception) {
                    // the session is over either way
                } finally {
                    lock (sync) {
                        ended = true;
                        Monitor.PulseAll(sync);
                        Deliver(null);
                    }
                    // its Closed handlers run here; a fault in one must not end the process
                    try {
                        if (serviceChannel != null) {
                            serviceChannel.Abort();
                        }
                    } catch (Exception) {
                    }
                }
            }

            /// <summary>
            /// Under the lock: completes the dispatcher's receive with the next request, with false
            /// once the session has ended or, when expired is that receive, on its timeout.
            /// </summary>
            private void Deliver(Receipt expired) {
                Receipt r = receipt;
                if (r == null || (requests.Count == 0 && !ended && r != expired)) {
                    return;
                }
                receipt = null;
                if (r.Timer != null) {
                    r.Timer.Dispose();
                }
                r.Received = requests.Count > 0;
                r.Message = r.Received ? requests.Dequeue() : null;
                r.Done.Set();
                if (r.Callback != null) {
                    ThreadPool.QueueUserWorkItem(state => r.Callback(r));
                }
            }

            public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state) {
                var r = new Receipt { Callback = callback, AsyncState = state };
                lock (sync) {
                    receipt = r;
                    Deliver(null);
                    if (receipt == r) {
                        r.Timer = new Timer(expired => { lock (sync) { Deliver(r); } }, null, timeout, Timeout.InfiniteTimeSpan);
                    }
                }
                return r;
            }

            public bool EndTryReceive(IAsyncResult result, out Message message) {
                var r = (Receipt)result;
                r.Done.WaitOne();
                message = r.Message;
                return r.Received;
            }

            public bool TryReceive(TimeSpan timeout, out Message message) {
                return EndTryReceive(BeginTryReceive(timeout, null, null), out message);
            }

            /// <summary>
            /// Waits, for at most timeout, until found returns true or the session ends.
            /// </summary>
            private bool WaitFor(TimeSpan timeout, Func<bool> found) {
                DateTime until = DateTime.UtcNow + timeout;
                lock (sync) {
                    while (!found() && !ended) {
                        TimeSpan left = until - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || !Monitor.Wait(sync, left)) {
                            break;
                        }
                    }
                    return found();
                }
            }

            public Message Receive(TimeSpan timeout) {
                UniqueId id = sentRequest;
                sentRequest = null;
                Message message = null;
                if (id == null) {
                    if (!TryReceive(timeout, out message)) {
                        throw new TimeoutException("Нет сообщения за " + timeout);
                    }
                    return message;
                }
                if (WaitFor(timeout, () => replies.TryGetValue(id, out message))) {
                    lock (sync) {
                        replies.Remove(id);
                    }
                    return message;
                }
                if (ended) {
                    throw new CommunicationObjectAbortedException("Сеанс закрыт, ответа на обратный вызов нет");
                }
                throw new TimeoutException("Нет ответа на обратный вызов за " + timeout);
            }

            public void Send(Message message, TimeSpan timeout) {
                if (message.Headers.RelatesTo == null) {
                    // a callback request: the Receive that follows on this thread waits for its reply
                    sentRequest = message.Headers.MessageId;
                } else if (serviceChannel == null && OperationContext.Current != null) {
                    // a reply, sent while the dispatcher serves this session's request
                    serviceChannel = OperationContext.Current.Channel;
                }
                lock (listener.SendLock) {
                    inner.Send(message, timeout);
                }
            }

            public bool WaitForMessage(TimeSpan timeout) {
                return WaitFor(timeout, () => requests.Count > 0);
            }

            protected override void OnOpen(TimeSpan timeout) {
                inner.Open(timeout);
                new Thread(Pump) { IsBackground = true, Name = "WCF session" }.Start();
            }
            protected override void OnClose(TimeSpan timeout) { inner.Close(timeout); }
            protected override void OnAbort() { inner.Abort(); }

            // the rest is the same in other forms
            public void Send(Message message) { Send(message, DefaultSendTimeout); }
            public Message Receive() { return Receive(DefaultReceiveTimeout); }
            public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state) { return BeginSend(message, DefaultSendTimeout, callback, state); }
            public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state) { return send.BeginInvoke(message, timeout, callback, state); }
            public void EndSend(IAsyncResult result) { send.EndInvoke(result); }
            public IAsyncResult BeginReceive(AsyncCallback callback, object state) { return BeginReceive(DefaultReceiveTimeout, callback, state); }
            public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state) { return receive.BeginInvoke(timeout, callback, state); }
            public Message EndReceive(IAsyncResult result) { return receive.EndInvoke(result); }
            public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state) { return waitForMessage.BeginInvoke(timeout, callback, state); }
            public bool EndWaitForMessage(IAsyncResult result) { return waitForMessage.EndInvoke(result); }
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return open.BeginInvoke(timeout, callback, state); }
            protected override void OnEndOpen(IAsyncResult result) { open.EndInvoke(result); }
            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return close.BeginInvoke(timeout, callback, state); }
            protected override void OnEndClose(IAsyncResult result) { close.EndInvoke(result); }
        }
    }
}
