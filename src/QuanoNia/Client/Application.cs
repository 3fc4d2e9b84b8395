/*
 * Presents a COM-visible application facade over the process-wide ApplicationClient, ItemClient
 * and PackageInfoClient singletons and the ConnectionManager. Notifications from those singletons
 * enter through the Instance_On... handlers, which forward them to this object's own events. Each
 * event stores its subscribers in a private delegate field that is updated with a lock-free
 * compare-and-swap loop. A container calls LoadSession, which connects to the service, pushes the
 * session id, screen name and group, and then raises SessionLoadCompleted, or SessionError on
 * failure; a client application calls LoadCurrentSession, which attaches the relays. Disconnect
 * shuts down the three clients and then posts a close message to the service window, while the
 * remaining members pass queries straight through to the singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using com.quadaro.commons;
using DiagTrace = System.Diagnostics.Trace;
using QuanoNia.COM;
using QuanoNiaCommon.commonutils;
using QuanoNiaCommon.datacontracts.subscriptions;
using GarveVik;
using GarveVik.common;
using GarveVik.items;
using GarveVik.packageinfo;
using GarveVik.applications;
using System.Diagnostics;
using log4net;
namespace QuanoNia.Client
{
    /// <summary>
    /// COM clients receive this class's events through connection points described by
    /// IApplicationEvents. With ClassInterfaceType.None, COM sees only the interfaces the class
    /// implements, such as IApplication, and no generated class interface.
    /// </summary>
    [ComSourceInterfaces(typeof(IApplicationEvents))]
    [Guid("EABAF3AE-CBF8-4d01-ABF9-170A7E919938")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Application : IApplication
    {
        #region Application members


        
        // Messages
        private const int dateTimeType = 213573357;///<value>Messages</value>
        /// <summary>
        /// AddProperty matches its type argument against these two codes exactly, and ignores any
        /// other code without error.
        /// </summary>
        private const int uniqueIDType = 251330285;///<value>Messages</value>

        /// <summary>
        /// STRATEGY_NETWORK_WINDOW_NAME
        /// </summary>
        public const string STRATEGY_NETWORK_WINDOW_NAME = "TradingApp Store Services";
        #region member declarations        
        /// <summary>
        /// CloseTSAgentServices uses this to queue a message to another window; the call returns
        /// without waiting for that window to handle it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr PostMessage(IntPtr hWnd,uint Msg,IntPtr wParam,IntPtr lParam);
        /// <summary>
        /// Finds a top-level window by its exact title. With a null class name any window class
        /// matches, and IntPtr.Zero comes back when nothing matches.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        
        #endregion
                
        #region Compiler Generated Event Handling Methods
        #region Event SessionChanged
        /// <summary>
        /// Holds the combined subscriber list. Instance_OnSessionChanged invokes this field
        /// directly, and a null value means nobody is subscribed.
        /// </summary>
        private OnSessionChanged m_SessionChangedHandler;
        /// <summary>
        /// Replaces the default event accessors with a compare-and-swap loop, so concurrent
        /// subscribe and unsubscribe calls never overwrite each other's change.
        /// </summary>
        private event OnSessionChanged m_SessionChanged
        {
            add
            {
                OnSessionChanged saveHandler;
                OnSessionChanged originalValue = m_SessionChangedHandler;
                // Example: thread A reads list L and thread B then installs L+b. A's
                // CompareExchange finds L+b instead of L, returns L+b and stores nothing. A loops,
                // combines onto L+b and installs L+b+a, so both handlers survive.
                do
                {
                    saveHandler = originalValue;
                    OnSessionChanged newValue = (OnSessionChanged)Delegate.Combine(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnSessionChanged>(
                        ref m_SessionChangedHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                OnSessionChanged saveHandler;
                OnSessionChanged originalValue = m_SessionChangedHandler;
                do
                {
                    saveHandler = originalValue;
                    // Delegate.Remove drops the last matching occurrence. Removing a handler that
                    // is not in the list leaves the list as it was, and the loop still ends once
                    // the swap succeeds.
                    OnSessionChanged newValue = (OnSessionChanged)Delegate.Remove(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnSessionChanged>(
                        ref m_SessionChangedHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Occurs when [session changed].
        /// </summary>
        public event OnSessionChanged SessionChanged
        {
            // The public accessors only forward to the private event, so every subscriber, whether
            // from COM or .NET, lands in the same backing field.
            add
            {
                m_SessionChanged += value;
            }
            remove
            {
                m_SessionChanged -= value;
            }
        }
        #endregion
        #region Event FeedStatusChanged
        /// <summary>
        /// Uses the same compare-and-swap storage as the session-changed event;
        /// Instance_OnFeedStatusChanged raises it with the status cast to EFeedStatus.
        /// </summary>
        private OnFeedStatusChanged m_FeedStatusChangedHandler;
        private event OnFeedStatusChanged m_FeedStatusChanged
        {
            add
            {
                OnFeedStatusChanged saveHandler;
                OnFeedStatusChanged originalValue = m_FeedStatusChangedHandler;
                do
                {
                    saveHandler = originalValue;
                    OnFeedStatusChanged newValue = (OnFeedStatusChanged)Delegate.Combine(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnFeedStatusChanged>(
                        ref m_FeedStatusChangedHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                OnFeedStatusChanged saveHandler;
                OnFeedStatusChanged originalValue = m_FeedStatusChangedHandler;
                do
                {
                    saveHandler = originalValue;
                    OnFeedStatusChanged newValue = (OnFeedStatusChanged)Delegate.Remove(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnFeedStatusChanged>(
                        ref m_FeedStatusChangedHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Occurs when [feed status changed].
        /// </summary>
        public event OnFeedStatusChanged FeedStatusChanged
        {
            add
            {
                m_FeedStatusChanged += value;
            }
            remove
            {
                m_FeedStatusChanged -= value;
            }
        }
        #endregion
        #region Event ReceivedPackageInfo
        /// <summary>
        /// Instance_OnReceivedInfo raises this, passing the identifier, payload and length through
        /// unchanged.
        /// </summary>
        private OnReceivedPackageInfo m_ReceivedPackageInfoHandler;
        private event OnReceivedPackageInfo m_ReceivedPackageInfo
        {
            add
            {
                OnReceivedPackageInfo saveHandler;
                OnReceivedPackageInfo originalValue = m_ReceivedPackageInfoHandler;
                do
                {
                    saveHandler = originalValue;
                    OnReceivedPackageInfo newValue = (OnReceivedPackageInfo)Delegate.Combine(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnReceivedPackageInfo>(
                        ref m_ReceivedPackageInfoHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                OnReceivedPackageInfo saveHandler;
                OnReceivedPackageInfo originalValue = m_ReceivedPackageInfoHandler;
                do
                {
                    saveHandler = originalValue;
                    OnReceivedPackageInfo newValue = (OnReceivedPackageInfo)Delegate.Remove(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnReceivedPackageInfo>(
                        ref m_ReceivedPackageInfoHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Occurs when [received package info].
        /// </summary>
        public event OnReceivedPackageInfo ReceivedPackageInfo
        {
            // Besides forwarding, each add and remove logs which application made the call, as
            // reported by ProxyUtil.GetCallingApp.
            add
            {
                m_ReceivedPackageInfo += value;
                Logger.DebugFormat("ReceivedPackageInfo instantiated for {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                m_ReceivedPackageInfo -= value;
                Logger.DebugFormat("ReceivedPackageInfo removed for {0} ", ProxyUtil.GetCallingApp());
            }
        }
        #endregion
        #region Event ReceivedPackageInfoError
        /// <summary>
        /// Instance_OnReceivedError raises this; with no subscriber the error is dropped without
        /// logging.
        /// </summary>
        private OnReceivedPackageInfoError m_ReceivedPackageInfoErrorHandler;
        private event OnReceivedPackageInfoError m_ReceivedPackageInfoError
        {
            add
            {
                OnReceivedPackageInfoError saveHandler;
                OnReceivedPackageInfoError originalValue = m_ReceivedPackageInfoErrorHandler;
                do
                {
                    saveHandler = originalValue;
                    OnReceivedPackageInfoError newValue = (OnReceivedPackageInfoError)Delegate.Combine(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnReceivedPackageInfoError>(
                        ref m_ReceivedPackageInfoErrorHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                OnReceivedPackageInfoError saveHandler;
                OnReceivedPackageInfoError originalValue = m_ReceivedPackageInfoErrorHandler;
                do
                {
                    saveHandler = originalValue;
                    OnReceivedPackageInfoError newValue = (OnReceivedPackageInfoError)Delegate.Remove(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnReceivedPackageInfoError>(
                        ref m_ReceivedPackageInfoErrorHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Occurs when [received package info error].
        /// </summary>
        public event OnReceivedPackageInfoError ReceivedPackageInfoError
        {
            add
            {
                m_ReceivedPackageInfoError += value;
                Logger.DebugFormat("ReceivedPackageInfoError instantiated for {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                m_ReceivedPackageInfoError -= value;
                Logger.DebugFormat("ReceivedPackageInfoError removed for {0} ", ProxyUtil.GetCallingApp());
            }
        }
        #endregion
        #region Event SessionLoadCompleted
        /// <summary>
        /// Only LoadSession raises this, after every session setting has been pushed to
        /// ApplicationClient.
        /// </summary>
        private OnSessionLoadCompleted m_SessionLoadCompletedHandler;
        private event OnSessionLoadCompleted m_SessionLoadCompleted
        {
            add
            {
                OnSessionLoadCompleted saveHandler;
                OnSessionLoadCompleted originalValue = m_SessionLoadCompletedHandler;
                do
                {
                    saveHandler = originalValue;
                    OnSessionLoadCompleted newValue = (OnSessionLoadCompleted)Delegate.Combine(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnSessionLoadCompleted>(
                        ref m_SessionLoadCompletedHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                OnSessionLoadCompleted saveHandler;
                OnSessionLoadCompleted originalValue = m_SessionLoadCompletedHandler;
                do
                {
                    saveHandler = originalValue;
                    OnSessionLoadCompleted newValue = (OnSessionLoadCompleted)Delegate.Remove(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnSessionLoadCompleted>(
                        ref m_SessionLoadCompletedHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Occurs when [session load completed].
        /// </summary>
        public event OnSessionLoadCompleted SessionLoadCompleted
        {
            add
            {
                m_SessionLoadCompleted += value;
                Logger.DebugFormat("SessionLoadCompleted instantiated for {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                m_SessionLoadCompleted -= value;
                Logger.DebugFormat("SessionLoadCompleted removed for {0} ", ProxyUtil.GetCallingApp());
            }
        }
        #endregion
        #region Event SessionError
        /// <summary>
        /// Raised only from LoadSession's catch block, with the exception message as its argument.
        /// </summary>
        private OnSessionError m_SessionErrorHandler;
        private event OnSessionError m_SessionError
        {
            add
            {
                OnSessionError saveHandler;
                OnSessionError originalValue = m_SessionErrorHandler;
                do
                {
                    saveHandler = originalValue;
                    OnSessionError newValue = (OnSessionError)Delegate.Combine(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnSessionError>(
                        ref m_SessionErrorHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                OnSessionError saveHandler;
                OnSessionError originalValue = m_SessionErrorHandler;
                do
                {
                    saveHandler = originalValue;
                    OnSessionError newValue = (OnSessionError)Delegate.Remove(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnSessionError>(
                        ref m_SessionErrorHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Occurs when [session error].
        /// </summary>
        public event OnSessionError SessionError
        {
            add
            {
                m_SessionError += value;
                Logger.DebugFormat("SessionError instantiated for {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                m_SessionError -= value;
                Logger.DebugFormat("SessionError removed for {0} ", ProxyUtil.GetCallingApp());
            }
        }
        #endregion

        #region Event SessionInitialized
        /// <summary>
        /// Raised through Instance_OnSubscriptionsProcessed when ApplicationClient reports
        /// OnSubscriptionsProcessed.
        /// </summary>
        private OnSessionInitialized m_SessionInitializedHandler;
        private event OnSessionInitialized m_SessionInitialized
        {
            add
            {
                OnSessionInitialized saveHandler;
                OnSessionInitialized originalValue = m_SessionInitializedHandler;
                do
                {
                    saveHandler = originalValue;
                    OnSessionInitialized newValue = (OnSessionInitialized)Delegate.Combine(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnSessionInitialized>(
                        ref m_SessionInitializedHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                OnSessionInitialized saveHandler;
                OnSessionInitialized originalValue = m_SessionInitializedHandler;
                do
                {
                    saveHandler = originalValue;
                    OnSessionInitialized newValue = (OnSessionInitialized)Delegate.Remove(originalValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<OnSessionInitialized>(
                        ref m_SessionInitializedHandler, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Occurs when [session initialized].
        /// </summary>
        public event OnSessionInitialized SessionInitialized
        {
            add
            {
                m_SessionInitialized += value;
                Logger.DebugFormat("SessionInitialized instantiated for {0} ", ProxyUtil.GetCallingApp());
            }
            remove
            {
                m_SessionInitialized -= value;
                Logger.DebugFormat("SessionInitialized removed for {0} ", ProxyUtil.GetCallingApp());
            }

        }
        #endregion
        #endregion
        /// <summary>
        /// Attaches this instance's relay methods to events on the ApplicationClient and
        /// PackageInfoClient singletons. Until this runs, nothing those clients report reaches this
        /// object's subscribers. LoadCurrentSession is the caller in this class.
        /// </summary>
        private void SubscribeToEvents()
        {
            Logger.DebugFormat("Starting SubscribedToEvents {0}:{1} ",Session.ID,ProxyUtil.GetCallingApp());
            // The flag is read before and again after taking the lock, so the common path skips
            // locking. The lock object belongs to this instance, while the flag is static and
            // shared by all instances.
            if (!initialized)
            {
                lock (lockkey)
                {
                    if (!initialized)
                    {
                        ApplicationClient.Instance.OnSessionChanged += Instance_OnSessionChanged;
                        ApplicationClient.Instance.OnFeedStatusChanged += Instance_OnFeedStatusChanged;
                        PackageInfoClient.Instance.OnReceivedInfo += Instance_OnReceivedInfo;
                        PackageInfoClient.Instance.OnReceivedError += Instance_OnReceivedError;
                        // ApplicationClient's subscriptions-processed notification is what
                        // surfaces to this object's callers as SessionInitialized.
                        ApplicationClient.Instance.OnSubscriptionsProcessed += Instance_OnSubscriptionsProcessed;
                        Logger.DebugFormat("SubscribedToEvents {0}:{1} ", Session.ID, ProxyUtil.GetCallingApp());
                    }
                }
            }
        }
        #region Data Members
        /// <summary>
        /// Per-instance lock that guards log setup in the constructor and the steps of LoadSession
        /// and Disconnect, so these do not interleave on one instance.
        /// </summary>
        object lockkey = new object();
        /// <summary>
        /// Static, so every Application instance in the process shares one value.
        /// </summary>
        static bool initialized = false;
        private Session m_Session;
        /// <summary>
        /// Stays -1 until AddProperty receives the uniqueIDType code.
        /// </summary>
        private int uniqueID = -1;
        /// <summary>
        /// Zero by default; AddProperty's dateTimeType case also sets it to a zero span.
        /// </summary>
        private TimeSpan serverOffset;

        /// <summary>
        /// The leading space is part of the value that LoadCurrentSession writes to the static
        /// ApplicationClient.SubscriptionID.
        /// </summary>
        const string SUBSCRIPTIONID=" ClientApplication";//messages coming from strategynetwork are for the clientapplication
    
        private log4net.ILog _Logger = null;
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// Configures log4net from log4net_client.config under the instance lock; ConnectToService
        /// repeats this setup each time it runs.
        /// </summary>
        public Application()
        {
            lock (lockkey)
            {
                CommonUtils.configureLog4Net("log4net_client.config");
            }
        }
        #endregion


        /// <summary>
        /// Relays OnSubscriptionsProcessed to SessionInitialized subscribers. An exception from a
        /// subscriber is logged and thrown again, so it propagates back into the ApplicationClient
        /// code that raised the notification.
        /// </summary>
        private void Instance_OnSubscriptionsProcessed()
        {
            if(m_SessionInitializedHandler!=null)
            {
                try
                {
                    m_SessionInitializedHandler();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    throw ex;
                }
            }
            else
            {
                Logger.DebugFormat("{0} not listening to OnSubscriptionsProcessed ", ProxyUtil.GetCallingApp());
            }
        }

        
        void Instance_OnReceivedError(string uniqueID, string error)
        {
            if(m_ReceivedPackageInfoErrorHandler!=null)
                m_ReceivedPackageInfoErrorHandler(uniqueID, error);
        }

        /// <summary>
        /// The log lines record whether the payload is null, not the payload itself.
        /// </summary>
        void Instance_OnReceivedInfo(string uniqueID, object information, int length)
        {   
            Logger.DebugFormat("Instance_OnReceivedInfo, uniqueID: {0}, length: {1}, information: {2}: {3}", uniqueID, length, information == null, ProxyUtil.GetCallingApp());            
            if (m_ReceivedPackageInfoHandler != null)
            {
                Logger.DebugFormat("Just before m_ReceivedPackageInfo, uniqueID: {0}, length: {1}, information: {2}:{3}", uniqueID, length, information == null, ProxyUtil.GetCallingApp());            
                m_ReceivedPackageInfoHandler(uniqueID, information, length);
            }
            else
            {
                Logger.DebugFormat("{0} not listening to Instance_OnReceivedInfo ", ProxyUtil.GetCallingApp());
            }

        }

        /// <summary>
        /// The int from ApplicationClient is cast to EFeedStatus without checking, so a value with
        /// no matching enum member reaches subscribers unchanged.
        /// </summary>
        void Instance_OnFeedStatusChanged(int feedStatus)
        {
            if (m_FeedStatusChangedHandler != null)
                m_FeedStatusChangedHandler((EFeedStatus)feedStatus);
        }
       
        /// <summary>
        /// The new session id is not forwarded, because OnSessionChanged handlers are called with
        /// no arguments.
        /// </summary>
        void Instance_OnSessionChanged(int newID)
        {
            if (m_SessionChangedHandler != null)
                m_SessionChangedHandler();
            else
            {
                Logger.DebugFormat("{0} not listening to SessionChanged ", ProxyUtil.GetCallingApp());
            }
        }

        #region IApplication Members

        /// <summary>
        /// Created on first read and kept for this instance's lifetime, so this getter does not
        /// return null.
        /// </summary>
        public Session Session
        {
            get
            {
                if (m_Session == null)
                {
                    m_Session = new Session();
                }
                return m_Session;
            }
        }

       
        /// <summary>
        /// Reads the status from ApplicationClient on every access; nothing is cached here.
        /// </summary>
        public string Status
        {
            get { return ApplicationClient.Instance.getStatus(); }
        }

        
        /// <summary>
        /// Both the getter and the setter go through ApplicationClient as an int; the setter logs
        /// the new value and the calling application before passing the value on.
        /// </summary>
        public EFeedStatus FeedStatus
        {
            get
            {
                return (EFeedStatus)ApplicationClient.Instance.getFeedStatus();
            }
            set
            {
                Logger.DebugFormat("Set FeedStatus, newFeedStatus {0}:{1}", value, ProxyUtil.GetCallingApp());
                ApplicationClient.Instance.setFeedStatus((int)value);
            }
        }

        /// <summary>
        /// Loads the current session.
        /// </summary>
        public void LoadCurrentSession()
        {           
            // The subscription id is set before the relays are attached. Reading Session.ID in the
            // log line creates the Session object if it does not exist yet.
            ApplicationClient.SubscriptionID = SUBSCRIPTIONID;            
            SubscribeToEvents();
            Logger.DebugFormat("Loading current Session {0}:{1}", this.Session.ID,ProxyUtil.GetCallingApp());
      }

        /// <summary>
        /// Loads the session.
        /// </summary>
        /// <param name="id">Gets or sets the id.</param>
        /// <param name="userScreenName">Name of the user screen.</param>
        /// <param name="userGroupId">The user group id.</param>
        public void LoadSession(int id,string userScreenName, int userGroupId)
        {
            lock (lockkey)
            {
                // Marks this caller as a container, in contrast to the client-application id that
                // LoadCurrentSession writes to the same static property.
                ApplicationClient.SubscriptionID = " Container";
                try
                {
                    // The steps run in order and stop at the first exception: connect, push the
                    // id, screen name and group, enable launching, then raise
                    // SessionLoadCompleted.
                    ConnectToService();                    
                    ApplicationClient.Instance.setSessionID(id);
                    ApplicationClient.Instance.setUserScreenName(userScreenName);
                    ApplicationClient.Instance.setUserGroupId(userGroupId);
                    ApplicationClient.Instance.LaunchTradingAppEnabled = true;  //all containers need to enable LaunchTradingApp
                                        
                    Logger.DebugFormat("Load Session {0}:{1}", id, ProxyUtil.GetCallingApp());                    
                    if (m_SessionLoadCompletedHandler != null)
                        m_SessionLoadCompletedHandler();
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, so callers learn of the failure only through
                    // SessionError. That event also receives exceptions thrown by a
                    // SessionLoadCompleted subscriber, since that call sits inside the try.
                    Logger.Error(ex.Message, ex);
                    if (m_SessionErrorHandler != null)
                        m_SessionErrorHandler(ex.Message);
                }
            }
        }
        
 
        /// <summary>
        /// Shuts down the ApplicationClient, ItemClient and PackageInfoClient connections first,
        /// and only then asks the service window to close. DisconnectFromService catches its own
        /// errors, but an exception from any of the three client calls propagates to the caller and
        /// skips the steps after it.
        /// </summary>
        public void Disconnect()
        {
            lock (lockkey)
            {
                Logger.Debug(string.Format("Disconnecting from the clients {0}", ProxyUtil.GetCallingApp()));
                ApplicationClient.Disconnect();
                ItemClient.Disconnect();
                PackageInfoClient.Disconnect();
                DisconnectFromService();
            }
        }

     
        /// <summary>
        /// Looks the component up with ItemClient and wraps the result for COM. Pass means a
        /// Strategy was found and versionResult holds it, while itemResult stays null if no item
        /// matches. resultReason keeps its default text on both outcomes, so only the return value
        /// separates pass from fail.
        /// </summary>
        public ValidationResults GetVersionFromComponent(string Name, int Type, out string resultReason,out Item itemResult, out Version versionResult)
        {
            ValidationResults found = ValidationResults.fail;
            resultReason = "Cannot find component";
            itemResult = null;
            versionResult = null;
            if (this.Session != null)
            {
                Strategy strategy = ItemClient.Instance.getVersionOfComponent(Name, Type);
                if (strategy != null)
                {
                    // The item lookup uses the strategy's ItemName, not the Name argument, and a
                    // missing item does not turn pass into fail.
                    QuanoNiaCommon.datacontracts.subscriptions.Item item = ItemClient.Instance.getItemByName(strategy.ItemName);
                    if (item != null)
                    {
                        itemResult = new Item(item);
                    }
                    versionResult = new Version(strategy);
                    found = ValidationResults.pass;
                }
            }
            return found;
        }

        /// <summary>
        /// Returns pass exactly when ItemClient.validateComponent reports true; resultReason gets
        /// the same text either way.
        /// </summary>
        public ValidationResults ValidateComponent(string Name, int Type, out string resultReason)
        {
            ValidationResults found = ValidationResults.fail;
            resultReason = "Cannot find component";
            if (ItemClient.Instance.validateComponent(Name, Type))
            {
                found = ValidationResults.pass;
            }
            return found; 

        }


        /// <summary>
        /// Stores one property selected by its type code. For uniqueIDType the value goes through
        /// Convert.ToInt32, so a boxed 42 or the string "42" both give 42, null gives 0, and
        /// non-numeric text throws. For dateTimeType the value is not read and serverOffset becomes
        /// zero. Other codes change nothing.
        /// </summary>
        public void AddProperty(int type, object value)
        {
            #region Marshalling of certain Objects

            //this marshalling of objects does not belong in the middle layer, but we put that here instead of
            //the lowest level proxy, so when this is exposed in .NET it will be marshalled the proper way

            #region Date Objects

            switch (type) 
            {

                case uniqueIDType:
                    uniqueID = Convert.ToInt32(value);
                    break;              
                case dateTimeType: //the server offset from Zero GMT
                    serverOffset = new TimeSpan(0);
                    break;
            }
            #endregion
            #endregion
        }
        #endregion

        #region IApplication Members


        /// <summary>
        /// Returns false for every name and type; the arguments are not examined.
        /// </summary>
        public bool IsComponent(string name, int type)
        {
            return false; //needed for the $-operator
        }

        #endregion
        #region IApplication Members


        /// <summary>
        /// Asks the PackageInfoClient singleton directly; this class keeps no request state of its
        /// own.
        /// </summary>
        public bool IsWaitingForPackageInfoRequest()
        {
            return PackageInfoClient.Instance.IsWaitingForRequest();
        }

        #endregion
        #region Logging
        /// <summary>
        /// Created on first use with the runtime type of this object, so a subclass logs under its
        /// own type name.
        /// </summary>
        private log4net.ILog Logger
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
        #endregion

        #region IApplication Members


        /// <summary>
        /// Only sends the request and returns. PackageInfoClient's OnReceivedInfo and
        /// OnReceivedError notifications reach callers through the relays attached in
        /// SubscribeToEvents.
        /// </summary>
        public void RequestPackageInfo(string uniqueID)
        {
            Logger.DebugFormat("RequestPackageInfo, uniqueID: {0}:{1}", uniqueID, ProxyUtil.GetCallingApp());
            PackageInfoClient.Instance.Request(uniqueID);
        }
       

        #endregion

        #region IApplication Members
        //obsolete -> replaced by ConnectToService
        public void LaunchService()
        {
            // Starts the service through ConnectionManager without the log setup that
            // ConnectToService performs.
            ConnectionManager.LaunchService();
        }

        #endregion
        #region IApplication Members

        /// <summary>
        /// Both warning methods pass the item name straight to ApplicationClient; nothing is shown
        /// or checked here.
        /// </summary>
        public void ShowFreeTrialsEnvNotAllowWarning(string itemName)
        {
            ApplicationClient.Instance.showFreeTrialsEnvNotAllowWarning(itemName);
        }

        public void ShowFreeTrialEndingWarning(string itemName)
        {
            ApplicationClient.Instance.showFreeTrialEndingWarning(itemName);
        }
        #endregion

        #region IApplication Members


        //launch or connect to service
        public bool IsServiceRunning
        {
            // Read from ConnectionManager on every access; DisconnectFromService uses it to decide
            // whether to close the service window.
            get{return ConnectionManager.IsServiceRunning;}
        }

        public void ConnectToService()
        {
            CommonUtils.configureLog4Net("log4net_client.config");
            ConnectionManager.ConnectToService();
        }

        public void CloseTSAgentServices()
        {
            // Looks for the service window by its exact title and does nothing when none exists. A
            // posted close request is not confirmed, so the window may still be open when this
            // returns.
            IntPtr found = FindWindow(null, STRATEGY_NETWORK_WINDOW_NAME);
            if (found != IntPtr.Zero)
            {
                // 0x0010 is the Win32 WM_CLOSE message, the same request a window gets when a user
                // closes it.
                uint WM_CLOSE = 0x0010;
                PostMessage(found, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Errors here are logged to log4net and the diagnostics trace and then swallowed, so
        /// Disconnect always reaches its end once the three client disconnects succeed.
        /// </summary>
        public void DisconnectFromService()
        {
            try
            {
                if (IsServiceRunning)
                {
                    //close the service and then disconnect the client
                    CloseTSAgentServices();
                }
                else
                {
                    // When the service is not running there is nothing to close, and the case is
                    // recorded as an error in log4net and as a warning in the trace.
                    Logger.Error(@"Trying to disconnect from agent services event though it is not running!");
                    DiagTrace.TraceWarning(@"Trying to disconnect from agent services event though it is not running!", this);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(@"Error disconnecting from agent services", ex);
                DiagTrace.TraceError(@"Error disconnecting from agent services", ex, this);
            }
            
        }

        #endregion
        #endregion
    }
}
