/*
 * Starts the updater. It reads the requiredUpdate flag and the package url from the settings into
 * a dynamic object, and opens the update window only when checkIsUpdate returns true; otherwise
 * Main returns without showing a window.
 */
using System;
using System.Dynamic;
using System.Windows.Forms;

namespace GarviDor
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            UpdateFrom form = new UpdateFrom();
            dynamic param = new ExpandoObject();
            param.requiredUpdate = AccessAppSettings.getSettings("requiredUpdate");
            param.url = AccessAppSettings.getSettings("url");//更新包地址
            if (form.checkIsUpdate(param))
            {
                Application.Run(form);
            }
        }
    }
}
