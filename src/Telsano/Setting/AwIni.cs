using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Telsano.Setting
{
    /// <summary>
    /// Export Windows API class about ini file
    /// </summary>
    public class AwIni
    {
        /// <summary>
        /// The ANSI entry points are bound, so section, key and value strings pass through the
        /// system code page.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpkeyName, string lpDefault, System.Text.StringBuilder lpReturnedstring, int nSize, string lpFileName);
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA")]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpkeyName, string lpstring, string lpFileName);

        private string _fileName;

        /// <summary>
        /// Constructor. Select the ini file as "application name.ini"
        /// </summary>
        public AwIni()
        {
            // The default file is named after the product and sits in the program's startup
            // folder, e.g. "C:\App" and product "Mail" give "C:\App\Mail.ini".
            _fileName = Application.StartupPath + "\\" + Application.ProductName + ".ini";
        }

        /// <summary>
        /// Constructor. Select a specified ini file
        /// </summary>
        /// <param name="fileName">Ini file name (with path)</param>
        public AwIni(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Get a value of specified section and key
        /// </summary>
        /// <param name="section">Section name</param>
        /// <param name="key">Key name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Value string</returns>
        public string GetValue(string section, string key, string defaultValue)
        {
            System.Text.StringBuilder buf;
            // The buffer holds 256 characters including the terminator, so longer stored values
            // come back cut short.
            buf = new System.Text.StringBuilder(256);

            // When the key or section is missing, the API copies defaultValue into the buffer, so
            // the caller always gets a string back.
            GetPrivateProfileString(section, key, defaultValue, buf, 256, _fileName);

            return buf.ToString();
        }

        /// <summary>
        /// Write a value to a specified section and key
        /// </summary>
        /// <param name="section">Section name</param>
        /// <param name="key">Key name</param>
        /// <param name="value">Value string</param>
        public void WriteValue(string section, string key, string value)
        {
            // An empty value is written as is, which keeps the key with nothing after the equals
            // sign.
            if (value == "")
            {
                WritePrivateProfileString(section, key, "", _fileName);
                return;
            }
            // Non-empty values lose leading and trailing white space before they are stored, so a
            // value that is only spaces is stored empty.
            value = value.Trim();

            WritePrivateProfileString(section, key, value, _fileName);
        }

    }
}
