using log4net;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using GarveVik.commons;
using GarveVik.common;
using QuanoNiaCommon.datacontracts.subscriptions;
using QuanoNiaCommon.serviceinterfaces;
using QuanoNiaCommon.serviceinterfaces.subscriptions;
using QuadaRoNetworkLibrary;
using com.quadaro.commons;

namespace GarveVik.items
{
    /// <summary>
    /// All callbacks need to have the following set in the attribute below
    /// IncludeExceptionDetailInFaults = true //this allows exceptions to be processed on the Client
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class ItemCallbackClient : IItemCallback, IBaseCallback
    {
        public delegate void delItemChanged(Item item);

        public delegate void delVersionChanged(Item sender, Strategy version);

        public delegate void delExpireAllItems();

        public void ItemAdded(Item item)
        {
            delItemChanged method = new delItemChanged(ItemClient.Instance._ItemAdded);
            method.BeginInvoke(item, null, null);
        }

        public void ItemRemoved(Item item)
        {
            delItemChanged method = new delItemChanged(ItemClient.Instance._ItemRemoved);
            method.BeginInvoke(item, null, null);
        }

        public void ItemUpdated(Item item)
        {
            delItemChanged method = new delItemChanged(ItemClient.Instance._ItemUpdated);
            method.BeginInvoke(item, null, null);
        }

        public void VersionRemoved(Item sender, Strategy version)
        {
            delVersionChanged method = new delVersionChanged(ItemClient.Instance._VersionRemoved);
            method.BeginInvoke(sender, version, null, null);
        }

        public void VersionAdded(Item sender, Strategy version)
        {
            delVersionChanged method = new delVersionChanged(ItemClient.Instance._VersionAdded);
            method.BeginInvoke(sender, version, null, null);
        }

        public void VersionUpdated(Item sender, Strategy version)
        {
            delVersionChanged method = new delVersionChanged(ItemClient.Instance._VersionUpdated);
            method.BeginInvoke(sender, version, null, null);
        }

        public void VersionProductUpdating(Item sender, Strategy version)
        {
            delVersionChanged method = new delVersionChanged(ItemClient.Instance._VersionProductUpdating);
            method.BeginInvoke(sender, version, null, null);
        }

        /// <summary>
        /// This is the call from the server call back
        /// It just invokes the method delegates that we defined
        /// </summary>
        public void ExpireAllItems()
        {
            delExpireAllItems method = new delExpireAllItems(ItemClient.Instance._ExpireAllItems);
            method.BeginInvoke(null, null);
        }
    }

    /// <summary>
    /// Items client notifies the subscribers whenever some is added, removed or ...
    /// I.e. it allows the subscribers to learn at run time about the subscription changes
    /// </summary>
    public class ItemClient
    {
        /// <summary>
        /// Keep a log to record the warnings and errors, i.e. leave a trace
        /// </summary>
        private ILog _Logger = null;

        private ILog Logger
        {
            get
            {
                if (_Logger == null)
                {
                    _Logger = com.quadaro.commons.Log4NetHelper.getLogInstance(this.GetType());
                }
                return _Logger;
            }
        }

        /// <summary>
        /// The connection used to talk to the service over a named pipe
        /// If the service faults or is closed, a new instance should be created prior to making a service call
        /// The property I created has some extra functionality to re-create the proxy whenever it has gone into a bad state
        /// I.e. it is a little bit more resilient
        /// </summary>
        private ItemProxy m_proxy = null;
        private ItemProxy proxy
        {
            get
            {
                if (m_proxy == null ||
                    m_proxy.State == CommunicationState.Closed || m_proxy.State == CommunicationState.Faulted)
                {
                    int attempts = 0;
                    do
                    {
                        Thread.Sleep(100);
                        if (m_proxy == null || m_proxy.State == CommunicationState.Closed ||
                            m_proxy.State == CommunicationState.Faulted)
                        {
                            InitializeProxy();

                            attempts++;
                        }

                        if (m_proxy != null && m_proxy.State != CommunicationState.Closed &&
                            m_proxy.State != CommunicationState.Faulted)
                        {
                            break;
                        }
                    }
                    while (attempts < 3);

                    if (m_proxy == null || m_proxy.State == CommunicationState.Closed ||
                           m_proxy.State == CommunicationState.Faulted)
                    {
                        throw new CriticalException("Communication cannot be established");
                    }
                }

                return m_proxy;
            }
            set
            {
                m_proxy = value;
            }
        }

        private ItemCallbackClient callbackClient;

        private static String clientID = "ItemClient";

        private static Guid subscriptionID;

        private bool faulted;

