/*
 * Points a ListView at a grouping source, binds group headers to each group's DisplayName and,
 * only when showJumpList is true, the jump list to ShortName, then enables grouping.
 */
using Xamarin.Forms;

namespace MivoTro.Core
{
    public static class ListViewItemGroupingSourceExtension
    {
        public static void SetItemGroupingSource(this ListView listView, IListViewItemGroupingSource itemGroupingSource, bool showJumpList)
        {
            listView.ItemsSource = itemGroupingSource;

            // Binding group display name.
            listView.GroupDisplayBinding = new Binding("DisplayName");

            if (showJumpList)
            {
                listView.GroupShortNameBinding = new Binding("ShortName");
            }

            listView.IsGroupingEnabled = true;
        }
    }
}
