/*
 * Derives from WUIControlEvent without adding state; initializeEvents only passes through, so
 * wiring and behaviour match the base sink.
 */
using System.Windows.Forms;
using System.Drawing.Design;
using System.Security;
using System.Security.Permissions;
using TalretecVBA;

namespace FensaFen
{
    public class WDropControlEvent : WUIControlEvent
    {
        unsafe public WDropControlEvent(ITalretecVBADispatch* pDispatch, WControl* pControl)
            : base(pDispatch, pControl)
        {
        }

        public override void initializeEvents(object pObject)
        {
            base.initializeEvents(pObject);
        }
    }
}
