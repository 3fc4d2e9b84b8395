/*
 * Each server callback is handed to the same-named method on the PackageInfoClient singleton
 * through a delegate started with BeginInvoke, so the callback returns at once while the handler
 * runs on another thread.
 */
using System;
using System.ServiceModel;
using QuanoNiaCommon.serviceinterfaces;

namespace GarveVik.packageinfo
{
    /// <summary>
    /// Turning off the synchronization context keeps callbacks from being queued onto a UI thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class PackageInfoCallbackClient : IPackageInfoCallback, IBaseCallback
    {
        /// <summary>
        /// Define the delegates to use in the callbacks 
        /// </summary>
        public delegate void delReceivedError(string uniqueID, string error);

        public delegate void delReceivedInfoBytes(string uniqueID, byte[] information);

        public delegate void delReceivedInfo(string uniqueID, Object data, int length);

        public delegate void delRequestInfo(string uniqueID);

        public void RequestInfo(string uniqueID)
        {
            delRequestInfo method = new delRequestInfo(PackageInfoClient.Instance._RequestInfo);
            // No completion callback is passed and EndInvoke is never called, so no result comes
            // back and a handler exception is not rethrown here.
            method.BeginInvoke(uniqueID, null, null);
        }

        public void ReceivedInfo(string uniqueID, byte[] information)
        {
            // Raw bytes go through the byte-array delegate rather than delReceivedInfo.
            delReceivedInfoBytes method = new delReceivedInfoBytes(
                PackageInfoClient.Instance._ReceivedInfo);
            method.BeginInvoke(uniqueID, information, null, null);
        }

        public void ReceivedError(string uniqueID, string error)
        {
            delReceivedError method = new delReceivedError(PackageInfoClient.Instance._ReceivedError);
            method.BeginInvoke(uniqueID, error, null, null);
        }
    }
}
