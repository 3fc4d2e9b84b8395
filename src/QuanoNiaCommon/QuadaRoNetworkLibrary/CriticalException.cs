using System;

namespace QuadaRoNetworkLibrary
{
    /// <summary>
    /// Thrown when the agent service cannot be reached.
    /// </summary>
    public class CriticalException : Exception
    {
        public CriticalException(string message) : base(message)
        {
        }
    }
}
