namespace StrategyNetworkProxy.proxies.reasonstatusservice
{
    /// <summary>
    /// A status that explains the state of an item's version: its ID, how long it is shown, and
    /// its text.
    /// </summary>
    public class ReasonStatus
    {
        public int Type { get; set; }

        public int Time { get; set; }

        public string Label { get; set; }

        public string Content { get; set; }
    }
}
