/*
 * Registers and removes a Windows service through the Service Control Manager, calling advapi32
 * directly. A caller sets the service name, display name, image path, start mode and dependencies,
 * then calls Install or UnInstall. Each of these opens a manager handle on the local machine,
 * creates or opens the service, closes its handles and returns true only on success. On a Win32
 * failure the error code is logged and kept in LastErrorCode; a thrown exception is swallowed and
 * yields false without changing that code.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Reflection;
using log4net;

namespace Belveza.Management.Tomcat
{
    public class ServiceInstaller
    {
        #region constants and winapi declarations

        /// <summary>
        /// SetLastError=true makes the runtime save each call's error code so
        /// Marshal.GetLastWin32Error can read it afterwards; CreateService has no CharSet and so
        /// marshals its strings as ANSI, while OpenSCManager uses Auto.
        /// </summary>
        private class APIWrapper
        {
            /// <summary>
            /// Service type passed by Install: the service runs in a process of its own rather than
            /// sharing one.
            /// </summary>
            public const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
            public const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;

            [DllImport("advapi32.dll", SetLastError=true)]
            public static extern int CloseServiceHandle(IntPtr handle);
            [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
            public static extern IntPtr OpenSCManager(string machineName, string databaseName, SC_MANAGER_ACCESS dwAccess);
            [DllImport("Advapi32.dll", SetLastError=true)]
            public static extern IntPtr CreateService(IntPtr hManager, string lpSvcName, string lpDisplayName, SERVICE_ACCESS dwDesiredAccess, int dwServiceType, int dwStartType, int dwErrorControl, string lpPathName, string lpLoadOrderGroup, int lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);
            [DllImport("advapi32.dll", SetLastError=true)]
            public static extern IntPtr OpenService(IntPtr hManager, string lpSvcName, int dwDesiredAccess);
            [DllImport("advapi32.dll", SetLastError=true)]
            public static extern int DeleteService(IntPtr hService);
            [DllImport("kernel32.dll")]
            public static extern int GetLastError();

            [Flags]
            public enum SC_MANAGER_ACCESS : uint
            {
                CONNECT                 = 0x00001,
                CREATE_SERVICE          = 0x00002,
                ENUMERATE_SERVICE       = 0x00004,
                LOCK                    = 0x00008,
                QUERY_LOCK_STATUS       = 0x00010,
                MODIFY_BOOT_CONFIG      = 0x00020,
                /// <summary>
                /// This is the standard DELETE access right, not a manager-specific right;
                /// UnInstall opens the manager with this bit alone.
                /// </summary>
                DELETE                  = 0x10000,
                ALL_ACCESS              = 0x0003F,
            }

            [Flags]
            public enum SERVICE_ACCESS
            {
                SERVICE_QUERY_CONFIG            = 0x00001,
                SERVICE_CHANGE_CONFIG           = 0x00002,
                SERVICE_QUERY_STATUS            = 0x00004,
                SERVICE_ENUMERATE_DEPENDENTS    = 0x00008,
                SERVICE_START                   = 0x00010,
                SERVICE_STOP                    = 0x00020,
                SERVICE_PAUSE_CONTINUE          = 0x00040,
                SERVICE_INTERROGATE             = 0x00080,
                SERVICE_USER_DEFINED_CONTROL    = 0x00100,
                /// <summary>
                /// 0xF01FF is STANDARD_RIGHTS_REQUIRED (0xF0000) plus 0x1FF, the sum of the nine
                /// specific flags listed above.
                /// </summary>
                SERVICE_ALL_ACCESS              = 0xF01FF,
            }
        }
        #endregion

        #region private fields

        /// <summary>
        /// One logger shared by all instances, named after the ServiceInstaller type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null means CreateService gets no dependency list; any other value is passed through
        /// unchanged, so it must already be in the Win32 form of names separated and ended by null
        /// characters.
        /// </summary>
        private string m_dependencies = null;
        private string m_displayname = "";
        private string m_imagepath = "";
        private string m_servicename = "";
        private ServiceStartMode m_startMode = ServiceStartMode.Automatic;
        /// <summary>
        /// Written only when a call fails and never reset, so after a later success it still holds
        /// the earlier failure's code.
        /// </summary>
        private int m_lastErrorCode = 0;

        #endregion

        #region constructors

        public ServiceInstaller() : this("", "") {}
        public ServiceInstaller(string servicename) : this(servicename, "") {}
        /// <summary>
        /// Only an empty image path is replaced by the default; null is stored as is. For example,
        /// ServiceInstaller("svc") registers the file of the assembly containing this class as the
        /// service binary.
        /// </summary>
        public ServiceInstaller(string servicename, string imagepath)
        {
            if(imagepath == "")
                imagepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            m_imagepath = imagepath;
            m_servicename = servicename;
        }

        #endregion

        #region Properties

        public string Dependencies
        {
            get { return m_dependencies; }
            set { m_dependencies = value; }
        }

        public string DisplayName
        {
            get { return m_displayname; }
            set { m_displayname = value; }
        }

        public string ImagePath
        {
            get { return m_imagepath; }
            set { m_imagepath = value; }
        }

        public string ServiceName
        {
            get { return m_servicename; }
            set { m_servicename = value; }
        }

        public ServiceStartMode StartMode
        {
            get { return m_startMode; }
            set { m_startMode = value; }
        }

        public int LastErrorCode
        {
            get { return m_lastErrorCode; }
        }

        #endregion

        #region public members

        /// <summary>
        /// Needs the right to create services on the local machine; returns true only when
        /// CreateService hands back a handle.
        /// </summary>
        public bool Install()
        {
            bool result = false;
            log.DebugFormat("ServiceInstaller::Install() begin");
            // Any exception inside is caught and dropped, so the caller just sees false and
            // LastErrorCode is not updated for it.
            try
            {
                // Null machine and database names select the local machine and its active service
                // database; only CREATE_SERVICE is requested.
                IntPtr hSCManager = APIWrapper.OpenSCManager(
                    null,
                    null,
                    APIWrapper.SC_MANAGER_ACCESS.CREATE_SERVICE
                );

                if(hSCManager != IntPtr.Zero)
                {
                    // The start mode is cast straight to the Win32 start type because the
                    // ServiceStartMode values match it, e.g. Automatic is 2, SERVICE_AUTO_START; a
                    // zero tag id and null account and password request no tag and the LocalSystem
                    // account.
                    IntPtr hService = APIWrapper.CreateService(
                        hSCManager,
                        m_servicename,
                        m_displayname,
                        APIWrapper.SERVICE_ACCESS.SERVICE_ALL_ACCESS,
                        APIWrapper.SERVICE_WIN32_OWN_PROCESS,
                        (int)m_startMode,
                        0x00000001, // SERVICE_ERROR_NORMAL
                        m_imagepath,
                        null,
                        0,
                        m_dependencies,
                        null,
                        null
                    );

                    if(hService != IntPtr.Zero)
                    {
                        result = true;
                        // The new service's handle is not used further, so it is closed at once.
                        APIWrapper.CloseServiceHandle(hService);
                        log.InfoFormat("service created successfully, ServiceName:={0}", m_servicename);
                    }
                    else
                    {
                        // The error is read right after the failing call, before logging, since
                        // later calls could overwrite the saved code.
                        int errorCode = Marshal.GetLastWin32Error();
                        m_lastErrorCode = errorCode;
                        log.ErrorFormat("error creating service, ServiceName:={0}, LastError:={1}", m_servicename, errorCode);
                    }
                    // The manager handle is closed whether or not the service was created.
                    APIWrapper.CloseServiceHandle(hSCManager);
                }
                else
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    m_lastErrorCode = errorCode;
                    log.ErrorFormat("error opening service control manager, LastError:={0}", errorCode);
                }
            }
            catch (Exception)
            {
            }
            log.DebugFormat("ServiceInstaller::Install() end");
            return result;
        }

        /// <summary>
        /// Mirrors Install: needs only DELETE on the manager and returns true only when
        /// DeleteService reports success.
        /// </summary>
        public bool UnInstall()
        {
            bool result = false;
            log.DebugFormat("ServiceInstaller::UnInstall() begin");
            try
            {
                IntPtr hSCManager = APIWrapper.OpenSCManager(
                    null,
                    null,
                    APIWrapper.SC_MANAGER_ACCESS.DELETE
                );

                if(hSCManager != IntPtr.Zero)
                {
                    // 0x00010000 is the standard DELETE access right, which is the least
                    // DeleteService needs.
                    IntPtr hService = APIWrapper.OpenService(
                        hSCManager,
                        m_servicename,
                        0x00010000 // DELETE
                    );

                    if(hService != IntPtr.Zero)
                    {
                        // DeleteService only marks the service for deletion; the manager removes
                        // it once it is stopped and all its handles are closed, which is one
                        // reason hService is closed right after.
                        int deleteResult = APIWrapper.DeleteService(hService);
                        
                        // DeleteService returns nonzero on success and zero on failure.
                        if(deleteResult != 0)
                        {
                            result = true;
                            log.InfoFormat("delete of service successful, ServiceName:={0}", m_servicename);
                        }
                        else
                        {
                            m_lastErrorCode = Marshal.GetLastWin32Error();
                            log.ErrorFormat("delete of service failed, ServiceName:={0}, LastError:={1}",
                                m_servicename, m_lastErrorCode);
                        }

                        APIWrapper.CloseServiceHandle(hService);
                    }
                    else
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        m_lastErrorCode = errorCode;
                        log.ErrorFormat("error opening service, ServiceName :={0}, LastError:={1}", m_servicename, errorCode);
                    }
                    // Closed on both the found and not-found paths, as in Install.
                    APIWrapper.CloseServiceHandle(hSCManager);
                }
                else
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    m_lastErrorCode = errorCode;
                    log.ErrorFormat("error opening service control manager, LastError:={0}", errorCode);
                }
            }
            catch (Exception)
            {
            }
            log.DebugFormat("ServiceInstaller::UnInstall() end");
            return result;

        }

        #endregion
    }
}
