/*
 * Converts managed wizard settings into unmanaged Wizard structures, reads text back out of them,
 * and releases the native memory and GDI handles those structures hold. CreateCasperOptions2 fills
 * a native options structure from a managed CasperOptions2, and ReturnCasperPurchase copies
 * zero-terminated text from a native purchase structure into a managed CasperPurchase.
 * ToCharPointer allocates zero-terminated buffers with Marshal.AllocCoTaskMem, whose matching
 * release, Marshal.FreeCoTaskMem, is what the Destroy methods use for text and key fields. The
 * Destroy methods release bitmap handles through the GDI DeleteObject instead. After releasing a
 * field, each Destroy method resets it to 0, so calling it again releases nothing twice.
 */
namespace CasperWizardNET
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;

    public class CasperWizard
    {
        #region DLL Imports

        /// <summary>
        /// Releases a GDI object such as the bitmap handle from Bitmap.GetHbitmap. The garbage
        /// collector does not reclaim these handles, so each one stored in a native options
        /// structure must pass through here.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #endregion

        private unsafe void* _hLibrary;

        ///<summary>
        ///Procedure    : CasperWizard - Constructor
        ///Description  : Constructor
        ///Paramters    : None 
        ///Notes        : None
        ///Returns      : None
        ///</summary>
        public CasperWizard()
        {
            unsafe
            {
                _hLibrary = null;
            }
        }


        /// <summary>
        /// Writes the managed settings into the native structure in place. Nothing happens if
        /// either argument is null. The caller owns the structure and must later call
        /// DestroyCasperOptions2 on it to release the bitmap handle created here.
        /// </summary>
        private unsafe void CreateCasperOptions2(Wizard.CasperOptions2* pWizardOptions, CasperOptions2 pOptions)
        {
            if (pWizardOptions != null && pOptions != null)
            {
                // The cast yields null when no bitmap was set, and the hBitmap check below skips
                // that case.
                var bmp = (Bitmap)pOptions.hBitmap;

                if (bmp != null)
                {
                    // GetHbitmap creates a new GDI bitmap on every call, and the native structure
                    // then holds the only reference to it. When there is no bitmap, the field
                    // keeps whatever value it already had.
                    pWizardOptions->hBitmap = bmp.GetHbitmap().ToInt32();
                }

                // The native side takes integer flags rather than bools, so true becomes 1 and
                // false becomes 0. For example, accepting Visa but not PayPal gives bAcceptVisa =
                // 1 and bAcceptPayPal = 0.
                pWizardOptions->bAcceptCreditCard = pOptions.bAcceptCreditCard ? 1 : 0;
                pWizardOptions->bAcceptSerial = pOptions.bAcceptSerialNumber ? 1 : 0;
                pWizardOptions->bAcceptMasterCard = pOptions.bAcceptMasterCard ? 1 : 0;
                pWizardOptions->bAcceptVisa = pOptions.bAcceptVisa ? 1 : 0;
                pWizardOptions->bAcceptPayPal = pOptions.bAcceptPayPal ? 1 : 0;
                pWizardOptions->bAcceptAMEX = pOptions.bAcceptAmericanExpress ? 1 : 0;
                pWizardOptions->bSkipPurchaseSummary = pOptions.bSkipPurchaseSummary ? 1 : 0;
                pWizardOptions->nFlags = pOptions.nFlags;
                // These three fields are set to 0 on every call, whatever pOptions contains.
                pWizardOptions->nUseFiles = 0;
                pWizardOptions->nTimerInputDialog = 0;
                pWizardOptions->nTimerCreditCardSuccess = 0;
            }
        }

        // Copies the character arrays of a Purchase structure
        // into the strings of a CasperPurchase object for easier use in .NET.

        private unsafe void ReturnCasperPurchase(Wizard.CasperPurchase* pWizardPurchase, CasperPurchase pPurchase)
        {
            // If either pointer or object is null, the copy is skipped and the managed strings
            // keep their previous values.
            if (pWizardPurchase != null && pPurchase != null)
            {
                // The string constructor reads bytes up to the first zero byte. The native arrays
                // must therefore contain a terminator within their bounds.
                pPurchase.strSiteKey = new string((sbyte*)pWizardPurchase->cSiteKey);
                pPurchase.strErrorMessage = new string((sbyte*)pWizardPurchase->cErrorMessage);
            }
        }

        ///<summary>
        ///Procedure    : DestroyCasperPurchase
        ///Description  : Destroys a CasperPurchase structure.
        ///Paramters    : pWizardPurchase - Pointer to a CasperPurchase structure
        ///Notes        : None
        ///Returns      : None
        ///</summary>
        private unsafe void DestroyCasperPurchase(Wizard.CasperPurchase* pWizardPurchase)
        {
            // Each field below is treated as an address from AllocCoTaskMem. A value of 0 means
            // nothing is held.
            if (pWizardPurchase != null)
            {
                // Resetting to 0 after freeing makes a repeated call skip this field instead of
                // freeing the same block twice.
                if (pWizardPurchase->cKeyCode != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardPurchase->cKeyCode));
                    pWizardPurchase->cKeyCode = 0;
                }

                // Only element 0 of nKey is released here, and the other elements are left as they
                // are.
                if (pWizardPurchase->nKey[0] != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardPurchase->nKey[0]));
                    pWizardPurchase->nKey[0] = 0;
                }

                // Only element 1 of bitsOption is released. Element 0 and any later elements are
                // untouched.
                if (pWizardPurchase->bitsOption[1] != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardPurchase->bitsOption[1]));
                    pWizardPurchase->bitsOption[1] = 0;
                }

                if (pWizardPurchase->bitsSerialNumber != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardPurchase->bitsSerialNumber));
                    pWizardPurchase->bitsSerialNumber = 0;
                }
            }
        }

        /// <summary>
        /// Releases the five text buffers and the bitmap handle of a native options structure. A
        /// null pointer does nothing, and fields that are already 0 are skipped.
        /// </summary>
        private unsafe void DestroyCasperOptions(Wizard.CasperOptions* pWizardOptions)
        {
            if (pWizardOptions != null)
            {
                if (pWizardOptions->strFileName != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardOptions->strFileName));
                    pWizardOptions->strFileName = 0;
                }

                if (pWizardOptions->strDirectory != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardOptions->strDirectory));
                    pWizardOptions->strDirectory = 0;
                }

                if (pWizardOptions->strExecutable != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardOptions->strExecutable));
                    pWizardOptions->strExecutable = 0;
                }

                if (pWizardOptions->pstrExtractDialogTitle != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardOptions->pstrExtractDialogTitle));
                    pWizardOptions->pstrExtractDialogTitle = 0;
                }

                if (pWizardOptions->pstrExtractMessage != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardOptions->pstrExtractMessage));
                    pWizardOptions->pstrExtractMessage = 0;
                }

                // The bitmap is a GDI handle rather than CoTaskMem memory, so it goes through
                // DeleteObject and not FreeCoTaskMem.
                if (pWizardOptions->hBitmap != 0)
                {
                    DeleteObject(new IntPtr(pWizardOptions->hBitmap));
                    pWizardOptions->hBitmap = 0;
                }
            }
        }

        private unsafe void DestroyCasperOptions2(Wizard.CasperOptions2* pWizardOptions)
        {
            // Combining both tests in one condition means neither a null structure nor an empty
            // handle reaches DeleteObject.
            if (pWizardOptions != null && pWizardOptions->hBitmap != 0)
            {
                DeleteObject(new IntPtr(pWizardOptions->hBitmap));
                pWizardOptions->hBitmap = 0;
            }
        }

        private unsafe void DestroyCasperInputItem(Wizard.CasperInputItem* pWizardItem)
        {
        }

        private unsafe void DestroyCasperStrings(Wizard.CasperStrings* pWizardStrings)
        {
            if (pWizardStrings != null)
            {
                var index = 0;
                // Visits slots 0 through 117 of the Strings table. Empty slots are skipped, so a
                // partly filled table is released correctly.
                while (index < 118)
                {
                    if (pWizardStrings->Strings[index] != 0)
                    {
                        Marshal.FreeCoTaskMem(new IntPtr(pWizardStrings->Strings[index]));
                        pWizardStrings->Strings[index] = 0;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Releases every default-value text field of the structure, including the ten
        /// UserRequestText slots. The same check, free and zero pattern is used, so a field that
        /// was never set, or was already released, is passed over.
        /// </summary>
        private unsafe void DestroyCasperFieldDefaults(Wizard.CasperFieldDefaults* pWizardFields)
        {
            if (pWizardFields != null)
            {
                if (pWizardFields->Email != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->Email));
                    pWizardFields->Email = 0;
                }

                if (pWizardFields->FirstName != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->FirstName));
                    pWizardFields->FirstName = 0;
                }

                if (pWizardFields->LastName != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->LastName));
                    pWizardFields->LastName = 0;
                }

                if (pWizardFields->BillingAddress != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->BillingAddress));
                    pWizardFields->BillingAddress = 0;
                }

                if (pWizardFields->City != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->City));
                    pWizardFields->City = 0;
                }

                if (pWizardFields->State != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->State));
                    pWizardFields->State = 0;
                }

                if (pWizardFields->Zip != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->Zip));
                    pWizardFields->Zip = 0;
                }

                if (pWizardFields->Country != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->Country));
                    pWizardFields->Country = 0;
                }

                if (pWizardFields->CreditCardWithLength != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->CreditCardWithLength));
                    pWizardFields->CreditCardWithLength = 0;
                }

                if (pWizardFields->Expires != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->Expires));
                    pWizardFields->Expires = 0;
                }

                if (pWizardFields->ExpireMonth != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->ExpireMonth));
                    pWizardFields->ExpireMonth = 0;
                }

                if (pWizardFields->ExpireYear != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->ExpireYear));
                    pWizardFields->ExpireYear = 0;
                }

                if (pWizardFields->SecurityCode != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->SecurityCode));
                    pWizardFields->SecurityCode = 0;
                }

                if (pWizardFields->SerialNumber != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->SerialNumber));
                    pWizardFields->SerialNumber = 0;
                }

                if (pWizardFields->UserFirstLastName != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->UserFirstLastName));
                    pWizardFields->UserFirstLastName = 0;
                }

                if (pWizardFields->Comments != 0)
                {
                    Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->Comments));
                    pWizardFields->Comments = 0;
                }

                var index = 0;
                // Visits UserRequestText slots 0 through 9, freeing only the slots that are
                // nonzero.
                while (index < 10)
                {
                    if (pWizardFields->UserRequestText[index] != 0)
                    {
                        Marshal.FreeCoTaskMem(new IntPtr(pWizardFields->UserRequestText[index]));
                        pWizardFields->UserRequestText[index] = 0;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Returns a zero-terminated copy of the string in CoTaskMem memory, which the caller must
        /// release with Marshal.FreeCoTaskMem.
        /// </summary>
        private unsafe sbyte* ToCharPointer(string strValue)
        {
            sbyte* pRetVal = null;
            // Both null and the empty string return a null pointer rather than an empty buffer. A
            // field holding that value reads as 0, which the Destroy methods skip.
            if (!string.IsNullOrEmpty(strValue))
            {
                // The size comes from the encoded byte count rather than the character count,
                // because a character may encode to more than one byte under Encoding.Default.
                var bytes = Encoding.Default.GetBytes(strValue);
                // Allocates one extra byte for the terminator. For example, "abc" encoded as 3
                // single-byte characters allocates 4 bytes, copies 3 of them, and writes 0 into
                // byte index 3.
                pRetVal = (sbyte*)Marshal.AllocCoTaskMem(bytes.Length + 1).ToPointer();
                if (pRetVal != null)
                {
                    Marshal.Copy(bytes, 0, new IntPtr(pRetVal), bytes.Length);
                    pRetVal[bytes.Length] = 0;
                }
            }
            return pRetVal;
        }

        private unsafe void DestroyCasperPersonalRequiredBits(Wizard.CasperPersonalRequiredBits* pWizardPersonalRequiredBits)
        {
        }

        #region Destructor
        ///<summary>
        ///Procedure    : Dispose
        ///Description  : Disposes the wizard; no finalizer runs for it afterwards
        ///Paramters    : None 
        ///Notes        : None
        ///Returns      : None
        ///</summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
