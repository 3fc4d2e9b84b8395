/*
 * Delivers received package bytes to a subscriber as a COM IStream. ExecuteEvent copies the byte
 * array into a newly allocated HGlobal block and wraps that block in a stream. It then invokes the
 * runner's stored delegate with the ID, the stream and the byte count, and frees the block once
 * the delegate returns.
 */
using System;
using log4net;
using GarveVik.commons;

namespace GarveVik.packageinfo
{
    class PackageReceivedInfoDelegateRunner : DelegateRunner
    {
        private ILog _Logger;
        private static object lockNotifications = new object();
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
        internal unsafe override void ExecuteEvent(params object[] parameters)
        {
            // The lock is static, so deliveries from all instances run one at a time.
            lock (lockNotifications)
            {

                // parameters must hold a string ID followed by a byte array, in that order.
                string uId = (string)parameters[0];

                byte[] bytes = (byte[])parameters[1];

                System.Runtime.InteropServices.ComTypes.IStream iStream = null;

                IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(bytes.Length);

                System.IO.UnmanagedMemoryStream ustream = new System.IO.UnmanagedMemoryStream(
                    (byte*)buffer.ToPointer(),
                    bytes.Length,
                    bytes.Length,
                    System.IO.FileAccess.Write);

                ustream.Write(bytes, 0, bytes.Length);
                ustream.Close();
                // The block is freed in finally right after the call, so subscribers must read the
                // stream during the call and must not keep it.
                QuadaRoNetworkLibrary.GeneralUtils.CreateStreamOnHGlobal(buffer, false, out iStream);

                try
                {
                    del.DynamicInvoke(uId, iStream, bytes.Length);
                }
                catch (Exception e)
                {
                    Logger.Error("Error packaging and dispatch info", e);
                    // Failures are logged and passed on to the caller.
                    throw e;
                }
                finally
                {
                    iStream = null;
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                }
            }
        }
    }
}
