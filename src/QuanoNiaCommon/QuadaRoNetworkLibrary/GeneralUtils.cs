using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace QuadaRoNetworkLibrary
{
    public static class GeneralUtils
    {
        /// <summary>
        /// Wraps a global memory block in a COM stream (Windows ole32).
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out IStream ppstm);
    }
}
