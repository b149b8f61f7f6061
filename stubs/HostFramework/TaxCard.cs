// Stand-in for the invoicing host's tax card (Aisino.FTaxBase.TaxCard), the object over the
// tax-control device. The device cannot be had: creating one stands for opening the card.
namespace Aisino.FTaxBase
{
    public class TaxCard
    {
    }
}
