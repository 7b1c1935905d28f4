/*
 * Checks a license by comparing a code built from the CPU and disk IDs with the SerialNO value
 * under a current-user registry key. CheckRegistValid gets the code from GetRegistValue, which
 * combines GetCpuID and GetDiskID into a 20-digit hex string. The first 20 characters of the
 * stored value must match that code. Any text after them is an expiry date, which CheckDateValid
 * tests against the clock and against the RunTime value before writing the current time back.
 * Exceptions inside the registry check show a message and return false.
 */
using System;
using System.Globalization;

using Microsoft.Win32;
using System.Management;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace LineSimulation
{
    class Register
    {
        /// <summary>
        /// Subkey name under software in HKEY_CURRENT_USER.
        /// </summary>
        string registKey = "ExampleVendor";

        public bool CheckRegistValid()
        {
            //  获取注册参数
            string value = GetRegistValue();
            // 检查注册表的值
            try
            {
                // Opened for writing because CheckDateValid updates RunTime. OpenSubKey returns
                // null when the key is missing; the next line then throws and the catch reports no
                // license.
                RegistryKey key = Registry.CurrentUser.OpenSubKey("software\\" + registKey, true);
                string registValue = (string)key.GetValue("SerialNO");

                // A value of exactly 20 characters carries no expiry date and is checked only
                // against the hardware code. A shorter value makes Substring throw and lands in
                // the catch.
                if (registValue.Length == 20)
                {
                    return registValue == value;
                }

                // The text after the 20-character code is parsed later by DateTime.Parse with the
                // current culture.
                string date = registValue.Substring(20);
                string keyValue = registValue.Substring(0, 20);

                if (keyValue == value)
                {
                    return CheckDateValid(key, date);
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                MessageBox.Show("无注册授权");
                return false;
            }
        }

        /// <summary>
        /// 检查时间是否有效，防止修改系统时间
        /// </summary>
        /// <param name="key"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        private bool CheckDateValid(RegistryKey key, string date)
        {
            // 授权到期时间
            DateTime dateVal = DateTime.Parse(date);
            // RunTime holds the time of the last successful check. A clock set earlier than this
            // is rejected before the expiry test is made.
            DateTime dateKey = DateTime.Parse((string)key.GetValue("RunTime"));
            // 系统当前时间
            DateTime dateSystem = DateTime.Now;

            if (dateSystem < dateKey)
            {
                MessageBox.Show("系统时间已被调整，请恢复系统时间");
                return false;
            }
            else if (dateSystem > dateVal)
            {
                MessageBox.Show("注册时间已经过期，请联系系统维护人员");
                return false;
            }

            // 保存当前时间到注册表
            key.SetValue("RunTime", dateSystem.ToString());
            // True is returned only after RunTime has been moved forward to the current time.
            return true;
        }

        /// <summary>
        /// 获取注册表对应的值
        /// </summary>
        private string GetRegistValue()
        {
            // These calls and the parses below run before CheckRegistValid's try block, so their
            // exceptions reach its caller.
            string cpu = GetCpuID();
            string hdid = GetDiskID();

            // Both IDs are parsed as hexadecimal. The disk ID is a string of decimal digits, which
            // is also valid hex.
            long sValue = long.Parse(cpu, NumberStyles.HexNumber);
            long dValue = long.Parse(hdid, NumberStyles.HexNumber);
            // 得到注册码
            long mixedValue = (sValue * 7 + (dValue / 13)) * 37;

            // X20 pads the value to 20 uppercase hex digits, matching the 20-character prefix in
            // SerialNO; for example, 255 gives eighteen zeros followed by FF.
            string valueString = string.Format("{0:X20}", mixedValue);
            return valueString;
        }

        /// <summary>
        /// Get the ID of Disk 
        /// </summary>
        /// <returns></returns>
        private string GetDiskID()
        {
            string str = "";


            //SSD
            try
            {
                // Only the first Win32_PhysicalMedia instance is used.
                ManagementClass mClass = new ManagementClass("Win32_PhysicalMedia");
                ManagementObjectCollection collection = mClass.GetInstances();
                foreach (ManagementObject mObject in collection)
                {
                    str = mObject.Properties["SerialNumber"].Value.ToString().Trim();
                    byte[] bytes = System.Text.Encoding.Default.GetBytes(str);

                    str = "";
                    // Each byte's decimal value is appended; for example, "AB" gives bytes 65 and
                    // 66, so the result is "6566".
                    foreach (byte by in bytes)
                    {
                        str += by.ToString();
                    }
                    break;
                }
            }
            catch
            {
                MessageBox.Show("Get disk ID failed"); // 处理ManagementException类型的异常
            }
            
            // Keeps the first 10 digits; Substring throws if fewer than 10 characters were
            // produced.
            return str.Substring(0,10);

        }

        /// <summary>
        /// Get the ID of CPU
        /// </summary>
        /// <returns></returns>
        private string GetCpuID()
        {
            string str = "";
            try
            {
                // Only the first Win32_Processor instance's ProcessorId is used. On failure a
                // message is shown and "" is returned.
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    str = mo.Properties["ProcessorId"].Value.ToString();
                    break;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Get CPU ID failed");
            }


            return str;

        }





    }



}
