/*
 * Keeps a locked list of delegates and fires all of them with the same arguments, each on its own
 * asynchronous call. It retries failed calls and drops delegates that keep failing. ExecuteT
 * copies the list, then gives each delegate a fresh runner of type T holding the manager, the
 * delegate and the parameters. The runner loops until it succeeds, until Stop clears Active, until
 * the delegate is removed, or until MaxRetries counted failures, sleeping between attempts.
 * Failures reported as RPC_E_SERVERCALL_RETRYLATER are retried without being counted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.quadaro.commons;
using QuadaRoNetworkLibrary;

namespace GarveVik.commons
{
    public class ClientDelegateManager
    {
        /// <summary>
        /// Maximum retries to connect to the app
        /// </summary>
        internal int MaxRetries = 10;

        /// <summary>
        /// Sleep time when retry connection to the app
        /// </summary>
        internal int sleepTimeInMilliseconds = 100;

        /// <summary>
        /// True - while the manager is active.
        /// False - if it has been stopped.
        /// </summary>
        internal bool Active = true;


        public ClientDelegateManager()
        {

        }

        /// <summary>
        /// Overrides the retry limit and the pause between attempts; the parameterless constructor
        /// keeps 10 retries and 100 ms.
        /// </summary>
        public ClientDelegateManager(int maxRetries, int sleepTimeInMilliseconds)
        {
            MaxRetries = maxRetries;
            this.sleepTimeInMilliseconds = sleepTimeInMilliseconds;
        }

        /// <summary>
        /// Lets runners started afterwards retry again; runners already ended by Stop do not
        /// restart.
        /// </summary>
        public void Start()
        {
            Active = true;
        }

        /// <summary>
        /// Running runners see Active false at their next loop check and stop retrying. A runner
        /// that stops this way without having succeeded also removes its delegate, because the
        /// removal after its loop does not look at Active.
        /// </summary>
        public void Stop()
        {
            Active = false;
        }
        private object lockList = new object();
        /// <summary>
        /// Delegate equality compares method and target, so the same handler added twice is kept
        /// once.
        /// </summary>
        private List<Delegate> delegateList = new List<Delegate>();

        /// <summary>
        /// Ignores a delegate already in the list; both logging calls run inside the lock.
        /// </summary>
        public void addDelegate(Delegate del)
        {
            lock (lockList)
            {
                Log4NetHelper.LogInstance.DebugFormat("Before Adding Delegate  {0}:{1}:{2}:{3}", del.Method, del.Target,
                                   ProxyUtil.GetCallingApp(), delegateList.Count);
                if (!delegateList.Contains(del))
                {
                    delegateList.Add(del);
                    Log4NetHelper.LogInstance.DebugFormat("Adding Delegate  {0}:{1}:{2}:{3}", del.Method, del.Target,
                                       ProxyUtil.GetCallingApp(), delegateList.Count);
                }
            }
        }

        /// <summary>
        /// Removing an absent delegate does nothing. Runners for a removed delegate notice through
        /// Contains and stop at their next loop check.
        /// </summary>
        public void removeDelegate(Delegate del)
        {
            lock (lockList)
            {
                if (delegateList.Contains(del))
                {
                    delegateList.Remove(del);
                    Log4NetHelper.LogInstance.DebugFormat("Removing Delegate  {0}:{1}:{2}", del.Method, del.Target,ProxyUtil.GetCallingApp());
                }
            }
        }

        /// <summary>
        /// Checked by runners before each attempt, so a removal made elsewhere ends their retries.
        /// </summary>
        public bool Contains(Delegate del)
        {
            lock (lockList)
            {
                return delegateList.Contains(del);
            }
        }

        /// <summary>
        /// Same as ExecuteT with the base DelegateRunner, whose ExecuteEvent calls DynamicInvoke
        /// directly; it returns before the delegates have run.
        /// </summary>
        public void Execute(params object[] parameters)
        {
            ExecuteT<DelegateRunner>(parameters);
            Log4NetHelper.LogInstance.DebugFormat("Executed Single Delegate  {0}:{1}:{2}", parameters.ToString(), ProxyUtil.GetCallingApp(), delegateList.Count);
        }

        /// <summary>
        /// T lets callers supply a runner that overrides ExecuteEvent while keeping the retry loop;
        /// with an empty list nothing is started.
        /// </summary>
        public void ExecuteT<T>(params object[] parameters) where T : DelegateRunner, new()
        {
            // A runner may remove its delegate while this loop runs, so walk a copy.
            Delegate[] delegates;
            lock (lockList)
                delegates = delegateList.ToArray();
            foreach (var del in delegates)
            {
                // One runner per delegate per call, so runners do not share retry counters; all of
                // them share the same parameters array.
                var delegateRunner = new T();
                delegateRunner.delegateManager = this;
                delegateRunner.del = del;
                delegateRunner.parameters = parameters;

                DelegateUtils.NoParameter dRun = new DelegateUtils.NoParameter(delegateRunner.Execute);
                // BeginInvoke with no callback runs Execute asynchronously, and this method does
                // not wait for it; Execute handles failures of the delegate inside its own retry
                // loop.
                dRun.BeginInvoke(null, null);
                Log4NetHelper.LogInstance.DebugFormat("Executed Delegate  {0}:{1}:{2}:{3}", del.Method, del.Target, ProxyUtil.GetCallingApp(), delegateList.Count);
            }
        }
    }

    public class DelegateRunner
    {
        public ClientDelegateManager delegateManager;

        /// <summary>
        /// Delegate to invoke
        /// </summary>
        public Delegate del;

        /// <summary>
        /// parameters to invoke
        /// </summary>
        public Object[] parameters;
        
        /// <summary>
        /// True when this exception or any inner exception has a message containing
        /// RPC_E_SERVERCALL_RETRYLATER, the COM code for a server that is busy and asks callers to
        /// retry later. The condition reads as: not null, message not empty, and message contains
        /// that text.
        /// </summary>
        protected bool isBusyException(Exception ex)
        {
            bool busy = ex != null &&
                !((string.IsNullOrEmpty(ex.Message)) || (!ex.Message.Contains("RPC_E_SERVERCALL_RETRYLATER")));

            if (!busy)
            {
                // Walks the InnerException chain recursively until a busy message is found or the
                // chain ends.
                if (ex.InnerException != null)
                {
                    busy = isBusyException(ex.InnerException);
                }
            }

            return busy;
        }

        /// <summary>
        /// Event Execution
        /// </summary>
        /// <param name="parameters"></param>
        internal virtual void ExecuteEvent(Object[] parameters)
        {
            // DynamicInvoke wraps exceptions from the target in TargetInvocationException, which
            // is why isBusyException also checks inner exceptions.
            del.DynamicInvoke(parameters);
        }

        /// <summary>
        /// Delegate execution
        /// </summary>
        internal void Execute()
        {
            // retries counts only non-busy failures, while success ends the loop.
            int retries = 0;
            bool success = false;

            // Example with defaults: a delegate that throws an ordinary exception every time runs
            // 10 times, with a 100 ms sleep after each (about 1 second), and is then removed
            // below. A delegate that always reports busy never raises retries, so it keeps
            // retrying until Stop or removal.
            while (delegateManager.Active && !success && retries < delegateManager.MaxRetries && delegateManager.Contains(del))
            {
                try
                {
                    ExecuteEvent(parameters);

                    if (retries > 0)
                    {
                        Log4NetHelper.LogInstance.Info("Delegate has succeded after failing: " + del.Method + " " + del.Target);
                    }
                    success = true;
                }
                catch (Exception ex)
                {
                    success = false;
                    if (!isBusyException(ex))
                    {
                        retries++;
                    }

                    Log4NetHelper.LogInstance.Error(ex.Message, ex);

                    // The sleep also follows the last failed attempt before the loop exits.
                    Thread.Sleep(delegateManager.sleepTimeInMilliseconds);
                }
            }
            // Runs only if the delegate is still registered, so a delegate already removed
            // elsewhere is not removed or logged again.
            if (!success && delegateManager.Contains(del))
            {
                Log4NetHelper.LogInstance.Error("Delegate has been removed " + del.Method + " " + del.Target);
                delegateManager.removeDelegate(del);
            }
        }
    }

}
