using System;
using System.ServiceModel;
using System.Threading;
using log4net;
using GarveVik.commons;
using GarveVik.common;
using QuanoNiaCommon.commonutils;
using QuanoNiaCommon.serviceinterfaces;
using QuadaRoNetworkLibrary;
using com.quadaro.commons;
using GarveVik.items;
using GarveVik.packageinfo;

namespace GarveVik.applications
{
    /// <summary>
    ///   This class represents the application service proxy client.
    /// </summary>
    /// <remarks>
    ///   It also provides the ability to share a single proxy client
    ///   with multiple parts of the application.
    /// </remarks>
    public class ApplicationClient
    {
        #region Constants & Delegates

        /// <summary>
        ///   Set the max wait time for the data import to complete
        ///   to 2 minutes.
        /// </summary>
        private const int ProcessSubscInfoMaxTimeout = 60*1000*2; // 2 min in ms

        protected delegate void DelayShowDelegate(Migrate item);

        #endregion

        #region Fields (11)

        private readonly ClientDelegateManager feedStatusChanged = new ClientDelegateManager();
        private readonly ClientDelegateManager SessionChanged = new ClientDelegateManager(60, 100);
        private readonly ClientDelegateManager SubscriptionsProcessed = new ClientDelegateManager(60, 100);
        private readonly ClientDelegateManager TradingAppLaunched = new ClientDelegateManager(60, 100);
        private bool active = true;

        /// <summary>
        ///   This is the proxy or communications link to the service.
        /// </summary>
        private ApplicationProxy m_proxy;

        protected static ApplicationClient m_Instance = null;
        protected static object lockkey = new object();
        private readonly ManualResetEvent _syncEvent = new ManualResetEvent(false);
        private ApplicationCallbackClient callbackClient;

        private static string _clientID;
        private bool faulted;
        private ILog _Logger;
        private Timer _lockTimer;

        #endregion

        #region Properties (4)

        private ApplicationProxy proxy
        {
            get
            {
                if ((m_proxy == null) || (m_proxy.State == CommunicationState.Closed)
                    || (m_proxy.State == CommunicationState.Faulted))
                {
                    int count = 0;
                    // wait 100 ms for the service to restart
                    // try to connect to the service up to 3 times
                    do
                    {
                        Thread.Sleep(100);
                        if ((m_proxy == null) || (m_proxy.State == CommunicationState.Closed)
                            || (m_proxy.State == CommunicationState.Faulted))
                        {
                            InitializeProxy();
                            ++count;
                        }
                        // break from do loop if the proxy is at valid state
                        if ((m_proxy != null) && (m_proxy.State != CommunicationState.Closed)
                            && (m_proxy.State != CommunicationState.Faulted))
                            break;
                    } while (count < 3);

                    if ((m_proxy == null) || (m_proxy.State == CommunicationState.Closed)
                        || (m_proxy.State == CommunicationState.Faulted))
                        throw new CriticalException("Communication cannot be established");
                }
                return m_proxy;
            }
            set { m_proxy = value; }
        }

        #endregion

        private void InitializeEventSubscribers()
        {
        }

        private void UninitializeEventSubscribers()
        {
        }


        /// <summary>
        ///   Initializes the proxy.
        /// </summary>
        private void InitializeProxy()
        {
            int count, timesToTry;
            bool connected = false;
            lock (lockkey)
            {
                count = 0;
                timesToTry = 5;
                connected = false;
                while (!connected && (count < timesToTry))
                {
                    try
                    {
                        _InitializeProxy();
                        connected = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Service could not be initialized", e);
                        count++;
                        Thread.Sleep(1000);
                    }
                }

                if (!connected)
                {
                    Logger.Error("Service could not be initialized");
                    m_proxy = null;
                }
                else
                {
                    if (ConnectionManager.SessionID > 0)
                    {
                        setSessionID(ConnectionManager.SessionID);
                    }

                    if (ConnectionManager.ConnectionStatus >= 0)
                    {
                        Logger.DebugFormat("InitializeProxy, newFeedStatus {0}", ConnectionManager.ConnectionStatus);
                        setFeedStatus(ConnectionManager.ConnectionStatus);
                    }
                }
                Logger.DebugFormat("Retries {0}", count);
            }
        }

