/*
 * Exposes the agent session to COM clients: it relays item and version notifications from the
 * ItemClient singleton as its own events and answers status, item and initialization queries. The
 * constructor subscribes to seven ItemClient events. Each handler wraps the server data contracts
 * in Item or Version objects and raises the matching Session event only when someone is
 * subscribed. Event add and remove use compare-and-swap loops, so subscribers can change from
 * several threads without a lock. Statuses are cached in a dictionary that loads on first use and
 * reloads after a lookup misses, while Vector fetches and wraps the current items on every read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using com.quadaro.commons;
using StrategyNetworkProxy.proxies.reasonstatusservice;
using QuanoNia.COM;
using GarveVik;
using GarveVik.applications;
using GarveVik.items;
using QuanoNiaCommon.datacontracts.subscriptions;
using DataItem = QuanoNiaCommon.datacontracts.subscriptions.Item;

namespace QuanoNia.Client
{
    /// <summary>
    /// class Session.
    /// QuadaRo Agent SDK session instance.
    /// </summary>
    [ComSourceInterfaces(typeof(ISessionEvents))]
    public class Session : ISession
    {
        #region Delegations

        /// <summary>
        /// void delegate.
        /// </summary>
        public delegate void ItemDelegate(Item item);

        /// <summary>
        /// Backing field for ItemRemoved; null while there are no subscribers, which
        /// Instance_OnItemRemoved checks before wrapping the item.
        /// </summary>
        private ItemDelegate itemRemoved;

        ///<summary>
        /// Item remove event.
        ///</summary>
        public event ItemDelegate ItemRemoved
        {
            // Lock-free subscribe: build a new combined delegate from the value just read and
            // store it only if the field still holds that value. If another thread changed the
            // field in between, CompareExchange returns the newer delegate and the loop repeats
            // with it, so no subscription is lost. Example: threads A and B both read null; A
            // stores handlerA, B's exchange fails and returns handlerA, so B retries and stores
            // handlerA+handlerB.
            add
            {
                ItemDelegate saveHandler;
                ItemDelegate originalValue = itemRemoved;
                do
                {
                    saveHandler = originalValue;
                    ItemDelegate newValue = (ItemDelegate) Delegate.Combine(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref itemRemoved, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            // Same loop with Delegate.Remove. Removing the last handler leaves the field null, and
            // removing a handler that is not there leaves it unchanged.
            remove
            {
                ItemDelegate saveHandler;
                ItemDelegate originalValue = itemRemoved;
                do
                {
                    saveHandler = originalValue;
                    ItemDelegate newValue = (ItemDelegate)Delegate.Remove(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref itemRemoved, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Backing field for ItemAdded, maintained by the same compare-and-swap accessors as
        /// ItemRemoved and raised from Instance_OnItemAdded.
        /// </summary>
        private ItemDelegate itemAdded;
        ///<summary>
        /// Item add event.
        ///</summary>
        public event ItemDelegate ItemAdded
        {
            // Same compare-and-swap subscribe loop as ItemRemoved, applied to itemAdded.
            add
            {
                ItemDelegate saveHandler;
                ItemDelegate originalValue = itemAdded;
                do
                {
                    saveHandler = originalValue;
                    ItemDelegate newValue = (ItemDelegate)Delegate.Combine(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref itemAdded, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                ItemDelegate saveHandler;
                ItemDelegate originalValue = itemAdded;
                do
                {
                    saveHandler = originalValue;
                    ItemDelegate newValue = (ItemDelegate)Delegate.Remove(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref itemAdded, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Backing field for ItemUpdated, raised from Instance_OnItemUpdated.
        /// </summary>
        private ItemDelegate itemUpdated;
        ///<summary>
        /// Item update event.
        ///</summary>
        public event ItemDelegate ItemUpdated
        {
            add
            {
                ItemDelegate saveHandler;
                ItemDelegate originalValue = itemUpdated;
                do
                {
                    saveHandler = originalValue;
                    ItemDelegate newValue = (ItemDelegate)Delegate.Combine(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref itemUpdated, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                ItemDelegate saveHandler;
                ItemDelegate originalValue = itemUpdated;
                do
                {
                    saveHandler = originalValue;
                    ItemDelegate newValue = (ItemDelegate)Delegate.Remove(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref itemUpdated, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Version events pass both the owning Item and the Version through Item.VersionDelegate;
        /// this one is raised from Instance_OnVersionRemoved.
        /// </summary>
        private Item.VersionDelegate versionRemoved;

        ///<summary>
        /// Item version remove event.
        ///</summary>
        public event Item.VersionDelegate ItemVersionRemoved
        {
            add
            {
                Item.VersionDelegate saveHandler;
                Item.VersionDelegate originalValue = versionRemoved;
                do
                {
                    saveHandler = originalValue;
                    Item.VersionDelegate newValue = (Item.VersionDelegate)Delegate.Combine(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref versionRemoved, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                Item.VersionDelegate saveHandler;
                Item.VersionDelegate originalValue = versionRemoved;
                do
                {
                    saveHandler = originalValue;
                    Item.VersionDelegate newValue = (Item.VersionDelegate)Delegate.Remove(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref versionRemoved, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Backing field for ItemVersionAdded, raised from Instance_OnVersionAdded.
        /// </summary>
        private Item.VersionDelegate versionAdded;

        ///<summary>
        /// Item version add event.
        ///</summary>
        public event Item.VersionDelegate ItemVersionAdded
        {
            add
            {
                Item.VersionDelegate saveHandler;
                Item.VersionDelegate originalValue = versionAdded;
                do
                {
                    saveHandler = originalValue;
                    Item.VersionDelegate newValue = (Item.VersionDelegate)Delegate.Combine(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref versionAdded, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                Item.VersionDelegate saveHandler;
                Item.VersionDelegate originalValue = versionAdded;
                do
                {
                    saveHandler = originalValue;
                    Item.VersionDelegate newValue = (Item.VersionDelegate)Delegate.Remove(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref versionAdded, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Backing field for ItemVersionUpdated, raised from Instance_OnVersionUpdated.
        /// </summary>
        private Item.VersionDelegate versionUpdated;

        ///<summary>
        /// Item version updated event.
        ///</summary>
        public event Item.VersionDelegate ItemVersionUpdated
        {
            add
            {
                Item.VersionDelegate saveHandler;
                Item.VersionDelegate originalValue = versionUpdated;
                do
                {
                    saveHandler = originalValue;
                    Item.VersionDelegate newValue = (Item.VersionDelegate)Delegate.Combine(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref versionUpdated, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                Item.VersionDelegate saveHandler;
                Item.VersionDelegate originalValue = versionUpdated;
                do
                {
                    saveHandler = originalValue;
                    Item.VersionDelegate newValue = (Item.VersionDelegate)Delegate.Remove(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref versionUpdated, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        /// <summary>
        /// Backing field for ItemVersionProductUpdating. Unlike the other handlers, its handler
        /// also logs when nobody is subscribed.
        /// </summary>
        private Item.VersionDelegate versionProductUpdating;

        ///<summary>
        /// Item version product updating event.
        ///</summary>
        public event Item.VersionDelegate ItemVersionProductUpdating
        {
            add
            {
                Item.VersionDelegate saveHandler;
                Item.VersionDelegate originalValue = versionProductUpdating;
                do
                {
                    saveHandler = originalValue;
                    Item.VersionDelegate newValue = (Item.VersionDelegate)Delegate.Combine(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref versionProductUpdating, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
            remove
            {
                Item.VersionDelegate saveHandler;
                Item.VersionDelegate originalValue = versionProductUpdating;
                do
                {
                    saveHandler = originalValue;
                    Item.VersionDelegate newValue = (Item.VersionDelegate)Delegate.Remove(saveHandler, value);
                    originalValue = System.Threading.Interlocked.CompareExchange(ref versionProductUpdating, newValue, saveHandler);
                }
                while (originalValue != saveHandler);
            }
        }

        #endregion

        /// <summary>
        /// default constructor
        /// </summary>
        public Session()
        {
            // Subscribing to the singleton means ItemClient holds references to this session's
            // handlers, so the session receives notifications from the moment it is created.
            ItemClient.Instance.OnItemAdded += Instance_OnItemAdded;
            ItemClient.Instance.OnItemUpdated += Instance_OnItemUpdated;
            ItemClient.Instance.OnItemRemoved += Instance_OnItemRemoved;

            ItemClient.Instance.OnVersionAdded += Instance_OnVersionAdded;
            ItemClient.Instance.OnVersionUpdated += Instance_OnVersionUpdated;
            ItemClient.Instance.OnVersionRemoved += Instance_OnVersionRemoved;

            // The product-updating notification is relayed separately from the three version add,
            // update and remove notifications above.
            ItemClient.Instance.OnVersionProductUpdating += Instance_OnVersionProductUpdating;
        }

        /// <summary>
        /// Each notification creates a new Item wrapper, so subscribers get a fresh object rather
        /// than a shared one. The debug log runs after the subscribers, so an exception from a
        /// subscriber skips it and propagates back to the ItemClient code that raised the event.
        /// </summary>
        void Instance_OnItemRemoved(DataItem item)
        {
           if (itemRemoved!= null)
            {
                var i = new QuanoNia.Client.Item(item);
                itemRemoved(i);
                Log4NetHelper.LogInstance.Debug(string.Format("Session Item Removed: {0}:{1}:{2}", item.Name,item.Status,ProxyUtil.GetCallingApp()));
            }
        }

        void Instance_OnItemUpdated(DataItem item)
        {
            if (itemUpdated != null)
            {
                var i = new QuanoNia.Client.Item(item);
                itemUpdated(i);
                Log4NetHelper.LogInstance.Debug(string.Format("Session Item Updated: {0}:{1}:{2}", item.Name, item.Status, ProxyUtil.GetCallingApp()));
            }
        }

        void Instance_OnItemAdded(DataItem item)
        {
            if (itemAdded != null)
            {
                var i = new QuanoNia.Client.Item(item);
                itemAdded(i);
                Log4NetHelper.LogInstance.Debug(string.Format("Session Item Added: {0}:{1}:{2}", item.Name,item.Status,ProxyUtil.GetCallingApp()));
            }

        }

        /// <summary>
        /// Wraps the sender item and the Strategy as Item and Version before raising
        /// ItemVersionProductUpdating; when nobody is subscribed it logs that instead.
        /// </summary>
        void Instance_OnVersionProductUpdating(DataItem sender, Strategy version)
        {
            if (versionProductUpdating != null)
            {
                var item = new QuanoNia.Client.Item(sender);
                var i = new Version(version);
                versionProductUpdating(item, i);
                Log4NetHelper.LogInstance.Debug(string.Format("Session Version Updating: {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
            }
            else
            {
                Log4NetHelper.LogInstance.Debug(string.Format("Session Version Updating: ItemVersionProductUpdating is null {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
            }
        }

        /// <summary>
        /// Same pattern as the item handlers, with the wrapped version passed as the second
        /// argument.
        /// </summary>
        void Instance_OnVersionAdded(DataItem sender, Strategy version)
        {
            if (versionAdded != null)
            {
                var item = new QuanoNia.Client.Item(sender);
                var i = new Version(version);
                versionAdded(item, i);
                Log4NetHelper.LogInstance.Debug(string.Format("Session Item Version Added: {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
            }
        }

        /// <summary>
        /// Raises ItemVersionUpdated with freshly wrapped item and version objects, then logs the
        /// version name and status.
        /// </summary>
        void Instance_OnVersionUpdated(DataItem sender, Strategy version)
        {
            if (versionUpdated != null)
            {
                var item = new QuanoNia.Client.Item(sender);
                var i = new Version(version);
                versionUpdated(item, i);
                Log4NetHelper.LogInstance.Debug(string.Format("Session Item Version Updated: {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
            }
        }

        /// <summary>
        /// Raises ItemVersionRemoved the same way; the log after it is skipped if a subscriber
        /// throws.
        /// </summary>
        void Instance_OnVersionRemoved(DataItem sender, Strategy version)
        {
            if (versionRemoved != null)
            {
                var item = new QuanoNia.Client.Item(sender);
                var i = new Version(version);
                versionRemoved(item, i);
                Log4NetHelper.LogInstance.Debug(string.Format("Session Item Version Removed: {0}:{1}:{2}", version.Name, version.Status, ProxyUtil.GetCallingApp()));
            }
        }

        #region Properties
        /// <summary>
        /// Instances of objects are not synchronized.
        /// </summary>
        private string m_Status;
        /// <summary>
        /// Prop Status.
        /// null if empty.
        /// </summary>
        public string Status { get { return m_Status; } set { m_Status = value; } }

        /// <summary>
        /// Prop ID. Session guid.
        /// 0 if not the instance is not initialized and inside a live QuadaRo looper.
        /// Cannot be set.
        /// </summary>
        public int ID
        { get { 
           // Asked from ApplicationClient on every read; the session itself stores no ID.
           return ApplicationClient.Instance.getSessionID(); 
        } }

        private static Object lockObject = new object();

        /// <summary>
        /// Cache of statuses keyed by status ID; stays null until a load returns at least one
        /// status.
        /// </summary>
        private Dictionary<int, Status> statuses;
        
        /// <summary>
        /// Builds the cache lazily from ItemClient.getAllStatuses. An empty result leaves the field
        /// null, so the next read asks the server again. The dictionary is built in a local and
        /// assigned only when complete. Two statuses with the same ID make Dictionary.Add throw an
        /// ArgumentException out of this getter, and the cache stays null.
        /// </summary>
        private Dictionary<int, Status> Statuses
        {
            get
            {
                    if (statuses == null)
                    {
                        var getAllStatuses = ItemClient.Instance.getAllStatuses();
                        if (getAllStatuses.Length > 0)
                        {
                            var sn = new Dictionary<int, Status>();
                            foreach (var item in getAllStatuses)
                            {
                                var st = getStatusOfStatus(item);
                                
                                // st.ID returns the Type copied from the contract's ID, so each
                                // key equals the server status ID.
                                sn.Add(st.ID, st);
                            }

                            statuses = sn;
                        }
                    }
                    return statuses;
            }
        }

        /// <summary>
        /// Copies a server status into a Status: the contract's ID goes to Type and DisplayTime to
        /// Time, which Status exposes again as ID and DisplayTime.
        /// </summary>
        private Status getStatusOfStatus(QuanoNiaCommon.datacontracts.subscriptions.Status item)
        {
            return new Status()
            {
                Type = item.ID,
                Time = item.DisplayTime,
                Label = item.Label,
                Content = item.Content
            };
        }

        /// <summary>
        /// Lookup the Status Object by ID.
        /// </summary>
        /// <param name="statusID">ID.</param>
        /// <returns>If no such Status exists, NULL.</returns>
        public IStatus LookupStatus(int statusID)
        {
            // IDs of 0 or below never reach the cache or the server.
            if (statusID <= 0)
                return null;

            IStatus status = null;
            // Reading the property may trigger the first load; if no statuses could be loaded the
            // result is null and the method returns null.
            var statuses = Statuses;
            if (statuses != null)
            {
                if (statuses.ContainsKey(statusID))
                {
                    status = statuses[statusID];
                }
                else
                {
                    // A miss asks the server for this single status and returns it, then clears
                    // and reloads the whole cache so later lookups for it hit. Example: the cache
                    // holds IDs 1 and 2; LookupStatus(3) fetches status 3 directly and rebuilds
                    // the cache from getAllStatuses.
                    Log4NetHelper.LogInstance.Warn(string.Format("Status ID {0} not in the list, trying to update the list: {1}", statusID,ProxyUtil.GetCallingApp()));
                    
                    try
                    {
                        var st  = ItemClient.Instance.LookupStatus(statusID);

                        status = getStatusOfStatus(st);
                        // The local variable shadows the field, so this. is needed to clear the
                        // field; the property read on the next line then reloads it from the
                        // server.
                        this.statuses = null;
                        statuses = Statuses;
                    }
                    catch (Exception ex)
                    {
                        // If the single lookup fails, status stays null; if only the reload fails,
                        // the status already mapped is still returned.
                        Log4NetHelper.LogInstance.Error(string.Format("Status ID {0} is not in the server list!!:{1}", statusID,ProxyUtil.GetCallingApp()), ex);
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Prop Vector. 
        /// This function is time consuming as it generates a new one each time it is called.
        /// </summary>
        public Items Vector
        {
            // Each read calls the server and wraps every item anew, so callers should keep the
            // result rather than read it repeatedly.
            get
            {
                var items = ItemClient.Instance.getCurrentItems();
                return getItems(items);
            }
        }

        /// <summary>
        /// A null list returns an Items whose VItems is never assigned here; an empty list gives an
        /// empty array.
        /// </summary>
        private static Items getItems(List<DataItem> vItems)
        {
            var eItems = new Items();
            if (vItems != null)
            {
                var items = new List<QuanoNia.Client.Item>();
                foreach (var item in vItems)
                {
                    items.Add(new QuanoNia.Client.Item(item));
                }
                eItems.VItems = items.ToArray();
            }
            return eItems;
        }

        /// <summary>
        /// Prop IsInitialized.
        /// Returns True if the application is connected successfully to the process and an user is logged in. 
        /// Actually the first and the last sentence are not quit true. Currently the app startup time before initialization 
        /// is unpredictable, so this property may be FALSE even in that case and TRUE after a while...
        /// </summary>
        public bool IsInitialized
        {
            // True only when ID is above 0 and ItemClient reports that a subscription has been
            // received. Because connect is fixed at true, those are the two real conditions. Any
            // exception, such as one from the ID lookup, is logged and reported as false.
            get
            {
                try
                {
                    var sess = ID;
                    bool connect = true;

                    if (sess > 0)
                    {
                            if (connect)
                            {
                                if (ItemClient.Instance.SubscriptionReceived())
                                {
                                    return sess > 0 && connect;
                                }
                            }
                    }

                    return false;
                }
                catch(Exception ex)
                {
                    Log4NetHelper.LogInstance.Error(string.Format("{0}:{1}",ex.Message,ProxyUtil.GetCallingApp()),ex);
                    return false;
                }
            }
        }
        #endregion
    }
}
