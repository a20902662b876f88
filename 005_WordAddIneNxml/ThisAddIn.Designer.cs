/*
 * The designer half of ThisAddIn that VSTO generates: the Word application field, its
 * initialisation from the host, and Globals.ThisAddIn through which the ribbon and the dialog
 * reach the application.
 */
namespace WordAddIn_eN_xml
{
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Microsoft.Office.Interop.Word.Application Application;

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = (Microsoft.Office.Interop.Word.Application)this.HostApplication;
            Globals.ThisAddIn = this;
            this.InternalStartup();
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
