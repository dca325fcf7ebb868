using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Quest.Toad
{
    /// <summary>
    /// Initializes the Toad process to use low security required for calling DDHelp.dll.
    /// </summary>
    public sealed class ComSecurityInitializer
    {
        private const int S_OK = 0x0;
        /// <summary>
        /// CoInitializeSecurity can run only once per process. This result means security was
        /// already set, by an earlier call or by COM defaults, so it is not treated as a failure.
        /// </summary>
        private const int RPC_E_TOO_LATE = unchecked((int)0x80010119);

        /// <summary>
        /// Authentication levels passed to CoInitializeSecurity.
        /// </summary>
        private enum RPC_C_AUTHN_LEVEL
        {
            RPC_C_AUTHN_LEVEL_DEFAULT = 0,
            RPC_C_AUTHN_LEVEL_NONE = 1,
            RPC_C_AUTHN_LEVEL_CONNECT = 2,
            RPC_C_AUTHN_LEVEL_CALL = 3,
            RPC_C_AUTHN_LEVEL_PKT = 4,
            RPC_C_AUTHN_LEVEL_PKT_INTEGRITY = 5,
            RPC_C_AUTHN_LEVEL_PKT_PRIVACY = 6
        }

        /// <summary>
        /// Impersonation levels passed to CoInitializeSecurity.
        /// </summary>
        private enum RPC_C_IMP_LEVEL
        {
            RPC_C_IMP_LEVEL_DEFAULT = 0,
            RPC_C_IMP_LEVEL_ANONYMOUS = 1,
            RPC_C_IMP_LEVEL_IDENTIFY = 2,
            RPC_C_IMP_LEVEL_IMPERSONATE = 3,
            RPC_C_IMP_LEVEL_DELEGATE = 4
        }

        /// <summary>
        /// Capability flags passed to CoInitializeSecurity.
        /// </summary>
        private enum EOAC
        {
            // No special options.
            EOAC_NONE = 0,
            // Use mutual authentication. 
            EOAC_MUTUAL_AUTH = 0x1,
            // Secure references. In DCOM, when the client sends 
            // an interface pointer as an [in] parameter to a 
            // remote call, the proxy code releases the accompanying 
            // interface pointer when the call completes. A secure 
            // reference enables the recipient of the interface 
            // pointer to have its own read-only view of all the 
            // interfaces on the object possessed by the proxy, 
            // and to add a few preapproved interfaces of its own.
            EOAC_SECURE_REFS = 0x2,
            // Access control checks. Reject unsecured calls.
            EOAC_ACCESS_CONTROL = 0x4,
            EOAC_APPID = 0x8,
            EOAC_DYNAMIC = 0x10,
            // Static cloaking.
            EOAC_STATIC_CLOAKING = 0x20,
            // Dynamic cloaking.
            EOAC_DYNAMIC_CLOAKING = 0x40,
            // Enable any authentication service. If you set this flag, 
            // the server code specifies RPC_C_AUTHN_DEFAULT when calling 
            // CoInitializeSecurity. This means that RPC will determine 
            // the correct authentication service to use.
            EOAC_ANY_AUTHORITY = 0x80,
            // Make the specified interfaces full security callback interfaces.
            EOAC_MAKE_FULLSIC = 0x100,
            // Specifies that the access checks need to do at least a name-based 
            // access check if a name is available for the COM security principal 
            // in the process token or impersonation token
            EOAC_REQUIRE_FULLSIC = 0x200,
            // Turns COM auto-impersonation for incoming calls on or off.
            EOAC_AUTO_IMPERSONATE = 0x400,
            // Default authentication
            EOAC_DEFAULT = 0x800,
            // Disable AAA
            EOAC_DISABLE_AAA = 0x1000,
            // Disable custom marshalling. This flag can be used in a 
            // remote activation from a client that doesn't have the 
            // in-process marshaler as a local DLL. By specifying this flag, 
            // the client is trusting the server not to return an IStream 
            // object that will cause the client to load an in-process 
            // proxy DLL on the client that could cause a remote attack.
            EOAC_NO_CUSTOM_MARSHAL = 0x2000
        }

        /// <summary>
        /// Initializes the COM process to allow calls needed by DDHelp.dll.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int CoInitializeSecurity(
            System.IntPtr pVoid,
            int cAuthSvc,
            System.IntPtr asAuthSvc,
            System.IntPtr pReserved1,
            RPC_C_AUTHN_LEVEL level,
            RPC_C_IMP_LEVEL impers,
            System.IntPtr pAuthList,
            EOAC dwCapabilities,
            System.IntPtr pReserved3);

        /// <summary>
        /// Only static members are used, so instances are not allowed.
        /// </summary>
        private ComSecurityInitializer()
        {
        }

        /// <summary>
        /// Initializes the COM process to allow calls needed by DDHelp.dll.
        /// </summary>
        public static void InitComSecurity()
        {
            // This must run before the process marshals any COM interface, or COM applies its
            // defaults and the call returns RPC_E_TOO_LATE. With a null security descriptor and
            // EOAC_NONE, COM does no access check on incoming calls. -1 lets COM pick the
            // authentication services. IDENTIFY lets servers identify this process but not
            // impersonate it.
            int result = CoInitializeSecurity(
                System.IntPtr.Zero,
                -1,
                System.IntPtr.Zero,
                System.IntPtr.Zero,
                RPC_C_AUTHN_LEVEL.RPC_C_AUTHN_LEVEL_DEFAULT,
                RPC_C_IMP_LEVEL.RPC_C_IMP_LEVEL_IDENTIFY,
                System.IntPtr.Zero,
                EOAC.EOAC_NONE,
                System.IntPtr.Zero);
            // Only other HRESULTs are reported. Startup continues either way, so a failure here
            // shows a message box and nothing more.
            if (result != S_OK && result != RPC_E_TOO_LATE)
            {
                MessageBox.Show(
                    string.Format("CoInitializeSecurity failed with error code: 0x{0:x}", result));
            }
        }
    }
}
