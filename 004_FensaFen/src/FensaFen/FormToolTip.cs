/*
 * Keeps one shared WinForms ToolTip and creates it on the first AddToolTip call. Tooltip text goes
 * either into that ToolTip or, for MultiPage, TabStrip and ListBox controls, into their own
 * Tooltip property. Every other method checks the shared field first, so before AddToolTip has run
 * they do nothing and GetToolTip returns null, even for controls whose own property is set.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace FensaFen
{
    public class FormToolTip
    {
        #region methods
        public static void AddToolTip(Control pControl, string pTip)
        {
            // Created lazily; ShowAlways lets the tip appear even when the owning form is not the
            // active window.
            if(m_pToolTip==null)
            {
                m_pToolTip=new ToolTip();
                m_pToolTip.ShowAlways=true;
            }

            // This is an exact type match, not an 'is' test, so a subclass of MultiPage, TabStrip
            // or ListBox goes to the shared ToolTip instead of its own Tooltip property.
            Type type = pControl.GetType();
            if(type==typeof(MultiPage))
                    ((MultiPage)pControl).Tooltip = pTip;
            else if(type==typeof(TabStrip))
                ((TabStrip)pControl).Tooltip = pTip;
            else if(type==typeof(ListBox))
                ((ListBox)pControl).Tooltip = pTip;
            else
                m_pToolTip.SetToolTip(pControl, pTip);
        }

        public static string GetToolTip(Control pControl)
        {
            string pTip = null;
            if(m_pToolTip!=null)
            {
                Type type = pControl.GetType();
                if(type==typeof(MultiPage))
                    pTip = ((MultiPage)pControl).Tooltip;
                else if(type==typeof(TabStrip))
                    pTip = ((TabStrip)pControl).Tooltip;
                else if(type==typeof(ListBox))
                    pTip = ((ListBox)pControl).Tooltip;
                else
                    pTip = m_pToolTip.GetToolTip(pControl);
            }

            return pTip;
        }

        public static void ShowToolTip(Control pControl)
        {
            if(m_pToolTip!=null)
            {
                string pTip = GetToolTip(pControl);
                if(!String.IsNullOrEmpty(pTip))
                {
                    Point pos = new Point();
                    Point po = Cursor.Position;
                    Point po2 = pControl.PointToClient(po);
                    pos.X = po2.X;
                    // The tip is placed at the cursor in the control's client coordinates, 35
                    // pixels lower; a cursor at client (10, 5) shows the tip at (10, 40).
                    pos.Y = po2.Y + 35;
                    m_pToolTip.Show(pTip, pControl, pos);
                }
            }
        }

        public static void Hide(Control pControl)
        {
            if(m_pToolTip!=null)
            {
                string pTip = GetToolTip(pControl);
                if(!String.IsNullOrEmpty(pTip))
                    m_pToolTip.Hide(pControl);
            }
        }

        public static void Remove(Control pControl)
        {
            if(m_pToolTip!=null)
            {
                // Clears only the shared ToolTip's entry; text set through the Tooltip property of
                // MultiPage, TabStrip or ListBox stays in place.
                m_pToolTip.SetToolTip(pControl, null);
            }
        }

        public static void RemoveAll()
        {
            if(m_pToolTip!=null)
            {
                m_pToolTip.RemoveAll();
            }
        }
        #endregion

        #region =====================================================================
        #region private_methods
        private static ToolTip m_pToolTip=null;
        #endregion
        #endregion
    };
}
