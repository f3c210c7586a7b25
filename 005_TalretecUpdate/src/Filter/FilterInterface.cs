/*
 * Base filter whose members give neutral defaults: Prepare reports Not_Set, the version check and
 * the self-update flags answer false, and ExceptItem does nothing. Subclasses override what they
 * support. GetProductList falls back to a placeholder list, created once and then reused.
 */
using Talretec.Update.Control;
using Talretec.Update.Protocol;
using Talretec.Update.Util;

namespace Talretec.Update.Filter
{
    internal class FilterInterface
    {
        private ProductListDummy m_dummy;

        public FilterInterface()
        {}

        public virtual UpdateServerResult Prepare(ProtocolBase protocol)
        {
            return UpdateServerResult.Not_Set;
        }

        public virtual ProductListBase GetProductList()
        {
            if (m_dummy == null)
                m_dummy = new ProductListDummy();
            return m_dummy;
        }

        public virtual bool IsSameVersion(ProtocolBase protocol)
        {
            return false;
        }

        public virtual void ExceptItem(object removeSelect, bool except)
        {}

        public virtual bool GetSelfUpdate()
        {
            return false;
        }

        public virtual bool GetOnlySelfUpdate()
        {
            return false;
        }

        /// <summary>
        /// any mathod (ProductListBase) is implenent.
        /// </summary>
        private class ProductListDummy : ProductListBase
        {
            /// <summary>
            /// Both delta bounds report 0, and writing versions does nothing.
            /// </summary>
            public override int GetPossibleBeginDelta()
            {
                return 0;
            }

            public override int GetPossibleEndDelta()
            {
                return 0;
            }

            public override void WriteUpdateVersion()
            {}
        }
    }
}
