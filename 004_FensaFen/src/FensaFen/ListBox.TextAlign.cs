/*
 * Keeps the list's text alignment and applies it to each column header present when it is set;
 * columns added later are not changed here.
 */
using System.Windows.Forms;

namespace FensaFen
{
    public partial class ListBox
    {
        private HorizontalAlignment m_TextAlign = HorizontalAlignment.Left;

        private HorizontalAlignment GetTextAlign()
        {
            return m_TextAlign;
        }

        private void SetTextAlign(HorizontalAlignment value)
        {
            m_TextAlign = value;
            foreach (ColumnHeader column in Columns)
                column.TextAlign = value;
        }
    }
}
