using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Installer.InstallTools
{
    public class IONBusinessConfig
    {
        // The build copies the settings beside the assembly, so they are found wherever the
        // installer loads this library from.
        private const string c_ConfigFileName = "IONBusiness.config";

        public string GetProductInfoConnectionString()
        {
            return XElement.Load(Path.Combine(AppContext.BaseDirectory, c_ConfigFileName)).Value;
        }

        /// <summary>
        /// One-way, so the database never holds a form the plain password can be read back from.
        /// </summary>
        public string GetEncryptedPassword( string password )
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        }
    }
}
