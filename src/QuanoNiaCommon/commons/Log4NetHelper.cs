using System;
using log4net;

namespace com.quadaro.commons
{
    public static class Log4NetHelper
    {
        /// <summary>
        /// The shared logger for code that has no logger of its own.
        /// </summary>
        public static ILog LogInstance
        {
            get { return getLogInstance(typeof(Log4NetHelper)); }
        }

        public static ILog getLogInstance(Type type)
        {
            return LogManager.GetLogger(type);
        }
    }
}
