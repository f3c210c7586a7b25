/*
 * Fills a non-virtual ListView's Items collection from a SAFEARRAY held in the base class. The
 * DataSource, ColumnData and ListData setters let the base swap the array and then call
 * _InitDataSource. That method reports the column count through ColumnChanging, loads rows with
 * _LoadListData between BeginUpdate and EndUpdate, and raises ColumnChanged. AddItem and
 * RemoveItem forward to the base, drop the cached column array, and then insert or remove the
 * matching ListViewItem.
 */
using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace FensaFen
{
    unsafe partial class ListViewDataSource : ListViewDataSourceBase
    {
        #region constructor
        public ListViewDataSource(System.Windows.Forms.ListView pParent) : base(pParent)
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
                // Runs even when the same pointer is reassigned, so assigning the current array
                // reloads the list.
                this._InitDataSource();
            }
        }

        public override tagSAFEARRAY* ColumnData
        {
            get { return base.ColumnData; }
            set 
            {
                base.ColumnData = value;
                this._InitDataSource();
            }
        }

        public override tagSAFEARRAY* ListData
        {
            get { return base.ListData; }
            set
            {
                base.ListData = value;
                this._InitDataSource();
            }
        }
        #endregion

        #region methods
        public override void AddItem(uint index, ushort* text)
        {
            base.AddItem(index, text);
            // The cached column view no longer matches after an insert, so it is freed here and
            // rebuilt by the next ColumnData read.
            ClearColumnsCover();
            // An index equal to Items.Count appends, a smaller one inserts, and a larger one
            // leaves the view unchanged.
            if(m_pListView.Items.Count == (int)index)
                m_pListView.Items.Add(new string((char*)text));
            else if(m_pListView.Items.Count>(int)index)
                m_pListView.Items.Insert((int)index, new string((char*)text));
        }

        public override void RemoveItem(uint index)
        {
            base.RemoveItem(index);

            if(m_pColumns!=null)
            {
                uint nSize = Module1._eatgetElemSize(m_pColumns);
                uint nItems = m_pColumns->cDims==1?nSize:nSize/m_pColumns->rgsabound.cElements;
                if(nItems>0)
                {
                    // Destroys one block of 16-byte elements before the column array is freed.
                    // With 12 elements and 3 in the first bound, nItems is 4, so index 2 starts at
                    // byte 4*2*16 = 128 and clears the elements at 128, 144, 160 and 176.
                    int cbCapacity = (int)nItems*(int)index*16;
                    do
                    {
                        --nItems;
                        Module1._eatdestroyvariant((void*)((byte*)m_pColumns->pvData+cbCapacity));
                        cbCapacity+=16;
                    }
                    while(nItems>0);
                }
                ClearColumnsCover();
            }
            if(m_pListView.Items.Count>(int)index)
                m_pListView.Items.RemoveAt((int)index);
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
            // After a successful unlock pvData is set to null, so ClearDataSourceCover frees only
            // the array descriptor and not the element buffer.
            if(pDataSource!=null && pDataSource->pvData!=null && Module1._eatunlocksaarray(pDataSource)>=0)
                m_pDataSource->pvData = null;
            ClearDataSourceCover();
            ClearColumnsCover();
        }

        private void _InitDataSource()
        {
            // 255 is what reaches ColumnChanging when there is no array or no data buffer.
            uint nColumns = 255;
            m_pListView.BeginUpdate();
            tagSAFEARRAY* pDataSource = m_pDataSource;
            if(pDataSource!=null && pDataSource->pvData!=null)
                nColumns = pDataSource->cDims==1?1:pDataSource->rgsabound.cElements;
            // ColumnChanging is invoked without a null check, so a handler must be attached before
            // any data is assigned.
            ColumnChanging.Invoke((int)nColumns);
            _LoadListData();
            m_pListView.EndUpdate();

            if(this.ColumnChanged!=null)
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
