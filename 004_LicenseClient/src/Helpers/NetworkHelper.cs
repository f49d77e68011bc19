using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace License.Client.Helpers
{
    internal static class NetworkHelper
    {
        #region Metodos publicos estaticos
        /// <summary>
        /// Verifies whether a URL is valid.
        /// </summary>
        /// <param name="url">The URL to check.</param>
        /// <returns>true if the URL exists; otherwise, false.</returns>
        public static bool IsUrlAvailable(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // Only 200 counts as available. GetResponse throws WebException for most other
                    // statuses, which gives false. Other exceptions, such as a malformed url,
                    // propagate.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
            }
            catch (WebException)
            {
                // If any error occurs return false.
            }

            return false;
        }

        /// <summary>
        /// Obtiene la Ip local de la máquina.
        /// </summary>
        /// <returns>Última dirección IPv4 de la máquina, o la de loopback si no hay ninguna.</returns>
        public static string GetLocalIp()
        {
            var result = "127.0.0.1";

            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Each match overwrites result, so the last IPv4 address wins. A host with only IPv6
            // addresses keeps the loopback value.
            foreach (var ip in from ip in host.AddressList
                               where ip.AddressFamily == AddressFamily.InterNetwork
                               select ip)
            {
                result = ip.ToString();
            }

            return result;
        }
        #endregion
    }
}
