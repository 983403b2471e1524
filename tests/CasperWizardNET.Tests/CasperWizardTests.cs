/*
 * Tests the private routines of CasperWizard that copy managed options into native Wizard
 * structures, read purchase results back, and release task-memory strings and bitmaps. Each test
 * binds a routine by name with Bind, builds a native struct on the stack, passes its address, and
 * then checks the struct's fields or its raw bytes. xUnit creates a new instance for each test, so
 * every test gets its own CasperWizard, which Dispose releases. NewString fills pointer slots with
 * strings from the wizard's own ToCharPointer.
 */
namespace CasperWizardNET.Tests
{
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Text;
    using Xunit;

    // The routines are private, so each is bound on a real CasperWizard through a delegate with
    // pointer parameters.
    public unsafe class CasperWizardTests : IDisposable
    {
        private delegate void CreateOptions2(Wizard.CasperOptions2* pWizardOptions, CasperOptions2 pOptions);
        private delegate void ReturnPurchase(Wizard.CasperPurchase* pWizardPurchase, CasperPurchase pPurchase);
        private delegate sbyte* ToCharPointer(string strValue);
        private delegate void DestroyPurchase(Wizard.CasperPurchase* pWizardPurchase);
        private delegate void DestroyOptions(Wizard.CasperOptions* pWizardOptions);
        private delegate void DestroyOptions2(Wizard.CasperOptions2* pWizardOptions);
        private delegate void DestroyStrings(Wizard.CasperStrings* pWizardStrings);
        private delegate void DestroyFieldDefaults(Wizard.CasperFieldDefaults* pWizardFields);

        private readonly CasperWizard _wizard = new CasperWizard();

        public void Dispose() => _wizard.Dispose();

        /// <summary>
        /// GetMethod returns null for an unknown name, and CreateDelegate then throws, so a renamed
        /// routine makes the test fail rather than pass unnoticed.
        /// </summary>
        private T Bind<T>(string name) where T : Delegate =>
            (T)Delegate.CreateDelegate(typeof(T), _wizard,
                typeof(CasperWizard).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic));

        /// <summary>
        /// The pointer is cast to long because the native structs declare every string slot as
        /// long.
        /// </summary>
        private long NewString() => (long)Bind<ToCharPointer>("ToCharPointer")("text");

        /// <summary>
        /// Checks size bytes starting at p, so a whole struct can be checked at once, including its
        /// fixed arrays and any padding.
        /// </summary>
        private static bool AllZero(void* p, int size)
        {
            for (var i = 0; i < size; i++)
            {
                if (((byte*)p)[i] != 0) return false;
            }
            return true;
        }

        [Fact]
        public void CreateCasperOptions2CopiesEachOptionToItsOwnField()
        {
            var create = Bind<CreateOptions2>("CreateCasperOptions2");
            foreach (var first in new[] { true, false })
            {
                // The fields the managed options lack are preset to nonzero values. The asserts
                // expect nUseFiles and both timers to be cleared to 0, while hBitmap keeps 7
                // because no managed image is given.
                var native = new Wizard.CasperOptions2 { hBitmap = 7, nUseFiles = 1, nTimerInputDialog = 2, nTimerCreditCardSuccess = 3 };
                create(&native, new CasperOptions2
                {
                    bAcceptCreditCard = first, bAcceptSerialNumber = !first, bAcceptMasterCard = first,
                    bAcceptVisa = !first, bAcceptPayPal = first, bAcceptAmericanExpress = !first,
                    bSkipPurchaseSummary = first, nFlags = 0x25,
                });
                // Running the loop with first true and then false alternates every flag, so a
                // value copied into a neighbouring field is caught. For first true, the expected
                // row is 1,0,1,0,1,0,1.
                int on = first ? 1 : 0, off = 1 - on;
                Assert.Equal(new[] { on, off, on, off, on, off, on },
                    new[] { native.bAcceptCreditCard, native.bAcceptSerial, native.bAcceptMasterCard, native.bAcceptVisa,
                            native.bAcceptPayPal, native.bAcceptAMEX, native.bSkipPurchaseSummary });
                Assert.Equal(0x25, native.nFlags);
                Assert.Equal(new[] { 0, 0, 0 }, new[] { native.nUseFiles, native.nTimerInputDialog, native.nTimerCreditCardSuccess });
                Assert.Equal(7, native.hBitmap);
            }
        }

