namespace GarviDor.Properties {
    /// <summary>
    ///   用于查找本地化字符串等的强类型资源类。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GarviDor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   对当前线程的 CurrentUICulture 属性进行
        ///   重写。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查找类似 CJYMAINAGENTProcess_Daemon.exe 的本地化字符串。
        /// </summary>
        internal static string CloseProcessName {
            get {
                return ResourceManager.GetString("CloseProcessName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 下载失败,请检查网络稍候重试 的本地化字符串。
        /// </summary>
        internal static string DownLoadFail {
            get {
                return ResourceManager.GetString("DownLoadFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 下载成功 的本地化字符串。
        /// </summary>
        internal static string DownLoadSuccess {
            get {
                return ResourceManager.GetString("DownLoadSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 发现新版本,是否更新? 的本地化字符串。
        /// </summary>
        internal static string HasNewVersion {
            get {
                return ResourceManager.GetString("HasNewVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap loading {
            get {
                object obj = ResourceManager.GetObject("loading", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Icon 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Icon logo {
            get {
                object obj = ResourceManager.GetObject("logo", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 检测到新版本,请检查 的本地化字符串。
        /// </summary>
        internal static string NewVersion {
            get {
                return ResourceManager.GetString("NewVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 CJYMAINAGENT.zip 的本地化字符串。
        /// </summary>
        internal static string packName {
            get {
                return ResourceManager.GetString("packName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 更新失败,请手动更新(更新包路径:update/CJYMAINAGENT.zip) 的本地化字符串。
        /// </summary>
        internal static string UpdateFail {
            get {
                return ResourceManager.GetString("UpdateFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 更新成功,请重启客户端 的本地化字符串。
        /// </summary>
        internal static string UpdateSuccess {
            get {
                return ResourceManager.GetString("UpdateSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap 关闭 {
            get {
                object obj = ResourceManager.GetObject("关闭", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