        private static string clientID
        {
            get
            {
                if (_clientID == null)
                {
                    _clientID = string.Format("ApplicationClient_{0}", Guid.NewGuid());
                }
                return _clientID;
            }
        }

        private void _InitializeProxy()
        {
            if (active)
            {
                lock (lockkey)
                {
                    if (m_proxy != null)
                    {
                        if (m_proxy.State == CommunicationState.Opening || m_proxy.State == CommunicationState.Opened)
                        {
                            Logger.DebugFormat("proxy state= {0}", m_proxy.State);
                            return;
                        }
                    }
                    if (m_proxy != null && m_proxy.InnerDuplexChannel != null)
                    {
                        Logger.Debug("the proxy is being disconnected");
                        m_proxy.InnerDuplexChannel.Faulted -= InnerDuplexChannel_Faulted;
                        m_proxy.InnerDuplexChannel.Closed -= InnerDuplexChannel_Closed;
                        UninitializeEventSubscribers();
                        if (m_proxy.State == CommunicationState.Opening || m_proxy.State == CommunicationState.Opened)
                        {
                            m_proxy.Close();
                        }
                        else
                        {
                            m_proxy.Abort();
                        }
                    }

                    ConnectionManager.ConnectToService();

                    callbackClient = new ApplicationCallbackClient();
                    InstanceContext context = new InstanceContext(callbackClient);

                    m_proxy = new ApplicationProxy(context, ProxyUtil.getBinding(),
                                                   ProxyUtil.getEndPointAddress("net.pipe://localhost/ApplicationServer"));
                    m_proxy.Subscribe(clientID);


                    InitializeEventSubscribers();

                    m_proxy.InnerDuplexChannel.Faulted += InnerDuplexChannel_Faulted;
                    m_proxy.InnerDuplexChannel.Closed += InnerDuplexChannel_Closed;
                }
            }
        }

        private void InnerDuplexChannel_Faulted(object sender, EventArgs e)
        {
            faulted = true;
            m_proxy.InnerDuplexChannel.CallbackInstance.Abort();
            (sender as ICommunicationObject).Abort();
            Logger.WarnFormat("Channel has faulted {0} {1} ", sender, e);
        }

        private void InnerDuplexChannel_Closed(object sender, EventArgs e)
        {
            if (faulted)
            {
                Logger.WarnFormat("{0} Channel has been closed {1} {2}", faulted, sender, e);
                InitializeProxy();
                Logger.DebugFormat("{0} Channel has been recovered ", faulted);
                faulted = false;
            }
        }

        private ILog Logger
        {
            get
            {
                if (_Logger == null)
                {
                    _Logger = Log4NetHelper.getLogInstance(GetType());
                }
                return _Logger;
            }
        }


        private static void HideDialog(Migrate item)
        {
            item.Hide();
        }
        private void WaitForMergingComplete(int feedStatusId)
        {
            Migrate form = new Migrate();
            Timer lockTimer = new Timer(state=>
            {
                Logger.InfoFormat("WaitForMergingComplete Timed Out {0} ", ProxyUtil.GetCallingApp());
                form.Invoke(new DelayShowDelegate(HideDialog),form);
                return;
            });
            callbackClient.EventOnLaunchImportCompleted += (sId, migrationStatus) =>
                                                               {
                                                                   Logger.InfoFormat(
                                                                       "WaitForMergingComplete Completed {0}:{1}:{2} ",
                                                                       sId, migrationStatus,
                                                                       ProxyUtil.GetCallingApp());
                                                                   form.Hide();
                                                                   lockTimer.Dispose();
                                                                   return;
                                                               };
            // set the wait time.
            lockTimer.Change(ProcessSubscInfoMaxTimeout,ProcessSubscInfoMaxTimeout);
            form.ShowDialog();

            lockTimer.Dispose();

            Logger.InfoFormat("WaitForMergingComplete Timeout Expired {0}:{1} ", feedStatusId,
                              ProxyUtil.GetCallingApp());
        }

