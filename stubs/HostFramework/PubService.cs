// Stand-in for the invoicing host's public service object (Aisino.Framework.Plugin.Core.PubService);
// ClientProcess only holds a field of this type.
namespace Aisino.Framework.Plugin.Core
{
    public class PubService
    {
    }
}
