/*
 * Keeps one process-wide connection to the local package info service over a named pipe and hands
 * its notifications to subscribers. Callers reach it through Instance, and every service call goes
 * through the proxy property. That property rebuilds the connection when the channel is missing,
 * closed or faulted, and throws CriticalException if it cannot. InitializeProxy retries
 * _InitializeProxy, which replaces the channel, subscribes with the per-process clientID and hooks
 * the fault and close handlers. A fault aborts the channel, and the resulting Closed event
 * triggers a reconnect. The events keep their subscribers in ClientDelegateManager instances,
 * which Disconnect stops.
 */
using System;
using QuanoNiaCommon.serviceinterfaces;
using System.ServiceModel;

using log4net;

using QuanoNiaCommon;
using GarveVik.commons;
using QuadaRoNetworkLibrary;


namespace GarveVik.packageinfo
{
    public class PackageInfoClient
    {
        /// <summary>
        /// The current duplex channel. It is null after a failed setup and after Disconnect.
        /// </summary>
        private PackageInfoProxy m_proxy;
        /// <summary>
        /// Callback object handed to the channel's InstanceContext; a new one is created for every
        /// new channel.
        /// </summary>
        private PackageInfoCallbackClient callbackClient;

        private static string _clientID = null;
        private static ILog _Logger = null;

        #region error detection properties
        /// <summary>
        /// Set when the channel faults and cleared after reconnecting, so only a closure caused by
        /// a fault makes InnerDuplexChannel_Closed reconnect.
        /// </summary>
        private bool faulted = false;
        #endregion

        /// <summary>
        /// One subscriber list per event. receivedInfos is the only one built with constructor
        /// arguments, and its dispatch runs through PackageReceivedInfoDelegateRunner.
        /// </summary>
        private ClientDelegateManager receivedErrors = new ClientDelegateManager();
        private ClientDelegateManager receivedInfos = new ClientDelegateManager(60,100);
        private ClientDelegateManager requestInfos = new ClientDelegateManager(); 

        protected static PackageInfoClient m_Instance = null;
        /// <summary>
        /// Guards instance creation, channel setup and Disconnect; being static, it serializes all
        /// of them across the process.
        /// </summary>
        protected static object lockkey = new object();

        /// <summary>
        /// Cleared by Disconnect. While it is false, _InitializeProxy does nothing, so no new
        /// channel is opened until Instance is read again.
        /// </summary>
        bool active = true;
        private object activeKey = lockkey;

        /// <summary>
        /// Connects during construction; if every attempt fails, the object is still created, just
        /// without a channel.
        /// </summary>
        protected PackageInfoClient() 
        {
            InitializeProxy();
        }

