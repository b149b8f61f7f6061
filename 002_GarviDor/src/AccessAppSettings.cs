using System.Configuration;

namespace GarviDor
{
    /// <summary>
    /// 读取配置文件 appSettings
    /// </summary>
    public class AccessAppSettings
    {
        /// <summary>
        /// 按键名读取 appSettings 的值
        /// </summary>
        /// <param name="key">键名</param>
        public static string getSettings(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
