internal unsafe partial class Module1
{
/// <summary>
/// AllocateMemory and the neighbouring externs marked only PreserveSig and Unmanaged have no
/// DllImport, so they are bound directly to native code and take and return raw pointers and byte
/// counts without any marshaling.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity()]
internal static extern void* AllocateMemory(uint p0);
/// <summary>
/// The second argument is the size of the block in bytes. ReleaseVsBlock, ReleaseOpcBlock,
/// ReleaseVsTableBlock and ReleaseComBlock pass 8 and ReleaseCallback passes 12, so each caller's
/// value must match the size of the object it frees.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity()]
internal static extern void delete(void* p0, uint p1);
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity()]
internal static extern void DeleteArray(void* p0, uint p1);
/// <summary>
/// DisposeBlockPool uses this one-argument form to release the array whose pointer sits in a pool's
/// first field.
/// </summary>
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity()]
internal static extern void DeleteArray(void* p0);
/// <summary>
/// Every DllImport extern here sets SetLastError, so the marshaler keeps the native error code of
/// each call for Marshal.GetLastWin32Error.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void ExitProcess(uint p0);
/// <summary>
/// DeleteOpcSection and DeleteSynchSection cast their objects straight to _RTL_CRITICAL_SECTION*,
/// so both object types must begin with the native critical section.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void OutputDebugStringW(char* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern uint GetCurrentThreadId();
/// <summary>
/// A section must be initialized before EnterOpcSection or ReleaseOpcLock touch it, and deleted
/// only after no thread still holds it.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);
/// <summary>
/// EnterOpcSection calls this first and only then records the owner thread and depth, so those
/// fields are never written by a thread that does not hold the section.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);
/// <summary>
/// Atomically adds one to a 32-bit count and returns the new value. The AddRef helpers return that
/// value as the reference count, and COpcString copies use it to count the holders of a shared
/// buffer.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int InterlockedIncrement(int* p0);
/// <summary>
/// Returns the count after the decrement. ReleaseCallback frees its object exactly when this
/// reaches 0, so only one releasing thread can see zero.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int InterlockedDecrement(int* p0);
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity()]
internal static extern void* NewBlock(uint p0);
/// <summary>
/// Compares at most p2 wide characters and returns 0 on a match. FindSubstringForward,
/// FindSubstringBackward and CompareText rely on it stopping after p2 characters, so the text need
/// not end where the target does.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int wcsncmp(char* p0, char* p1, uint p2);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int iswspace(ushort p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CoInitialize(void* p0);
/// <summary>
/// Takes a cookie that CoRegisterClassObject returned. OpcRevokeClassObjects passes the cookies in
/// the same order as the class table entries.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CoRevokeClassObject(uint p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern SC_HANDLE__* CreateServiceW(SC_HANDLE__* p0, char* p1, char* p2, uint p3, uint p4, uint p5, uint p6, char* p7, char* p8, uint* p9, char* p10, char* p11, char* p12);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CloseServiceHandle(SC_HANDLE__* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern SC_HANDLE__* OpenSCManagerW(char* p0, char* p1, uint p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int DeleteService(SC_HANDLE__* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int ControlService(SC_HANDLE__* p0, uint p1, _SERVICE_STATUS* p2);
/// <summary>
/// Writes the registration cookie through p4. Those cookies form the array that
/// OpcRevokeClassObjects walks in step with the class table.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CoRegisterClassObject(_GUID* p0, IUnknown* p1, uint p2, uint p3, uint* p4);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern SC_HANDLE__* OpenServiceW(SC_HANDLE__* p0, char* p1, uint p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int LoadTypeLibEx(char* p0, tagREGKIND p1, ITypeLib** p2);
/// <summary>
/// Returns 0 once WM_QUIT is retrieved. This is how the quit message posted by ApplyServiceControl
/// ends a loop built on GetMessage.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetMessageW(tagMSG* p0, HWND__* p1, uint p2, uint p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CoInitializeEx(void* p0, uint p1);
/// <summary>
/// ApplyServiceControl passes the status handle and the _SERVICE_STATUS block that are both kept
/// inside the module object.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int SetServiceStatus(SERVICE_STATUS_HANDLE__* p0, _SERVICE_STATUS* p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int DispatchMessageW(tagMSG* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CoInitializeSecurity(void* p0, int p1, tagSOLE_AUTHENTICATION_SERVICE* p2, void* p3, uint p4, uint p5, void* p6, uint p7, void* p8);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int StartServiceCtrlDispatcherW(_SERVICE_TABLE_ENTRYW* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void CoUninitialize();
/// <summary>
/// Posts to a thread's queue by thread id rather than to a window, so the target thread needs a
/// message queue for the post to succeed.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint="", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError= true)]
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int PostThreadMessageW(uint p0, uint p1, uint p2, int p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern char* GetCommandLineW();
/// <summary>
/// A null name yields the module of the running executable. FormatSystemMessage relies on this when
/// it is given no module name.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern HINSTANCE__* GetModuleHandleW(char* p0);
/// <summary>
/// Returns the number of characters written, or 0 on failure. FormatSystemMessage tests that count
/// to decide whether to fall back.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, sbyte** p6);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern ushort GetSystemDefaultLangID();
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern ushort GetUserDefaultLangID();
/// <summary>
/// Backs OpcAlloc. Memory from it must be released with CoTaskMemFree, which OpcFree wraps.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void* CoTaskMemAlloc(uint p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern uint GetSystemDefaultLCID();
/// <summary>
/// malloc and free hold only the SID copies owned by COpcSecurity. Those copies must never be
/// passed to OpcFree, and COM-allocated buffers must never reach free.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void* malloc(uint p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetSecurityDescriptorSacl(void* p0, int* p1, _ACL** p2, int* p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int SetSecurityDescriptorDacl(void* p0, int p1, _ACL* p2, int p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetSecurityDescriptorDacl(void* p0, int* p1, _ACL** p2, int* p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetAclInformation(_ACL* p0, void* p1, uint p2, _ACL_INFORMATION_CLASS p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void free(void* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int SetSecurityDescriptorOwner(void* p0, void* p1, int p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetAce(_ACL* p0, uint p1, void** p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int EqualSid(void* p0, void* p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetSecurityDescriptorGroup(void* p0, void** p1, int* p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CloseHandle(void* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void* GetCurrentThread();
/// <summary>
/// Copies p0 bytes of the SID at p2 into p1. SetOwnerSid and SetGroupSid size that buffer with
/// GetLengthSid, so the length always matches.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CopySid(uint p0, void* p1, void* p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern uint GetLastError();
/// <summary>
/// SetOwnerSid and SetGroupSid call this right after a failed security call and turn the result
/// into an HRESULT.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int DeleteAce(_ACL* p0, uint p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetSecurityDescriptorOwner(void* p0, void** p1, int* p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int AddAce(_ACL* p0, uint p1, uint p2, void* p3, uint p4);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int AddAccessDeniedAce(_ACL* p0, uint p1, uint p2, void* p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int OpenProcessToken(void* p0, uint p1, void** p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int InitializeSecurityDescriptor(void* p0, uint p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int InitializeAcl(_ACL* p0, uint p1, uint p2);
/// <summary>
/// Gives the byte length of a SID. SetOwnerSid and SetGroupSid use it both to size their malloc and
/// as the CopySid length.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern uint GetLengthSid(void* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void* GetCurrentProcess();
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int AddAccessAllowedAce(_ACL* p0, uint p1, uint p2, void* p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int OpenThreadToken(void* p0, uint p1, int p2, void** p3);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int LookupAccountNameW(char* p0, char* p1, void* p2, uint* p3, char* p4, uint* p5, _SID_NAME_USE* p6);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int SetSecurityDescriptorGroup(void* p0, void* p1, int p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetTokenInformation(void* p0, _TOKEN_INFORMATION_CLASS p1, void* p2, uint p3, uint* p4);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern ushort towupper(ushort p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern char* wcsncpy(char* p0, char* p1, uint p2);
/// <summary>
/// CompareText uses iswlower with towupper, and wcsicmp or wcsnicmp, when a token's
/// case-insensitive flag at offset 0x1a is set.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int iswupper(ushort p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int StringFromGUID2(_GUID* p0, char* p1, int p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern ushort towlower(ushort p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int iswlower(ushort p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int wcsicmp(char* p0, char* p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int wcsnicmp(char* p0, char* p1, uint p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int ProgIDFromCLSID(_GUID* p0, char** p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CoCreateInstanceEx(_GUID* p0, IUnknown* p1, uint p2, _COSERVERINFO* p3, uint p4, tagMULTI_QI* p5);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CLSIDFromProgID(char* p0, _GUID* p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int CoCreateInstance(_GUID* p0, IUnknown* p1, uint p2, _GUID* p3, void** p4);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int RegCloseKey(HKEY__* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int RegQueryInfoKeyW(HKEY__* p0, char* p1, uint* p2, uint* p3, uint* p4, uint* p5, uint* p6, uint* p7, uint* p8, uint* p9, uint* p10, _FILETIME* p11);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int RegDeleteKeyW(HKEY__* p0, char* p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int RegCreateKeyExW(HKEY__* p0, char* p1, uint p2, char* p3, uint p4, uint p5, _SECURITY_ATTRIBUTES* p6, HKEY__** p7, uint* p8);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int RegEnumKeyExW(HKEY__* p0, uint p1, char* p2, uint* p3, uint* p4, char* p5, uint* p6, _FILETIME* p7);
/// <summary>
/// The unnamed overload of OpcRegSetValue called from the five-argument form writes through this,
/// supplying the value type.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int RegSetValueExW(HKEY__* p0, char* p1, uint p2, uint p3, byte* p4, uint p5);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int RegOpenKeyExW(HKEY__* p0, char* p1, uint p2, uint p3, HKEY__** p4);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int RegQueryValueExW(HKEY__* p0, char* p1, uint* p2, uint* p3, byte* p4, uint* p5);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void CoTaskMemFree(void* p0);
/// <summary>
/// Takes any pointer from OpcAlloc, OpcStrDup, DuplicateWideString or InitTextReader. OpcFree skips
/// the call for null.
/// </summary>
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern uint GetSecurityDescriptorLength(void* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int MakeSelfRelativeSD(void* p0, void* p1, uint* p2);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int MakeAbsoluteSD(void* p0, void* p1, uint* p2, _ACL* p3, uint* p4, _ACL* p5, uint* p6, void* p7, uint* p8, void* p9, uint* p10);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int AllocateAndInitializeSid(_SID_IDENTIFIER_AUTHORITY* p0, byte p1, uint p2, uint p3, uint p4, uint p5, uint p6, uint p7, uint p8, uint p9, void** p10);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int IsValidSid(void* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int GetVersionExW(_OSVERSIONINFOW* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void* FreeSid(void* p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern int _wcsicmp(char* p0, char* p1);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void Sleep(uint p0);
[System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
[System.Security.SuppressUnmanagedCodeSecurity]
internal static extern void abort();
/// <summary>
/// Builds a 32-bit multiplicative hash by starting at 0 and, for each character, computing hash*33
/// plus its code, with uint wraparound. For "AB" that is 65 and then 65*33+66=2211. An empty buffer
/// hashes to 0, while a string with no buffer returns uint.MaxValue.
/// </summary>
internal static uint HashOpcString(COpcString* cKey)
{
    var text = GetOpcStringBuffer(cKey);
    if (text == null)
    {
        // uint.MaxValue separates a string that has no buffer from an empty one, which hashes to
        // 0. A real string can still wrap around to the same value.
        return uint.MaxValue;
    }
    uint hash = 0;
    ushort current = *text;
    if (current != 0)
    {
        do
        {
            hash = hash * 33 + current;
            text = text + 1;
            current = *text;
        } while (current != 0);
    }
    return hash;
}
/// <summary>
/// Routes through OpcFree, so a null pointer is ignored and non-null memory must come from the COM
/// task allocator.
/// </summary>
internal static void FreeOpcBuffer(void* p)
{
    OpcFree(p);
    return;
}
/// <summary>
/// Frees every block in the singly linked chain whose head is at offset 16 and then zeroes the
/// store's five 32-bit fields. The offsets assume 4-byte pointers, so each block holds its next
/// pointer at 0 and a payload pointer at 4.
/// </summary>
internal static void ClearVsBlockList(BlockStore* store)
{
    var block = *(BlockStore.CVsBlock**)((byte*)store + 16);
    if (block != null)
    {
        BlockStore.CVsBlock* next;
        do
        {
            // Reads the next link before ReleaseVsBlock frees the block, because the block's
            // memory is gone once that call returns.
            next = *(BlockStore.CVsBlock**)block;
            // Flag 1 makes ReleaseVsBlock free the block itself with OpcFree as well as its
            // payload.
            ReleaseVsBlock(block, 1);
            block = next;
        } while (next != null);
    }
    *(int*)((byte*)store + 8) = 0;
    *(int*)((byte*)store + 12) = 0;
    *(int*)((byte*)store + 4) = 0;
    *(int*)store = 0;
    *(int*)((byte*)store + 16) = 0;
    return;
}
/// <summary>
/// Another entry point to ClearVsBlockList with identical behaviour.
/// </summary>
internal static void ResetVsBlockList(BlockStore* store)
{
    ClearVsBlockList(store);
    return;
}
/// <summary>
/// Clears the pool first and only then releases the array whose pointer is in the pool's first
/// field, so ClearBlockPool still runs while that array exists.
/// </summary>
internal static void DisposeBlockPool(BlockPool* pool)
{
    ClearBlockPool(pool);
    DeleteArray(*(void**)pool);
    return;
}
/// <summary>
/// Always frees the payload at offset 4. Bit 1 of flags also frees the 8-byte block, with bit 4
/// choosing delete over OpcFree. Without bit 1 the block survives and can be reused. The same
/// address is returned either way, so callers that set bit 1 must not touch it again.
/// </summary>
internal static void* ReleaseVsBlock(BlockStore.CVsBlock* block, uint flags)
{
    OpcFree(*(void**)((byte*)block + 4));
    if ((flags & 1) != 0)
    {
        if ((flags & 4) == 0)
        {
            OpcFree(block);
        }
        else
        {
            delete(block, 8);
        }
    }
    return block;
}
/// <summary>
/// Deletes the entry referenced at offset 4, passing flags 3 to DeleteOpcEntry, and then frees the
/// block itself under the same bit rules as ReleaseVsBlock. A null entry is skipped.
/// </summary>
internal static void* ReleaseOpcBlock(BlockPool.COpcBlock* block, uint flags)
{
    var entry = *(BlockPool.COpcEntry**)((byte*)block + 4);
    if (entry != null)
    {
        DeleteOpcEntry(entry, 3);
    }
    if ((flags & 1) != 0)
    {
        if ((flags & 4) == 0)
        {
            OpcFree(block);
        }
        else
        {
            delete(block, 8);
        }
    }
    return block;
}
/// <summary>
/// Releases the native section. Afterwards the owner and depth fields at offsets 24 and 28 are
/// meaningless until the section is initialized again.
/// </summary>
internal static void DeleteOpcSection(COpcCriticalSection* section)
{
    DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
    return;
}
/// <summary>
/// Re-entrant enter that tracks ownership. The thread id at offset 24 is written only when it is
/// -1, meaning no owner, and the depth at 28 grows by one on every enter. After two nested enters
/// on one thread the depth is 2 and the owner is that thread.
/// </summary>
internal static void EnterOpcSection(COpcCriticalSection* section)
{
    EnterCriticalSection((_RTL_CRITICAL_SECTION*)section);
    // The fields at 24 and 28 sit just past the 24-byte native section of a 32-bit layout and are
    // changed only while the section is held.
    if (*(int*)((byte*)section + 24) == -1)
    {
        *(int*)((byte*)section + 24) = (int)GetCurrentThreadId();
    }
    *(int*)((byte*)section + 28) = *(int*)((byte*)section + 28) + 1;
    return;
}
/// <summary>
/// Calls ReleaseOpcLock until the lock's count at offset 0 reaches 0. When the count first drops to
/// 0 the underlying section is left once, and a lock that already holds 0 is untouched.
/// </summary>
internal static void DrainOpcLock(COpcLock* opcLock)
{
    if ((uint)(*(int*)opcLock) > 0)
    {
        do
        {
            ReleaseOpcLock(opcLock);
        } while ((uint)(*(int*)opcLock) > 0);
    }
    return;
}
/// <summary>
/// Drops the lock's own count. Only on the step to 0 does it decrement the section's depth at 28,
/// mark the section unowned with -1 when that depth hits 0, and leave the section. The owner is
/// reset before LeaveCriticalSection so another thread never sees a stale owner.
/// </summary>
internal static void ReleaseOpcLock(COpcLock* opcLock)
{
    *(int*)opcLock = *(int*)opcLock - 1;
    if (*(int*)opcLock == 0)
    {
        var section = *(COpcCriticalSection**)((byte*)opcLock + 4);
        *(int*)((byte*)section + 28) = *(int*)((byte*)section + 28) - 1;
        if (*(int*)((byte*)section + 28) == 0)
        {
            *(int*)((byte*)section + 24) = -1;
        }
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)section);
    }
    return;
}
/// <summary>
/// Handles a fault on the data-server channel. It first tells connected OPC HDA clients through the
/// callback sink, with a fixed message, and then ends the process with exit code -1. No cleanup in
/// this handler runs after Exit.
/// </summary>
internal static void OnServerChannelFault(object sender, System.EventArgs e)
{
    AppGlobals.cbSink.cbShutdownHDA("Cвязь с сервером прервана.");
    // Exit does not return, so this runs only after cbShutdownHDA has returned. A client callback
    // that blocks therefore delays the exit.
    System.Environment.Exit(-1);
    return;
}
/// <summary>
/// Timer callback that sends a keepalive only when a proxy exists and its channel is Opened, so a
/// faulted or closing channel is skipped rather than raising an exception; a call that fails in
/// flight (the server gone, a timeout) is dropped the same way. The proxy must also implement
/// IClientChannel for the cast to succeed.
/// </summary>
internal static void wcfKeepaliveTimerProc(object state)
{
    if (AppGlobals.HdaServer != null && ((System.ServiceModel.IClientChannel)AppGlobals.HdaServer).State == System.ServiceModel.CommunicationState.Opened)
    {
        try
        {
            AppGlobals.HdaServer.HDA_WCF_Keepalive();
        }
        catch (System.ServiceModel.CommunicationException) { }
        catch (System.TimeoutException) { }
    }
    return;
}
/// <summary>
/// Acquires the data server, gives this server the next value of ServerCounter at offset 0x5c and
/// initializes the COpcHdaServer embedded at offset 8. With ServerCounter at 0, the first server
/// gets 1.
/// </summary>
internal static int AddRefServer(COpcHdaServerImpl* server)
{
    if (!AcquireDataServer())
    {
        // E_FAIL. The counter is left unchanged and the server is not initialized when the data
        // server cannot be acquired.
        return Galsanor.Core.HRESULTS.E_FAIL;
    }
    ServerCounter = ServerCounter + 1;
    *((int*)(((byte*)server) + 0x5c)) = ServerCounter;
    return InitializeHdaServer((COpcHdaServer*)(((byte*)server) + 0x8));
}
/// <summary>
/// Mirrors AddRefServer. It shuts down the embedded server at offset 8 and then always releases the
/// data server, even when shutdown reports false, and returns the shutdown result.
/// </summary>
internal static bool CloseServerRef(COpcHdaServerImpl* server)
{
    bool result = ShutdownHdaServer((COpcHdaServer*)(((byte*)server) + 0x8));
    ReleaseDataServer();
    return result;
}
/// <summary>
/// Compares all 16 bytes and returns the Win32-style BOOL 1 or 0. It stops at the first differing
/// byte.
/// </summary>
internal static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
{
    var left = (byte*)rguid1;
    var right = (byte*)rguid2;
    for (int index = 0; index < 16; index++)
    {
        if (left[index] != right[index])
        {
            return 0;
        }
    }
    return 1;
}
/// <summary>
/// Returns 0 without writing any count, so no type information is offered through this object.
/// </summary>
internal static int GetTypeInfoCount(COpcComObject* comObject)
{
    return 0;
}
internal static bool CanUnloadComObject(COpcComObject* comObject)
{
    return true;
}
internal static void FreeComBuffer(void* p)
{
    OpcFree(p);
    return;
}
/// <summary>
/// Always null. Callers must cope with receiving no pointer.
/// </summary>
internal static uint* GetCommonPointer(COpcCommon* common)
{
    return null;
}
/// <summary>
/// Advise and unadvise notifications are accepted and ignored. The container keeps no
/// per-connection state here.
/// </summary>
internal static void AdviseConnection(COpcCPContainer* container, _GUID* riid, uint dwCookie)
{
    return;
}
internal static void UnadviseConnection(COpcCPContainer* container, _GUID* riid, uint dwCookie)
{
    return;
}
internal static void FreeHdaBuffer(void* p)
{
    OpcFree(p);
    return;
}
/// <summary>
/// The reference count is the 32-bit field 4 bytes before the interface pointer, which is offset 4
/// of the enclosing COpcComObject. The AddRef helpers below use the same layout.
/// </summary>
internal static uint AddRefHdaServer(COpcHdaServerImpl* server)
{
    return (uint)InterlockedIncrement((int*)(((byte*)server) - 4));
}
/// <summary>
/// Hands the enclosing object, 8 bytes before the interface pointer, to ReleaseComObject, which
/// owns the decrement and any destruction.
/// </summary>
internal static uint ReleaseHdaServer(COpcHdaServerImpl* server)
{
    return ReleaseComObject((COpcComObject*)(((byte*)server) - 8));
}
internal static void FreeCallbackBuffer(void* p)
{
    OpcFree(p);
    return;
}
internal static void FreeSynchBuffer(void* p)
{
    OpcFree(p);
    return;
}
internal static uint AddRefHdaBrowser(COpcHdaBrowser* browser)
{
    return (uint)InterlockedIncrement((int*)(((byte*)browser) - 4));
}
internal static uint ReleaseHdaBrowser(COpcHdaBrowser* browser)
{
    return ReleaseComObject((COpcComObject*)(((byte*)browser) - 8));
}
internal static void DeleteSynchSection(COpcSynchObject* synchObject)
{
    DeleteCriticalSection((_RTL_CRITICAL_SECTION*)synchObject);
    return;
}
/// <summary>
/// Always E_NOINTERFACE, whatever iid is requested.
/// </summary>
internal static int QueryCallbackInterface(COpcHdaServer.COpcHdaCallback* callback, _GUID* iid, void** ppInterface)
{
    return Galsanor.Core.HRESULTS.E_NOINTERFACE;
}
/// <summary>
/// This callback keeps its own count at offset 8 instead of using the shared COpcComObject layout.
/// </summary>
internal static uint AddRefCallback(COpcHdaServer.COpcHdaCallback* callback)
{
    return (uint)InterlockedIncrement((int*)(((byte*)callback) + 0x8));
}
/// <summary>
/// When the count falls to 0, the COpcHdaServer referenced at offset 4 is destroyed and its memory
/// freed with OpcFree, and the 12-byte callback is then deleted. The returned count lets callers
/// see 0 after the object is gone.
/// </summary>
internal static uint ReleaseCallback(COpcHdaServer.COpcHdaCallback* callback)
{
    uint count = (uint)InterlockedDecrement((int*)(((byte*)callback) + 0x8));
    if (count == 0)
    {
        var server = *((COpcHdaServer**)(((byte*)callback) + 0x4));
        if (server != null)
        {
            // DestroyHdaServer runs before OpcFree so the server tears itself down while its
            // memory is still valid.
            DestroyHdaServer(server);
            OpcFree(server);
        }
        delete(callback, 12);
    }
    return count;
}
/// <summary>
/// Converts a native OPC HDA time into the managed OPCHDATIME. It reads the int flag at offset 0 to
/// pick the form: the string at offset 4 for text times, or the FILETIME at offset 8 converted to
/// Int64 ticks. The unused form is always set to "" or 0, never left null.
/// </summary>
internal static Galsanor.Core.OPCHDATIME OpcHdaTimeFromHT(tagOPCHDA_TIME* htTime)
{
    Galsanor.Core.OPCHDATIME time = default(Galsanor.Core.OPCHDATIME);
    bool isString = *((int*)htTime) != 0;
    time.bString = isString;
    if (isString)
    {
        time.ftTicksUTC = 0;
        var text = *((char**)(((byte*)htTime) + 0x4));
        if (text == null)
        {
            // A null string pointer becomes "", so managed code never sees a null szTime.
            time.szTime = "";
        }
        else
        {
            time.szTime = new string(text);
        }
    }
    else
    {
        time.szTime = "";
        time.ftTicksUTC = OpcHdaInt64FromFILETIME(*(_FILETIME*)(((byte*)htTime) + 0x8));
    }
    return time;
}
/// <summary>
/// Checks its arguments and then always reports E_NOTIMPL with both output pointers set to null.
/// Null times, a null pointer or zero items give E_INVALIDARG instead, while dwNumValues is never
/// checked.
/// </summary>
internal static int ReadModifiedItemValues(COpcHdaServer* server, tagOPCHDA_TIME* htStartTime, tagOPCHDA_TIME* htEndTime, uint dwNumValues, uint dwNumItems, uint* phServer, tagOPCHDA_MODIFIEDITEM** ppItemValues, int** ppErrors)
{
    if (!(htStartTime != null && htEndTime != null && dwNumItems != 0 && phServer != null && ppItemValues != null && ppErrors != null))
    {
        return Galsanor.Core.HRESULTS.E_INVALIDARG;
    }
    *ppItemValues = null;
    *ppErrors = null;
    return Galsanor.Core.HRESULTS.E_NOTIMPL;
}
/// <summary>
/// Another entry point to ResetVsBlockTable with identical behaviour.
/// </summary>
internal static void ClearVsBlockTable(VsBlockStore* store)
{
    ResetVsBlockTable(store);
    return;
}
/// <summary>
/// Same walk as ClearVsBlockList, but for VsBlockStore. It frees each chained block and its payload
/// through ReleaseVsTableBlock and then zeroes all five fields, leaving the store empty and
/// reusable.
/// </summary>
internal static void ResetVsBlockTable(VsBlockStore* store)
{
    var block = *(VsBlockStore.CVsBlock**)((byte*)store + 16);
    if (block != null)
    {
        VsBlockStore.CVsBlock* next;
        do
        {
            // The next link must be read before the block is freed.
            next = *(VsBlockStore.CVsBlock**)block;
            ReleaseVsTableBlock(block, 1);
            block = next;
        } while (next != null);
    }
    *(int*)((byte*)store + 8) = 0;
    *(int*)((byte*)store + 12) = 0;
    *(int*)((byte*)store + 4) = 0;
    *(int*)store = 0;
    *(int*)((byte*)store + 16) = 0;
    return;
}
/// <summary>
/// Same flag rules as ReleaseVsBlock. The payload is always freed, bit 1 frees the block and bit 4
/// selects delete with size 8.
/// </summary>
internal static void* ReleaseVsTableBlock(VsBlockStore.CVsBlock* block, uint flags)
{
    OpcFree(*(void**)((byte*)block + 4));
    if ((flags & 1) != 0)
    {
        if ((flags & 4) == 0)
        {
            OpcFree(block);
        }
        else
        {
            delete(block, 8);
        }
    }
    return block;
}
/// <summary>
/// Thin wrapper over OpcToInt64. OpcHdaFILETIMEFromInt64 performs the reverse conversion through
/// OpcToFILETIME.
/// </summary>
internal static long OpcHdaInt64FromFILETIME(_FILETIME ftTime)
{
    return OpcToInt64(ftTime);
}
internal static _FILETIME OpcHdaFILETIMEFromInt64(long llTime)
{
    return OpcToFILETIME(llTime);
}
internal static void FreeHdaMemory(void* p)
{
    OpcFree(p);
    return;
}
/// <summary>
/// Revokes one class object per table entry. It walks 20-byte entries by checking the field at
/// offset 4 of each and stops at the first entry where it is zero, while advancing through the
/// cookie array in step. It always returns 0 and ignores each revoke result.
/// </summary>
internal static int OpcRevokeClassObjects(TOpcClassTableEntry* pClasses, uint* pdwRegister)
{
    // Starting 4 bytes in points the loop at the terminating field of the first entry, so an empty
    // table revokes nothing and never reads a cookie.
    var entry = ((TOpcClassTableEntry*)(((byte*)pClasses) + 0x4));
    if (*(int*)entry != 0)
    {
        var cookie = pdwRegister;
        do
        {
            CoRevokeClassObject(*cookie);
            cookie = cookie + 1;
            // 0x14 is the 20-byte entry size, the same stride FreeClassTable uses.
            entry = ((TOpcClassTableEntry*)(((byte*)entry) + 0x14));
        } while (*(int*)entry != 0);
    }
    return 0;
}
/// <summary>
/// Wide-character wrapper. A return of 0 means WM_QUIT arrived, -1 an error, and anything else a
/// message to dispatch.
/// </summary>
internal static int GetMessage(tagMSG* lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax)
{
    return GetMessageW(lpMsg, hWnd, wMsgFilterMin, wMsgFilterMax);
}
internal static int DispatchMessage(tagMSG* lpMsg)
{
    return DispatchMessageW(lpMsg);
}
/// <summary>
/// Service-entry trampoline that forwards to ServiceMain with the global ComModule. The service
/// control dispatcher can then call a plain function.
/// </summary>
internal static void RunServiceMain(uint dwArgc, char** lpszArgv)
{
    ServiceMain(ComModule, dwArgc, lpszArgv);
    return;
}
/// <summary>
/// Control-handler trampoline that forwards to ApplyServiceControl with the global ComModule.
/// </summary>
internal static void HandleServiceControl(uint fdwControl)
{
    ApplyServiceControl(ComModule, fdwControl);
    return;
}
/// <summary>
/// Acts only on control code 1, SERVICE_CONTROL_STOP. It sets the current-state field at offset
/// 0x58 to 3, SERVICE_STOP_PENDING, reports the status block at 0x54 through the handle at 0x70,
/// and posts WM_QUIT (18) to the thread whose id is at 0x50. Every other control code is ignored
/// without a status report.
/// </summary>
internal static void ApplyServiceControl(COpcComModule* module, uint fdwControl)
{
    if (fdwControl == 1)
    {
        *((int*)(((byte*)module) + 0x58)) = 3;
        // The state is reported before WM_QUIT is posted, so the service manager learns of the
        // pending stop before the message loop can exit.
        SetServiceStatus(*((SERVICE_STATUS_HANDLE__**)(((byte*)module) + 0x70)), (_SERVICE_STATUS*)(((byte*)module) + 0x54));
        // GetMessageW on that thread returns 0 for WM_QUIT, which ends its message loop.
        PostThreadMessageW((uint)*((int*)(((byte*)module) + 0x50)), 18, 0, 0);
    }
    return;
}
/// <summary>
/// Passes six module fields, in order, to OpcUnregisterServer: the int at 4, the text of the
/// strings at 8 and 0xc, the GUID at 0x14 and the ints at 0x24 and 0x28. A string with no buffer is
/// passed as null.
/// </summary>
internal static int UnregisterComServer(COpcComModule* module)
{
    return OpcUnregisterServer(*((int*)(((byte*)module) + 0x4)), GetOpcStringBuffer((COpcString*)(((byte*)module) + 0x8)), GetOpcStringBuffer((COpcString*)(((byte*)module) + 0xc)), (_GUID*)(((byte*)module) + 0x14), *((int*)(((byte*)module) + 0x24)), *((int*)(((byte*)module) + 0x28)));
}
/// <summary>
/// Frees a class table loaded from file. For each 20-byte entry it frees the four pointers at
/// offsets 4, 0xc, 8 and 0, and it stops at the first entry whose offset-4 pointer is null before
/// freeing the table. The terminating entry's other fields are not freed, and module is not used.
/// </summary>
internal static void FreeClassTable(COpcComModule* module, TOpcClassTableEntry* ppClassesFromFile)
{
    var name = *((void**)(((byte*)ppClassesFromFile) + 0x4));
    if (name != null)
    {
        uint index = 0;
        var entry = ppClassesFromFile;
        do
        {
            OpcFree(name);
            OpcFree(*((void**)(((byte*)entry) + 0xc)));
            OpcFree(*((void**)(((byte*)entry) + 0x8)));
            OpcFree(*((void**)entry));
            index = index + 1;
            // The next entry is recomputed from the table base as index*20, so entry 2 starts 40
            // bytes in.
            entry = ((TOpcClassTableEntry*)(((byte*)ppClassesFromFile) + index * 20));
            name = *((void**)(((byte*)entry) + 0x4));
        } while (name != null);
    }
    OpcFree(ppClassesFromFile);
    return;
}
/// <summary>
/// Another entry point to ResetComBlocks with identical behaviour.
/// </summary>
internal static void DisposeComBlocks(ComBlockStore* store)
{
    ResetComBlocks(store);
    return;
}
/// <summary>
/// Same chain walk as the other block stores. It frees each block and its payload through
/// ReleaseComBlock and then zeroes the five 32-bit fields.
/// </summary>
internal static void ResetComBlocks(ComBlockStore* store)
{
    var block = *(ComBlockStore.CVsBlock**)((byte*)store + 16);
    if (block != null)
    {
        ComBlockStore.CVsBlock* next;
        do
        {
            next = *(ComBlockStore.CVsBlock**)block;
            ReleaseComBlock(block, 1);
            block = next;
        } while (next != null);
    }
    *(int*)((byte*)store + 8) = 0;
    *(int*)((byte*)store + 12) = 0;
    *(int*)((byte*)store + 4) = 0;
    *(int*)store = 0;
    *(int*)((byte*)store + 16) = 0;
    return;
}
/// <summary>
/// Always frees the payload at offset 4. Bit 1 frees the 8-byte block, with bit 4 selecting delete
/// over OpcFree, and the address is returned unchanged.
/// </summary>
internal static void* ReleaseComBlock(ComBlockStore.CVsBlock* block, uint flags)
{
    OpcFree(*(void**)((byte*)block + 4));
    if ((flags & 1) != 0)
    {
        if ((flags & 4) == 0)
        {
            OpcFree(block);
        }
        else
        {
            delete(block, 8);
        }
    }
    return block;
}
internal static void FreeServiceBuffer(void* p)
{
    OpcFree(p);
    return;
}
/// <summary>
/// Copies the LCID kept at offset 4 into the caller's variable and returns S_OK. A null output
/// pointer gives E_INVALIDARG.
/// </summary>
internal static int GetCommonLcid(COpcCommon* common, uint* pdwLcid)
{
    if (pdwLcid == null)
    {
        return Galsanor.Core.HRESULTS.E_INVALIDARG;
    }
    *((int*)pdwLcid) = *((int*)(((byte*)common) + 0x4));
    return 0;
}
/// <summary>
/// Fills tsBuffer with the text for dwCode. It first searches the message table of the named
/// module, or the executable when the name is null, using FORMAT_MESSAGE_FROM_HMODULE with
/// IGNORE_INSERTS (2560). If that writes nothing it falls back to the system table with
/// FORMAT_MESSAGE_FROM_SYSTEM with IGNORE_INSERTS (4608). It returns true only if one attempt wrote
/// characters.
/// </summary>
internal static bool FormatSystemMessage(ushort langID, uint dwCode, char* szModuleName, char* tsBuffer, uint dwLength)
{
    void* module = GetModuleHandleW(szModuleName);
    // The size given is dwLength-1, so with a 256-character buffer at most 255 characters are
    // requested. Without inserts, the text cannot grow past the caller's buffer.
    var length = FormatMessageW(2560, module, dwCode, langID, tsBuffer, dwLength - 1, null);
    if (length == 0)
    {
        length = FormatMessageW(4608, null, dwCode, langID, tsBuffer, dwLength - 1, null);
        if (length == 0)
        {
            return false;
        }
    }
    return true;
}
/// <summary>
/// Uses the same layout as the other AddRef helpers, with the count 4 bytes before the interface
/// pointer.
/// </summary>
internal static uint AddRefConnectionPoint(COpcConnectionPoint* connectionPoint)
{
    return (uint)InterlockedIncrement((int*)(((byte*)connectionPoint) - 4));
}
internal static uint ReleaseConnectionPoint(COpcConnectionPoint* connectionPoint)
{
    return ReleaseComObject((COpcComObject*)(((byte*)connectionPoint) - 8));
}
internal static void FreeConnectionBuffer(void* p)
{
    OpcFree(p);
    return;
}
/// <summary>
/// Allocates from the COM task allocator, so the buffer can be freed with OpcFree or by a COM
/// caller with CoTaskMemFree.
/// </summary>
internal static void* AllocateBuffer(uint nSize)
{
    return OpcAlloc(nSize);
}
internal static void FreeBlockBuffer(void* p)
{
    OpcFree(p);
    return;
}
internal static uint AddRefEnumCPs(COpcEnumCPs* enumerator)
{
    return (uint)InterlockedIncrement((int*)(((byte*)enumerator) - 4));
}
internal static uint ReleaseEnumCPs(COpcEnumCPs* enumerator)
{
    return ReleaseComObject((COpcComObject*)(((byte*)enumerator) - 8));
}
/// <summary>
/// Resets the enumerator's cursor at offset 8 to the value held at offset 0xc and always returns
/// S_OK.
/// </summary>
internal static int ResetEnumCPs(COpcEnumCPs* enumerator)
{
    *((int*)(((byte*)enumerator) + 0x8)) = *((int*)(((byte*)enumerator) + 0xc));
    return 0;
}
internal static uint AddRefEnumString(COpcEnumString* enumerator)
{
    return (uint)InterlockedIncrement((int*)(((byte*)enumerator) - 4));
}
internal static uint ReleaseEnumString(COpcEnumString* enumerator)
{
    return ReleaseComObject((COpcComObject*)(((byte*)enumerator) - 8));
}
/// <summary>
/// Moves the cursor at offset 8 forward by celt against the count at 0xc. If that would pass the
/// count it stops at the count and returns S_FALSE (1). For example, with cursor 3 and count 5,
/// skipping 4 gives 7, which is clamped to 5 and returns 1, while skipping 2 gives 5 and returns 0.
/// </summary>
internal static int SkipEnumString(COpcEnumString* enumerator, uint celt)
{
    var position = (uint)*((int*)(((byte*)enumerator) + 0x8)) + celt;
    var count = (uint)*((int*)(((byte*)enumerator) + 0xc));
    if (position > count)
    {
        *((int*)(((byte*)enumerator) + 0x8)) = (int)count;
        return 1;
    }
    *((int*)(((byte*)enumerator) + 0x8)) = (int)position;
    return 0;
}
/// <summary>
/// Rewinds to the first element. Unlike ResetEnumCPs, the cursor goes to 0 here.
/// </summary>
internal static int ResetEnumString(COpcEnumString* enumerator)
{
    *((int*)(((byte*)enumerator) + 0x8)) = 0;
    return 0;
}
/// <summary>
/// Zeroes the five pointers for descriptor, owner, group, DACL and SACL, in that order.
/// DisposeSecurity and SetOwnerSid/SetGroupSid depend on null meaning "nothing owned".
/// </summary>
internal static COpcSecurity* InitSecurity(COpcSecurity* security)
{
    *((int*)security) = 0;
    *((int*)(((byte*)security) + 0x4)) = 0;
    *((int*)(((byte*)security) + 0x8)) = 0;
    *((int*)(((byte*)security) + 0xc)) = 0;
    *((int*)(((byte*)security) + 0x10)) = 0;
    return security;
}
/// <summary>
/// Frees each of the five owned pointers that is non-null. The descriptor goes through delete with
/// size 0, and the owner, group, DACL and SACL through free, matching how the SID copies are made
/// with malloc.
/// </summary>
internal static void DisposeSecurity(COpcSecurity* security)
{
    var descriptor = *((void**)security);
    if (descriptor != null)
    {
        delete(descriptor, 0);
    }
    var owner = *((void**)(((byte*)security) + 0x4));
    if (owner != null)
    {
        free(owner);
    }
    var group = *((void**)(((byte*)security) + 0x8));
    if (group != null)
    {
        free(group);
    }
    var dacl = *((void**)(((byte*)security) + 0xc));
    if (dacl != null)
    {
        free(dacl);
    }
    var sacl = *((void**)(((byte*)security) + 0x10));
    if (sacl != null)
    {
        free(sacl);
    }
    return;
}
/// <summary>
/// Replaces the descriptor's owner with a private malloc copy of pOwnerSid. It first detaches the
/// owner from the descriptor and frees the old copy, then copies the new SID and attaches it, so
/// the descriptor never points at freed memory. A null SID leaves the descriptor without an owner.
/// Win32 failures come back as HRESULTs, and a failed copy leaves no owner stored.
/// </summary>
internal static int SetOwnerSid(COpcSecurity* security, void* pOwnerSid, int bDefaulted)
{
    // Clearing the owner before freeing the old copy is what stops the descriptor from referencing
    // freed memory.
    if (SetSecurityDescriptorOwner(*((void**)security), null, bDefaulted) == 0)
    {
        uint error = GetLastError();
        uint result;
        if (((int)error) <= 0)
        {
            result = error;
        }
        else
        {
            // Same mapping as HRESULT_FROM_WIN32. Error 5 becomes 0x80070005, and values that are
            // already 0 or negative as signed ints pass through unchanged.
            result = error & 0xffff | 0x80070000;
        }
        return (int)result;
    }
    var previous = *((void**)(((byte*)security) + 0x4));
    if (previous != null)
    {
        free(previous);
        *((void**)(((byte*)security) + 0x4)) = null;
    }
    if (pOwnerSid == null)
    {
        return 0;
    }
    var length = GetLengthSid(pOwnerSid);
    var copy = malloc(length);
    *((void**)(((byte*)security) + 0x4)) = copy;
    if (copy == null)
    {
        // E_OUTOFMEMORY. The stored pointer is already null because the failed malloc result was
        // written first.
        return Galsanor.Core.HRESULTS.E_OUTOFMEMORY;
    }
    if (CopySid(length, copy, pOwnerSid) == 0)
    {
        var error = GetLastError();
        uint result;
        if (((int)error) <= 0)
        {
            result = error;
        }
        else
        {
            result = error & 0xffff | 0x80070000;
        }
        // On a failed copy the half-made buffer is freed and nulled, so DisposeSecurity cannot
        // free it twice.
        free(*((void**)(((byte*)security) + 0x4)));
        *((void**)(((byte*)security) + 0x4)) = null;
        return (int)result;
    }
    if (SetSecurityDescriptorOwner(*((void**)security), *((void**)(((byte*)security) + 0x4)), bDefaulted) == 0)
    {
        uint error = GetLastError();
        uint result;
        if (((int)error) <= 0)
        {
            result = error;
        }
        else
        {
            result = error & 0xffff | 0x80070000;
        }
        // If attaching fails the copy is discarded, so the owner field and the descriptor agree
        // that no owner is set.
        free(*((void**)(((byte*)security) + 0x4)));
        *((void**)(((byte*)security) + 0x4)) = null;
        return (int)result;
    }
    return 0;
}
/// <summary>
/// Same sequence as SetOwnerSid, but for the group at offset 8. It detaches, frees the old copy,
/// copies and attaches, and on each failure leaves no group stored while returning the converted
/// HRESULT.
/// </summary>
internal static int SetGroupSid(COpcSecurity* security, void* pGroupSid, int bDefaulted)
{
    // Detaching the group first keeps the descriptor from ever referencing the copy about to be
    // freed.
    if (SetSecurityDescriptorGroup(*((void**)security), null, bDefaulted) == 0)
    {
        uint error = GetLastError();
        uint result;
        if (((int)error) <= 0)
        {
            result = error;
        }
        else
        {
            result = error & 0xffff | 0x80070000;
        }
        return (int)result;
    }
    var previous = *((void**)(((byte*)security) + 0x8));
    if (previous != null)
    {
        free(previous);
        *((void**)(((byte*)security) + 0x8)) = null;
    }
    if (pGroupSid == null)
    {
        return 0;
    }
    var length = GetLengthSid(pGroupSid);
    var copy = malloc(length);
    *((void**)(((byte*)security) + 0x8)) = copy;
    if (copy == null)
    {
        // E_OUTOFMEMORY, returned with the group field already null.
        return Galsanor.Core.HRESULTS.E_OUTOFMEMORY;
    }
    if (CopySid(length, copy, pGroupSid) == 0)
    {
        var error = GetLastError();
        uint result;
        if (((int)error) <= 0)
        {
            result = error;
        }
        else
        {
            result = error & 0xffff | 0x80070000;
        }
        free(*((void**)(((byte*)security) + 0x8)));
        *((void**)(((byte*)security) + 0x8)) = null;
        return (int)result;
    }
    if (SetSecurityDescriptorGroup(*((void**)security), *((void**)(((byte*)security) + 0x8)), bDefaulted) == 0)
    {
        uint error = GetLastError();
        uint result;
        if (((int)error) <= 0)
        {
            result = error;
        }
        else
        {
            result = error & 0xffff | 0x80070000;
        }
        free(*((void**)(((byte*)security) + 0x8)));
        *((void**)(((byte*)security) + 0x8)) = null;
        return (int)result;
    }
    return 0;
}
/// <summary>
/// An OpcString is a single pointer to a shared, reference-counted buffer. Zero means no buffer,
/// which is different from an empty text.
/// </summary>
internal static COpcString* InitOpcString(COpcString* str)
{
    *((int*)str) = 0;
    return str;
}
/// <summary>
/// Starts empty and then takes the text through SetOpcString.
/// </summary>
internal static COpcString* InitOpcString(COpcString* str, char* wszStr)
{
    *((int*)str) = 0;
    SetOpcString(str, wszStr);
    return str;
}
/// <summary>
/// Copy-initialization that shares the source buffer instead of copying text and raises the
/// buffer's count, which is the first int of TStrBuf. A source without a buffer leaves the new
/// string empty.
/// </summary>
internal static COpcString* InitOpcString(COpcString* str, COpcString* cStr)
{
    *((int*)str) = 0;
    if (cStr != str && *((int*)cStr) != 0)
    {
        ClearOpcString(str);
        var buffer = *((int**)cStr);
        *((int**)str) = buffer;
        if (buffer != null)
        {
            // Each holder of a buffer adds one count, so ClearOpcString on any copy leaves the
            // text alive for the others.
            InterlockedIncrement(buffer);
        }
    }
    return str;
}
/// <summary>
/// Drops this string's hold on its buffer through ClearOpcString.
/// </summary>
internal static void ReleaseOpcString(COpcString* str)
{
    ClearOpcString(str);
    return;
}
/// <summary>
/// Returns the text pointer kept at offset 8 of the shared buffer, or null when the string has no
/// buffer. The pointer stays valid only while some OpcString still holds that buffer.
/// </summary>
internal static char* GetOpcStringBuffer(COpcString* str)
{
    var buffer = *((COpcString.TStrBuf**)str);
    if (buffer == null)
    {
        return null;
    }
    return *((char**)(((byte*)buffer) + 0x8));
}
/// <summary>
/// Assignment that shares the source buffer. It does nothing when assigning to itself or when both
/// already hold the same buffer, so it never releases a buffer it is about to take again.
/// </summary>
internal static COpcString* AssignIfDifferent(COpcString* str, COpcString* cStr)
{
    if (cStr != str)
    {
        var source = *((int*)cStr);
        var current = *((int*)str);
        if (source != current)
        {
            ClearOpcString(str);
            var buffer = *((int**)cStr);
            *((int**)str) = buffer;
            if (buffer != null)
            {
                InterlockedIncrement(buffer);
            }
        }
    }
    return str;
}
/// <summary>
/// True only when there is no buffer. A buffer holding "" counts as not empty here.
/// </summary>
internal static bool IsEmptyOpcString(COpcString* str)
{
    return *((int*)str) == 0;
}
/// <summary>
/// Returns the index of the first occurrence of tsTarget, or -1 when there is no buffer, either
/// pointer is null, the target is empty or nothing matches. For "abcabc" and "bc", the 6 - 2 + 1 =
/// 5 start positions are tried and index 1 matches.
/// </summary>
internal static int FindSubstringForward(COpcString* str, char* tsTarget)
{
    var buffer = *((COpcString.TStrBuf**)str);
    if (buffer == null)
    {
        return -1;
    }
    var text = *((char**)(((byte*)buffer) + 0x8));
    if (text == null || tsTarget == null)
    {
        return -1;
    }
    var targetEnd = tsTarget;
    while (*targetEnd != 0)
    {
        targetEnd = targetEnd + 1;
    }
    int targetLength = (int)(targetEnd - tsTarget);
    if (targetLength == 0)
    {
        return -1;
    }
    var textEnd = text;
    while (*textEnd != 0)
    {
        textEnd = textEnd + 1;
    }
    // When the target is longer than the text this count is zero or negative, so the loop does not
    // run and -1 is returned.
    int count = (int)(textEnd - text) - targetLength + 1;
    for (int index = 0; index < count; index++)
    {
        if (wcsncmp(text + index, tsTarget, (uint)targetLength) == 0)
        {
            return index;
        }
    }
    return -1;
}
/// <summary>
/// Like FindSubstringForward but scanning from the last possible start down to 0. For "abcabc" and
/// "bc" it starts at 6 - 2 = 4 and returns 4.
/// </summary>
internal static int FindSubstringBackward(COpcString* str, char* tsTarget)
{
    var buffer = *((COpcString.TStrBuf**)str);
    if (buffer == null)
    {
        return -1;
    }
    var text = *((char**)(((byte*)buffer) + 0x8));
    if (text == null || tsTarget == null)
    {
        return -1;
    }
    var targetEnd = tsTarget;
    while (*targetEnd != 0)
    {
        targetEnd = targetEnd + 1;
    }
    int targetLength = (int)(targetEnd - tsTarget);
    if (targetLength == 0)
    {
        return -1;
    }
    var textEnd = text;
    while (*textEnd != 0)
    {
        textEnd = textEnd + 1;
    }
    for (int index = (int)(textEnd - text) - targetLength; index >= 0; index--)
    {
        if (wcsncmp(text + index, tsTarget, (uint)targetLength) == 0)
        {
            return index;
        }
    }
    return -1;
}
/// <summary>
/// Returns a task-allocated copy of the string including its terminator, which the caller must
/// release with OpcFree. Both a null and an empty input return null, unlike OpcStrDup, which copies
/// an empty string.
/// </summary>
internal static char* DuplicateWideString(char* wszStr)
{
    if (wszStr == null)
    {
        return null;
    }
    var end = wszStr;
    while (*end != 0)
    {
        end = end + 1;
    }
    int length = (int)(end - wszStr);
    if (length == 0)
    {
        return null;
    }
    // For "abc" this allocates 3*2+2 = 8 bytes, which is the three characters plus the terminator.
    var copy = (char*)OpcAlloc((uint)(length * 2 + 2));
    for (int index = 0; index <= length; index++)
    {
        copy[index] = wszStr[index];
    }
    return copy;
}
/// <summary>
/// Sets a token description to its defaults. The search text at 0x14 and the strings at 0, 8 and
/// 0x20 become empty, and the type at 4 is set to 1. The flags at 0x18 to 0x1c start as 0, and the
/// two characters at 0x26 and 0x28 are both set to code 34, the double quote. The match bounds at
/// 0x2c and 0x30 and the end-of-text flag at 0x3e are cleared.
/// </summary>
internal static void InitOpcText(COpcText* text)
{
    // ClearOpcString is called on memory that has not been set up yet, so it must tolerate the
    // string slots it is given.
    ClearOpcString((COpcString*)text);
    *((int*)(((byte*)text) + 0x4)) = 1;
    ClearOpcString((COpcString*)(((byte*)text) + 0x8));
    *((int*)(((byte*)text) + 0xc)) = 0;
    *((sbyte*)(((byte*)text) + 0x10)) = 0;
    ClearOpcString((COpcString*)(((byte*)text) + 0x14));
    *((sbyte*)(((byte*)text) + 0x18)) = 0;
    *((sbyte*)(((byte*)text) + 0x19)) = 0;
    *((sbyte*)(((byte*)text) + 0x1a)) = 0;
    *((sbyte*)(((byte*)text) + 0x1b)) = 0;
    *((sbyte*)(((byte*)text) + 0x1c)) = 0;
    ClearOpcString((COpcString*)(((byte*)text) + 0x20));
    *((sbyte*)(((byte*)text) + 0x24)) = 1;
    *((short*)(((byte*)text) + 0x26)) = 34;
    *((short*)(((byte*)text) + 0x28)) = 34;
    *((sbyte*)(((byte*)text) + 0x2a)) = 1;
    *((int*)(((byte*)text) + 0x2c)) = 0;
    *((int*)(((byte*)text) + 0x30)) = 0;
    *((short*)(((byte*)text) + 0x34)) = 0;
    *((int*)(((byte*)text) + 0x38)) = 0;
    *((short*)(((byte*)text) + 0x3c)) = 0;
    *((sbyte*)(((byte*)text) + 0x3e)) = 0;
    *((sbyte*)(((byte*)text) + 0x3f)) = 0;
    return;
}
/// <summary>
/// Applies the defaults and then the type-specific flags. Literal matches case-sensitively and only
/// at the token start. Whitespace and Delimited accept a token that runs to the end of the text.
/// NonWhitespace clears all of those flags and the string at 0x20.
/// </summary>
internal static void InitOpcTextOfType(COpcText* text, COpcText.Type eType)
{
    InitOpcText(text);
    *((int*)(((byte*)text) + 0x4)) = (int)eType;
    switch (eType)
    {
    case COpcText.Type.Literal:
        // The search text is emptied here, and SearchTextFromStart returns false while it stays
        // empty.
        ClearOpcString((COpcString*)(((byte*)text) + 0x14));
        *((sbyte*)(((byte*)text) + 0x18)) = 0;
        *((sbyte*)(((byte*)text) + 0x19)) = 1;
        *((sbyte*)(((byte*)text) + 0x1a)) = 0;
        break;
    case COpcText.Type.Whitespace:
        *((sbyte*)(((byte*)text) + 0x19)) = 1;
        *((sbyte*)(((byte*)text) + 0x1b)) = 1;
        break;
    case COpcText.Type.Delimited:
        *((sbyte*)(((byte*)text) + 0x18)) = 0;
        *((sbyte*)(((byte*)text) + 0x1b)) = 1;
        break;
    case COpcText.Type.NonWhitespace:
        ClearOpcString((COpcString*)(((byte*)text) + 0x20));
        *((sbyte*)(((byte*)text) + 0x19)) = 0;
        *((sbyte*)(((byte*)text) + 0x1a)) = 0;
        *((sbyte*)(((byte*)text) + 0x1b)) = 0;
        *((sbyte*)(((byte*)text) + 0x1c)) = 0;
        *((sbyte*)(((byte*)text) + 0x24)) = 0;
        break;
    }
    return;
}
/// <summary>
/// Compares two characters. When the token's flag at 0x1a is set, both lowercase values are mapped
/// to uppercase first, so 'a' and 'A' are equal, while other characters, including digits, compare
/// unchanged.
/// </summary>
internal static bool CompareText(COpcText* cToken, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)] char zValue1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)] char zValue2)
{
    if (*((byte*)(((byte*)cToken) + 0x1a)) != 0)
    {
        ushort first;
        if (iswlower(zValue1) != 0)
        {
            first = towupper(zValue1);
        }
        else
        {
            first = zValue1;
        }
        ushort second;
        if (iswlower(zValue2) != 0)
        {
            second = towupper(zValue2);
        }
        else
        {
            second = zValue2;
        }
        return first == second;
    }
    return zValue1 == zValue2;
}
/// <summary>
/// Compares two strings under the token's case rule. uSize of uint.MaxValue compares whole strings,
/// and any other value compares at most uSize characters. If either pointer is null the result is
/// true only when both are null.
/// </summary>
internal static bool CompareText(COpcText* cToken, char* szValue1, char* szValue2, uint uSize)
{
    if (szValue1 != null && szValue2 != null)
    {
        if (uSize == uint.MaxValue)
        {
            if (*((byte*)(((byte*)cToken) + 0x1a)) != 0)
            {
                return wcsicmp(szValue1, szValue2) == 0;
            }
            var left = szValue1;
            var right = szValue2;
            // An exact comparison that walks both strings together. It succeeds only when it
            // reaches a shared terminator, so "ab" and "abc" differ.
            while (*left == *right)
            {
                if (*left == 0)
                {
                    return true;
                }
                left = left + 1;
                right = right + 1;
            }
            return false;
        }
        if (*((byte*)(((byte*)cToken) + 0x1a)) != 0)
        {
            return wcsnicmp(szValue1, szValue2, uSize) == 0;
        }
        return wcsncmp(szValue1, szValue2, uSize) == 0;
    }
    return szValue1 == szValue2;
}
/// <summary>
/// Takes a private task-allocated copy of the input. The buffer goes at 0, the length at 4 and the
/// end position at 8. uLength of uint.MaxValue measures up to the terminator. A null buffer leaves
/// all three fields zero, so searches find nothing.
/// </summary>
internal static COpcTextReader* InitTextReader(COpcTextReader* reader, char* szBuffer, uint uLength)
{
    *((void**)reader) = null;
    *((int*)(((byte*)reader) + 0x4)) = 0;
    *((int*)(((byte*)reader) + 0x8)) = 0;
    if (szBuffer != null)
    {
        uint length;
        if (uLength == uint.MaxValue)
        {
            var end = szBuffer;
            while (*end != 0)
            {
                end = end + 1;
            }
            length = (uint)(end - szBuffer);
        }
        else
        {
            length = uLength;
        }
        *((int*)(((byte*)reader) + 0x4)) = (int)length;
        // Space for length characters plus one more, so a 5-character input takes 12 bytes.
        void* buffer = OpcAlloc(length * 2 + 2);
        *((void**)reader) = buffer;
        wcsncpy((char*)buffer, szBuffer, (uint)(*((int*)(((byte*)reader) + 0x4))));
        *((int*)(((byte*)reader) + 0x8)) = *((int*)(((byte*)reader) + 0x4));
    }
    return reader;
}
/// <summary>
/// Frees the reader's copy. OpcFree ignores the null left by a reader built from a null buffer.
/// </summary>
internal static void DisposeTextReader(COpcTextReader* reader)
{
    OpcFree(*((void**)reader));
    return;
}
/// <summary>
/// Finds the search text at 0x14 at or after the token start from FindTokenStart. It stores the
/// match as the token text, with its first index at 0x2c and last index at 0x30. When the flag at
/// 0x18 is clear only the start position is tried. For "key=value" with "=" and a scan from 0, the
/// match is at 3, so both bounds are 3.
/// </summary>
internal static bool SearchTextFromStart(COpcTextReader* reader, COpcText* cText)
{
    var search = GetOpcStringBuffer((COpcString*)(((byte*)cText) + 0x14));
    if (search == null)
    {
        return false;
    }
    var searchEnd = search;
    while (*searchEnd != 0)
    {
        searchEnd = searchEnd + 1;
    }
    int searchLength = (int)(searchEnd - search);
    if (searchLength == 0)
    {
        return false;
    }
    uint start = FindTokenStart(reader, cText);
    var end = (uint)(*((int*)(((byte*)reader) + 0x8)));
    // This quick check rejects a search text longer than the unread part, which would otherwise
    // let the loop run with no possible match.
    if ((uint)searchLength > end - start)
    {
        return false;
    }
    uint position = start;
    // The last start tried is the end minus the search length, so a match never reads past the end
    // of the buffer.
    while (position < (uint)(*((int*)(((byte*)reader) + 0x8)) - searchLength + 1))
    {
        // The stop condition is checked before each comparison, so text at a stopping point is
        // never matched.
        if (HitsStopCondition(reader, cText, position))
        {
            return false;
        }
        if (CompareText(cText, *((char**)reader) + position, search, (uint)searchLength))
        {
            uint last = (uint)searchLength + position;
            SetTokenText(cText, *((char**)reader) + position, last - position);
            *((int*)(((byte*)cText) + 0x2c)) = (int)position;
            *((int*)(((byte*)cText) + 0x30)) = (int)last - 1;
            return true;
        }
        if (*((byte*)(((byte*)cText) + 0x18)) == 0)
        {
            return false;
        }
        position = position + 1;
    }
    return false;
}
/// <summary>
/// Collects characters from the token start until the first delimiter and takes everything before
/// it as the token. For "abc def" with a space delimiter, the token is "abc" with bounds 0 and 2. A
/// stop condition aborts with false. If no delimiter is found, the end-of-text flag at 0x3e is set
/// and the rest of the text is the token only when the flag at 0x1b is set.
/// </summary>
internal static bool SearchTextFromCursor(COpcTextReader* reader, COpcText* cText)
{
    var start = FindTokenStart(reader, cText);
    // When nothing is left to read this returns false without setting the end-of-text flag at
    // 0x3e.
    if (start >= (uint)(*((int*)(((byte*)reader) + 0x8))))
    {
        return false;
    }
    var position = start;
    while (position < (uint)(*((int*)(((byte*)reader) + 0x8))))
    {
        if (HitsStopCondition(reader, cText, position))
        {
            return false;
        }
        if (IsDelimiter(reader, cText, position))
        {
            SetTokenText(cText, *((char**)reader) + start, position - start);
            *((int*)(((byte*)cText) + 0x2c)) = (int)start;
            *((int*)(((byte*)cText) + 0x30)) = (int)position - 1;
            return true;
        }
        position = position + 1;
    }
    *((sbyte*)(((byte*)cText) + 0x3e)) = 1;
    if (*((byte*)(((byte*)cText) + 0x1b)) != 0)
    {
        SetTokenText(cText, *((char**)reader) + start, position - start);
        *((int*)(((byte*)cText) + 0x2c)) = (int)start;
        *((int*)(((byte*)cText) + 0x30)) = (int)position - 1;
        return true;
    }
    return false;
}
/// <summary>
/// Picks the search routine from the token type at offset 4. Any other value returns false without
/// touching the reader.
/// </summary>
internal static bool DispatchTextSearch(COpcTextReader* reader, COpcText* cText)
{
    switch ((COpcText.Type)(*((int*)(((byte*)cText) + 0x4))))
    {
    case COpcText.Type.Literal:
        return SearchTextFromStart(reader, cText);
    case COpcText.Type.Whitespace:
        return SearchWhitespaceText(reader, cText);
    case COpcText.Type.Delimited:
        return SearchDelimitedText(reader, cText);
    case COpcText.Type.NonWhitespace:
        return SearchTextFromCursor(reader, cText);
    default:
        return false;
    }
}
/// <summary>
/// Writes pValue as binary registry data, value type 3 (REG_BINARY), through the six-argument
/// overload.
/// </summary>
internal static bool OpcRegSetValue(HKEY__* hBaseKey, char* tsSubKey, char* tsValueName, byte* pValue, uint dwLength)
{
    return OpcRegSetValue(hBaseKey, tsSubKey, tsValueName, 3, pValue, dwLength);
}
/// <summary>
/// All OPC buffers in this class come from the COM task allocator, so they can cross COM boundaries
/// and be freed by either side.
/// </summary>
internal static void* OpcAlloc(uint tSize)
{
    return CoTaskMemAlloc(tSize);
}
/// <summary>
/// Skips null, so callers may free optional buffers without checking them first.
/// </summary>
internal static void OpcFree(void* pBlock)
{
    if (pBlock != null)
    {
        CoTaskMemFree(pBlock);
    }
    return;
}
/// <summary>
/// Returns a task-allocated copy of szValue including its terminator, or null for a null input. An
/// empty string still gets a 2-byte buffer holding just the terminator.
/// </summary>
internal static char* OpcStrDup(char* szValue)
{
    if (szValue == null)
    {
        return null;
    }
    var end = szValue;
    while (*end != 0)
    {
        end = end + 1;
    }
    int length = (int)(end - szValue);
    var copy = (char*)CoTaskMemAlloc((uint)(length * 2 + 2));
    // The loop runs up to and including length, so the terminator is copied along with the text.
    for (int index = 0; index <= length; index++)
    {
        copy[index] = szValue[index];
    }
    return copy;
}
}
