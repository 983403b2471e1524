namespace CasperWizardNET
{
    /// <summary>
    /// Managed purchase result, read back from the native Wizard.CasperPurchase structure.
    /// </summary>
    public class CasperPurchase
    {
        public string strSiteKey;
        public string strErrorMessage;
    }
}
