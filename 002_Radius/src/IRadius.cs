/*
 * Holds the shared contract and client helpers for a duplex WCF session that lets a user
 * enumerate, acquire, release and send on buses, with HRESULT-style status codes. OpenUserSession
 * builds a TCP duplex channel whose callbacks go to the caller's object. It asks AuthRequest for a
 * challenge, answers with an HMAC-SHA1 of that challenge keyed by the password, and returns the
 * proxy only if AuthResponse accepts it. Session operations report status through CallResult and
 * ResultCode, while the server pushes timeslot and data events through IUserSessionCallback.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Radius
{
    public class HRESULTS
    {
        public const int S_OK = (int)0x00000000L;
        public const int S_FALSE = (int)0x00000001L;
        public const int E_NOTIMPL = unchecked((int)0x80004001L);
        public const int E_NOINTERFACE = unchecked((int)0x80004002L);
        public const int E_ABORT = unchecked((int)0x80004004L);
        public const int E_FAIL = unchecked((int)0x80004005L);
        public const int E_OUTOFMEMORY = unchecked((int)0x8007000EL);
        public const int E_INVALIDARG = unchecked((int)0x80070057L);
        public const int E_EXCEPTION = unchecked((int)0x80010105L);

        /// <summary>
        /// A code fails when its sign bit is set, so E_FAIL (0x80004005 as int) is negative and
        /// fails, while S_FALSE (1) still counts as success.
        /// </summary>
        public static bool Failed(int hresultcode)
        {
            return hresultcode < 0;
        }

        public static bool Succeeded(int hresultcode)
        {
            return hresultcode >= 0;
        }
    }

    public static class Helper
    {
        public static Uri controlUri = new Uri("net.pipe://localhost/RadiusControl");
        public static string userServiceIdentityName = "GalsanorRadiusUserService";
        /// <summary>
        /// Runs without security; the static constructor raises its message size and receive
        /// timeout before first use.
        /// </summary>
        public static NetNamedPipeBinding controlBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
        public static Uri trustedUserServiceUri = new Uri("net.pipe://localhost/" + userServiceIdentityName);
        internal static String MessageSignatureHeaderName = "rs";
        public static Uri GetServiceUri(string host, int port)
        {
            return new Uri(string.Format("net.tcp://{0}:{1}/RadiusUserService", host, port));
        }
        /// <summary>
        /// The server is authenticated by its certificate over transport security, but the client
        /// sends no credential, so the user login happens later in AuthRequest/AuthResponse. The
        /// reliable session drops after 30 seconds of inactivity, and there is no receive timeout.
        /// </summary>
        public static Binding secureTcpUserServiceBinding = new NetTcpBinding(SecurityMode.Transport)
        {
            Security = { Transport = { ClientCredentialType = TcpClientCredentialType.None } },
            OpenTimeout = new TimeSpan(0, 0, 10),
            ReceiveTimeout = TimeSpan.MaxValue,
            ReliableSession =
            {
                Enabled = true,
                InactivityTimeout = new TimeSpan(0, 0, 30)
            },
        };
        public static NetNamedPipeBinding trustedFastUserServiceBinding;
        /// <summary>
        /// Only controlBinding is tuned here: messages up to int.MaxValue bytes and a seven-day
        /// receive timeout.
        /// </summary>
        static Helper()
        {
            controlBinding.MaxReceivedMessageSize = int.MaxValue;// Max 2 GB Request
            controlBinding.ReceiveTimeout = new TimeSpan(7, 0, 0, 0);
        }
        public static IUserSession OpenUserSession(IUserSessionCallback callbackContextObject, string address, int port, string username, string password, string clientDescription, out string serverVersion, out bool authenticated)
        {
            Uri serviceUri = new Uri(string.Format("net.tcp://{0}:{1}/RadiusUserService", address, port));
            // The DNS identity makes the server certificate name match userServiceIdentityName
            // rather than the host address the caller passes.
            EndpointIdentity endpointIdentifier = EndpointIdentity.CreateDnsIdentity(userServiceIdentityName);
            EndpointAddress secureTcpUserServiceEndpointAddress = new EndpointAddress(serviceUri, endpointIdentifier);
         
            DuplexChannelFactory<IUserSession> secureTcpUserServiceProxyFactory =
                new DuplexChannelFactory<IUserSession>(new InstanceContext(callbackContextObject), secureTcpUserServiceBinding, secureTcpUserServiceEndpointAddress)
            {
                Credentials =
                {
                    ServiceCertificate = 
                    {
                        Authentication = { CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.ChainTrust}
                    }
                }
            };
            IUserSession proxy = secureTcpUserServiceProxyFactory.CreateChannel();
            // Any exception from opening or authenticating aborts the factory and its channel,
            // then rethrows, so no half-open channel is left behind.
            try
            {
                (proxy as IClientChannel).Open();
                byte[] challenge;
                proxy.AuthRequest(username, clientDescription, out serverVersion, out challenge);

                // The HMAC key is the password's ASCII bytes, and the 20-byte digest of the
                // challenge is the response the server checks.
                HMACSHA1 myHmacSHA1 = new HMACSHA1(System.Text.Encoding.ASCII.GetBytes(password));
                byte[] response = myHmacSHA1.ComputeHash(challenge);
                authenticated = proxy.AuthResponse(response);
            }
            catch
            {
                secureTcpUserServiceProxyFactory.Abort();
                throw;
            }
            // On rejection the channel is closed with errors ignored, and null is returned, so
            // callers must test the result or authenticated.
            if (!authenticated)
            {
                try
                {
                    (proxy as IClientChannel).Close();
                }
                catch (Exception)
                {
                }
                return null;
            }
            return proxy;
        }
        /// <summary>
        /// Tries a graceful close and falls back to Abort if closing throws, e.g. on a faulted
        /// channel.
        /// </summary>
        public static void CloseUserSession(IUserSession session)
        {
            try
            {
                (session as IClientChannel).Close();
            }
            catch (Exception)
            {
                (session as IClientChannel).Abort();
            }
        }
    }
    /// <summary>
    /// Status returned by every non-authentication operation; message starts empty when built
    /// locally.
    /// </summary>
    [DataContract]
    public class CallResult
    {
        [DataMemberAttribute]
        public ResultCode result;
        [DataMemberAttribute]
        public String message = "";
        public CallResult(ResultCode Result)
        {
            result = Result;
        }
        public CallResult(ResultCode Result, String Message)
        {
            result = Result;
            message = Message;
        }
    }
    /// <summary>
    /// Both callbacks are one-way, so the server does not wait for the client to handle them.
    /// </summary>
    public interface IUserSessionCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnTimeslot(String busId, TimeSpan interval, bool busOwnerChanged);
        [OperationContract(IsOneWay = true)]
        void OnData(String busId, Byte[] data);
    }

    /// <summary>
    /// AuthRequest is the only initiating operation, so it must be the first call on a session; the
    /// one-way Disconnect terminates the session.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IUserSessionCallback))]
    public interface IUserSession
    {
        [OperationContract(IsInitiating = true)]
        void AuthRequest(String userName, String userDescription, out String serverVersion, out byte[] challenge);

        [OperationContract(IsInitiating = false)]
        bool AuthResponse(byte[] response);

        [OperationContract(IsInitiating = false, IsOneWay=true, IsTerminating=true)]
        void Disconnect();


        [OperationContract(IsInitiating = false)]
        CallResult EnumBuses(out String[] busIds, out bool[] connStates);

        [OperationContract(IsInitiating = false)]
        CallResult AcquireBus(String busId, out int queuePosition);

        [OperationContract(IsInitiating = false)]
        CallResult ReleaseBus(String busId);

        [OperationContract(IsInitiating = false)]
        CallResult Send(String busId, byte[] data);

        [OperationContract(IsOneWay = false, IsInitiating = false)]
        CallResult IsBusConnected(String busId, out Boolean isConnected);
    }

    /// <summary>
    /// Every value except OK has the sign bit set, so casting to int and using HRESULTS.Failed
    /// detects failure; FAIL equals HRESULTS.E_FAIL.
    /// </summary>
    public enum ResultCode
    {
        OK = 0,
        FAIL = unchecked((int)0x80004005L),
        EXCEPTION = unchecked((int)0x80040000L),
        SERVER_HANDLE_INVALID = unchecked((int)0x80040010L),
        BUS_ID_INVALID = unchecked((int)0x80040011L),
        BUS_NOT_ACQUIRED = unchecked((int)0x80040013L),
        WAIT_FOR_TIMESLOT = unchecked((int)0x80040014L),
        BUS_TEMPORARILY_UNAVAILABLE = unchecked((int)0x80040015L),
        SERVER_ALREADY_OPENED = unchecked((int)0x80040016L),
    }
}
