// Namespaces that Zzsfw.InvoicesAndConfirmation.cs and Zzsfw.Refund.cs name in their usings; nothing the jobs call lives there.
namespace DALREMEX.Utils { }
namespace DALREMEX.Security { }
namespace DALREMEX.MD5 { }
namespace DALREMEX.WEBCHROME { }