        public static PackageInfoClient Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock on later reads, and the
                // inner test stops two threads that both saw null from each creating an instance.
                if(m_Instance==null)
                {
                    lock(lockkey)
                    {
                        if(m_Instance==null)
                            m_Instance = new PackageInfoClient();
                    }
                }
                // Reading Instance re-enables reconnection after a Disconnect.
                m_Instance.active = true;
                return m_Instance;
            }
        }

        #region properties
        private PackageInfoProxy proxy
        {
            get
            {
                // Worst case before the exception is 3 rounds, each a 100 ms pause plus
                // InitializeProxy's 5 attempts with 1 s pauses. That is about 15.3 s plus
                // connection time.
                if (m_proxy == null ||
                        m_proxy.State == CommunicationState.Closed ||
                        m_proxy.State == CommunicationState.Faulted
                    )
                {
                    int max = 3;
                    int counter = 0;

                    do
                    {
                        System.Threading.Thread.Sleep(100);//To ghive some air in between if Counter is not 3

                        if (m_proxy == null ||
                            m_proxy.State == CommunicationState.Closed ||
                            m_proxy.State == CommunicationState.Faulted
                            )
                        {
                            InitializeProxy();
                            counter++;
                        }

                        // Any state other than Closed or Faulted counts as usable, including
                        // Opening, and ends the loop at once.
                        if (m_proxy != null &&
                            m_proxy.State != CommunicationState.Closed &&
                            m_proxy.State != CommunicationState.Faulted)
                        {
                            break;
                        }
                    }
                    while (counter < max);

                   
                    if (m_proxy == null ||
                        m_proxy.State == CommunicationState.Closed ||
                        m_proxy.State == CommunicationState.Faulted
                        )
                        throw new CriticalException("Communication cannot be established");

                }
                return m_proxy;
            }
            set
            {
                m_proxy = value;
            }

        }

        private void UninitializeEventSubscribers()
        {
            
        }

        private void InitializeEventSubscribers()
        {
           
        }

        private void InitializeProxy()
        {
            
            
            // Monitor locks are re-entrant, so _InitializeProxy taking lockkey again on the same
            // thread does not block.
            lock (lockkey)
            {


                int retries = 0;
                int maxRetries = 5;
                bool initialized = false;

                // Up to 5 attempts, one second apart. An attempt succeeds whenever
                // _InitializeProxy returns without throwing, including when it returns early
                // because the client is inactive or already connected.
                while (!initialized && retries < maxRetries)
                {
                    try
                    {
                        Logger.DebugFormat("{0} retrying {1}", initialized, retries);
                        _InitializeProxy();
                        initialized = true;
                    }
                    catch (Exception e)
                    {

                        Logger.Warn("Service could not be initialized", e);
                        retries++;
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                // After 5 failures the channel is dropped and the instance, with its subscribers,
                // is kept, so the proxy getter sees null and connects again on the next call.
                if (!initialized)
                {
                    Logger.Error("Service could not be initialized");
                    m_proxy = null;
                }

                Logger.Debug("Retries " + retries);
                
            }
        }

        #endregion

        #region Publish/Subscribe Events

        #region IPackageInfoRequest members
        public event PackageInfoCallbackClient.delRequestInfo OnRequestInfo
        {
            add { this.requestInfos.addDelegate(value); }
            remove { this.requestInfos.removeDelegate(value); }
        }
        #endregion

        #region IPackageInfoProvidersEvents members
        public event PackageInfoCallbackClient.delReceivedError OnReceivedError
        {
            add { this.receivedErrors.addDelegate(value); }
            remove { this.receivedErrors.removeDelegate(value); }
        }

        public event PackageInfoCallbackClient.delReceivedInfo OnReceivedInfo
        {
            add { this.receivedInfos.addDelegate(value); }
            remove { this.receivedInfos.removeDelegate(value); }
        }
        #endregion


        #endregion

        #region IPackageInfo Members

        /// <summary>
        /// Goes through the proxy getter, so it may reconnect first or throw CriticalException.
        /// </summary>
        public byte[] ObtainMissingInformation(string uniqueID, int sessionID)
        {
            return proxy.ObtainMissingInformation(uniqueID, sessionID);
        }

        #region IPackageInfoProvider members

        public bool IsWaitingForRequest()
        {
            return proxy.IsWaitingForRequest();
        }

        public void Request(string uniqueID)
        {
            Logger.DebugFormat("Request, uniqueID: {0}", uniqueID);
            proxy.Request(uniqueID); 
        }
        #endregion

        /// <summary>
        /// Marks the instance inactive before closing. Because faulted stays false, the Closed
        /// event of this shutdown does not reconnect. Later proxy reads then throw
        /// CriticalException until Instance is read again. Stopping the managers ends delivery to
        /// subscribers.
        /// </summary>
        public static void Disconnect()
        {
            lock (lockkey)
            {
                if (m_Instance != null)
                {
                    m_Instance.active = false;
                    if (m_Instance.m_proxy != null)
                        m_Instance.m_proxy.Close();
                    m_Instance.receivedErrors.Stop();
                    m_Instance.receivedInfos.Stop();
                    m_Instance.requestInfos.Stop();
                    m_Instance.m_proxy = null;
                }
            }
        }
        
        /// <summary>
        /// Uses the same clientID that was passed to Subscribe during setup.
        /// </summary>
        public void Unsubscribe()
        {
            proxy.Unsubscribe(clientID);
        }
          
        /// <summary>
        /// These three forward incoming notifications to the matching subscriber list.
        /// </summary>
        internal void _RequestInfo(string uniqueID)
        { 
            this.requestInfos.Execute(uniqueID); 
        }

        internal void _ReceivedInfo(string uniqueID, byte[] information)
        {
            // information must not be null, because its Length is read for the log.
            Logger.DebugFormat("_ReceivedInfo, uniqueID: {0}, length: {1}:{2}", 
                uniqueID, information.Length, ProxyUtil.GetCallingApp());
            this.receivedInfos.ExecuteT<PackageReceivedInfoDelegateRunner>(uniqueID, information);
        }

        internal void _ReceivedError(string uniqueID, string error)
        {
            this.receivedErrors.Execute(uniqueID, error);
        }
        #endregion


        #region private methods
        /// <summary>
        /// Built once per AppDomain from a new Guid, so every channel this process opens subscribes
        /// and unsubscribes under the same ID.
        /// </summary>
        private static string clientID
        {
            get
            {
                if (_clientID == null)
                    _clientID = string.Format("PackageInfoClient_{0}", Guid.NewGuid());

                return _clientID;
            }
        }

        private static ILog Logger
        {
            get
            {
                if (_Logger == null)
                    _Logger = com.quadaro.commons.Log4NetHelper.getLogInstance(typeof(PackageInfoClient));

                return _Logger;
            }
        }

        /// <summary>
        /// Logging the ID here creates it as soon as the type is first used.
        /// </summary>
        static PackageInfoClient()
        {
            Logger.DebugFormat("ClientId: {0} created", clientID);
        }

        private void _InitializeProxy()
        {
            // After Disconnect this returns without connecting or throwing.
            if (active)
            {
                lock (lockkey)
                {
                        // An opening or open channel is kept as it is; only a missing, closed or
                        // faulted one is replaced.
                        if (m_proxy != null)
                        {
                            if (m_proxy.State == CommunicationState.Opening ||
                               m_proxy.State == CommunicationState.Opened)
                            {
                                Logger.DebugFormat("proxy state= {0}", m_proxy.State);
                                return;
                            }

                        }
                        // Handlers are detached from the old channel first, so ending it cannot
                        // run InnerDuplexChannel_Closed and start a second reconnection.
                        if (m_proxy != null && m_proxy.InnerDuplexChannel != null)
                        {
                            Logger.Debug("the proxy is being disconnected");
                            m_proxy.InnerDuplexChannel.Faulted -= InnerDuplexChannel_Faulted;
                            m_proxy.InnerDuplexChannel.Closed -= InnerDuplexChannel_Closed;
                            UninitializeEventSubscribers();
                            if (m_proxy.State == CommunicationState.Opening ||
                               m_proxy.State == CommunicationState.Opened)
                                m_proxy.Close();
                            else
                                m_proxy.Abort();

                        }

                        common.ConnectionManager.ConnectToService();

                        callbackClient = new PackageInfoCallbackClient();

                        InstanceContext context = new InstanceContext(callbackClient);

                        // Each channel gets a fresh callback object and InstanceContext, bound to
                        // the local named pipe endpoint.
                        m_proxy = new PackageInfoProxy(context, ProxyUtil.getBinding(),
                            ProxyUtil.getEndPointAddress("net.pipe://localhost/PackageInfoServer"));

                        InitializeEventSubscribers();

                        // Subscribe is the first call on the new channel. If it throws,
                        // InitializeProxy counts a failed attempt and the fault and close handlers
                        // are never attached.
                        m_proxy.Subscribe(clientID);
                        m_proxy.InnerDuplexChannel.Faulted += new EventHandler(InnerDuplexChannel_Faulted);
                        m_proxy.InnerDuplexChannel.Closed += new EventHandler(InnerDuplexChannel_Closed);

                }
            }
        }

        /// <summary>
        /// Aborting moves the channel to Closed and raises its Closed event; since faulted is now
        /// true, InnerDuplexChannel_Closed reconnects. Each abort is wrapped on its own, so a
        /// failure in the first still lets the second run.
        /// </summary>
        void InnerDuplexChannel_Faulted(object sender, EventArgs e)
        {
            faulted = true;
            Logger.WarnFormat("Channel has faulted {0}, {1}", sender, e);
            try
            {
                m_proxy.InnerDuplexChannel.CallbackInstance.Abort();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            try
            {
                (sender as ICommunicationObject).Abort();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reconnects only after a fault. faulted is cleared once InitializeProxy returns, whether
        /// or not it produced a channel.
        /// </summary>
        void InnerDuplexChannel_Closed(object sender, EventArgs e)
        {
            if (faulted)
            {
                Logger.Warn(faulted + " Channel has been closed "+ sender+" "+e);
                InitializeProxy();
                Logger.Debug(faulted + " Channel has been recovered ");
                faulted = false;
            }
        }


        ~PackageInfoClient()
        {
            
        }
        #endregion
    }
}
