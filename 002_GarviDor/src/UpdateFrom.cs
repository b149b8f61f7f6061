/*
 * Downloads an update package and installs it, showing progress in a borderless, always-on-top
 * window. checkIsUpdate hands the two download handlers to an Update object and starts the
 * download. DownloadProgressChanged mirrors the byte progress. DownloadFileCompleted then, on a
 * background task, closes the named processes, unzips the package next to the executable and
 * copies it into the parent folder. It also deletes the archive and the extracted folder, writes
 * the new version into LocalVersion.xml, starts the main program and ends the process. The three
 * mouse handlers share isMouseDown, FormLocation and mouseOffset so the top panel can drag the
 * window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Xml.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace GarviDor
{
    public partial class UpdateFrom : Form
    {
        public UpdateFrom()
        {
            InitializeComponent();
            // label1 stays hidden after designer setup, although DownloadProgressChanged still
            // writes the percentage into it.
            label1.Visible = false;
        }
        /// <summary>
        /// Set only by a left-button press on the top panel and cleared by any button release, so
        /// moves without a press do nothing.
        /// </summary>
        private bool isMouseDown = false;
        private Point FormLocation;     //form的location  
        private Point mouseOffset;      //鼠标的按下位置   
        /// <summary>
        /// Returns false only when Download throws; the error is then shown twice and logged. True
        /// just means Download returned, and installation continues later in DownloadFileCompleted.
        /// </summary>
        public bool checkIsUpdate(dynamic param)
        {
            //无论是否要求更新，均执行更新
            Convert.ToBoolean(param.requiredUpdate);
            // The handlers are assigned before Download is called so that its progress and
            // completion reach this form.
            Update u = new Update
            {
                DownloadFileCompleted = this.DownloadFileCompleted,
                DownloadProgressChanged = this.DownloadProgressChanged

            };
            try
            {
                u.Download(param);

            }
            catch (Exception error)
            {
                CusMessageBox.Show(Properties.Resources.NewVersion, Properties.Resources.DownLoadFail);
                CusMessageBox.Show(error.Message);
                Logger.error("检查是否更新出错！", error);
                return false;
            }

            return true;
        }



        /// <summary>
        /// Installs only when the download was not cancelled and carries a non-null UserState;
        /// otherwise it reports the failure and ends the process.
        /// </summary>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {

            if (!e.Cancelled && e.UserState != null)
            {

                this.BeginInvoke(new Action(() =>
                {
                }));
                this.Hide();
                label2.Text = "升级进度";
                this.Show();

                // Each stage sets progressBar2 to a random value inside a fixed band (Next's upper
                // bound is exclusive, so Next(7, 18) gives 7–17), so the bar shows the stage
                // reached rather than measured work.
                var random = new Random();
                // The install runs off the UI thread, so every change to a control is marshalled
                // back with BeginInvoke.
                Task.Factory.StartNew(() =>
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        progressBar2.Value = random.Next(1, 6);
                    }));
                    Logger.info("closeName:" + Properties.Resources.CloseProcessName);
                    GarviDor.Update.CloseProcess(Properties.Resources.CloseProcessName);//关闭可以会造成版本冲突的应用
                                                                               //关闭客户端程序
                    GarviDor.Update.CloseProcess("DALRENORAx");

                    this.BeginInvoke(new Action(() =>
                    {
                        progressBar2.Value = random.Next(7, 18);
                    }));
                    string packageName = Properties.Resources.packName;
                     // The parent of the startup folder, e.g. a startup path of ...\Root\Updater
                     // gives ...\Root, is where the new files are copied.
                     string appPath = Directory.GetParent(Application.StartupPath).FullName;//路径跳出一层
                    string packPath = Application.StartupPath + @"\" + packageName + ".zip";
                    string unpackPath = Application.StartupPath + @"\" + packageName;

                    this.BeginInvoke(new Action(() =>
                    {
                        progressBar2.Value = random.Next(19, 30);
                    }));
                    Logger.info("packPath:" + packPath);
                    Logger.info("unpackPath:" + unpackPath);
                    Logger.info("appPath:" + appPath);


                    #region 解压
                    string path = Application.StartupPath;
                    // CopyDirectory below reads from unpackPath, so extracting into the startup
                    // folder has to produce a folder named after the package.
                    ZipHelper.UnZip(packPath, path);
                    #endregion


                    this.BeginInvoke(new Action(() =>
                    {
                        progressBar2.Value = random.Next(41, 65);
                    }));
                    Logger.info("1");



                    // If copying or cleanup fails, the error is logged, the form is closed
                    // synchronously on the UI thread and the process exits. The version file is
                    // then left unchanged and the main program is not started.
                    try
                    {
                        ZipHelper.CopyDirectory(unpackPath, appPath);
                        this.BeginInvoke(new Action(() =>
                        {
                            progressBar2.Value = random.Next(66, 77);
                        }));
                        Logger.info("2");

                        File.Delete(packPath);
                        Logger.info("3");
                        this.BeginInvoke(new Action(() =>
                        {
                            progressBar2.Value = random.Next(78, 82);
                        }));
                        ZipHelper.DeleteFolder(unpackPath);
                        this.BeginInvoke(new Action(() =>
                        {
                            progressBar2.Value = random.Next(83, 91);
                        }));

                        Logger.info("4");
                        System.IO.Directory.Delete(unpackPath, true);
                        Logger.info("5");
                        this.BeginInvoke(new Action(() =>
                        {
                            progressBar2.Value = random.Next(92, 99);
                        }));
                        Logger.info("6");

                    }
                    catch (Exception error)
                    {
                        Logger.error(error.Message);
                        this.Invoke(new Action(() => Close()));
                        Environment.Exit(0);

                    }
        
                    this.BeginInvoke(new Action(() =>
                    {
                        progressBar2.Value = 100;
                    }));
                    // A 700–1199 ms pause keeps the full bar visible before the window hides.
                    Thread.Sleep(random.Next(700, 1200));
                    this.BeginInvoke(new Action(() =>
                    {
                        Hide();
                    }));
                    Logger.info("7");
                    CusMessageBox.Show(Properties.Resources.NewVersion, Properties.Resources.UpdateSuccess);

                    // Any failure while recording the version or starting the main program is
                    // shown, logged and ends the process.
                    try
                    {


                        // The version element gets the "serverV" setting's value, not a value read
                        // from the package.
                        string file = appPath + @"\GarviDor\LocalVersion.xml";//版本文件路径
                        XElement xe = XElement.Load(file);
                        string serverVersion = AccessAppSettings.getSettings("serverV");
                        Logger.info("最新版本：" + serverVersion);
                        xe.Element("version").SetValue(serverVersion);//直接修改内存中的xelement对象
                        xe.Save(file);//往文件中保存新版本号


                        Logger.info("已经更新本地版本：" + serverVersion);

                        // The main executable is launched from appPath, and the updater then exits
                        // whether or not that program keeps running.
                        Process p = new Process();
                        String appfile = appPath + @"\EvmeRix.exe";//主程序运行路径
                        p.StartInfo.FileName = appfile;

                        Logger.info("主程序路径:" + appPath);
                        p.Start();


                    }
                    catch (Exception ex)
                    {
                        CusMessageBox.Show("错误", ex.Message);

                        Logger.error("更新重启出错", ex);
                        Environment.Exit(0);
                    }
                    //关闭更新进程
                    Environment.Exit(0);

                });
            }
            else
            {
                CusMessageBox.Show(Properties.Resources.NewVersion, Properties.Resources.DownLoadFail);
                Environment.Exit(0);
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.BeginInvoke(new Action(() =>
            {
                this.progressBar1.Minimum = 0;
                // WebClient reports -1 as the total when the size is unknown. Taking the larger of
                // the total and the bytes received keeps Value within Maximum: a total of -1 with
                // 500 bytes received gives Maximum 500 and Value 500.
                this.progressBar1.Maximum = (int)Math.Max(e.TotalBytesToReceive, e.BytesReceived);
                this.progressBar1.Value = (int)e.BytesReceived;
                this.label1.Text = e.ProgressPercentage + "%";

                progressBar2.Value = e.ProgressPercentage;
            }));
        }




        private void splitContainer1_Panel1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.isMouseDown = true;
                // Both positions are in screen coordinates, so later moves can be measured from
                // them regardless of where the cursor sits inside the panel.
                this.FormLocation = this.Location;     //记录窗体相对于屏幕位置  
                this.mouseOffset = Control.MousePosition; //记录鼠标此刻位置  
            }
        }

        private void splitContainer1_Panel1_MouseMove(object sender, MouseEventArgs e)
        {

            int _xOffset = 0;
            int _yOffset = 0;

            if (this.isMouseDown)
            {
                Point pt = Control.MousePosition;     //计算移动时鼠标位置  
                _xOffset = this.mouseOffset.X - pt.X; //鼠标窗体的移动量  
                _yOffset = this.mouseOffset.Y - pt.Y;
                // Example: pressed at (500,300) with the form at (100,100); at (520,310) the
                // offsets are -20 and -10, which moves the form to (120,110).
                this.Location = new Point(this.FormLocation.X - _xOffset, this.FormLocation.Y - _yOffset);//窗体移动  
            }
        }

        private void splitContainer1_Panel1_MouseUp(object sender, MouseEventArgs e)
        {
            this.isMouseDown = false;
        }

 

    }
}
