namespace CasperWizardNET
{
    using System.Drawing;

    /// <summary>
    /// Managed purchase options, copied into the native Wizard.CasperOptions2 structure.
    /// </summary>
    public class CasperOptions2
    {
        public Image hBitmap;
        public bool bAcceptCreditCard;
        public bool bAcceptSerialNumber;
        public bool bAcceptMasterCard;
        public bool bAcceptVisa;
        public bool bAcceptPayPal;
        public bool bAcceptAmericanExpress;
        public bool bSkipPurchaseSummary;
        public int nFlags;
    }
}
