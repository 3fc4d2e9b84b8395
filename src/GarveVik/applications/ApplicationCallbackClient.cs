#region

using System.ServiceModel;
using QuanoNiaCommon.serviceinterfaces;

#endregion

namespace GarveVik.applications
{
    [CallbackBehavior(UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class ApplicationCallbackClient : IApplicationCallback
    {
        public delegate void delOnFeedStatusChanged(int feedStatus);

        public delegate void delOnLaunchTradingApp(string[] appComponentsXml);

        public delegate void delOnSessionChanged(int newID);

        public delegate void delOnSubscriptionsProcessed();

        public delegate void DelOnLaunchImportCompleted(int sessionId, int importStatus);

        public DelOnLaunchImportCompleted EventOnLaunchImportCompleted;

        #region IApplicationCallback Members

        /// <summary>
        ///   event handler called from application server.
        /// </summary>
        /// <param name="appComponentsXml"> </param>
        public void OnLaunchTradingApp(string[] appComponentsXml)
        {
            delOnLaunchTradingApp del = ApplicationClient.Instance._OnLaunchTradingApp;
            del.BeginInvoke(appComponentsXml, null, null);
        }

        /// <summary>
        ///   event handler called from application server.
        /// </summary>
        /// <param name="newID"> </param>
        public void OnSessionChanged(int newID)
        {
            com.quadaro.commons.Log4NetHelper.LogInstance.Info(
                string.Format("Session Changed :{0}", ProxyUtil.GetCallingApp()));
            delOnSessionChanged del = ApplicationClient.Instance._OnSessionChanged;
            del.BeginInvoke(newID, null, null);
        }

        public void OnLaunchImportCompleted(int sessionId, int importStatus)
        {
            if (EventOnLaunchImportCompleted != null)
            {
                EventOnLaunchImportCompleted(sessionId, importStatus);
            }
        }

        /// <summary>
        ///   event handler called from application server.
        /// </summary>
        public void OnSubscriptionsProcessed()
        {
            com.quadaro.commons.Log4NetHelper.LogInstance.Info(
                string.Format("Subscriptions received:{0}", ProxyUtil.GetCallingApp()));
            delOnSubscriptionsProcessed del = ApplicationClient.Instance._OnSubscriptionsProcessed;
            del.BeginInvoke(null, null);
        }

        /// <summary>
        ///   event handler called from application server.
        /// </summary>
        /// <param name="feedStatus"> </param>
        public void OnFeedStatusChanged(int feedStatus)
        {
            com.quadaro.commons.Log4NetHelper.LogInstance.Info(
                string.Format("Feed Status Changed :{0}", ProxyUtil.GetCallingApp()));
            delOnFeedStatusChanged del = ApplicationClient.Instance._OnFeedStatusChanged;
            del.BeginInvoke(feedStatus, null, null);
        }

        public void OnApplicationClosing()
        {
            com.quadaro.commons.Log4NetHelper.LogInstance.Debug(
                string.Format("Application is closing:{0}", ProxyUtil.GetCallingApp()));
            try
            {
                ApplicationClient.Disconnect();
            }
            catch (System.Exception e)
            {
                com.quadaro.commons.Log4NetHelper.LogInstance.Error(e.Message, e);
            }

            try
            {
                items.ItemClient.Disconnect();
            }
            catch (System.Exception e)
            {
                com.quadaro.commons.Log4NetHelper.LogInstance.Error(e.Message, e);
            }
            try
            {
                packageinfo.PackageInfoClient.Disconnect();
            }
            catch (System.Exception e)
            {
                com.quadaro.commons.Log4NetHelper.LogInstance.Error(e.Message, e);
            }
        }

        #endregion
    }
}
