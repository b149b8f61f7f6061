/*
 * Static pass-throughs that send EvmeRix's info and error text to GarviDor.Logger's info and error
 * methods.
 */
namespace EvmeRix
{
    /// <summary>
    /// 日志记录：交给GarviDor的Logger（Logs\info-日期.txt、Logs\error-日期.txt）
    /// </summary>
    class LogHelper
    {
        public static void Info(string text)
        {
            GarviDor.Logger.info(text);
        }

        public static void Error(string text)
        {
            GarviDor.Logger.error(text);
        }
    }
}