        [Fact]
        public void CreateCasperOptions2WritesNothingForANullArgument()
        {
            var create = Bind<CreateOptions2>("CreateCasperOptions2");
            // The nonzero sentinels show that a null managed object leaves the struct untouched,
            // and the call with a null native pointer must not throw.
            var native = new Wizard.CasperOptions2 { bAcceptVisa = 5, nUseFiles = 6 };
            create(&native, null);
            create(null, new CasperOptions2 { bAcceptVisa = true });
            Assert.Equal(new Wizard.CasperOptions2 { bAcceptVisa = 5, nUseFiles = 6 }, native);
        }

        [Fact]
        public void ReturnCasperPurchaseReadsTheCharacterArrays()
        {
            var purchase = new Wizard.CasperPurchase();
            // The explicit terminator marks where each string ends; the rest of each 256-byte
            // array stays zero from default initialization.
            var key = Encoding.ASCII.GetBytes("SITE-42\0");
            var message = Encoding.ASCII.GetBytes("Card declined\0");
            for (var i = 0; i < key.Length; i++) purchase.cSiteKey[i] = key[i];
            for (var i = 0; i < message.Length; i++) purchase.cErrorMessage[i] = message[i];
            var result = new CasperPurchase();
            Bind<ReturnPurchase>("ReturnCasperPurchase")(&purchase, result);
            Assert.Equal("SITE-42", result.strSiteKey);
            Assert.Equal("Card declined", result.strErrorMessage);
        }

        [Fact]
        public void ToCharPointerGivesATerminatedStringOrNull()
        {
            var toCharPointer = Bind<ToCharPointer>("ToCharPointer");
            var p = toCharPointer("abc");
            // The codes 97, 98 and 99 followed by 0 show a null-terminated ANSI copy, which the
            // test then frees itself.
            Assert.Equal(new sbyte[] { 97, 98, 99, 0 }, new[] { p[0], p[1], p[2], p[3] });
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem((IntPtr)p);
            // Both null and the empty string are expected to give a null pointer rather than an
            // allocation.
            Assert.True(toCharPointer(null) == null);
            Assert.True(toCharPointer("") == null);
        }

        // Each Destroy method is called twice: a missed field fails the check, a double free
        // crashes the run.
        [Fact]
        public void DestroyMethodsFreeAndZeroEveryField()
        {
            // Only some slots are filled, such as nKey[0] and bitsOption[1]; the final byte check
            // needs both the filled and the empty slots to end up zero.
            var purchase = new Wizard.CasperPurchase { cKeyCode = NewString(), bitsSerialNumber = NewString() };
            purchase.nKey[0] = NewString();
            purchase.bitsOption[1] = NewString();
            // hBitmap is not a string, but the byte check below still expects DestroyCasperOptions
            // to reset it to 0.
            var options = new Wizard.CasperOptions
            {
                strFileName = NewString(), strDirectory = NewString(), strExecutable = NewString(),
                pstrExtractDialogTitle = NewString(), pstrExtractMessage = NewString(), hBitmap = 9,
            };
            var strings = new Wizard.CasperStrings();
            var fields = new Wizard.CasperFieldDefaults();
            for (var i = 0; i < 118; i++) strings.Strings[i] = NewString();
            // The struct is walked as a flat array of longs: 16 named fields plus 10
            // UserRequestText slots, 26 in all.
            for (var i = 0; i < sizeof(Wizard.CasperFieldDefaults) / sizeof(long); i++) ((long*)&fields)[i] = NewString();

            for (var call = 0; call < 2; call++)
            {
                Bind<DestroyPurchase>("DestroyCasperPurchase")(&purchase);
                Bind<DestroyOptions>("DestroyCasperOptions")(&options);
                Bind<DestroyStrings>("DestroyCasperStrings")(&strings);
                Bind<DestroyFieldDefaults>("DestroyCasperFieldDefaults")(&fields);
            }
            Assert.True(AllZero(&purchase, sizeof(Wizard.CasperPurchase)));
            Assert.True(AllZero(&options, sizeof(Wizard.CasperOptions)));
            Assert.True(AllZero(&strings, sizeof(Wizard.CasperStrings)));
            Assert.True(AllZero(&fields, sizeof(Wizard.CasperFieldDefaults)));
        }

        [Fact]
        public void DestroyCasperOptions2ReleasesTheBitmapFromCreateCasperOptions2()
        {
            var native = new Wizard.CasperOptions2();
            // The managed Bitmap is disposed before the checks, so the native handle must still be
            // set after the image is gone.
            using (var image = new Bitmap(4, 4))
            {
                Bind<CreateOptions2>("CreateCasperOptions2")(&native, new CasperOptions2 { hBitmap = image });
            }
            Assert.NotEqual(0, native.hBitmap);
            Bind<DestroyOptions2>("DestroyCasperOptions2")(&native);
            Assert.Equal(0, native.hBitmap);
        }
    }
}
