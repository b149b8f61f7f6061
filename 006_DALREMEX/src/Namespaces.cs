// Namespaces that Zzsfw.2.cs and Zzsfw.4.cs name in their usings; nothing the jobs call lives there.
namespace DALREMEX.Utils { }
namespace DALREMEX.Security { }
namespace DALREMEX.MD5 { }
namespace DALREMEX.WEBCHROME { }