        // When the asynchrounous call returns this triggers the registered handler.
        public event ApplicationCallbackClient.delOnFeedStatusChanged OnFeedStatusChanged
        {
            add
            {
                feedStatusChanged.addDelegate(value);
                Logger.DebugFormat("ApplicationClientCallback OnFeedStatusChanged Added {0} ",
                                   ProxyUtil.GetCallingApp());
            }
            remove
            {
                feedStatusChanged.removeDelegate(value);
                Logger.DebugFormat("ApplicationClientCallback OnFeedStatusChanged Removed {0} ",
                                   ProxyUtil.GetCallingApp());
            }
        }


        // When the asynchrounous call returns this triggers the registered handler.
        public event ApplicationCallbackClient.delOnSessionChanged OnSessionChanged
        {
            add
            {
                SessionChanged.addDelegate(value);
                Logger.DebugFormat("ApplicationClientCallback OnSessionChanged Added {0} ",
                                   ProxyUtil.GetCallingApp());
            }
            remove
            {
                SessionChanged.removeDelegate(value);
                Logger.DebugFormat("ApplicationClientCallback OnSessionChanged Removed {0} ",
                                   ProxyUtil.GetCallingApp());
            }
        }

        // When the asynchrounous call returns this triggers the registered handler.
        public event ApplicationCallbackClient.delOnSubscriptionsProcessed OnSubscriptionsProcessed
        {
            add
            {
                SubscriptionsProcessed.addDelegate(value);
                Logger.DebugFormat("ApplicationClientCallback OnSubscriptionsProcessed Added {0} ",
                                   ProxyUtil.GetCallingApp());
            }
            remove
            {
                SubscriptionsProcessed.removeDelegate(value);
                Logger.DebugFormat("ApplicationClientCallback OnSubscriptionsProcessed Removed {0} ",
                                   ProxyUtil.GetCallingApp());
            }
        }

        public event ApplicationCallbackClient.delOnLaunchTradingApp OnLaunchTradingApp
        {
            add
            {
                TradingAppLaunched.addDelegate(value);
                Logger.DebugFormat("ApplicationClientCallback OnLaunchTradingApp Added {0} ",
                                   ProxyUtil.GetCallingApp());
            }
            remove
            {
                TradingAppLaunched.removeDelegate(value);
                Logger.DebugFormat("ApplicationClientCallback OnLaunchTradingApp Removed {0} ",
                                   ProxyUtil.GetCallingApp());
            }
        }

        protected ApplicationClient()
        {
            InitializeProxy();
        }

