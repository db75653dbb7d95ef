/*
 * Abstract base holding a logic's ServerConnection and Persistence plus logging settings: logging
 * starts enabled, without timestamps, and LogName starts unset.
 */
using TorsaNix.Utils;
using com.zenmerix.@async;

namespace TorsaNix.Network.ScalableServer
{
    public abstract class LogicBase : ILogic
    {
        public LogicBase(ServerConnection serverConnection, Persistence persistence)
        {
            ServerConnection = serverConnection;
            Persistence = persistence;
            LogEnabled = true;
            LogWithTime = false;
        }

        public Persistence Persistence { get; set; }

        public ServerConnection ServerConnection { get; set; }

        public bool LogEnabled { get; set; }

        public bool LogWithTime { get; set; }

        public string LogName { get; set; }
    }
}
