/*
 * Keeps a list's cells in a SAFEARRAY of variants, stored column by column, in step with its
 * ListView. _Columns and _Rows size the array, and _Resize rebuilds it when rows are inserted or
 * removed or the grid must grow. AddItem, RemoveItem and PutItem write text cells, and PutItem
 * also mirrors them into existing ListView items. GetValue and SetValue map the selected row to
 * and from a cell value, GetItems builds a ListView row from the array, and _InitDataSource builds
 * the array from the ListView when none was given.
 */
using System;
using System.Windows.Forms;

namespace FensaFen
{
    // The list's data: a SAFEARRAY of variants, one dimension for a single column, or two with
    // rgsabound[0] counting the columns; an element (row, col) lies at col * rows + row.
    unsafe partial class ListViewDataSourceBase
    {
        protected static uint _Columns(tagSAFEARRAY* pData)
        {
            // A null array counts as no columns; with two dimensions the first bound is the column
            // count.
            return pData == null ? 0 : pData->cDims == 1 ? 1 : pData->rgsabound.cElements;
        }

        protected static uint _Rows(tagSAFEARRAY* pData)
        {
            uint nColumns = _Columns(pData);
            // _eatgetElemSize's result divided by the column count gives the rows; zero columns
            // return zero before any division.
            return nColumns == 0 ? 0 : global::Module1._eatgetElemSize(pData) / nColumns;
        }

        protected static string _Text(tagTVariant* pValue)
        {
            // A vt whose low 12 bits equal 1 (VT_NULL) reads as empty, whatever flag bits are set.
            if ((pValue->vt & 0xFFF) == 1)
                return string.Empty;
            ushort* text;
            // A negative result gives an empty string; otherwise the returned buffer is copied
            // into a managed string before being handed to kyo.
            if (global::Module1.kyn(pValue, &text) < 0)
                return string.Empty;
            string result = new string((char*)text);
            global::Module1.kyo(text);
            return result;
        }

        protected string _Text(uint row, uint col)
        {
            tagSAFEARRAY* pData = m_pDataSource;
            // Cells out of range read as empty instead of failing.
            if (pData == null || pData->pvData == null || row >= _Rows(pData) || col >= _Columns(pData))
                return string.Empty;
            // Column-major: cell (row 2, col 1) of a 4-row array is element 1 * 4 + 2 = 6.
            return _Text((tagTVariant*)pData->pvData + col * _Rows(pData) + row);
        }

        // A new data array of the given size holding the old one's elements; rows from index on move down by shift.
        private void _Resize(uint nColumns, uint nRows, uint index, int shift)
        {
            tagSAFEARRAY* pOld = m_pDataSource;
            uint oldColumns = _Columns(pOld), oldRows = _Rows(pOld);
            // The new array has two dimensions only when it has more than one column.
            tagSAFEARRAY* pNew = global::Module1.SafeArrayCreateVector(nColumns > 1 ? 2u : 1u, nColumns, nRows);
            for (uint col = 0; col < oldColumns && col < nColumns; col++)
                for (uint row = 0; row < oldRows; row++)
                {
                    // On removal the row at index is skipped here and cleared after the copy.
                    if (shift < 0 && row == index)
                        continue;
                    // Insert at index 1 with shift 1 over 3 old rows: rows 0, 1, 2 land at 0, 2,
                    // 3, leaving new row 1 empty. With index uint.MaxValue no row moves.
                    long newRow = row >= index ? row + shift : row;
                    // Variants are copied bitwise, so their contents now belong to the new array;
                    // a row landing outside the new size is cleared instead.
                    if (newRow >= 0 && newRow < nRows)
                        *((tagTVariant*)pNew->pvData + col * nRows + newRow) = *((tagTVariant*)pOld->pvData + col * oldRows + row);
                    else
                        global::Module1.kxy((tagTVariant*)pOld->pvData + col * oldRows + row);
                }
            // Clears the removed row's cell in each old column.
            if (shift < 0 && pOld != null)
                for (uint col = 0; col < oldColumns; col++)
                    global::Module1.kxy((tagTVariant*)pOld->pvData + col * oldRows + index);
            if (pOld != null)
            {
                // The old data block is freed and pvData set to null before the descriptor is
                // handed to _eatfreesaarrayData.
                global::Module1.free(pOld->pvData);
                pOld->pvData = null;
                global::Module1._eatfreesaarrayData(pOld);
            }
            m_pDataSource = pNew;
        }

        private static void _SetText(tagTVariant* pValue, ushort* text)
        {
            // The old content is cleared first; then the cell becomes a BSTR (vt 8) that kyh makes
            // from the text.
            global::Module1.kxy(pValue);
            pValue->vt = 8;
            pValue->bstrVal = global::Module1.kyh(text);
        }

        public virtual void AddItem(uint index, ushort* text)
        {
            uint nRows = _Rows(m_pDataSource);
            // At least one column, and as many as the wider of the array and the ListView's
            // headers.
            uint nColumns = Math.Max(Math.Max(_Columns(m_pDataSource), (uint)m_pListView.Columns.Count), 1u);
            // An index equal to the row count appends; anything beyond is ignored.
            if (index > nRows)
                return;
            _Resize(nColumns, nRows + 1, index, 1);
            // Offset index is column 0's cell of the new row; the row's other columns stay empty.
            _SetText((tagTVariant*)m_pDataSource->pvData + index, text);
        }

        public virtual void RemoveItem(uint index)
        {
            uint nRows = _Rows(m_pDataSource);
            // An index out of range does nothing.
            if (index < nRows)
                _Resize(_Columns(m_pDataSource), nRows - 1, index, -1);
        }