        public static ApplicationClient Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (lockkey)
                    {
                        if (m_Instance == null)
                        {
                            // changing the name from log4net.config to log4net_client.config to avoid conflict between winform application and remoting 
                            // proxy client. In a three tiers model, proxy client is in the same process as UI.
                            CommonUtils.configureLog4Net("log4net_client.config");
                            m_Instance = new ApplicationClient();
                            ConnectionManager.InitConnectionManager();
                            ConnectionManager.SessionID = m_Instance.getSessionID();
                            ConnectionManager.ConnectionStatus = m_Instance.getFeedStatus();
                        }
                    }
                }
                m_Instance.active = true;
                return m_Instance;
            }
        }

        /// <summary>
        ///   Proxy retrieves current feedstatus
        /// </summary>
        /// <returns> an int representing the current feedstatus </returns>
        public int getFeedStatus()
        {
            return proxy.getFeedStatus();
        }

        /// <summary>
        ///   Proxy sets a new feedstatus
        /// </summary>
        /// <param name="newFeedStatus"> int representing the new feedstatus </param>
        public void setFeedStatus(int newFeedStatus)
        {
            // updating the feedstatus with ConnectionManager:
            ConnectionManager.ConnectionStatus = newFeedStatus;

            bool IsImportingDataBinaries = proxy.setFeedStatus(newFeedStatus);
            if (IsImportingDataBinaries)
            {
                WaitForMergingComplete(newFeedStatus);
            }
        }

        /// <summary>
        ///   Proxy retrieves the current sessionID
        /// </summary>
        /// <returns> an int representing the current sessionID </returns>
        public int getSessionID()
        {
            return proxy.getSessionID();
        }

        /// <summary>
        ///   Proxy sets a sessionID
        /// </summary>
        /// <param name="id"> an int representing the new sessionID </param>
        public void setSessionID(int id)
        {
            ConnectionManager.SessionID = id;

            bool IsImportingDataBinaries = proxy.setSessionID(id);
            if (IsImportingDataBinaries)
            {   
                WaitForMergingComplete(id);
            }
        }

        /// <summary>
        ///   Proxy retrieves the current username
        /// </summary>
        /// <returns> an string representing the current username </returns>
        public string getUserScreenName()
        {
            return proxy.getUserScreenName();
        }

        /// <summary>
        ///   Proxy sets a username
        /// </summary>
        /// <param name="screenName"> a string with the new username value </param>
        public void setUserScreenName(string screenName)
        {
            // updating user info with ConnectionManager:
            ConnectionManager.UserScreenName  = screenName;

            proxy.setUserScreenName(screenName);
        }

        /// <summary>
        ///   Proxy retrieves the current user group id
        /// </summary>
        /// <returns> an int representing the current user group id </returns>
        public int getUserGroupId()
        {
            return proxy.getUserGroupId();
        }

        /// <summary>
        ///   Proxy sets a user group id
        /// </summary>
        /// <param name="groupId"> an int with the new user group id </param>
        public void setUserGroupId(int groupId)
        {

            ConnectionManager.UserGroupId = groupId;
            proxy.setUserGroupId(groupId);
        }


        public bool LaunchTradingAppEnabled
        {
            get;
            set;
        }

        /// <summary>
        ///   Proxy requests the current application status
        /// </summary>
        /// <returns> a string representing the current application status </returns>
        public string getStatus()
        {
            return proxy.getStatus();
        }

        /// <summary>
        ///   Proxy issues command to update the application status
        /// </summary>
        /// <param name="newStatus"> a string the new application status </param>
        public void setStatus(string newStatus)
        {
            proxy.setStatus(newStatus);
        }

        public static void Disconnect()
        {
            lock (lockkey)
            {
                if (m_Instance != null)
                {
                    m_Instance.active = false;
                    if (m_Instance.m_proxy != null)
                        m_Instance.m_proxy.Close();

                    m_Instance.TradingAppLaunched.Stop();
                    m_Instance.feedStatusChanged.Stop();
                    m_Instance.SessionChanged.Stop();
                    m_Instance.SubscriptionsProcessed.Stop();
                    m_Instance.m_proxy = null;
                }
            }
        }

        public void showDashboard(bool visible)
        {
            proxy.showDashboard(visible);
        }

        public void showFreeTrialsEnvNotAllowWarning(string itemName)
        {
            proxy.showFreeTrialsEnvNotAllowWarning(itemName);
        }
        public void showFreeTrialEndingWarning(string itemName)
        {
            proxy.showFreeTrialEndingWarning(itemName);
        }

        public static string SubscriptionID
        {
            get;
            set;
        }

        internal void _OnSessionChanged(int newID)
        {
            SessionChanged.Execute(newID);
        }

        internal void _OnSubscriptionsProcessed()
        {
            SubscriptionsProcessed.Execute();
        }

        internal void _OnFeedStatusChanged(int feedStatus)
        {
            feedStatusChanged.Execute(feedStatus);
        }

        internal void _OnLaunchTradingApp(string[] appComponentsXml)
        {
            if (LaunchTradingAppEnabled)
                TradingAppLaunched.Execute(new object[] { appComponentsXml });
        }
    }
}
