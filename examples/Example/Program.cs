/*
 * Creates a CasperWizard, disposes it at once, then reports both steps on the console.
 */
namespace Example
{
    using System;
    using CasperWizardNET;

    internal static class Program
    {
        private static void Main()
        {
            var wizard = new CasperWizard();
            wizard.Dispose();
            Console.WriteLine("Created a CasperWizard and disposed it.");
        }
    }
}
