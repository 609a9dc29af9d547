/*
 * Wraps a Win32 serial device handle through kernel32 calls: Open obtains it with CreateFile or
 * AttachToHandle takes an existing one, then Read, Write, BytesAvailable and PurgeComms act on it
 * until Close releases it. Native failures become IOException carrying the system message text and
 * a Win32 HRESULT, and when Read or Write sees an invalid-handle error it marks hPort invalid so
 * IsOpen turns false. Read throws TimeoutException when the device returns zero bytes. The line
 * settings are plain fields and properties stored on the object beside the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using Microsoft.Win32.SafeHandles;

namespace Galsanor.Comms.Win
{
    public class WinPort : IDisposable
    {
        [DllImport ("kernel32.dll", SetLastError=true, CharSet=CharSet.Auto, EntryPoint="CreateFile")]
        internal static extern SafeFileHandle CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr securityAttrs, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);
        
        [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private unsafe static extern int WriteFile(SafeFileHandle handle, byte* bytes, int numBytesToWrite, out int numBytesWritten, [In] ref NativeOverlapped lpOverlapped);

        [DllImport("kernel32.dll", EntryPoint = "ClearCommError", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ClearCommError(SafeFileHandle hFile, ref int lpErrors, ref COMMSTAT lpStat);

        /// <summary>
        /// Matches the native COMMSTAT layout: a word of status bits followed by the input and
        /// output queue byte counts that ClearCommError fills in.
        /// </summary>
        internal struct COMMSTAT{
            public uint Flags;
            public uint cbInQue;
            public uint cbOutQue;
        }
        

        [DllImport("kernel32.dll", EntryPoint="FormatMessage", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int FormatMessage(int dwFlags, HandleRef lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr arguments);
        
        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool ReadFile(SafeFileHandle hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", EntryPoint="PurgeComm", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool PurgeComm(SafeFileHandle hFile, uint dwFlags);
        
        /// <summary>
        /// Null until Open or AttachToHandle and again after Close; every native call below passes
        /// it as it stands.
        /// </summary>
        SafeFileHandle hPort;
        public readonly string PortName;
        public int BaudRate { get; set; }
        public System.IO.Ports.Parity Parity;
        public int DataBits;
        public System.IO.Ports.StopBits StopBits { get; set; }

        public WinPort(string portName, int baudRate, System.IO.Ports.Parity parity, int dataBits, System.IO.Ports.StopBits stopBits)
        {
            PortName = portName;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
        }

        public WinPort() { }
        public int ReadTimeout { get; internal set; }

        /// <summary>
        /// False before opening, after Close, and once Read or Write has marked the handle invalid.
        /// </summary>
        public bool IsOpen { get { return hPort != null && !hPort.IsInvalid && !hPort.IsClosed; } }

        internal void Open()
        {
            // The \\.\ device-namespace prefix lets names such as COM10 open; share mode 0 asks
            // for exclusive access, and flags 0 give a non-overlapped handle, so reads and writes
            // block.
            hPort = CreateFile(@"\\.\" + PortName, CreateFileConstants.GENERIC_READ | CreateFileConstants.GENERIC_WRITE, 0, IntPtr.Zero, CreateFileConstants.OPEN_EXISTING, 0, IntPtr.Zero);
            if (hPort.IsInvalid)
            {
                WinIOError(Marshal.GetLastWin32Error(), PortName);
            }
        }
        
        /// <summary>
        /// Takes over an already opened handle, which Close and Dispose will then close.
        /// </summary>
        internal void AttachToHandle(SafeFileHandle portHandle)
        {
            hPort = portHandle;
        }

        /// <summary>
        /// Setting hPort to null after closing lets Close and Dispose be called repeatedly.
        /// </summary>
        internal void Close()
        {
            if (hPort != null)
                hPort.Close();
            hPort = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Pins buf and writes count bytes straight from offset start, so no copy is made; a failed
        /// call or a short write both end in IOException, and an invalid-handle error first marks
        /// hPort invalid.
        /// </summary>
        internal unsafe void Write(byte[] buf, int start, int count)
        {
            int written;
            NativeOverlapped overlapped = new NativeOverlapped();
            int result;
  fixed (byte* bufPtr = buf)
                {
                    result = WriteFile(hPort, bufPtr + start, count, out written, ref overlapped);
                }

            if (result == 0 || (written != count))
            {
                if(Marshal.GetLastWin32Error() == LastError.ERROR_INVALID_HANDLE)
                    hPort.SetHandleAsInvalid();
                WinIOError();
            }
        }

        /// <summary>
        /// Returns the bytes waiting in the driver's input queue via ClearCommError, which also
        /// resets the device's pending error flags; a failed call throws IOException.
        /// </summary>
        internal int BytesAvailable
        {
            get
            {
                int lpErrors=0;
                COMMSTAT comstat = new COMMSTAT();
                
                if (!ClearCommError(hPort, ref lpErrors, ref comstat))
                    WinIOError();
                return (int) comstat.cbInQue;
            }
        }
        
        public bool DtrEnable { get; internal set; }
        public int ParityReplace { get; internal set; }
        #region DllImport
        internal static string GetMessage(int errorCode)
        {
            // Asks the system for the text of errorCode in a 512-character buffer; if none is
            // found the fallback shows the code as eight hex digits, e.g. 5 becomes 0x00000005.
            StringBuilder message = new StringBuilder(0x200);
            if (FormatMessage(FormatMessageFlags.FORMAT_MESSAGE_FROM_SYSTEM | FormatMessageFlags.FORMAT_MESSAGE_IGNORE_INSERTS | FormatMessageFlags.FORMAT_MESSAGE_ARGUMENT_ARRAY, new HandleRef(null, IntPtr.Zero), errorCode, 0, message, message.Capacity, IntPtr.Zero) != 0)
            {
                return message.ToString();
            }
            return string.Format("неизвестная ошибка: 0x{0:X8}", errorCode);
        }

        /// <summary>
        /// Uses the last error of the preceding native call, so it must run before any other native
        /// call can overwrite it.
        /// </summary>
        internal static void WinIOError()
        {
            WinIOError(Marshal.GetLastWin32Error(), string.Empty);
        }

        internal static void WinIOError(int errorCode, string portName)
        {
            // ORing the code into 0x80070000 forms a Win32-facility HRESULT, e.g. error 6 gives
            // 0x80070006, stored as the exception's HResult.
            throw new IOException(GetMessage(errorCode), (int) (0x80070000L | errorCode));
        }

        /// <exception cref="TimeoutException"> </exception>
        [DebuggerNonUserCode]
        internal int Read(byte[] buf, int start, int count)
        {
            uint bytesRead;
            // ReadFile fills from index 0, so for a nonzero start a temporary buffer of count
            // bytes is read and copied into buf at start; at start 0 buf is filled directly.
            byte[] lpBuffer = buf;
            if (start != 0)
                lpBuffer = new byte[count];
            if (!ReadFile(hPort, lpBuffer, (uint)count, out bytesRead, IntPtr.Zero))
            {
                if (Marshal.GetLastWin32Error() == LastError.ERROR_INVALID_HANDLE)
                    hPort.SetHandleAsInvalid();
                WinIOError();
            }
            // Zero bytes read is reported as TimeoutException; any positive count, even fewer than
            // requested, is returned unchanged.
            if (bytesRead == 0)
                throw new TimeoutException();
            if (start != 0) Array.Copy(lpBuffer,0,buf, start, bytesRead);
            return (int)bytesRead;
        }

        internal void PurgeComms(bool purgeTx, bool purgeRx)
        {
           // RX sets abort and clear together, as does TX, stopping pending operations and
           // emptying that buffer; with both false the call passes 0.
           uint dwFlags = 0;
            if(purgeRx)
                dwFlags |= dwCommPurge.PURGE_RXABORT | dwCommPurge.PURGE_RXCLEAR;
            if(purgeTx)
                dwFlags |= dwCommPurge.PURGE_TXCLEAR | dwCommPurge.PURGE_TXABORT;
            PurgeComm(hPort, dwFlags);
        }
        #endregion
    }
}
