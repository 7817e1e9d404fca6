/*
 * Reports whether the machine has a usable network connection by scanning its network interfaces.
 */
using System;
using System.Net.NetworkInformation;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.KSDial
{
    /// <summary>
    /// Проверка наличия сетевого соединения (в прежних версиях — модемного).
    /// </summary>
    public class DialClass
    {
        /// <summary>
        /// Есть ли активное сетевое соединение
        /// </summary>
        public static bool ConnectionIsActive()
        {
            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // An interface that is up counts, and a loopback interface counts whatever its
                    // status; the first match ends the scan.
                    if (networkInterface.OperationalStatus == OperationalStatus.Up ||
                        networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка проверки сетевого соединения", ex);
                // If the interfaces cannot be enumerated, the error is logged and the connection
                // is reported as active, so callers carry on.
                return true;
            }
        }
    }
}
