// Stand-in for the host shell's filtering grid (assembly Helper): a plain DataGrid, no filter row.
using System.Windows.Controls;

namespace Labs.Filtering
{
    public class FilteringDataGrid : DataGrid
    {
    }
}
