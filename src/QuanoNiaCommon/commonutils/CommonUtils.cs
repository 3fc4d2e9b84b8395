using System.IO;
using log4net.Config;

namespace QuanoNiaCommon.commonutils
{
    public static class CommonUtils
    {
        /// <summary>
        /// Configures log4net from the named file in the folder of this library.
        /// </summary>
        public static void configureLog4Net(string fileName)
        {
            string folder = Path.GetDirectoryName(typeof(CommonUtils).Assembly.Location);
            XmlConfigurator.Configure(new FileInfo(Path.Combine(folder, fileName)));
        }
    }
}
