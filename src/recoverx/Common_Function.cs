using Microsoft.Win32;

namespace recoverx
{
    class Common_Function
    {
        private const string registryKeyPath = @"Software\ExampleVendor\RecoveRx";

        /// <summary>
        /// This Function is used to set Registry Values
        /// </summary>
        /// <param name="key">Key Name</param>
        /// <param name="value">Key value</param>
        public void setRegistryValue(string key, object value)
        {
            // Opens the key for writing, creating it under the current user on first use.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(registryKeyPath);
            rk.SetValue(key, value);
            rk.Close();
        }

        /// <summary>
        /// This Function is used to get Registry Values
        /// </summary>
        /// <param name="key">Key Name</param>
        public object getRegistryValue(string key)
        {
            // Because of CreateSubKey, even a read creates the key; a value name that is not there
            // comes back as null.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(registryKeyPath);
            if(rk == null)
            {
                return null;
            }
            object value = rk.GetValue(key);
            rk.Close();
            return value;
        }
    }
}