        public virtual void PutItem(uint row, uint col, ushort* text)
        {
            uint nRows = _Rows(m_pDataSource), nColumns = _Columns(m_pDataSource);
            if (row >= nRows || col >= nColumns)
                _Resize(Math.Max(nColumns, col + 1), Math.Max(nRows, row + 1), uint.MaxValue, 0);
            // Read again because the resize may have changed the row count the column-major offset
            // uses.
            nRows = _Rows(m_pDataSource);
            _SetText((tagTVariant*)m_pDataSource->pvData + col * nRows + row, text);
            ClearColumnsCover();
            // In virtual mode there are no stored items to update; otherwise a row already shown
            // gets empty sub-items added up to the column.
            if (!m_pListView.VirtualMode && row < m_pListView.Items.Count)
            {
                ListViewItem item = m_pListView.Items[(int)row];
                while (item.SubItems.Count <= col)
                    item.SubItems.Add(string.Empty);
                item.SubItems[(int)col].Text = new string((char*)text);
            }
        }

        private int _SelectedRow()
        {
            if (m_pListView.SelectedIndices.Count > 0)
                return m_pListView.SelectedIndices[0];
            // Falls back to the focused item when nothing is selected; -1 when there is neither.
            return m_pListView.FocusedItem != null ? m_pListView.FocusedItem.Index : -1;
        }

        // Column 0 is the chosen row's index; columns from 1 on its cells. Null when no row is chosen.
        public virtual void GetValue(int column, tagTVariant* pResult)
        {
            int row = _SelectedRow();
            // The result is cleared first so every branch leaves a defined variant; vt 1 is null
            // and vt 3 a 4-byte integer.
            global::Module1.kxy(pResult);
            if (row < 0)
                pResult->vt = 1;
            else if (column == 0)
            {
                pResult->vt = 3;
                pResult->lVal = row;
            }
            else if (m_pDataSource != null && column <= _Columns(m_pDataSource) && row < _Rows(m_pDataSource))
                global::Module1.kxz(pResult, (tagTVariant*)m_pDataSource->pvData + (uint)(column - 1) * _Rows(m_pDataSource) + (uint)row);
            else
                pResult->vt = 1;
        }

        // Chooses the first row whose cell in the column shows the text (column 0: the text is the row's index).
        public virtual bool SetValue(int column, ushort* text)
        {
            string value = new string((char*)text);
            int found = -1;
            if (column == 0)
            {
                // Column 0 takes the text as a row index; text that is not a number, a negative
                // number or one past the items selects nothing.
                if (!int.TryParse(value, out found) || found >= m_pListView.Items.Count)
                    found = -1;
            }
            else
                for (uint row = 0; row < _Rows(m_pDataSource) && found < 0; row++)
                    if (_Text(row, (uint)(column - 1)) == value)
                        found = (int)row;
            // The old selection is cleared even when nothing matches, so a failed SetValue leaves
            // no row selected.
            m_pListView.SelectedIndices.Clear();
            if (found < 0)
                return false;
            m_pListView.SelectedIndices.Add(found);
            m_pListView.FocusedItem = m_pListView.Items[found];
            return true;
        }

        public virtual void GetItems(uint index, ListViewItem item)
        {
            // At least one column, so a missing array still gives an item with empty text.
            uint nColumns = Math.Max(_Columns(m_pDataSource), 1u);
            item.Text = _Text(index, 0);
            for (uint col = 1; col < nColumns; col++)
                item.SubItems.Add(_Text(index, col));
        }

        protected tagSAFEARRAY* CopyInitData(tagSAFEARRAY* source)
        {
            return global::Module1.SafeArrayCopy(source);
        }

        // The same cells with rows and columns swapped.
        protected tagSAFEARRAY* _ChangeTransposition(tagSAFEARRAY* source)
        {
            if (source == null)
                return null;
            uint nColumns = _Columns(source), nRows = _Rows(source);
            // Bounds swapped: source cell (row r, col c) becomes result cell (row c, col r),
            // element r * nColumns + c, since the result has nColumns rows.
            tagSAFEARRAY* result = global::Module1.SafeArrayCreateVector(nRows > 1 ? 2u : 1u, nRows, nColumns);
            for (uint col = 0; col < nColumns; col++)
                for (uint row = 0; row < nRows; row++)
                    global::Module1.kxz((tagTVariant*)result->pvData + row * nColumns + col, (tagTVariant*)source->pvData + col * nRows + row);
            return result;
        }

        // The list's cells as they stand in the ListView, when no array was handed in.
        private void _InitDataSource()
        {
            // Sized from the ListView, with one column even when there are no headers.
            uint nColumns = (uint)Math.Max(m_pListView.Columns.Count, 1), nRows = (uint)m_pListView.Items.Count;
            tagSAFEARRAY* pData = global::Module1.SafeArrayCreateVector(nColumns > 1 ? 2u : 1u, nColumns, nRows);
            for (uint row = 0; row < nRows; row++)
            {
                ListViewItem item = m_pListView.Items[(int)row];
                // Items with fewer sub-items leave the remaining cells unset; fixed pins each
                // string while _SetText reads it.
                for (uint col = 0; col < nColumns && col < item.SubItems.Count; col++)
                    fixed (char* text = item.SubItems[(int)col].Text)
                        _SetText((tagTVariant*)pData->pvData + col * nRows + row, (ushort*)text);
            }
            m_pDataSource = pData;
        }
    }
}
