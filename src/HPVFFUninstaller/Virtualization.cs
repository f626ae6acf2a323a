/*
 * Loads the native fsllib32.dll from the System32 folder when an instance is built, initializes it
 * with the product key that the library itself returns, and exposes thin wrappers over its layer
 * functions. Each wrapper looks up its named export through GetProcAddress on the stored module
 * handle, converts the pointer into a private delegate type with StdCall and ANSI marshaling, and
 * invokes it. The native int result is returned unchanged. Output strings come back through
 * StringBuilder buffers that the wrappers allocate at fixed capacities. The module handle is the
 * shared state: construct first, call wrappers, then call Dispose to free the library.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Security.Permissions;


namespace SVS
{
   public class Virtualization
   {
        #region Constants

        public const int MAX_FILE_PATH               = 1024;
        public const int MAX_REG_PATH                = 1024;
        /// <summary>
        /// MAX_PATH sizes the inline path strings in Info and VZ_DIFF_PTCH, MAXNAMELEN sizes the
        /// name fields and the layer-name buffer, and MAXIDLEN sizes the GUID buffers filled by the
        /// layer search wrappers.
        /// </summary>
        public const int MAX_PATH                    = 260;
        public const int MAXNAMELEN                  = 64;
        public const int MAXIDLEN                    = 100;

        public const int ANSWER_NO                   = 0;
        public const int ANSWER_YES                  = 1;
        public const int ANSWER_CANCEL               = 2;

        public const int IMPEXP_STATE_COMPLETE       = 0;
        public const int IMPEXP_STATE_REG_EXPORT     = 1;
        public const int IMPEXP_STATE_REG_IMPORT     = 2;
        public const int IMPEXP_STATE_DELETING       = 3;
        public const int IMPEXP_STATE_ORDERING       = 4;
        public const int IMPEXP_STATE_COMPRESSING    = 5;
        public const int IMPEXP_STATE_CLOSING        = 6;
        public const int IMPEXP_STATE_BEFORE_COMPRESS = 7;
        public const int IMPEXP_STATE_AFTER_COMPRESS = 8;
        public const int IMPEXP_STATE_SELECTING      = 9;
        public const int IMPEXP_STATE_BEFORE_EXTRACT = 10;
        public const int IMPEXP_STATE_EXTRACTING     = 11;
        public const int IMPEXP_STATE_AFTER_EXTRACT  = 12;
        public const int IMPEXP_STATE_NAME_VALID     = 13;
        public const int IMPEXP_STATE_ERROR          = 14;

        public const int IMPEXP_STRUCTURE_VERSION_V1 = 1;

        public const int LAYER_TYPE_NORMAL           = 0;
        public const int LAYER_TYPE_PEER             = 1;
        public const int LAYER_TYPE_DATA             = 2;

        // Max number of characters for a key.
        public const int MAX_KEY_LENGTH               = 150;

        // We define a product ID of 71 for SVS.
        public const int PRODUCT_ID_SVS              = 71;

        // No expiration defines, use these if the product key didn't expire.
        public const int PRODUCT_KEY_NO_EXPIRATION_VALUE = 4095;
        public const int PRODUCT_KEY_NO_EXPIRATION_DATE  = 65535;

        /// <summary>
        /// svsLayer treats ERROR_SUCCESS as success for activate and deactivate. initilize accepts
        /// either this value or PRODUCT_KEY_VALID from FSL2InitSystem as a successful start.
        /// </summary>
        public const int ERROR_SUCCESS                   = 0;
        public const int PRODUCT_KEY_VALID               = 2002;

        public const int DATA_LAYER_NONE                 = -1;
        public const int DATA_LAYER_CAPTURE_EXT          = 0;
        public const int DATA_LAYER_CAPTURE_DIR          = 1;
        public const int DATA_LAYER_CAPTURE_DIR_AND_SUBDIR = 2;

        public const int LAYER_EXCLUDE_NONE              = -1;
        public const int LAYER_EXCLUDE_EXT               = 0;
        public const int LAYER_EXCLUDE_DIR               = 1;
        public const int LAYER_EXCLUDE_DIR_AND_SUBDIR    = 2;

        public const int USER_RIGHTS_ADMIN               = 0;
        public const int USER_RIGHTS_ACTIVATE            = 1;
        public const int USER_RIGHTS_DEACTIVATE          = 2;

        public const int LAYER_PRIORITY_TYPE             = 0;
        public const int LAYER_PRIORITY_TYPE_HKCR        = 1;
        public const int LAYER_PRIORITY_TYPE_OWNER       = 2;
        public const int LAYER_PRIORITY_TYPE_HKCR_OWNER  = 3;

        public const int RUSCI_RELOAD_FILE               = 1;
        public const int RUSCI_RELOAD_REG                = 2;

        /// <summary>
        /// These are distinct bits, so they can be combined with bitwise OR; 0x10 does not overlap
        /// the two low bits.
        /// </summary>
        public const UInt32 LAYER_REPLACE_IF_EXISTS      = 0x00000001;
        public const UInt32 STRIP_SID_INFO_FROM_LAYER    = 0x00000002;
        public const UInt32 FSL2_LAYER_DEACTIVATE_UPON_LAST_PID = 0x00000010;


        // Value required to say "Don't fill this value, use currently logged on user". 
        public const string VZ_USE_CURRENT_USER_SID     = "VZ_USER_CURRENT_USER_SID";
 
        // Meta data names for diff/patch.
        public const string VZ_META_TARGET_GUID         = "targetguid.txt";
        public const string VZ_META_SOURCE_GUID         = "sourceguid.txt";
        public const string VZ_META_TARGET_LAYER        = "targetlayer.txt";
        public const string VZ_META_SOURCE_LAYER        = "sourcelayer.txt";

        // This is used for specifying the operation on the API FSL2CreateAndApply
        public const UInt32 VZ_FUNCTION_CREATE          = 1;
        public const UInt32 VZ_FUNCTION_APPLY           = 2;
        public const UInt32 VZ_DUPLICATE_LAYER          = 3;
        public const UInt32 VZ_COPY_LAYER               = 4;
        public const UInt32 VZ_COPY_RW_TO_UT            = 5;

        /// <summary>
        /// Hide other layers that may also be acting on the same SID and GID
        /// </summary>
        public const UInt32 LAYER_VIS_FLAG_HIDE_OTHER_LAYERS = 0x1;
        /// <summary>
        /// Hide this layer from other layers acting on the same SID and GID
        /// </summary>
        public const UInt32 LAYER_VIS_FLAG_HIDE_FROM_OTHERS = 0x4;
        /// <summary>
        /// Hide this layer from the System Layer
        /// </summary>
        public const UInt32 LAYER_VIS_FLAG_HIDE_FROM_BASE = 0x8;

        #endregion

        /// <summary>
        /// Holds VzDataTypeDword, the enum's zero value, until something assigns it.
        /// </summary>
        public VzDataType attributeDataType;

        #region Interop Calls

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a load or directory change
        /// failed; the constructor itself checks only the return values.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// With the default ANSI marshaling, procedureName goes out as a single-byte string, which
        /// is the only form GetProcAddress accepts for export names.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        #endregion


        #region Delegates
        /// <summary>
        /// All of these delegates use StdCall and ANSI marshaling. String arguments pass as
        /// single-byte char pointers, and StringBuilder parameters pass as writable ANSI buffers
        /// sized by the builder's capacity.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2ActivateLayerDeletgate(string fslGUID,[MarshalAs(UnmanagedType.Bool)] bool bRunAppsInStartupFolder);

        //BOOL  APIENTRY FSL2CreateLayer(LPCSTR szFSLName, int layerType, BOOL createPeer, LPSTR szNewFSLGuid);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2CreateLayerDeletgate(string fslName, int layerType, bool createPeer, [MarshalAs(UnmanagedType.LPStr)] StringBuilder importedGuid);

        //BOOL  APIENTRY FSL2DeactivateLayer(LPCSTR szFSLGuid, bool force, int pPid);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2DeactivateLayerDeletgate(string fslGUID, [MarshalAs(UnmanagedType.Bool)] bool force, int pPid);

        //BOOL  APIENTRY FSL2DeleteLayer(LPCSTR szFSLGuid, BOOL deletePeer);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2DeleteLayerDeletgate(string fslGUID, [MarshalAs(UnmanagedType.Bool)] bool deletePeer);

        //BOOL  FSL2FindCloseLayer(PIDC_SEARCH fslFind);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2FindCloseLayerDeletgate(ref FSL2Find fslFind);
        //BOOL  FSL2FindFirstLayer(PVZ_SEARCH fslFind, LPSTR fslGUID, bool includePeers);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2FindFirstLayerDeletgate(ref FSL2Find fslFind, [MarshalAs(UnmanagedType.LPStr)] StringBuilder fslGUID, [MarshalAs(UnmanagedType.Bool)] bool includePeers);
        //BOOL  FSL2FindNextLayer(PVZ_SEARCH fslFind, LPSTR fslGUID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2FindNextLayerDeletgate(ref FSL2Find fslFind, [MarshalAs(UnmanagedType.LPStr)] StringBuilder fslGUID);

        //BOOL  APIENTRY FSL2GetLayerInfo(LPCSTR layerId, PVZ_LAYER_INFO pInfo);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2GetLayerInfoDeletgate(string layerId, [In, Out] Info pInfo);
        //BOOL  APIENTRY FSL2GetLayerNameFromGUID(LPCSTR layerId, LPSTR layerName);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2GetLayerNameFromGUIDDeletgate(string layerId, [MarshalAs(UnmanagedType.LPStr)] StringBuilder layerName);

        //BOOL  FSL2InitSystem(LPCSTR origProductKey, DWORD productId, int &numDaysRemaining);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2InitSystemDeletgate(string origProductKey, int productId, ref int numDaysRemaining);

        /// <summary>
        /// The buffer is passed together with an explicit size so the native side knows how much of
        /// the StringBuilder it may fill.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        private delegate int FSL2getProductKeyDeletgate(int productId, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buf, int cbProductKeyBuffer);

        #endregion
        #region Structure definitions
        /// <summary>
        /// IMP_EXP_V1 is a class, so it marshals as a pointer to its fields. layerName is an inline
        /// array of 64 characters, and RTInfoFunc marshals as a native function pointer.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public class IMP_EXP_V1
        {
            public int currentAction;
            public int totalPercent;
            public int itemPercent;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXNAMELEN)]
            public string layerName;
            public UInt32 errorCode;
            public UInt32 secondaryErrorCode;
            public UInt32 dwContinue;
            public IMPEXP_INFO_FUNC RTInfoFunc;
            public IntPtr pUserData;
        };

        /// <summary>
        /// FSL2GetLayerInfo receives this class as an in/out pointer, and values written natively
        /// are copied back into the object. The field order and fixed sizes (64 for names, 260 for
        /// paths, 200 for each GUID) define the native layout, so changing either shifts every
        /// later field.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public class Info
        {
            public UInt32 dwStructSize;

            /// <summary>
            /// This field is private but still occupies 4 bytes as a default-marshaled BOOL in the
            /// layout, so it cannot be removed without moving dwLayerType and every field after it.
            /// </summary>
            bool bIsGroup;

            public UInt32 dwLayerType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXNAMELEN)]
            public string name;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXNAMELEN)]
            public string peerName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string regPath;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string fileRedirPath;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string regRedirPath;

            public UInt32 active;
            public UInt32 activeOnStart;
            public UInt32 enabled;
            public UInt32 majorVersion;
            public UInt32 minorVersion;
            public UInt32 lastActivatedTime;
            public UInt32 createTime;
            public UInt32 lastRefreshTime;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
            public string fslGUID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
            public string peerGUID;

            public UInt32 compressionLevel;
            public UInt32 flags;
            
            /// <summary>
            /// Flags that govern whether a layer is visible to System and other layers
            /// </summary>
            public UInt32 visibilityFlags;
        };

        /// <summary>
        /// FSL2Find is a struct and is copied on assignment. Native changes to index and key carry
        /// from FindFirst to FindNext to FindClose only when the same variable is passed by ref to
        /// each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FSL2Find
        {
            public UInt32 dwStructSize;
            public UInt32 index;
            public UInt32 key;
            /// <summary>
            /// Like other bool fields in a sequential layout, this marshals as a 4-byte BOOL.
            /// </summary>
            public bool includePeers;
        };
        #endregion

        #region Structure / Class definitions
        /// <summary>
        /// Like IMP_EXP_V1, this class marshals by pointer. fileNameA is an inline array of 260
        /// characters, and pCallerCBFunc marshals as a function pointer.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public class VZ_DIFF_PTCH
        {
            public Int32 currentStage;
            public Int32 currentFunction;
            public Int32 totalStages;
            public bool useUnicode;
            public bool abortOperation;
            public Int32 totalPercent;
            public Int32 stagePercent;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string fileNameA;
            public Int32 fileSize;
            public UInt32 errorCode;
            public VZ_PTCH_CB_FUNC pCallerCBFunc;
            public IntPtr diffUserData;
        };
        #endregion

        #region Enums
        /// <summary>
        /// The members of this enum and the next three take implicit values starting at 0 in
        /// declaration order, so inserting or reordering members changes the numbers.
        /// </summary>
        public enum VZ_APPLY_STAGES
        {
            VZ_APPLY_BEGIN,
            VZ_APPLY_STAGE_EXTRACT,
            VZ_APPLY_STAGE_READ_FILE_LIST,
            VZ_APPLY_STAGE_COPY_FILES,
            VZ_APPLY_STAGE_DIFF,
            VZ_APPLY_STAGE_IMPORT_REG,
            VZ_APPLY_STAGE_CLEANUP,
            VZ_APPLY_END
        };

        public enum VZ_COPY_RW_STAGES
        {
            VZ_COPY_RW_BEGIN,
            VZ_COPY_RW_INIT_PATHS,
            VZ_COPY_RW_UT_CLEAN_TEMPLATE_AREA,
            VZ_COPY_RW_UT_SCAN_RW_SETTINGS,
            VZ_COPY_RW_UT_CREATE_RO_FOLDERS,
            VZ_COPY_RW_UT_COPY_FILES,
            VZ_COPY_RW_UT_COPY_REG,
            VZ_COPY_RW_TO_RO,
            VZ_COPY_RW_MERGE_REG,
            VZ_COPY_RW_END
        };

        public enum VZ_CREATE_STAGES
        {
            VZ_CREATE_BEGIN,
            VZ_CREATE_STAGE_DIR_DIFF,
            VZ_CREATE_STAGE_COPY_FILES,
            VZ_CREATE_STAGE_WRITE_FILES,
            VZ_CREATE_STAGE_PATCH,
            VZ_CREATE_STAGE_EXPORT_REG,
            VZ_CREATE_STATE_COPY_RW_LAYER,
            VZ_CREATE_STAGE_COMPRESS,
            VZ_CREATE_STAGE_CLEANUP,
            VZ_CREATE_END
        };

        public enum VZ_DUPE_STAGES
        {
            VZ_DUPE_BEGIN,
            VZ_COPY_STAGE_COPY_RO_FILES,
            VZ_COPY_STAGE_COPY_RW_FILES,
            VZ_DUPE_END
        };

        /// <summary>
        /// VzDataTypeDword is 0, so it is the default value of attributeDataType.
        /// </summary>
        public enum VzDataType
        {
            VzDataTypeDword,
            VzDataTypeString
        };

        public enum VzLayerAttribute
        {
            VzLayerAttributeLayerId,
            VzLayerAttributeName,
            VzLayerAttributeCompany,
            VzLayerAttributeAuthor,
            VzLayerAttributeNotes,
            VzLayerAttributeVersion,
            VzLayerAttributeActiveOnStart,
            VzLayerAttributeActive,
            VzLayerAttributeFileRedirPath,
            VzLayerAttributeRegRedirPath,
            VzLayerAttributeFlags,
            VzLayerAttributeLayerMajorVersion,
            VzLayerAttributeLayerMinorVersion,
            VzLayerAttributeReadOnly,
            VzLayerAttributeType,
            VzLayerAttributePeerLayerId
        };

        public enum VzNotification
        {
            VzNotificationOnPostActivate,
            VzNotificationOnPostCapture,
            VzNotificationOnPostCreate,
            VzNotificationOnPostDeactivate,
            VzNotificationOnPostDelete,
            VzNotificationOnPostExport,
            VzNotificationOnPostImport,
            VzNotificationOnPostReset,
            VzNotificationOnPreActivate,
            VzNotificationOnPreCapture,
            VzNotificationOnPreCreate,
            VzNotificationOnPreDeactivate,
            VzNotificationOnPreDelete,
            VzNotificationOnPreExport,
            VzNotificationOnPreImport,
            VzNotificationOnPreReset
        };

        public enum eFSL2_SHELL_REFRESH_FLAG
        {
            FSL2_SHELL_REFRESH_IMMEDIATE,
            FSL2_SHELL_REFRESH_SUPPRESS,
            FSL2_SHELL_REFRESH_WAIT,
            FSL2_SHELL_REFRESH_ALL,
            FSL2_SHELL_REFRESH_RELEASE
        }
        #endregion

        #region Delegates
        /// <summary>
        /// These two delegate types are the field types of the progress callbacks in VZ_DIFF_PTCH
        /// and IMP_EXP_V1.
        /// </summary>
        public delegate void VZ_PTCH_CB_FUNC(VZ_DIFF_PTCH CBInfoFunc);
        public delegate void IMPEXP_INFO_FUNC(IMP_EXP_V1 RTInfoFunc);
        #endregion

        /// <summary>
        /// This module handle comes from LoadLibraryEx. Every wrapper resolves its export from it,
        /// and Dispose frees it and sets it back to zero.
        /// </summary>
        IntPtr  _pDLL                 = System.IntPtr.Zero;


        /// <summary>
        /// Each instance gets its own copies of these structures. fslFind starts with every field
        /// zero, and it keeps native cursor updates only when passed by ref as this field.
        /// </summary>
        public IMP_EXP_V1     pUserData       = new IMP_EXP_V1();
        public VZ_DIFF_PTCH   diffUserData    = new VZ_DIFF_PTCH();
        public Info           pInfo           = new Info();
        public FSL2Find       fslFind         =  new FSL2Find();


        /// <summary>
        /// Any load failure throws before initilize runs, so a constructed instance always holds a
        /// loaded module.
        /// </summary>
        public Virtualization()
        {
            string			path			= "c:\\Windows\\System32\\fsllib32.dll";
            // SetDllDirectory adds the folder to the DLL search path, which lets the next call
            // load the library by bare file name.
            bool			bSuccess		= SetDllDirectory(Path.GetDirectoryName(path));

            if(!bSuccess)
                throw new Exception("Library was not found.");

            // With flags 0, LoadLibraryEx behaves like LoadLibrary and uses the search path that
            // was just set.
            _pDLL	= LoadLibraryEx(Path.GetFileName(path), System.IntPtr.Zero, 0);
            if(_pDLL == System.IntPtr.Zero)
                throw new Exception("Library could not be loaded.");

            // Passing null restores the default DLL search order. The return value is stored but
            // not checked.
            bSuccess = SetDllDirectory(null);

            initilize();
        }

        /// <summary>
        /// initilize asks the library for its own product key, then hands that key back to
        /// FSL2InitSystem. If FSL2getProductKey returns 0 and FSL2InitSystem returns 2002, the
        /// result is true. If FSL2getProductKey returns any nonzero value, the result is false and
        /// FSL2InitSystem is never called.
        /// </summary>
        public bool initilize() {
            StringBuilder puser = new StringBuilder(MAX_KEY_LENGTH);
            int daysRemaining = 0;
            // The out parameter replaces puser with a new builder of capacity 150. The size passed
            // in is the capacity of the original builder, which is also 150, so the stated size
            // matches the real buffer.
            int tempz = FSL2getProductKey(PRODUCT_ID_SVS, out puser, puser.Capacity);
            if (tempz == 0) {
                int temp = FSL2InitSystem(puser.ToString(), PRODUCT_ID_SVS, ref daysRemaining);
                // Either 0 or PRODUCT_KEY_VALID counts as success; every other code gives false.
                if (temp == 0 || temp == PRODUCT_KEY_VALID) {
                    return true;
                }
                else {
                    return false;
                }
            }
            else
                return false;
       }

        /// <summary>
        /// Virtualization does not implement IDisposable, so callers must call Dispose explicitly.
        /// Because the handle is reset to zero, a second call skips FreeLibrary.
        /// </summary>
        public void Dispose()
        {
            if(_pDLL != System.IntPtr.Zero)
                FreeLibrary(_pDLL);
            _pDLL			= System.IntPtr.Zero;
        }
        /// <summary>
        /// The export is resolved again on every call. buf always gets capacity 150 regardless of
        /// cbProductKeyBuffer, so callers should pass a size no larger than 150.
        /// </summary>
        public int FSL2getProductKey(int productId, out StringBuilder buf, int cbProductKeyBuffer) {
            buf = new StringBuilder(MAX_KEY_LENGTH);
            int result = 1;
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2GetProductKey");
            if (pApi == IntPtr.Zero)
                Console.WriteLine("Couldn't Load FSL2GetProductKey");
            FSL2getProductKeyDeletgate fSL2getProductKey = (FSL2getProductKeyDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2getProductKeyDeletgate));
            result = fSL2getProductKey(productId, buf, cbProductKeyBuffer);
            return result;
        }

        /// <summary>
        /// The export is resolved on each call, and the native return code is passed straight back.
        /// initilize compares it against 0 and PRODUCT_KEY_VALID.
        /// </summary>
        public int FSL2InitSystem(string origProductKey, int productId, ref int numDaysRemaining) {
            int result = 1;
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2InitSystem");
            if (pApi == IntPtr.Zero)
                Console.WriteLine("Couldn't Load FSL2InitSystem");
            FSL2InitSystemDeletgate fSL2InitSystem = (FSL2InitSystemDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2InitSystemDeletgate));
            result = fSL2InitSystem(origProductKey, productId, ref numDaysRemaining);
            return result;
        }

        /// <summary>
        /// The new layer's GUID is written into createdGuid, a fresh builder of capacity 150. A
        /// missing export raises an exception before any native call is made.
        /// </summary>
        public int FSL2CreateLayer(string fslName, int layerType, bool createPeer, out StringBuilder createdGuid) {
            createdGuid = new StringBuilder(MAX_KEY_LENGTH);

            IntPtr pApi = GetProcAddress(_pDLL, "FSL2CreateLayer");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2CreateLayerDeletgate fSL2CreateLayer = (FSL2CreateLayerDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2CreateLayerDeletgate));
            return fSL2CreateLayer(fslName, layerType, createPeer, createdGuid);
        }

        /// <summary>
        /// The native return code goes to the caller unchanged. svsLayer compares it with
        /// ERROR_SUCCESS.
        /// </summary>
        public int FSL2ActivateLayer(string myGuid, bool bRunAppsInStartupFolder) {
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2ActivateLayer");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2ActivateLayerDeletgate fSL2ActivateLayer = (FSL2ActivateLayerDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2ActivateLayerDeletgate));
            return fSL2ActivateLayer(myGuid, bRunAppsInStartupFolder);

        }

        public int FSL2DeactivateLayer(string myGuid, bool force) {
            // The process id argument is always 0 here; callers cannot supply one.
            int pPid = 0;
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2DeactivateLayer");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2DeactivateLayerDeletgate fSL2DeactivateLayer = (FSL2DeactivateLayerDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2DeactivateLayerDeletgate));
            return fSL2DeactivateLayer(myGuid, force, pPid);
        }

        /// <summary>
        /// deletePeer is forwarded as a 4-byte BOOL, and the native return code is passed back
        /// unchanged.
        /// </summary>
        public int FSL2DeleteLayer(string myGuid, bool deletePeer) {
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2DeleteLayer");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2DeleteLayerDeletgate fSL2DeleteLayer = (FSL2DeleteLayerDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2DeleteLayerDeletgate));
            return fSL2DeleteLayer(myGuid, deletePeer);
        }

        /// <summary>
        /// This begins a search, with the first layer's GUID written into a new builder of capacity
        /// 100. The caller must keep the same fslFind variable for the FindNext and FindClose calls
        /// that follow.
        /// </summary>
        public int FSL2FindFirstLayer(ref FSL2Find fslFind, out StringBuilder fslGUID, bool includePeers) {
            fslGUID = new StringBuilder(MAXIDLEN);
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2FindFirstLayer");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2FindFirstLayerDeletgate fSL2FindFirstLayer = (FSL2FindFirstLayerDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2FindFirstLayerDeletgate));
            return fSL2FindFirstLayer(ref fslFind, fslGUID, includePeers);
        }

        /// <summary>
        /// Each call allocates a fresh builder of capacity 100, so a GUID from an earlier call is
        /// not overwritten.
        /// </summary>
        public int FSL2FindNextLayer(ref FSL2Find fslFind, out StringBuilder fslGUID) {
            fslGUID = new StringBuilder(MAXIDLEN);
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2FindNextLayer");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2FindNextLayerDeletgate fSL2FindNextLayer = (FSL2FindNextLayerDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2FindNextLayerDeletgate));
            return fSL2FindNextLayer(ref fslFind, fslGUID);
        }
        /// <summary>
        /// This ends the search started by FSL2FindFirstLayer, using the same fslFind variable.
        /// </summary>
        public int FSL2FindCloseLayer(ref FSL2Find fslFind) {
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2FindCloseLayer");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2FindCloseLayerDeletgate fSL2FindCloseLayer = (FSL2FindCloseLayerDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2FindCloseLayerDeletgate));
            return fSL2FindCloseLayer(ref fslFind);
        }
        /// <summary>
        /// pInfo is filled in place through the in/out marshaling of Info, so the caller reads the
        /// results from the object it passed in.
        /// </summary>
        public int FSL2GetLayerInfo(string layerId, Info pInfo) {
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2GetLayerInfo");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2GetLayerInfoDeletgate fSL2GetLayerInfo = (FSL2GetLayerInfoDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2GetLayerInfoDeletgate));
            return fSL2GetLayerInfo(layerId, pInfo);
        }
        /// <summary>
        /// The layer name is written into a new builder of capacity 64, the same as MAXNAMELEN.
        /// </summary>
        public int FSL2GetLayerNameFromGUID(string layerId, out StringBuilder layerName) {
            layerName = new StringBuilder(MAXNAMELEN);
            IntPtr pApi = GetProcAddress(_pDLL, "FSL2GetLayerNameFromGUID");
            if (pApi == IntPtr.Zero)
                throw new Exception("Print engine could not be initialized.");
            FSL2GetLayerNameFromGUIDDeletgate fSL2GetLayerNameFromGUID = (FSL2GetLayerNameFromGUIDDeletgate)Marshal.GetDelegateForFunctionPointer(pApi, typeof(FSL2GetLayerNameFromGUIDDeletgate));
            return fSL2GetLayerNameFromGUID(layerId, layerName);
        }

   }
}
