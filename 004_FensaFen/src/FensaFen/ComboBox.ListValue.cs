using System.Windows.Forms;

namespace FensaFen
{
    public partial class ComboBox
    {
        // The pop-up list shows its items aligned as the text box.
        private void SetTextAlign(HorizontalAlignment value)
        {
            foreach (ColumnHeader column in ListBox.Columns)
                column.TextAlign = value;
        }

        // The value of the chosen row in the given column; with no row chosen, the text typed.
        public virtual unsafe void GetValue(int column, tagTVariant* pResult)
        {
            if (ListBox.SelectedIndices.Count > 0)
                m_pListViewDataSource.GetValue(column, pResult);
            else
            {
                global::Module1.kxy(pResult);
                pResult->vt = 8;
                pResult->bstrVal = TalretecVBA.EngineMemory.AllocString(TextBox.Text);
            }
        }
    }
}
