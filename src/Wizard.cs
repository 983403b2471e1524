namespace Wizard
{
    /// <summary>
    /// Native purchase options. The boolean options are integers, 1 or 0; hBitmap is a GDI bitmap
    /// handle.
    /// </summary>
    public struct CasperOptions2
    {
        public int hBitmap;
        public int bAcceptCreditCard;
        public int bAcceptSerial;
        public int bAcceptMasterCard;
        public int bAcceptVisa;
        public int bAcceptPayPal;
        public int bAcceptAMEX;
        public int bSkipPurchaseSummary;
        public int nFlags;
        public int nUseFiles;
        public int nTimerInputDialog;
        public int nTimerCreditCardSuccess;
    }

    /// <summary>
    /// Native options. Each string field holds a task-memory pointer to a null-terminated ANSI
    /// string, so it is as wide as a pointer on 64-bit machines too.
    /// </summary>
    public struct CasperOptions
    {
        public long strFileName;
        public long strDirectory;
        public long strExecutable;
        public long pstrExtractDialogTitle;
        public long pstrExtractMessage;
        public int hBitmap;
    }

    /// <summary>
    /// Native purchase result: cSiteKey and cErrorMessage are null-terminated ANSI character arrays;
    /// the other fields hold task-memory pointers.
    /// </summary>
    public unsafe struct CasperPurchase
    {
        public fixed byte cSiteKey[256];
        public fixed byte cErrorMessage[256];
        public long cKeyCode;
        public fixed long nKey[1];
        public fixed long bitsOption[2];
        public long bitsSerialNumber;
    }

    public struct CasperInputItem
    {
    }

    /// <summary>
    /// Native string table: each slot holds a task-memory pointer.
    /// </summary>
    public unsafe struct CasperStrings
    {
        public fixed long Strings[118];
    }

    /// <summary>
    /// Native default values of the wizard's fields: each holds a task-memory pointer.
    /// </summary>
    public unsafe struct CasperFieldDefaults
    {
        public long Email;
        public long FirstName;
        public long LastName;
        public long BillingAddress;
        public long City;
        public long State;
        public long Zip;
        public long Country;
        public long CreditCardWithLength;
        public long Expires;
        public long ExpireMonth;
        public long ExpireYear;
        public long SecurityCode;
        public long SerialNumber;
        public long UserFirstLastName;
        public long Comments;
        public fixed long UserRequestText[10];
    }

    public struct CasperPersonalRequiredBits
    {
    }
}
