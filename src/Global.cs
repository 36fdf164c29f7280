/*
 * Holds the single repository manager shared by every page of the application. At application
 * start it first tries, through reflection, to stop the ASP.NET runtime's monitoring of
 * subdirectory changes. It then reads its settings from the app configuration, fills in defaults
 * for those left empty and makes the two directory paths end in a backslash. Finally it creates
 * and configures the manager, which pages reach through the static RasMgr property. Application
 * end drops the reference.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.SessionState;
using System.Security.Permissions;
using System.Security;
using System.Reflection;
using LNRASComLib;

namespace SelriFen
{
    /// <summary>
    /// Summary description for Global.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        // Because the LNRASMgr object is a shared object, there should be only 1
        // object of this type for all RAS web requests to serialize calls to it.
        private static LNRASMgr m_koRasMgr = null;

        /// <summary>
        /// Returns null before Application_Start has assigned the manager and after Application_End
        /// has cleared it.
        /// </summary>
        public static LNRASMgr RasMgr
        {
            get { return m_koRasMgr; }
        }


        protected void Application_Start(Object sender, EventArgs e)
        {
            try
            {
                FixAppDomainRestartWhenTouchingFiles();
                string RASRepoLocation = ConfigurationManager.AppSettings["RASRepositoryLocation"];
                if (string.IsNullOrEmpty(RASRepoLocation))
                    RASRepoLocation = "";

                string RASRepoDBName = ConfigurationManager.AppSettings["RASRepositoryDBName"];
                if (string.IsNullOrEmpty(RASRepoDBName))
                    RASRepoDBName = "";

                string RASTempPath = ConfigurationManager.AppSettings["RASTempPath"];
                // Falls back to the system temp path, and together with the next step an empty
                // setting yields the temp directory with a trailing backslash.
                if (string.IsNullOrEmpty(RASTempPath))
                    RASTempPath = System.IO.Path.GetTempPath();
                if (!RASTempPath.EndsWith("\\"))
                    RASTempPath += "\\";

                string RASLogFile = ConfigurationManager.AppSettings["RASLogFile"];
                if (string.IsNullOrEmpty(RASLogFile))
                    RASLogFile = RASTempPath + "RAS.log";

                string RASLogLevelFile = ConfigurationManager.AppSettings["RASLogLevelFile"];
                if (string.IsNullOrEmpty(RASLogLevelFile))
                    RASLogLevelFile = "";

                string RASNoiseWordsFile = ConfigurationManager.AppSettings["RASNoiseWordsFile"];
                if (string.IsNullOrEmpty(RASNoiseWordsFile))
                    RASNoiseWordsFile = "";

                string RASReportPath = ConfigurationManager.AppSettings["RASReportPath"];
                if (string.IsNullOrEmpty(RASReportPath))
                    RASReportPath = "";
                // An empty report path becomes "\" here, because the empty default gets a
                // backslash appended like any other value.
                if (!RASReportPath.EndsWith("\\"))
                    RASReportPath += "\\";

                string RASUsername = ConfigurationManager.AppSettings["RASUserName"];
                if (string.IsNullOrEmpty(RASUsername))
                    RASUsername = "";
                
                bool shouldExtractTextForImages = true;
                string navPaneShouldExtractTextForImages = ConfigurationManager.AppSettings["NavPaneShouldExtractTextForImages"];
                if (!string.IsNullOrEmpty(navPaneShouldExtractTextForImages))
                {
                    // The setting must be an integer. "0" disables text extraction, any other
                    // integer enables it, and non-numeric text throws a FormatException that fails
                    // application start.
                    shouldExtractTextForImages = (0 != int.Parse(navPaneShouldExtractTextForImages));
                }

                m_koRasMgr = new LNRASMgr();
                m_koRasMgr.SetRASConfigEx(
                    RASRepoLocation,
                    RASRepoDBName,
                    RASTempPath,
                    RASLogFile,
                    RASLogLevelFile,
                    RASNoiseWordsFile,
                    RASReportPath,
                    RASUsername,
                    shouldExtractTextForImages);
            }
            catch (Exception)
            {
                // Rethrows unchanged, so any configuration failure still aborts application start
                // with its original stack trace.
                throw;
            }
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            // After this, the RasMgr property returns null.
            m_koRasMgr = null;
        }

        /// <summary>
        /// Reaches the runtime's non-public FileChangesMonitor through reflection and calls
        /// StopMonitoring on its subdirectory monitor. It returns early when the code lacks
        /// unrestricted hosting permission or when HttpRuntime has no such property.
        /// </summary>
        void FixAppDomainRestartWhenTouchingFiles()
        {
            // The monitoring actually only is stopped when the app is run in FullTrust
            try
            {
                // Demand throws a SecurityException when the code runs with less than full trust,
                // and that case returns without touching runtime internals.
                new AspNetHostingPermission(AspNetHostingPermissionLevel.Unrestricted).Demand();
            }
            catch (SecurityException)
            {
                return;
            }

            PropertyInfo pi = typeof(System.Web.HttpRuntime).GetProperty("FileChangesMonitor", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            if (pi == null) // Mono's HttpRuntime has no FileChangesMonitor
                return;
            object monitor = pi.GetValue(null, null);

            // The field is found by name among non-public members. If the lookup returns null, the
            // following GetValue throws, and that exception propagates out of Application_Start.
            FieldInfo fi = monitor.GetType().GetField("_dirMonSubdirs", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
            object dirMonSubdirs = fi.GetValue(monitor);

            MethodInfo mi = dirMonSubdirs.GetType().GetMethod("StopMonitoring", BindingFlags.NonPublic | BindingFlags.Instance);
            mi.Invoke(dirMonSubdirs, new object[] { });
        }
    } // class Global : System.Web.HttpApplication
} // namespace SelriFen
