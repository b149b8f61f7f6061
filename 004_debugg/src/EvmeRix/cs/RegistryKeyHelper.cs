/*
 * Collects settings for three invoicing clients, numbered 1 (HX), 2 (BW) and 3 (UK) in
 * getSqliteDbFilePath: install folders, tax numbers, device numbers and database file paths. HX
 * data comes from subkeys named taxNo.deviceNo under the fwkp.exe App Paths key in HKLM. BW and UK
 * install folders come from a registry value or from desktop shortcut names through
 * AppInstrallPathUtil, and their tax numbers are subfolders whose names start with a digit. BW and
 * UK database paths point into BWDB under the startup folder and are built from a month prefix,
 * the device number and a suffix found among .dat files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EvmeRix.cs
{
    class RegistryKeyHelper
    {
        /// <summary>
        /// Every HX lookup below starts from HKLM through this key.
        /// </summary>
        private static RegistryKey rootKey = Registry.LocalMachine;

        /// <summary>
        /// Set once, when the class is first used, to the first day of that month as yyyyMMdd plus
        /// "_". Any day of a month therefore gives the same prefix, and a process that runs past a
        /// month boundary keeps the old one.
        /// </summary>
        private static string prefix = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("yyyyMMdd") + "_";

        /// <summary>
        /// A full hive path, in the form Registry.GetValue expects; only its installdir value is
        /// read.
        /// </summary>
        private static string BW_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\skfpkprj\skfpkprj";//百望开票软件安装路径

        /// <summary>
        /// 获取开票软件客户端安装路径
        /// </summary>
        /// <returns></returns>
        public static string getBWAppInstrallPath()
        {
            string _appPath = RegistryKeyHelper.getValueByKey(BW_PATH, "installdir");
            
            // If the registry value is missing, the desktop shortcuts are tried: first the name
            // with V2.0, then the shorter name.
            if (string.IsNullOrEmpty(_appPath))
            {
                //带V2.0
                _appPath = AppInstrallPathUtil.getPathByLinkName("增值税发票税控开票软件(税控盘版)V2.0");
                if (string.IsNullOrEmpty(_appPath))
                {
                    //不带V2.0
                    _appPath = AppInstrallPathUtil.getPathByLinkName("增值税发票税控开票软件(税控盘版)");
                }
            }
            LogHelper.Info("百望安装路径：" + _appPath);
            return _appPath;
        }

        public static string getUKAppInstrallPath()
        {
            // This client is located only by its shortcut name; no registry value is read for it.
            string _appPath = AppInstrallPathUtil.getPathByLinkName("增值税发票开票软件（税务UKey版）");
            LogHelper.Info("Ukey安装路径：" + _appPath);
            return _appPath;
        }

        /// <summary>
        /// 获取注册表键值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string getValueByKey(string path, string key)
        {
            object ans = null;
            try
            {
                // Returns the string.Empty default when the value name is missing and null when
                // the key is missing. The last line turns both into an empty string.
                ans = Registry.GetValue(path, key, string.Empty);
            }
            catch (System.Security.SecurityException e)
            {
                // The message box is modal, so the calling thread waits until the user closes it;
                // the caller then gets null.
                System.Windows.Forms.MessageBox.Show("获取注册表[" + path + "]时权限不足！");
                LogHelper.Error("获取注册表[" + path + "]时权限不足！");
                return null;
            }
            catch (Exception e)
            {
                // Any other failure, such as an unknown hive name at the start of path, returns
                // null without logging.
                return null;
            }
            return ans == null ? string.Empty : ans.ToString();
        }

        #region HX ConfigUtility

        public static List<string> getTaxNoList_HX()
        {
            // Walks down to App Paths\fwkp.exe one subkey at a time; the null test below covers
            // only the last level.
            RegistryKey regKey = rootKey.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion")
                .OpenSubKey("App Paths").OpenSubKey("fwkp.exe");

            if (regKey == null)
            {
                return null;
            }

            List<string> lst = new List<string>();
            using (regKey)
            {
                string[] machineNoList = regKey.GetSubKeyNames();//获取注册表下的税盘信息
                //循环税盘号列表(即注册表中的名字(fwkp.exe)下的继续键值)
                for (int i = 0; i < machineNoList.Length; i++)
                {
                    // Subkey names have the form taxNo.deviceNo. The text before the first dot is
                    // kept, so "123.0" and "123.1" both give "123".
                    string[] stringList = machineNoList[i].Split('.');
                    string taxNo = stringList[0];
                    lst.Add(taxNo);
                }
                lst = lst.Distinct().ToList();//去重
            }
            return lst;
        }

        /// <summary>
        /// Returns the device numbers of subkeys whose tax-number part equals taxNo. An empty taxNo
        /// gives an empty list.
        /// </summary>
        public static List<string> selectHXDbFiles(string taxNo)
        {
            List<string> lst = new List<string>();
            if (string.IsNullOrEmpty(taxNo))
            {
                return lst;
            }

            RegistryKey regKey = rootKey.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion")
                .OpenSubKey("App Paths").OpenSubKey("fwkp.exe");

            using (regKey)
            {
                string[] machineNoList = regKey.GetSubKeyNames();//获取注册表下的税盘信息
                //循环税盘号列表(即注册表中的名字(fwkp.exe)下的继续键值)
                for (int i = 0; i < machineNoList.Length; i++)
                {
                    string[] stringList = machineNoList[i].Split('.');
                    // Exact, case-sensitive match on the text before the first dot.
                    if (!stringList[0].Equals(taxNo))
                    {
                        continue;
                    }

                    using (RegistryKey reg = regKey.OpenSubKey(machineNoList[i]))
                    {
                        if (reg == null)
                        {
                            continue;
                        }

                        // Subkeys with no code value, or an empty one, are skipped, so they
                        // produce no device number.
                        if (reg.GetValue("code") == null || reg.GetValue("code").ToString() == string.Empty)
                        {
                            continue;
                        }

                        object value = reg.GetValue("machine");
                        if (value == null)
                        {
                            // A subkey with a code but no machine value counts as device "0".
                            lst.Add("0");
                            continue;
                        }

                        lst.Add(value.ToString());
                    }
                }
            }
            return lst;
        }

        #endregion

        #region BW ConfigUtility

        /// <summary>
        /// Returns null when no install folder is found. Otherwise it returns the distinct
        /// subfolder names that start with a digit and are at least 15 characters long, in
        /// GetDirectories order.
        /// </summary>
        public static List<string> getTaxNoList_BW()
        {
            var installPath = getBWAppInstrallPath();
            if (string.IsNullOrEmpty(installPath))
            {
                return null;
            }

            List<string> list = new List<string>();
            DirectoryInfo folder = new DirectoryInfo(installPath);
            string taxCard = null;
            Regex startsWithDigit = new Regex(@"^[0-9]");
            foreach (DirectoryInfo d in folder.GetDirectories())
            {
                // For example, "1234567890ABCDE" (15 characters) passes, while "bin" and a
                // 14-character numeric name are skipped.
                if (startsWithDigit.IsMatch(d.Name) && d.Name.Length >= 15)
                {
                    taxCard = d.Name;//找出当前已安装的设备税号
                }
                else
                {
                    continue;
                }
                if (!list.Contains(taxCard))
                {
                    if (!string.IsNullOrEmpty(taxCard))
                    {
                        list.Add(taxCard);
                    }
                    continue;
                }
            }
            return list;
        }

        /// <summary>
        /// The same scan as getTaxNoList_BW, on the folder found by the UKey shortcut name.
        /// </summary>
        public static List<string> getTaxNoList_UK()
        {
            var installPath = getUKAppInstrallPath();
            if (string.IsNullOrEmpty(installPath))
            {
                return null;
            }

            List<string> list = new List<string>();

            DirectoryInfo folder = new DirectoryInfo(installPath);
            string taxCard = null;

            Regex startsWithDigit = new Regex(@"^[0-9]");
            foreach (DirectoryInfo d in folder.GetDirectories())
            {
                if (startsWithDigit.IsMatch(d.Name) && d.Name.Length >= 15)
                {
                    taxCard = d.Name;//找出当前已安装的设备税号
                }
                else
                {
                    continue;
                }
                if (!list.Contains(taxCard))
                {
                    if (!string.IsNullOrEmpty(taxCard))
                    {
                        list.Add(taxCard);
                    }
                    continue;
                }
            }
            return list;
        }

        /// <summary>
        /// 根据税号查找HX数据库文件
        /// </summary>
        /// <param name="taxNo"></param>
        /// <returns></returns>
        public static string getSqliteDllByTaxNo_HX(string taxNo, string deviceNo)
        {
            // Joins the path value of the taxNo.deviceNo subkey with bin\cc3268.dll. If either key
            // is absent, an empty string is returned.
            using (RegistryKey regKey = rootKey.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion")
                            .OpenSubKey("App Paths").OpenSubKey("fwkp.exe"))
            {
                if (regKey != null)
                {
                    //读取到注册表中的路径，对应上注册表下的税盘号
                    using (RegistryKey machineNo = regKey.OpenSubKey(taxNo + "." + deviceNo))
                    {
                        if (machineNo != null)
                        {
                            return machineNo.GetValue("path").ToString() + "\\bin\\cc3268.dll";
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据税号查找HX数据库文件
        /// </summary>
        /// <param name="taxNo"></param>
        /// <returns></returns>
        public static string getSqliteDllByTaxNo_HX_NEW(string taxNo, string deviceNo)
        {
            // The same lookup as getSqliteDllByTaxNo_HX, but it points to bin\skfpdb.db, which
            // getSqliteDbFilePath tries first.
            using (RegistryKey regKey = rootKey.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion")
                            .OpenSubKey("App Paths").OpenSubKey("fwkp.exe"))
            {
                if (regKey != null)
                {
                    //读取到注册表中的路径，对应上注册表下的税盘号
                    using (RegistryKey machineNo = regKey.OpenSubKey(taxNo + "." + deviceNo))
                    {
                        if (machineNo != null)
                        {
                            return machineNo.GetValue("path").ToString() + "\\bin\\skfpdb.db";
                        }
                    }
                }
            }
            return string.Empty;
        }

        public static string getSqliteDllByTaxNo_BW(string taxNo, string deviceNo)
        {
            // The suffix is read from the .dat files in the install's taxNo folder, but the
            // returned path is in the local BWDB folder. For example, the prefix "yyyyMM01_",
            // device "0" and suffix "_x" give "yyyyMM01_0_x.dat".
            string suffix = queryBWDeviceNewVersionSuffix(getBWAppInstrallPath() + "\\" + taxNo, deviceNo);
            return Application.StartupPath + "\\BWDB\\" + prefix + deviceNo + suffix + ".dat";
        }

        public static string getSqliteDllByTaxNo_UK(string taxNo, string deviceNo)
        {
            // The suffix depends only on whether UKeyKp.exe is in the install folder. "_UKey" is
            // tried first. If that file is not in BWDB, the "_V3" name is returned whether it
            // exists or not. Without UKeyKp.exe, both names are the same and have no suffix.
            string suffix = queryNewUKDeviceSuffix(getUKAppInstrallPath());
            var fpath = Application.StartupPath + "\\BWDB\\" + prefix + deviceNo + suffix + ".dat";
            if (!File.Exists(fpath))
            {
                suffix = queryUKDeviceV3Suffix(getUKAppInstrallPath());
                fpath = Application.StartupPath + "\\BWDB\\" + prefix + deviceNo + suffix + ".dat";
            }
            return fpath;
        }

        /// <summary>
        /// 根据税号和设备号查找本机对应的数据库文件
        /// </summary>
        /// <param name="taxNo"></param>
        /// <param name="deviceNo"></param>
        /// <returns></returns>
        public static string getSqliteDbFilePath(int taxEquipmentIndex, string taxNo, string deviceNo)
        {
            string fpath = null;
            // Connection-string options added only to HX paths. They are cleared when skfpdb.db is
            // used.
            string copy_password = ";Pooling=true; Password=YOUR_DB_PASSWORD;";//密码

            //1:航信,2:百望,3:UK
            if (taxEquipmentIndex == 1)
            {
                // For HX, skfpdb.db is preferred. If it is missing, cc3268.dll from the same
                // registry path is used and the options stay.
                fpath = getSqliteDllByTaxNo_HX_NEW(taxNo, deviceNo);
                if (string.IsNullOrEmpty(fpath) || !File.Exists(fpath))
                {
                    fpath = getSqliteDllByTaxNo_HX(taxNo, deviceNo);
                }
                else
                {
                    //skfpdb.db 不能带密码
                    copy_password = "";
                }
            }
            else if (taxEquipmentIndex == 2)
            {
                fpath = getSqliteDllByTaxNo_BW(taxNo, deviceNo);
            }
            else if (taxEquipmentIndex == 3)
            {
                fpath = getSqliteDllByTaxNo_UK(taxNo, deviceNo);
            }

            // File.Exists returns false for null, so an index other than 1 to 3 also ends here:
            // the method logs and returns null.
            if (!File.Exists(fpath))
            {
                LogHelper.Error("税号：" + taxNo + ",开票机号：" + deviceNo + " 下数据库文件[" + fpath + "]不存在！");
                return null;
            }
            if (taxEquipmentIndex == 1)
            {
                // The options are added after the existence check, so the check sees the bare
                // path. The caller gets the path followed by ";Pooling=true; Password=...;".
                fpath = fpath + copy_password;
            }
            return fpath;
        }

        /// <summary>
        /// Returns null when there is no install folder. Otherwise it lists the .dat files in the
        /// taxNo subfolder and returns their distinct all-digit device numbers, newest file first.
        /// </summary>
        public static List<string> selectBWDbFiles(string taxNo)
        {

            List<string> lst = new List<string>();
            var installPath = getBWAppInstrallPath();
            if (string.IsNullOrEmpty(installPath))
            {
                return null;
            }

            DirectoryInfo folder = new DirectoryInfo(installPath + "//" + taxNo);
            Regex re = new Regex(@"^[0-9]+$");

            //遍历文件
            var files = folder.GetFiles("*.dat");
            if (files != null && files.Count() > 0)
            {
                // Newest-first order puts the devices whose files changed most recently at the
                // start of the list.
                Array.Sort(files, new FIleLastTimeComparer());// 对文件进行时间排序
            }

            foreach (FileInfo file in files)
            {
                // For example, "3_ab.dat" becomes "3_ab", which splits into ["3","ab"]; the suffix
                // is "_ab" and the device is "3". "system.dat" fails the digits-only test and is
                // skipped.
                string deviceNo = file.Name.Replace(".dat", "");
                string[] deviceArr = deviceNo.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                string suffix = "";
                if (deviceArr.Length > 1)
                {
                    suffix = "_" + deviceArr[1];
                }
                if (!string.IsNullOrEmpty(suffix))
                {
                    // Replace removes every occurrence of the suffix, not only the one at the end.
                    deviceNo = deviceNo.Replace(suffix, "");
                }

                Match m = re.Match(deviceNo);
                if (m.Success == true)
                {
                    if (!lst.Contains(deviceNo) && !string.IsNullOrEmpty(deviceNo))
                    {
                        lst.Add(deviceNo);
                        continue;
                    }
                    continue;
                }
            }

            return lst;
        }
        /// <summary>
        /// The same as selectBWDbFiles, run on the UKey install folder.
        /// </summary>
        public static List<string> selectUKDbFiles(string taxNo)
        {
            List<string> lst = new List<string>();
            var installPath = getUKAppInstrallPath();
            if (string.IsNullOrEmpty(installPath))
            {
                return null;
            }

            DirectoryInfo folder = new DirectoryInfo(installPath + "//" + taxNo);
            Regex re = new Regex(@"^[0-9]+$");

            //遍历文件
            var files = folder.GetFiles("*.dat");
            if (files != null && files.Count() > 0)
            {
                Array.Sort(files, new FIleLastTimeComparer());// 对文件进行时间排序
            }

            foreach (FileInfo file in files)
            {
                string deviceNo = file.Name.Replace(".dat", "");
                string[] deviceArr = deviceNo.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                string suffix = "";
                if (deviceArr.Length > 1)
                {
                    suffix = "_" + deviceArr[1];
                }
                if (!string.IsNullOrEmpty(suffix))
                {
                    deviceNo = deviceNo.Replace(suffix, "");
                }

                Match m = re.Match(deviceNo);
                if (m.Success == true)
                {
                    if (!lst.Contains(deviceNo) && !string.IsNullOrEmpty(deviceNo))
                    {
                        lst.Add(deviceNo);
                        continue;
                    }
                    continue;
                }
            }

            return lst;
        }

        public static string findBWDbFile(string taxNo, string deviceNo)
        {
            var installPath = getBWAppInstrallPath();
            if (string.IsNullOrEmpty(installPath))
            {
                return null;
            }

            // Returns only a file name, not a path: for example "0_x.dat", or "0.dat" when no
            // matching file has a suffix.
            string suffix = queryBWDeviceNewVersionSuffix(installPath + "\\" + taxNo, deviceNo);
            return deviceNo + suffix + ".dat";
        }
        public static string findUKDbFile(string taxNo, string deviceNo)
        {
            var installPath = getUKAppInstrallPath();
            if (string.IsNullOrEmpty(installPath))
            {
                return null;
            }

            // Uses the same .dat suffix search as BW, on the taxNo folder of the UK install.
            string suffix = queryBWDeviceNewVersionSuffix(installPath + "\\" + taxNo, deviceNo);
            return deviceNo + suffix + ".dat";
        }

        #endregion

        #region common

        public static bool checkNETFrameworkVersion()
        {
            bool installed = true;

            // Reads the 32-bit registry view and treats the presence of the v4\Full key as .NET 4
            // being installed.
            RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
            using (regKey)
            {
                if (regKey == null)
                {
                    // A missing key shows a modal message and makes the method return false.
                    MessageBox.Show("缺少.NET4运行环境");
                    installed = false;
                }
            }
            return installed;
        }


        /// <summary>
        /// 获取新版优化升级设备的数据库文件后缀名称
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string queryUKDeviceV3Suffix(string path)
        {
            string suffix = string.Empty;
            // "_V3" is returned only when UKeyKp.exe is in path. The test is the same as in
            // queryNewUKDeviceSuffix; only the suffix differs.
            if (path != null && File.Exists(path + "\\UKeyKp.exe"))
            {
                suffix = "_V3";
            }
            return suffix;
        }

        /// <summary>
        /// 获取新版优化升级设备的数据库文件后缀名称
        /// </summary>
        /// <param name="deviceNo"></param>
        /// <returns></returns>
        public static string queryBWDeviceNewVersionSuffix(string installPath, string deviceNo)
        {
            // GetFiles throws DirectoryNotFoundException if installPath does not exist.
            DirectoryInfo folder = new DirectoryInfo(installPath);

            if (folder != null)
            {
                //遍历文件
                var files = folder.GetFiles("*.dat");
                Regex re = new Regex(@"^[0-9]+$");
                Regex startsWithDigit = new Regex(@"^[0-9]");

                if (files != null && files.Count() > 0)
                {
                    // Newest first, so the suffix of the most recently written matching file is
                    // the one returned.
                    Array.Sort(files, new FIleLastTimeComparer());// 对文件进行时间排序
                }

                foreach (FileInfo file in files)
                {
                    string name = file.Name.Replace(".dat", "");

                    // Files whose names do not start with a digit are skipped, unless deviceNo is
                    // "system"; then every file is checked.
                    if (!startsWithDigit.IsMatch(name) && !deviceNo.Equals("system"))
                    {
                        continue;
                    }

                    string suffix = "";
                    // For deviceNo "0", the file "0_ab.dat" gives the name "0" and the suffix
                    // "_ab", which is returned. "0.dat" returns "".
                    string[] deviceArr = name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                    if (deviceArr.Length > 1)
                    {
                        suffix = "_" + deviceArr[1];
                    }
                    if (!string.IsNullOrEmpty(suffix))
                    {
                        name = name.Replace(suffix, "");
                    }
                    if (name.Equals(deviceNo))
                    {
                        return suffix;
                    }
                }
            }
            // With no match the suffix is empty, so callers build "deviceNo.dat".
            return string.Empty;
        }

        /// <summary>
        /// 获取新版优化升级设备的数据库文件后缀名称
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string queryNewUKDeviceSuffix(string path)
        {
            string suffix = string.Empty;
            if (path != null && File.Exists(path + "\\UKeyKp.exe"))
            {
                suffix = "_UKey";
            }
            return suffix;
        }

        /// <summary>
        /// 判断是否为新版百望开票软件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool checkBWIsNew(string fileName)
        {

            bool isNew = false;
            if (!string.IsNullOrEmpty(fileName))
            {
                // Takes the text after the last "_" and compares it with the configured device
                // number. For example, "0_ab.dat" with a stored "0" gives "ab", which differs, so
                // the result is true. "1_0.dat" gives "0", which matches, so the result is false.
                fileName = fileName.Replace(".dat", "");
                int idx = fileName.LastIndexOf("_");
                // A name without "_", an empty suffix or no stored device number all give false.
                if (idx < 0)
                {
                    return false;
                }
                //获取开票机号
                string deviceNo = new UninstallMsg.ConfigUtil().Read("设置", "开票机号", "");

                string suffix = fileName.Substring(idx + 1, fileName.Length - (idx + 1));
                if (string.IsNullOrEmpty(deviceNo) || string.IsNullOrEmpty(suffix))
                {
                    return false;
                }
                if (!suffix.Equals(deviceNo))
                {
                    isNew = true;
                }
            }
            return isNew;
        }

        /// <summary>
        /// 设置Internet设置[吊销列表]选项
        /// </summary>
        public static bool InternetSettings()
        {
            var regKey = Registry.CurrentUser;
            try
            {
                // Opens HKCU Internet Settings; only this last subkey is opened writable.
                regKey = regKey.OpenSubKey("Software").OpenSubKey("Microsoft")
                    .OpenSubKey("Windows").OpenSubKey("CurrentVersion")
                                        .OpenSubKey("Internet Settings", true);


                // Any failure while reading or writing, such as a missing value, is caught below
                // and only logged.
                string revocation = regKey.GetValue("CertificateRevocation").ToString();
                if (!"1".Equals(revocation))
                {
                    // Turns on the certificate revocation check when it is off.
                    regKey.SetValue("CertificateRevocation", 1, RegistryValueKind.DWord);
                }


                string protocols = regKey.GetValue("SecureProtocols").ToString();
                if (!"2688".Equals(protocols))
                {
                    // 2688 (0xA80) is TLS 1.0, 1.1 and 1.2, without SSL 3.0. The value is compared
                    // as its decimal string, so "2688" must match exactly for the write to be skipped.
                    regKey.SetValue("SecureProtocols", 2688, RegistryValueKind.DWord);
                }
            }
            catch
            {
                LogHelper.Error("设置Internet设置出错。");
            }
            // Returns true even when the catch ran.
            return true;
        }
        #endregion

    }

    /// <summary>
    /// 时间排序
    /// </summary>
    public class FIleLastTimeComparer : IComparer<FileInfo>
    {
        /// <summary>
        /// The arguments are compared in reverse order (y against x), so the newest LastWriteTime
        /// sorts first; equal times give 0.
        /// </summary>
        public int Compare(FileInfo x, FileInfo y)
        {
            return y.LastWriteTime.CompareTo(x.LastWriteTime);//修改时间(倒序)
        }
    }
}
