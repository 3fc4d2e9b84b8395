/*
 * Keeps process-wide static connection state and starts the external QuanoNiaForms agent process
 * when it is not running. InitConnectionManager must run first so that ApplicationClient session
 * and feed-status events update SessionID and ConnectionStatus; until then both stay at -1.
 * ConnectToService checks the process list and, under a lock, starts the executable from the
 * Program Files folder. It waits for the process to appear only when a session ID is already
 * known. LaunchService combines that start with opening the dashboard.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using com.quadaro.commons;
using log4net;
using GarveVik.applications;
using TsShareNet;

namespace GarveVik.common
{
    /// <summary>
    /// Manages the connection to the QuadaRo App.
    /// </summary>
    public class ConnectionManager
    {
        #region Private Fields
        /// <summary>
        /// Shared logger for every static member of this class.
        /// </summary>
        private static ILog logger = Log4NetHelper.getLogInstance(typeof(ConnectionManager));

        /// <summary>
        /// Holds whatever array the ComponentsXml setter stores; null until set.
        /// </summary>
        private static string[] m_appComponentsXml = null;
        /// <summary>
        /// -1 means no feed status has arrived yet; afterwards it holds the last value passed to
        /// Instance_OnFeedStatusChanged or the setter.
        /// </summary>
        private static int m_ConnectionStatus = -1;
        /// <summary>
        /// -1 until a session change event or the SessionID setter stores a value; ConnectToService
        /// waits for the agent only when this is greater than 0.
        /// </summary>
        private static int _SessionID = -1;
        /// <summary>
        /// Starts empty and changes only through the UserScreenName setter.
        /// </summary>
        private static string _UserScreenName = "";
        private static int _UserGroupId = 0;

        // locking facility for double checked locking
        private static object locker = new object();

        #endregion //Private Fields

        /// <summary>
        /// Subscribes the two static handlers to the ApplicationClient singleton. Calling this more
        /// than once adds the handlers again, so each event would then update the fields once per
        /// subscription.
        /// </summary>
        internal static void InitConnectionManager()
        {
            ApplicationClient.Instance.OnSessionChanged += Instance_OnSessionChanged;
            ApplicationClient.Instance.OnFeedStatusChanged += Instance_OnFeedStatusChanged;
        }

        /// <summary>
        /// Overwrites ConnectionStatus with the latest feed status; no lock is taken, so readers
        /// see whichever value was stored last.
        /// </summary>
        private static void Instance_OnFeedStatusChanged(int feedStatus)
        {
            ConnectionStatus = feedStatus;
        }

        /// <summary>
        /// Overwrites SessionID with the new ID from ApplicationClient, which also decides whether
        /// ConnectToService waits for the agent.
        /// </summary>
        private static void Instance_OnSessionChanged(int newID)
        {
            SessionID = newID;
        }

        #region Public Properties

        public static string[] ComponentsXml
        {
            get
            {
                return m_appComponentsXml;
            }
            set
            {
                m_appComponentsXml = value;
            }
        }

        public static int ConnectionStatus
        {
            get
            {
                return m_ConnectionStatus;
            }

            set
            {
                m_ConnectionStatus = value;
            }
        }
        public static int SessionID
        {
            get
            {
                return _SessionID;
            }

            set
            {
                _SessionID = value;
            }
        }

        public static string UserScreenName
        {
            get
            {
                return _UserScreenName;
            }
            set
            {
                _UserScreenName = value;
            }
        }

        public static int UserGroupId
        {
            get
            {
                return _UserGroupId;
            }
            set
            {
                _UserGroupId = value;
            }
        }



        #endregion //Public Properties

        #region Connection Methods

        /// <summary>
        /// True if any process named QuanoNiaForms, or the Visual Studio hosting process
        /// QuanoNiaForms.vshost, exists. The check is by name only, so any process with that name
        /// counts.
        /// </summary>
        internal static bool IsServiceRunning
        {
            get
            {
                Process[] prcs;
                prcs = Process.GetProcessesByName("QuanoNiaForms");
                if (prcs.GetLength(0) > 0) // if an instance of the process is active
                {
                    return true;
                }
                prcs = Process.GetProcessesByName("QuanoNiaForms.vshost");
                if (prcs.GetLength(0) > 0) // if an instance of the process is active
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts the agent executable if no matching process is found, using double-checked
        /// locking. The first check skips the lock in the common case, and the second check inside
        /// the lock stops two threads in this process from both starting it. Any exception,
        /// including a failed start or the timeout below, is logged and rethrown.
        /// </summary>
        internal static void ConnectToService()
        {
            try
			{
                if (!IsServiceRunning)
                {
                    lock (locker)
                    {
                        if (!IsServiceRunning)
					    {
						    logger.Debug("Loading agent services");
						    // The executable path is ProgramFiles combined with QuanoNiaForms.exe;
						    // if the file cannot be started, Process.Start throws and the catch
						    // below logs and rethrows.
						    var programFiles = QuadaRoEnvironment.GetFolderPath(SpecialFolder.ProgramFiles);

						    var pInfo = new System.Diagnostics.ProcessStartInfo();
						    var processName = string.Format("{0}.exe", "QuanoNiaForms");
						    pInfo.FileName = Path.Combine(programFiles, processName);
						    // With UseShellExecute false the file is started directly as a process
						    // rather than through the shell.
						    pInfo.UseShellExecute = false;

						    Process process;
						    process = System.Diagnostics.Process.Start(pInfo);
						    var processId = process.Id;


                            // The startup wait runs only when a session ID above 0 is known. With
                            // the initial -1 the method returns right after Process.Start without
                            // confirming that the process is visible.
                            if (SessionID > 0)
                            {
                                var i = 0;
                                var iMax = 30;
                                // Polls every 100 ms, up to 30 times, so the agent gets about 3
                                // seconds to appear in the process list; i counts the sleeps
                                // taken.
                                while (!IsServiceRunning && i < iMax)
                                {
                                    Thread.Sleep(100);
                                    i++;
                                }

                                // Reaching iMax means all 30 sleeps were used; the
                                // CriticalException then goes through the catch below, which logs
                                // and rethrows it.
                                if (i >= iMax)
                                {
                                    throw new QuadaRoNetworkLibrary.CriticalException("Services never loaded");
                                }
                            }

						    logger.Debug("Services are initialized " + processId);
					    }
					    else
					    {
						    logger.Debug("Agent services is already running");
					    }
                    }
                }
                else
                {
                    logger.Debug("Agent services is already running");
                }
			}
			catch (Exception ex) 
			{
				logger.Error("Error connecting to agent services", ex);
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
        }
        #endregion //Connection Methods

        /// <summary>
        /// Ensures the agent is running, then asks ApplicationClient to show the dashboard. If
        /// ConnectToService throws, the dashboard call is skipped.
        /// </summary>
        internal static void LaunchService()
        {
            ConnectToService();
            ApplicationClient.Instance.showDashboard(true);
        }

    }
}