        /// <summary>
        /// Create an event for each call back that needs to be raised
        /// </summary>
        private ClientDelegateManager itemsAdded = new ClientDelegateManager();
        private ClientDelegateManager itemsUpdated = new ClientDelegateManager();
        private ClientDelegateManager itemsRemoved = new ClientDelegateManager();
        private ClientDelegateManager versionsAdded = new ClientDelegateManager();
        private ClientDelegateManager versionsUpdated = new ClientDelegateManager();
        private ClientDelegateManager versionsProductUpdating = new ClientDelegateManager();
        private ClientDelegateManager versionsRemoved = new ClientDelegateManager();
        private ClientDelegateManager expiredAllItems = new ClientDelegateManager();


        private object lockNotifications = new object();
        private bool active = true;

        protected ItemClient()
        {
            InitializeProxy();
        }

        #region Singleton Pattern

        protected static ItemClient m_Instance = null;

        protected static object lockkey = new object();

        /// <summary>
        /// Create a new instance of the client
        /// It needs to be a singlton, because you don't want to create a new client every time we want to access the service
        /// You want to processes the data in the callbacks, i.e. want to use a continuous subscription to the service instead of polling it
        /// </summary>
        public static ItemClient Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (lockkey)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new ItemClient();
                        }
                    }
                }

                m_Instance.active = true;
                return m_Instance;
            }
        }

        #endregion

        static ItemClient()
        {
            clientID = string.Format("ItemClient{0}", Guid.NewGuid());

            Log4NetHelper.LogInstance.Debug(clientID + " created");
        }

        #region Initialize proxy

        /// <summary>
        /// Create and initialize the client proxy, and the call back client
        /// We subscribe to the service and it connects to the service using a named pipe
        /// If the connection fails (the service fault has faulted) then we have to re-initialize the proxy
        /// </summary>
        private void InitializeProxy()
        {
            int retries = 0;
            int MAX_RETRIES = 5;
            bool success = false;
            lock (lockkey)
            {
                while (!success && retries < MAX_RETRIES)
                {
                    try
                    {
                        _InitializeProxy();
                        success = true;
                    }
                    catch (Exception e)
                    {
                        Log4NetHelper.LogInstance.Warn("Service could not be initialized", e);
                        retries++;
                        Thread.Sleep(1000);
                    }
                }

                if (!success)
                {
                    Log4NetHelper.LogInstance.Error("Service could not be initialized");
                    m_proxy = null;
                }
                Log4NetHelper.LogInstance.Debug("Retries " + retries);
            }
        }

        /// <summary>
        /// Do the actual work to initialize the proxy in a separate method for better code organization
        /// </summary>
        private void _InitializeProxy()
        {
            if (active == false)
                return;
            lock (lockkey)
            {
                if (m_proxy != null)
                {
                    if (m_proxy.State == CommunicationState.Opening || m_proxy.State == CommunicationState.Opened)
                    {
                        Log4NetHelper.LogInstance.Debug("proxy state=" + m_proxy.State);
                        return;
                    }
                }


                if (m_proxy != null && m_proxy.InnerDuplexChannel != null)// if somehow is already connected to avoid exception it will close.
                {
                    Log4NetHelper.LogInstance.Debug("the proxy is being disconnected");
                    m_proxy.InnerDuplexChannel.Faulted -= new EventHandler(InnerDuplexChannel_Faulted);
                    m_proxy.InnerDuplexChannel.Closed -= new EventHandler(InnerDuplexChannel_Closed);
                    //unsubscribe to all the events 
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

                //create the callback client
                callbackClient = new ItemCallbackClient();

                //create a connection with the call back
                InstanceContext instanceContext = new InstanceContext(callbackClient);

                m_proxy = new ItemProxy(instanceContext, ProxyUtil.getBinding(), ProxyUtil.getEndPointAddress("net.pipe://localhost/ItemServer"));

                m_proxy.Subscribe(clientID);

                InitializeEventSubscribers();

                m_proxy.InnerDuplexChannel.Faulted += new EventHandler(InnerDuplexChannel_Faulted);
                m_proxy.InnerDuplexChannel.Closed += new EventHandler(InnerDuplexChannel_Closed);
            }
        }
        #endregion

        private void InitializeEventSubscribers()
        {
        }

        private void UninitializeEventSubscribers()
        {
        }

        /// <summary>
        /// We need to process channel events including faults and close events
        /// </summary>

        private void InnerDuplexChannel_Faulted(object sender, EventArgs e)
        {
            this.faulted = true;
            m_proxy.InnerDuplexChannel.CallbackInstance.Abort();
            (sender as ICommunicationObject).Abort();
            Log4NetHelper.LogInstance.Warn("Channel has faulted " + sender + " " + e);
        }

        private void InnerDuplexChannel_Closed(object sender, EventArgs e)
        {
            if (this.faulted)
            {
                Log4NetHelper.LogInstance.Warn(this.faulted + " Channel has been closed " + sender + " " + e);
                InitializeProxy();
                Log4NetHelper.LogInstance.Debug(this.faulted + " Channel has been recovered " );
                this.faulted = false;
             }
        }

        #region IItemServer Members

        #region Notification receivers

        /// <summary>
        /// Add the receiver method
        /// This is how the code inside of the client receives the callback
        /// BeginInvoke to make call it on a separate thread of execution
        /// </summary>

        internal void _ItemAdded(Item item)
        {
            fixVersionsofItem(item, item.Versions);
            itemsAdded.Execute(new object[] { item });
            Logger.Debug(string.Format("Item Added: {0}:{1}:{2}", item.Name, item.Status, ProxyUtil.GetCallingApp()));
        }

        internal void _ItemUpdated(Item item)
        {
            fixVersionsofItem(item, item.Versions);
            itemsUpdated.Execute(new object[] { item });
            Logger.Debug(string.Format("Item Updated: {0}:{1}:{2}", item.Name, item.Status, ProxyUtil.GetCallingApp()));
        }

        internal void _ItemRemoved(Item item)
        {
            fixVersionsofItem(item, item.Versions);
            itemsRemoved.Execute(new object[] { item });
            Logger.Debug(string.Format("Item Removed: {0}:{1}:{2}", item.Name, item.Status, ProxyUtil.GetCallingApp()));
        }

        /// <summary>
        /// These method set the item property to the input item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="version"></param>
        private void fixVersionofItem(Item item, Strategy version)
        {
            if (version != null)
            {
                version.Item = item;
            }
        }

        private void fixVersionsofItem(Item item, List<Strategy> versions)
        {
            if (versions != null)
            {
                versions.ForEach(version => { version.Item = item; });
            }
        }

        internal void _VersionAdded(Item sender, Strategy version)
        {
            fixVersionsofItem(sender, sender.Versions);
            fixVersionofItem(sender, version);
            versionsAdded.Execute(new object[] { sender, version });
            Logger.Debug(string.Format("Version Added: {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
        }

        internal void _VersionUpdated(Item sender, Strategy version)
        {
            fixVersionsofItem(sender, sender.Versions);
            fixVersionofItem(sender, version);
            versionsUpdated.Execute(new object[] { sender, version });
            Logger.Debug(string.Format("Version Updated: {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
        }

        internal void _VersionProductUpdating(Item sender, Strategy version)
        {
            fixVersionsofItem(sender, sender.Versions);
            fixVersionofItem(sender, version);
            versionsProductUpdating.Execute(new object[] { sender, version });
            Logger.Debug(string.Format("Version Updating: {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
        }

        public void _VersionRemoved(Item sender, Strategy version)
        {
            fixVersionsofItem(sender, sender.Versions);
            fixVersionofItem(sender, version);
            versionsRemoved.Execute(new object[] { sender, version });
            Logger.Debug(string.Format("Version Removed: {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
        }

        internal void _ExpireAllItems()
        {
            expiredAllItems.Execute(new object[] { });
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Create an event to allow subscribers to register to this local event
        /// So this is how expose the callback event
        /// </summary>
        public event ItemCallbackClient.delItemChanged OnItemAdded
        {
            add
            {
                itemsAdded.addDelegate(value);
            }
            remove
            {
                itemsAdded.removeDelegate(value);
            }
        }
        public event ItemCallbackClient.delItemChanged OnItemUpdated
        {
            add
            {
                itemsUpdated.addDelegate(value);
            }
            remove
            {
                itemsUpdated.removeDelegate(value);
            }
        }

        public event ItemCallbackClient.delItemChanged OnItemRemoved
        {
            add
            {
                itemsRemoved.addDelegate(value);
            }
            remove
            {
                itemsRemoved.removeDelegate(value);
            }
        }

        public event ItemCallbackClient.delVersionChanged OnVersionAdded
        {
            add
            {
                versionsAdded.addDelegate(value);
            }
            remove
            {
                versionsAdded.removeDelegate(value);
            }
        }

        public event ItemCallbackClient.delVersionChanged OnVersionUpdated
        {
            add
            {
                versionsUpdated.addDelegate(value);
                Logger.DebugFormat("ItemCallbackClient OnVersionUpdated Added {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                versionsUpdated.removeDelegate(value);
                Logger.DebugFormat("ItemCallbackClient OnVersionUpdated Removed {0} ", ProxyUtil.GetCallingApp());
            }
        }

        public event ItemCallbackClient.delVersionChanged OnVersionProductUpdating
        {
            add
            {
                versionsProductUpdating.addDelegate(value);
                Logger.DebugFormat("ItemCallbackClient OnVersionProductUpdating Added {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                versionsProductUpdating.removeDelegate(value);
                Logger.DebugFormat("ItemCallbackClient OnVersionProductUpdating Removed {0} ", ProxyUtil.GetCallingApp());
            }
        }

        public event ItemCallbackClient.delVersionChanged OnVersionRemoved
        {
            add
            {
                versionsRemoved.addDelegate(value);
                Logger.DebugFormat("ItemCallbackClient OnVersionRemoved Added {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                versionsRemoved.removeDelegate(value);
                Logger.DebugFormat("ItemCallbackClient OnVersionRemoved Removed {0} ", ProxyUtil.GetCallingApp());
            }
        }

        public event ItemCallbackClient.delExpireAllItems OnExpiredItems
        {
            add
            {
                expiredAllItems.addDelegate(value);
                Logger.DebugFormat("ItemCallbackClient OnExpiredItems Added {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                expiredAllItems.removeDelegate(value);
                Logger.DebugFormat("ItemCallbackClient OnExpiredItems Removed {0} ", ProxyUtil.GetCallingApp());
            }
        }


        #endregion


        /// <summary>
        /// Add a service method that you want to be able to call from your client
        /// Don't call the proxy directly, go through the property for consistency so that re-trys and re-connections and timeouts are handled consistently
        /// </summary>


        public void Unsubscribe()
        {
            proxy.Unsubscribe(clientID);
        }

        public bool SubscriptionReceived()
        {
            return proxy.SubscriptionReceived();
        }

        public List<Item> getCurrentItems()
        {
            return proxy.getCurrentItems();
        }

        public Item getItemByName(string name)
        {
            return proxy.getItemByName(name);
        }

        public Status[] getAllStatuses()
        {
            return proxy.getAllStatuses();
        }

        public void processSubscriptionInformation()
        {
            proxy.processSubscriptionInformation();
        }

        public Status LookupStatus(int statusID)
        {
            return proxy.LookupStatus(statusID);
        }

        public bool validateComponent(string Name, int Type)
        {
            return proxy.validateComponent(Name, Type);
        }

        public Strategy getVersionOfComponent(string Name, int Type)
        {
            return proxy.getVersionOfComponent(Name, Type);
        }
        #endregion
        /// <summary>
        /// Disconnect the item proxy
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
                    m_Instance.itemsAdded.Stop();
                    m_Instance.itemsUpdated.Stop();
                    m_Instance.itemsRemoved.Stop();
                    m_Instance.versionsAdded.Stop();
                    m_Instance.versionsUpdated.Stop();
                    m_Instance.versionsProductUpdating.Stop();
                    m_Instance.versionsRemoved.Stop();
                    m_Instance.expiredAllItems.Stop();
                    m_Instance.m_proxy = null;
                }
            }
        }
    }

    /// <summary>
    /// This maps the service interface to the call back interface
    /// Same two interfaces that are used by the host
    /// </summary>
    internal class ItemProxy : DuplexClientBase<IItemServer>, IItemServer
    {
        /// <summary>
        /// This sets the client callback instance to the instance that was passed into this class
        /// Also associates this class with the proper binding and remote service end point
        /// </summary>
        public ItemProxy(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding,
            EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress)
        {

        }

        /// <summary>
        /// Get the channel and call the service - that's all that same proxy does
        /// </summary>
        /// <param name="clientID"></param>
        public void Subscribe(String clientID)
        {
            this.Channel.Subscribe(clientID);
        }

        public void Unsubscribe(String clientID)
        {
            this.Channel.Unsubscribe(clientID);
        }

        public List<Item> getCurrentItems()
        {
            return this.Channel.getCurrentItems();
        }

        public Item getItemByName(string name)
        {
            return this.Channel.getItemByName(name);
        }

        public Status[] getAllStatuses()
        {
            return this.Channel.getAllStatuses();
        }

        public void processSubscriptionInformation()
        {
            this.Channel.processSubscriptionInformation();
        }

        public Status LookupStatus(int statusID)
        {
            return this.Channel.LookupStatus(statusID);
        }

        public bool SubscriptionReceived()
        {
            return this.Channel.SubscriptionReceived();
        }

        public bool validateComponent(string Name, int Type)
        {
            return this.Channel.validateComponent(Name, Type);
        }

        public Strategy getVersionOfComponent(string Name, int Type)
        {
            return this.Channel.getVersionOfComponent(Name, Type);
        }
    }
}
