/*
 * A ListView subclass that adds only a parameterless constructor.
 */
using System.Windows.Forms;

namespace TordaNia
{
    class SelectableListView : ListView
    {
        public SelectableListView() {}
    }
}
