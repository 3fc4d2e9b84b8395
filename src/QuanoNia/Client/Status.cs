/*
 * Adapts a ReasonStatus to IStatus, exposing Type as ID and Time as DisplayTime. Label and Content
 * are forwarded only through explicit IStatus members.
 */
using StrategyNetworkProxy.proxies.reasonstatusservice;
using QuanoNia.COM;


namespace QuanoNia.Client
{
    public class Status:ReasonStatus, IStatus
    {
        public int ID
        {
            get
            {
                return Type;
            }
        }

        public int DisplayTime { get { return Time; } }
	
        public Status () 
	    {		
	    }
        string IStatus.Label
        {
            get
            {
                return base.Label;
            }
        }

        string IStatus.Content
        {
            get
            {
                return base.Content;
            }
        }

    }
}
