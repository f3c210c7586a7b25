/*
 * Extends the base event sink with enter, leave, validation and focus handlers and with font
 * zooming. OnEvent_Loaded captures a control's font and client size as the baseline and enables
 * zoom handling. OnEvent_Zoom then recomputes the font from that baseline, either from a scaling
 * factor or from a new pixel size. OrgFont and OrgSize let the owning control replace the
 * baseline, and Scaling and ScaleFactor expose the current state.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using TalretecVBA;

namespace FensaFen
{
    public class WControlEvent : WEvent
    {
        protected bool m_ControlUpdate;
        protected bool m_CancelFocus;
        protected bool m_CancelBeforeUpdate;

        protected Font m_OrgFont;
        protected SizeF m_OrgSize;

        protected SizeF m_ScaleFactor;

        protected bool m_Scaling;
        protected bool m_LoadedResource;

        #region Constructor And Destructor
        /// <summary>
        /// If initializing the fields throws, the finally block disposes the partly built object
        /// before the exception propagates.
        /// </summary>
        unsafe public WControlEvent(ITalretecVBADispatch* pDispatch, WControl* pWControl)
            : base(pDispatch, pWControl)
        {
            bool init = false;
            try
            {
                initializeVariable();
                init = true;
            }
            finally
            {
                if (init == false) Dispose(true);
            }
        }

        #endregion

        #region Methods
        unsafe private void Destroy()
        {
            initializeVariable();
            m_pWControl = null;
        }

        /// <summary>
        /// CausesValidation is forced on so Validating and Validated fire and reach BeforeUpdate
        /// and AfterUpdate; Enter and Leave map to Enter and Exit. The base handlers are wired
        /// last.
        /// </summary>
        public override void initializeEvents(object pObject)
        {
            Control pControl = (Control)pObject;
            m_ControlUpdate = false;
            pControl.CausesValidation = true;

            pControl.Enter += new EventHandler(OnEvent_Enter);
            pControl.Leave += new EventHandler(OnEvent_Exit);
            pControl.Validated += new EventHandler(OnEvent_AfterUpdate);
            pControl.Validating += new CancelEventHandler(OnEvent_BeforeUpdate);

            pControl.GotFocus += new EventHandler(OnEvent_GotFocus);
            pControl.LostFocus += new EventHandler(OnEvent_LostFocus);

            base.initializeEvents(pObject);
        }

        #endregion

        #region Properties
        public bool CancelBeforeUpdate
        {
            get { return m_CancelBeforeUpdate; }
            set { m_CancelBeforeUpdate = value; }
        }

        public bool ControlUpdate
        {
            get { return m_ControlUpdate; }
            set { m_ControlUpdate = value; }
        }

        public bool LoadedResource
        {
            get { return m_LoadedResource; }
        }

        /// <summary>
        /// Stores the pixel size as a SizeF baseline for the Size zoom ratio.
        /// </summary>
        public System.Drawing.Size OrgSize
        {
            set
            {
                SizeF size = value;
                m_OrgSize = size;
            }
        }
        public Font OrgFont
        {
            set { m_OrgFont = value; }
        }

        public bool Scaling
        {
            get { return m_Scaling; }
        }

        public SizeF ScaleFactor
        {
            get { return m_ScaleFactor; }
        }

        #endregion

        #region WindowsAPI Events

        public void OnEvent_Zoom(object sender, WControlEvent.ZoomEventArgs e)
        {
            // Ignored before OnEvent_Loaded and while already scaling: setting Font can resize the
            // control and raise another zoom, and m_Scaling stops that nested call from
            // recomputing. Only the width factor sizes the font.
            if (m_LoadedResource && !m_Scaling && e != null)
            {
                m_Scaling = true;
                float newFont;
                SizeF size;

                switch (e.Type)
                {
                    // Factor: the new size is the baseline point size times the width factor,
                    // rounded to two places, e.g. 9 pt at 1.5 gives 13.5 pt; repeating the current
                    // factor does nothing.
                    case WControlEvent.ZoomEventArgs.ZoomType.Factor:
                        if (m_OrgFont != null && e.Size != m_ScaleFactor)
                        {
                            m_ScaleFactor = e.Size;

                            newFont = (float)Math.Round(m_OrgFont.SizeInPoints * m_ScaleFactor.Width, 2);
                            // A result of zero or less is skipped, since a Font cannot be created
                            // with it.
                            if (newFont > .0)
                                ((Control)sender).Font = new Font(m_OrgFont.FontFamily, newFont, m_OrgFont.Style, GraphicsUnit.Point);
                        }
                        break;
                    // Size: the factor is the new size over the baseline per axis, rounded to two
                    // places, e.g. baseline 100x20 and new 150x30 give 1.5x1.5. The check also
                    // passes when the size equals the baseline but the factor is not 1, so
                    // returning to the original size restores the original font.
                    case WControlEvent.ZoomEventArgs.ZoomType.Size:
                        if (m_OrgSize != null && !m_OrgSize.IsEmpty &&
                            (!m_OrgSize.Equals(e.Size) || m_ScaleFactor != new SizeF(1, 1)))
                        {
                            size = e.Size;
                            m_ScaleFactor = new SizeF(
                                (float)Math.Round(size.Width / m_OrgSize.Width, 2),
                                (float)Math.Round(size.Height / m_OrgSize.Height, 2));

                            newFont = (float)Math.Round(m_OrgFont.SizeInPoints * m_ScaleFactor.Width, 2);
                            if (newFont > .0)
                                ((Control)sender).Font = new Font(m_OrgFont.FontFamily, newFont, m_OrgFont.Style);
                        }
                        break;
                }
                m_Scaling = false;
            }
        }

        /// <summary>
        /// ClientSize rather than Size becomes the baseline; with a null sender the old baseline
        /// stays but zooming is still enabled.
        /// </summary>
        public void OnEvent_Loaded(object sender, System.EventArgs e)
        {
            if (sender != null)
            {
                m_OrgFont = ((Control)sender).Font;
                m_OrgSize = ((Control)sender).ClientSize;
            }
            m_LoadedResource = true;
        }

        #endregion

        #region Utility Methods
        private void initializeVariable()
        {
            m_CancelFocus = false;

            m_OrgFont = null;
            m_OrgSize = Size.Empty;

            // A 1x1 factor matches an unscaled control, so a first Factor zoom of 1x1 changes
            // nothing.
            m_ScaleFactor = new SizeF(1, 1);
            m_Scaling = false;
            m_LoadedResource = false;
        }
        #endregion

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool bDisposing)
        {
            // Own state is reset before base disposal, which runs in finally even if the reset
            // throws.
            if (bDisposing)
            {
                try
                {
                    Destroy();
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

        /// <summary>
        /// Size holds a scaling factor for Factor and a pixel size for Size.
        /// </summary>
        public class ZoomEventArgs : System.EventArgs
        {
            public enum ZoomType
            {
                Factor,
                Size
            }

            private ZoomType m_Type;
            private SizeF m_Size;

            public ZoomEventArgs(ZoomType type, SizeF size)
            {
                m_Type = type;
                m_Size = size;
            }

            public ZoomType Type
            {
                get { return m_Type; }
            }
            public SizeF Size
            {
                get { return m_Size; }
            }
        }
    }
}
