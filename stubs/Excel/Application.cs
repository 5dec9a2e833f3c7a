// Stand-in for the Excel application object: Excel itself is not here; the workbooks are written
// by the Excel agent with NPOI, so this only holds what the screen sets.
namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public bool Visible { get; set; }
    }
}
