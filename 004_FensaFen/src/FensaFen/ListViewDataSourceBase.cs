/*
 * Owns two native SAFEARRAY pointers for a ListView: m_pDataSource in list layout, and m_pColumns,
 * a transposed copy built with _ChangeTransposition. ListData and ColumnData copy the incoming
 * array with CopyInitData before freeing the old arrays, while DataSource adopts the given pointer
 * itself. The getters build data lazily through _InitDataSource when nothing is loaded but the
 * ListView already has columns. Holders of ColumnChanging and ColumnChanged learn the column
 * count, and Dispose frees both arrays and drops the ListView and the handlers.
 */
using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace FensaFen
{
    unsafe partial class ListViewDataSourceBase : IListViewDataSource, IDisposable
    {
        #region constructor
        public ListViewDataSourceBase(System.Windows.Forms.ListView pParent)
        {
            m_pListView = pParent;
            m_pDataSource = null;
            m_pColumns = null;
            ColumnChanging = null;
            ColumnChanged = null;
        }
        #endregion
        
        #region propertys
        public virtual tagSAFEARRAY* DataSource
        {
            get { return m_pDataSource; } 
            set
            {
                // A new pointer frees both current arrays and is then stored without copying, so
                // this object owns it and frees it on the next replacement or on Dispose.
                if(m_pDataSource!=value)
                {
                    ClearDataSource();
                    m_pDataSource = value;
                }
            }
        }

        public virtual tagSAFEARRAY* ColumnData
        {
            get { return _GetColumnsData(); }
            set
            {
                // The value is compared with m_pDataSource, the list-layout array, not with the
                // cached column array.
                if(m_pDataSource!=value)
                {
                    // The copy is taken before ClearDataSource, so the data survives even if value
                    // is the column array about to be freed.
                    tagSAFEARRAY* pColumnData = value!=null ? CopyInitData(value) : null;
                    ClearDataSource();

                    if(value!=null)
                    {
                        m_pColumns = pColumnData;
                        // The copy stays as m_pColumns and its transposition becomes the list
                        // data, so both arrays are filled at once.
                        m_pDataSource = _ChangeTransposition(pColumnData);
                    }
                    else
                        m_pDataSource = null;
                }
            }
        }

        public virtual tagSAFEARRAY* ListData
        {
            get { return _GetDataSource(); }
            set
            {
                if(m_pDataSource!=value)
                {
                    tagSAFEARRAY* pListData = value!=null ? CopyInitData(value) : null;
                    ClearDataSource();
                    m_pDataSource = pListData;
                }
            }
        }

        public virtual int DataSourceColumns
        {
            get
            {
                tagSAFEARRAY* pDataSource = m_pDataSource;
                int lRet = 0;
                if(pDataSource!=null)
                    lRet = pDataSource->cDims==1?1:(int)pDataSource->rgsabound.cElements;

                return lRet;
            }
        }
        #endregion

        #region methods
        public virtual int GetColumnItems(int col, int row, TalretecVBA.tagTVariant* pResult)
        {
            uint nColsRowsCount = 0;
            tagSAFEARRAY* pDataSource = m_pDataSource;
            // pDataSource is dereferenced without a check, so a data source must be set before
            // this is called.
            uint nSize = Module1._eatgetElemSize(pDataSource);

            if(pDataSource->cDims!=1)
                nColsRowsCount = nSize/pDataSource->rgsabound.cElements;
            else
                nColsRowsCount = nSize;
		
            // The flat index is the per-block count times col plus row. 12 elements with 3 in
            // rgsabound give 4 per block, so col 2, row 1 reads element 9; a negative row returns
            // 0 without reading.
            if(row>-1)
                return Module1._eatgetVariantElement(m_pDataSource,nColsRowsCount*(uint)col+(uint)row,pResult);
            return 0;
        }

        public virtual int GetRowsItems(int col, int row, TalretecVBA.tagTVariant* pResult)
        {
            uint nColsRowsCount = 0;
            tagSAFEARRAY* pDataSource = m_pDataSource;
            uint nSize = Module1._eatgetElemSize(pDataSource);

            if(pDataSource->cDims!=1)
                nColsRowsCount = nSize/pDataSource->rgsabound.cElements;
            else
                nColsRowsCount = nSize;

            // Uses the same index as GetColumnItems, but here a negative col returns 0 and row is
            // not checked.
            if(col>-1)
                return Module1._eatgetVariantElement(m_pDataSource,nColsRowsCount*(uint)col+(uint)row,pResult);
            return 0;
        }

        public void ReloadColumnData()
        {
            tagSAFEARRAY* pDataSource = m_pDataSource;
            if(pDataSource!=null && pDataSource->pvData!=null)
                ColumnChanging.Invoke(pDataSource->cDims==1?1:(int)pDataSource->rgsabound.cElements);
            else
                ColumnChanging.Invoke(0);
            if(ColumnChanged!=null)
                ColumnChanged();
        }
        #endregion

        #region ======================================================================
        #region private_methods
        private void __disposing()
        {
            ClearDataSource();
            m_pListView = null;
            ColumnChanging = null;
            ColumnChanged = null;
        }

        protected virtual void ClearDataSource()
        {
            ClearDataSourceCover();
            ClearColumnsCover();
        }

        protected void ClearColumnsCover()
        {
            if(m_pColumns!=null)
            {
                void* pData = m_pColumns->pvData;
                if(pData!=null)
                {
                    // The buffer is freed with free and pvData is nulled before the descriptor is
                    // released. m_pColumns is then nulled, so a second call does nothing.
                    Module1.free(pData);
                    m_pColumns->pvData = null;
                }
                Module1._eatfreesaarrayData(m_pColumns);
                m_pColumns = null;
            }
        }

        protected void ClearDataSourceCover()
        {
            tagSAFEARRAY* pDataSource = m_pDataSource;
            if(pDataSource!=null)
            {
                void* pData = pDataSource->pvData;
                if(pData!=null)
                {
                    Module1.free(pData);
                    m_pDataSource->pvData = null;
                }

                Module1._eatfreesaarrayData(m_pDataSource);
                m_pDataSource = null;
            }
        }

        private tagSAFEARRAY* _GetDataSource()
        {
            if(m_pDataSource==null && m_pListView.Columns.Count>0)
                _InitDataSource();
            return m_pDataSource;
        }

        private tagSAFEARRAY* _GetColumnsData()
        {
            tagSAFEARRAY* pDataSource = m_pDataSource;
            if(pDataSource==null)
            {
                if(m_pListView.Columns.Count>0)
                    _InitDataSource();
            }
            else if(m_pColumns==null)
            {
                // The transposition is built once and cached until ClearColumnsCover frees it.
                m_pColumns = _ChangeTransposition(pDataSource);
            }

            return m_pColumns;
        }
        #endregion
        #endregion

        #region IDisposable 구현
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                __disposing();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        public ColumnChangingEventHandler ColumnChanging;
        public ColumnChangedEventHandler ColumnChanged;
        protected System.Windows.Forms.ListView m_pListView=null;
        protected tagSAFEARRAY* m_pDataSource=null;
        protected tagSAFEARRAY* m_pColumns=null;
    };
}
