using System.Windows.Forms;

namespace FensaFen
{
    unsafe partial class ListViewDataSource
    {
        // One ListView item per row of the data, with a sub-item per further column.
        private void _LoadListData()
        {
            m_pListView.Items.Clear();
            uint nRows = _Rows(m_pDataSource);
            for (uint row = 0; row < nRows; row++)
            {
                ListViewItem item = new ListViewItem();
                GetItems(row, item);
                m_pListView.Items.Add(item);
            }
        }
    }
}
