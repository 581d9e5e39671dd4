/*
 * Reports connectivity by scanning the network interfaces and returning true at the first one that
 * is up and not loopback; it makes no attempt to reach any server.
 */
using System.Net.NetworkInformation;

namespace Elnerex.UsageLog.Common
{
    public static class SystemStatus
    {
        /// <summary>
        /// Whether a network interface other than loopback is up.
        /// </summary>
        public static bool IsConnected()
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
