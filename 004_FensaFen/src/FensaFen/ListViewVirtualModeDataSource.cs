/*
 * Virtual-mode variant of the data source: the ListView keeps no items, and this class only sets
 * VirtualListSize to the array's row count and invalidates the control so rows are redrawn.
 * Setters let the base replace the array and then call _InitDataSource, which reports the column
 * count through ColumnChanging and sets the size. AddItem, RemoveItem and PutItem forward to the
 * base and then repaint, resizing only when the row count changed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace FensaFen
{
    unsafe class ListViewVirtualModeDataSource : ListViewDataSourceBase
    {
        #region constructor
        public ListViewVirtualModeDataSource(System.Windows.Forms.ListView pParent) : base(pParent)
        {
        }
        #endregion

        #region propertys
        public override tagSAFEARRAY* DataSource
        {
            get { return m_pDataSource; } 
            set
            {
                if(m_pDataSource!=value)
                {
                    ClearDataSource();
                    m_pDataSource = value;
                }
                _InitDataSource();
            }
        }

        public override tagSAFEARRAY* ColumnData
        {
            get { return base.ColumnData; }
            set 
            {
                base.ColumnData=value;
                _InitDataSource();
            }
        }

        public override tagSAFEARRAY* ListData
        {
            get { return base.ListData; }
            set
            {
                base.ListData=value;
                _InitDataSource();
            }
        }
        #endregion

        #region methods        
        public override void AddItem(uint index, ushort* text)
        {
            base.AddItem(index, text);
            tagSAFEARRAY* pDataSource = m_pDataSource;
            uint nSize = Module1._eatgetElemSize(pDataSource);
            // Rows are the element count for a vector, otherwise the count divided by rgsabound's
            // elements; 12 elements with 3 gives 4 rows. The array must not be null at this point.
            uint nItems = pDataSource->cDims==1?nSize:nSize/pDataSource->rgsabound.cElements;
            if(m_pListView.VirtualListSize!=(int)nItems)
                m_pListView.VirtualListSize = (int)nItems;
            // Repaints even when the size is unchanged, because rows already shown may have new
            // contents.
            m_pListView.Invalidate();
        }

        public override void RemoveItem(uint index)
        {
            base.RemoveItem(index);
            tagSAFEARRAY* pDataSource = m_pDataSource;
            uint nSize = Module1._eatgetElemSize(pDataSource);
            uint nItems = pDataSource->cDims==1?nSize:nSize/pDataSource->rgsabound.cElements;
            if(m_pListView.VirtualListSize!=(int)nItems)
                m_pListView.VirtualListSize = (int)nItems;
            m_pListView.Invalidate();
        }

        public override void PutItem(uint row, uint col, ushort* text)
        {
            // Cell contents change but the row count does not, so only a repaint is needed.
            base.PutItem(row, col, text);
            m_pListView.Invalidate();
        }
        #endregion

        #region =====================================================================
        #region private_methods
        private void __disposing()
        {

        }

        protected override void ClearDataSource()
        {
            tagSAFEARRAY* pDataSource = m_pDataSource;
            if(pDataSource!=null && pDataSource->pvData!=null)
            {
                // The array is destroyed here and m_pDataSource nulled, so ClearDataSourceCover
                // then skips it and only ClearColumnsCover frees anything.
                Module1._eatdestroysaarrayDataOnly(pDataSource);
                m_pDataSource = null;
            }
            ClearDataSourceCover();
            ClearColumnsCover();
        }

        private void _InitDataSource()
        {
            uint nItems = 0;
            // With no data, (int)uint.MaxValue in the default unchecked context gives -1, which is
            // what ColumnChanging receives, and VirtualListSize is set to 0.
            uint nColumns = uint.MaxValue;
            tagSAFEARRAY* pDataSource = m_pDataSource;
            if(pDataSource!=null && pDataSource->pvData!=null)
            {
                bool isVector=pDataSource->cDims==1;
                uint nSize = Module1._eatgetElemSize(pDataSource);
                nColumns = isVector?(1):pDataSource->rgsabound.cElements;
                nItems = isVector?nSize:nSize/nColumns;
            }
            m_pListView.BeginUpdate();
            ColumnChanging.Invoke((int)nColumns);
            // Set inside BeginUpdate/EndUpdate so the column change and the new size repaint
            // together.
            m_pListView.VirtualListSize = (int)nItems;
            m_pListView.EndUpdate();

            if(ColumnChanged!=null)
                ColumnChanged();
        }
        #endregion
        #endregion
        #region IDisposable 구현
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                try
                {
                    __disposing();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion
    };
}
