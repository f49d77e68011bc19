using System;
using System.IO;
using System.Security.Cryptography;
using System.Management;
using System.Reflection;
using License.Client.Helpers;
using System.Globalization;

namespace License.Client.Helpers
{
    /// <summary>
    /// Builds a machine-specific string from the processor id, a volume serial and a hash of the
    /// assembly path. A change to any of these gives a different key.
    /// </summary>
    internal class HardwareHelper
    {
        #region Metodos publicos
        /// <summary>
        /// Genera una clave de activación a partir del CPU_ID, el número de serie del HD y la ruta del ejecutable
        /// </summary>
        /// <returns>Clave de activación</returns>
        public string GenerateActivationKey()
        {
            // The drive is always "C", so the empty-drive branch never runs from here.
            return GeHarwareId("C");
        }

        #endregion

        #region Metodos privados

        private string GeHarwareId(string drive)
        {
            //return first ready drive as default
            if (drive == string.Empty)
            {
                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    if (d.IsReady == true)
                    {
                        drive = d.RootDirectory.ToString();
                        break;
                    }
                }
            }
            //remove "\" and ":" from driveletter
            if (drive.EndsWith(":\\"))
            {
                // "C:\" becomes "C", because GetVolumeSerial appends the colon itself.
                drive = drive.Substring(0, drive.Length - 2);
            }
            string volumeSerial = GetVolumeSerial(drive);

            string cpuId = GetCPUId();

            string path = GetPathId();

            // cpuId needs at least 13 characters, or Substring throws. An id of 16 characters
            // gives its last 3 characters, then chars 1–4, the serial, chars 4–7, and finally the
            // path hash with no separator.
            string hardCededIVstring = cpuId.Substring(13) + "-" + cpuId.Substring(1, 4) + "-" + volumeSerial + "-" + cpuId.Substring(4, 4) + path;

            return hardCededIVstring;
        }

        private string GetCPUId()
        {
            string cpuInfo = "";
            ManagementClass mc = new ManagementClass("win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                if (cpuInfo == "")
                {
                    // Only the first processor is used. A null processorID would throw here.
                    cpuInfo = mo.Properties["processorID"].Value.ToString();
                    break;
                }
            }

            return cpuInfo;
        }

        private string GetVolumeSerial(string drive)
        {
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + drive + ":\"");
            disk.Get();
            string volumeSerial = disk["VolumeSerialNumber"].ToString();
            disk.Dispose();

            return volumeSerial;
        }

        private string GetPathId()
        {
            // The key depends on where the assembly is located, so moving the install changes it.
            var path = new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath;
            return GetPathHash(path);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Obtiene el Hash de un directorio.
        /// </summary>
        /// <param name="path">Ruta de la que se obtiene el hash.</param>
        /// <returns>Cadena con el hash.</returns>
        public string GetPathHash(string path)
        {
            // Get a hash code from the path string. 
            var num = path.GetHashCode() % 100000000;

            // try to convert negative values to positive 
            if (num < 0)
            {
                // The modulo runs first, so negating cannot overflow, even for int.MinValue. For
                // example, -1234567890 % 100000000 = -34567890, which becomes 34567890. The result
                // always lies from 0 to 99999999.
                num *= -1;
            }

            return num.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
