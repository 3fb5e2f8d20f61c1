/*
 * Managed declarations of the Windows Background Intelligent Transfer Service (BITS) COM API, so
 * downloads and uploads can be queued and watched from C#. A BackgroundCopyManager instance cast
 * to IBackgroundCopyManager creates or looks up IBackgroundCopyJob objects. A job takes files
 * through AddFile or AddFileSet, moves through the BG_JOB_STATE values, and reports progress
 * structs and an IBackgroundCopyError. The two enumerator interfaces hand out jobs and files.
 * These declarations mirror native definitions, so method order, struct layout and enum values
 * must stay as written.
 */
namespace Bits {

    /// <summary>
    /// COM binds these methods by their position in the interface table, not by name, so inserting,
    /// removing or reordering a member sends calls to the wrong native method. The Guid is the
    /// interface identifier requested when an object is cast to this type. Without PreserveSig, a
    /// failing HRESULT from any method surfaces as a COMException.
    /// </summary>
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("37668D37-507E-4160-9316-26306D150B12")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    interface IBackgroundCopyJob {
        /// <summary>
        /// The service reads cFileCount _BG_FILE_INFO entries starting at the address passed by
        /// ref; as declared, one struct is marshalled, which matches a count of 1.
        /// </summary>
        void AddFileSet(uint cFileCount, ref _BG_FILE_INFO pFileSet);
        /// <summary>
        /// LPWStr sends each string as a null-terminated UTF-16 pointer.
        /// </summary>
        void AddFile([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string RemoteUrl, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] 
string LocalName);
        void EnumFiles([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IEnumBackgroundCopyFiles pEnum);
        void Suspend();
        void Resume();
        /// <summary>
        /// Cancel ends the job and discards the files it has not yet completed.
        /// </summary>
        void Cancel();
        /// <summary>
        /// Transferred files do not appear under their local names until Complete is called; the
        /// job then moves to BG_JOB_STATE_ACKNOWLEDGED.
        /// </summary>
        void Complete();
        void GetId(out System.Guid pVal);
        /// <summary>
        /// The out argument selects this method; a GetType() call with no arguments on a job
        /// reference still reaches object.GetType.
        /// </summary>
        void GetType(out BG_JOB_TYPE pVal);
        void GetProgress(out _BG_JOB_PROGRESS pVal);
        void GetTimes(out _BG_JOB_TIMES pVal);
        void GetState(out BG_JOB_STATE pVal);
        void GetError([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IBackgroundCopyError ppError);
        void GetOwner([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out 
string pVal);
        void SetDisplayName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string Val);
        void GetDisplayName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pVal);
        void SetDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string Val);
        void GetDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] 
out string pVal);
        void SetPriority(BG_JOB_PRIORITY Val);
        void GetPriority(out BG_JOB_PRIORITY pVal);
        /// <summary>
        /// The value is a bit mask, so several notification kinds are combined with bitwise OR.
        /// </summary>
        void SetNotifyFlags(uint Val);
        void GetNotifyFlags(out uint pVal);
        void SetNotifyInterface([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object Val);
        void GetNotifyInterface([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] out object pVal);
        /// <summary>
        /// Both timing settings are in seconds.
        /// </summary>
        void SetMinimumRetryDelay(uint Seconds);
        void GetMinimumRetryDelay(out uint Seconds);
        void SetNoProgressTimeout(uint Seconds);
        void GetNoProgressTimeout(out uint Seconds);
        void GetErrorCount(out uint Errors);
        /// <summary>
        /// The two list strings only matter with BG_JOB_PROXY_USAGE_OVERRIDE.
        /// </summary>
        void SetProxySettings(BG_JOB_PROXY_USAGE ProxyUsage, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string ProxyList, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string ProxyBypassList);
        void GetProxySettings(out BG_JOB_PROXY_USAGE pProxyUsage, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pProxyList, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pProxyBypassList);
        void TakeOwnership();
    }

    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("01B7BD23-FB88-4A77-8490-5891D3E4653A")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    interface IBackgroundCopyFile {
        void GetRemoteName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pVal);
        void GetLocalName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pVal);
        void GetProgress(out _BG_FILE_PROGRESS pVal);
    }

    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("19C613A0-FCB8-4F28-81AE-897C3D078F81")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    interface IBackgroundCopyError {
        /// <summary>
        /// UnmanagedType.Error carries the failure as an HRESULT held in an int, so a failure code
        /// is negative.
        /// </summary>
        void GetError(out BG_ERROR_CONTEXT pContext, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Error)] out int pCode);
        void GetFile([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out 
IBackgroundCopyFile pVal);
        /// <summary>
        /// LanguageId picks the language of the returned text.
        /// </summary>
        void GetErrorDescription(uint LanguageId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pErrorDescription);
        void GetErrorContextDescription(uint LanguageId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pContextDescription);
        void GetProtocol([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pProtocol);
    }

    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("5CE34C0D-0DC9-4C1F-897C-DAA1B78CEE7C")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    interface IBackgroundCopyManager {
        /// <summary>
        /// The returned pJobId is the key that GetJob later takes to reopen the same job.
        /// </summary>
        void CreateJob([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] 
string DisplayName, BG_JOB_TYPE Type, out System.Guid pJobId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
        void GetJob(ref System.Guid jobID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
        void EnumJobs(uint dwFlags, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IEnumBackgroundCopyJobs ppenum);
        void GetErrorDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Error)] int hResult, uint LanguageId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string pErrorDescription);
    }
    /// <summary>
    /// Each field is a pointer to a UTF-16 string, so the struct holds two pointers.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    struct _BG_FILE_INFO {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string RemoteName;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string LocalName;
    }
    /// <summary>
    /// Pack = 8 keeps the two 64-bit counters aligned as in native code. Completed is a Win32 BOOL:
    /// any nonzero value means the file is done.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct _BG_FILE_PROGRESS {
        public ulong BytesTotal;
        public ulong BytesTransferred;
        public int Completed;
    }
    /// <summary>
    /// Three FILETIME values, 24 bytes in all, in the order creation, last change, transfer end.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    struct _BG_JOB_TIMES {
        public _FILETIME CreationTime;
        public _FILETIME ModificationTime;
        public _FILETIME TransferCompletionTime;
    }
    /// <summary>
    /// The two halves form one 64-bit count of 100-nanosecond ticks, combined as
    /// ((ulong)dwHighDateTime &lt;&lt; 32) | dwLowDateTime. For example, high 1 and low 0 give
    /// 4294967296, which DateTime.FromFileTimeUtc accepts.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    struct _FILETIME {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("CA51E165-C365-424C-8D41-24AAA4FF3C40")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    interface IEnumBackgroundCopyFiles {
        /// <summary>
        /// rgelt receives a single reference, so each call fetches one file with celt = 1. The end
        /// of the list returns S_FALSE, which is a success code and raises no exception, so
        /// pceltFetched becoming 0 is the stop signal.
        /// </summary>
        void Next(uint celt, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IBackgroundCopyFile rgelt, out uint pceltFetched);
        void Skip(uint celt);
        void Reset();
        void Clone([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IEnumBackgroundCopyFiles ppenum);
        /// <summary>
        /// Reports the total number of items, independent of how far Next has advanced.
        /// </summary>
        void GetCount(out uint puCount);
    }

    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("1AF4F612-3B71-466F-8F58-7B6F73AC57AD")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    interface IEnumBackgroundCopyJobs {
        /// <summary>
        /// Same contract as the file enumerator: fetch one job per call with celt = 1 and stop when
        /// pceltFetched is 0.
        /// </summary>
        void Next(uint celt, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IBackgroundCopyJob rgelt, out uint pceltFetched);
        void Skip(uint celt);
        void Reset();
        void Clone([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out IEnumBackgroundCopyJobs ppenum);
        void GetCount(out uint puCount);
    }

    /// <summary>
    /// The BITS job manager; creating one asks Windows' background transfer service for it.
    /// </summary>
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("4991D34B-80A1-4291-83B6-3328366B9097")]
    class BackgroundCopyManager {
    }

    /// <summary>
    /// Members take the values 0, 1 and 2 in declaration order, which must match the native
    /// numbering.
    /// </summary>
    enum BG_JOB_TYPE {
        BG_JOB_TYPE_DOWNLOAD,
        BG_JOB_TYPE_UPLOAD,
        BG_JOB_TYPE_UPLOAD_REPLY,
    }

    /// <summary>
    /// A job that reaches TRANSFERRED still needs Complete before it becomes ACKNOWLEDGED. ERROR
    /// waits for the caller to Resume or Cancel, while TRANSIENT_ERROR is retried by the service
    /// itself.
    /// </summary>
    enum BG_JOB_STATE {
        BG_JOB_STATE_QUEUED,
        BG_JOB_STATE_CONNECTING,
        BG_JOB_STATE_TRANSFERRING,
        BG_JOB_STATE_SUSPENDED,
        BG_JOB_STATE_ERROR,
        BG_JOB_STATE_TRANSIENT_ERROR,
        BG_JOB_STATE_TRANSFERRED,
        BG_JOB_STATE_ACKNOWLEDGED,
        BG_JOB_STATE_CANCELLED,
    }

    /// <summary>
    /// A lower numeric value means a higher priority, so FOREGROUND (0) runs ahead of LOW (3).
    /// </summary>
    enum BG_JOB_PRIORITY {
        BG_JOB_PRIORITY_FOREGROUND,
        BG_JOB_PRIORITY_HIGH,
        BG_JOB_PRIORITY_NORMAL,
        BG_JOB_PRIORITY_LOW,
    }

    /// <summary>
    /// Tells which side of a transfer an IBackgroundCopyError came from, for example the local file
    /// versus the remote file.
    /// </summary>
    enum BG_ERROR_CONTEXT {
        BG_ERROR_CONTEXT_NONE,
        BG_ERROR_CONTEXT_UNKNOWN,
        BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER,
        BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION,
        BG_ERROR_CONTEXT_LOCAL_FILE,
        BG_ERROR_CONTEXT_REMOTE_FILE,
        BG_ERROR_CONTEXT_GENERAL_TRANSPORT,
        BG_ERROR_CONTEXT_REMOTE_APPLICATION,
    }

    /// <summary>
    /// OVERRIDE is the only usage that takes the proxy and bypass lists given to SetProxySettings.
    /// </summary>
    enum BG_JOB_PROXY_USAGE {
        BG_JOB_PROXY_USAGE_PRECONFIG,
        BG_JOB_PROXY_USAGE_NO_PROXY,
        BG_JOB_PROXY_USAGE_OVERRIDE,
        BG_JOB_PROXY_USAGE_AUTODETECT,
    }

    /// <summary>
    /// BytesTotal is ulong.MaxValue while the size is still unknown, so check for that value before
    /// computing a percentage. For example, 50 transferred of 200 total gives 25 percent.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct _BG_JOB_PROGRESS {
        public ulong BytesTotal;
        public ulong BytesTransferred;
        public uint FilesTotal;
        public uint FilesTransferred;
    }
}
