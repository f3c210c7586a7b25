/*
 * A WinForms picture box that takes its settings and events from a native host through
 * ITalretecVBADispatch and WControl pointers. The constructor wraps those pointers in a
 * WUIControlEvent, and OnLoadedResource later wires that object's events and attaches Image_Paint.
 * Until OnLoadedResource runs, none of the custom drawing happens. Setters for picture, alignment,
 * sizing, tiling, border and effect store their value and repaint only once the window exists. The
 * picture and mouse-icon streams and the custom cursor belong to the control and are released when
 * it is disposed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using TalretecVBA;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace FensaFen
{
	public class Image : System.Windows.Forms.PictureBox, IControl
	{
        /// <summary>
        /// Copied from the dispatch's m_pClass at construction and handed out by talretecVBAClass.
        /// Nothing here releases it.
        /// </summary>
        private unsafe IClass* m_pClass;
        private WUIControlEvent m_pEvents;
        /// <summary>
        /// Stream given to Picture and read on every paint by Module1.ctv. ReleaseResources closes
        /// it, so a stream handed to the setter is closed by this control.
        /// </summary>
        private Stream m_pImage;
        private Stream m_pMouseIcon;
        /// <summary>
        /// Cursor built from m_pMouseIcon by CustomMouseIcon. It is disposed when replaced and in
        /// ReleaseResources.
        /// </summary>
        private Cursor m_pCustomCursor;
        private Color m_BorderColor;
        /// <summary>
        /// Opaque back colour saved while BackStyle is 0 so it can be put back later. Color.Empty
        /// means nothing has been saved yet.
        /// </summary>
        private Color m_BackColor;
        private int m_MousePointer;
        private int m_SpecialEffect;
        private int m_BorderStyle;
        private int m_BackStyle;
        private int m_PictureAlignment;
        private int m_PictureSizeMode;
        private bool m_PictureTiling;

		#region components
		private System.ComponentModel.Container components;

		/// <summary>
		/// Runs only from Dispose(true). Every member is null-checked, so it works even when the
		/// constructor failed partway.
		/// </summary>
		private void ReleaseResources()
		{
			if (components != null)
			{
				components.Dispose();
            }
            if (m_pEvents != null)
            {
                m_pEvents.Dispose();
            }
            if (m_pImage != null)
            {
                m_pImage.Close();
            }
            if (m_pMouseIcon != null)
            {
                m_pMouseIcon.Close();
            }
            if (m_pCustomCursor != null)
            {
                m_pCustomCursor.Dispose();
            }
		}
		#endregion

        /// <summary>
        /// m_pClass is read before the try block. If WUIControlEvent or InitializeComponent throws,
        /// b stays false and base.Dispose(true) runs before the exception propagates.
        /// </summary>
        public unsafe Image(ITalretecVBADispatch* pDispatch, WControl* pControl)
        {
            m_pClass = pDispatch->m_pClass;

            bool b = false;
            try
            {
                m_pEvents = new WUIControlEvent(pDispatch, pControl);

                InitializeComponent();
                b = true;
            }
            finally
            {
                if (!b)
                {
                    base.Dispose(true);
                }
            }
        }

        public unsafe IClass* talretecVBAClass
        {
            get { return m_pClass; }
        }

        public Color BorderColor
        {
            get { return m_BorderColor; }
            set { m_BorderColor = value; }
        }

        public Stream Picture
        {
            get { return m_pImage; }
            set 
            {
                m_pImage = value;
                // Invalidate is skipped until the handle exists, because there is nothing to
                // repaint before then.
                if (this.Created)
                    this.Invalidate();
            }
        }

        public Stream MouseIcon
        {
            get { return m_pMouseIcon; }
            set
            {
                m_pMouseIcon = value;
                CustomMouseIcon();
            }
        }

        public int MousePointer
        {
            get { return m_MousePointer; }
            set
            {
                // Module1.hpk gets the value before it is stored. m_MousePointer must be updated
                // before CustomMouseIcon, which tests it for 99.
                Module1.hpk(this, value);
                m_MousePointer = value;
                CustomMouseIcon();
            }
        }

        public int BorderType
        {
            get { return m_BorderStyle; }
            set
            {
                m_BorderStyle = value;
                // BorderType and SpecialEffect exclude each other. For example, SpecialEffect 2
                // followed by BorderType 1 leaves SpecialEffect at 0, while BorderType 0 leaves
                // the effect alone.
                if (value != 0)
                    m_SpecialEffect = 0;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public int SpecialEffect
        {
            get { return m_SpecialEffect; }
            set
            {
                m_SpecialEffect = value;
                if (value != 0)
                    m_BorderStyle = 0;
                if (this.Created)
                    this.Invalidate();
            }
        }

        /// <summary>
        /// picturebox의 배경색 투명도 지원
        /// </summary>
        public int BackStyle
        {
            get { return m_BackStyle; }
            set
            {
                m_BackStyle = value;
                // BackStyle 0 means a transparent background, which the
                // SupportsTransparentBackColor style set in InitializeComponent permits. The
                // current colour is saved only when it is not already Transparent, so setting 0
                // twice does not overwrite the saved colour with Transparent.
                if (value == 0)
                {
                    if (this.BackColor != Color.Transparent)
                        m_BackColor = this.BackColor;
                    this.BackColor = Color.Transparent;
                }
                else
                {
                    // Any non-zero BackStyle restores the saved colour, but only if one was ever
                    // saved. Otherwise the current BackColor stays.
                    if (!m_BackColor.IsEmpty)
                        this.BackColor = m_BackColor;
                }
                if (this.Created)
                    this.Invalidate();
            }
        }

        public int PictureAlignment
        {
            get { return m_PictureAlignment; }
            set
            {
                m_PictureAlignment = value;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public int PictureSizeMode
        {
            get { return m_PictureSizeMode; }
            set
            {
                m_PictureSizeMode = value;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public bool PictureTiling
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_PictureTiling; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_PictureTiling = value;
                if (this.Created)
                    this.Invalidate();
            }
        }

        public virtual bool IsLoadedResource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_pEvents != null) ? m_pEvents.LoadedResource : false; }
        }

        public virtual System.Drawing.Size ControlSize
        {
            set
            {
                // OrgSize is recorded in m_pEvents before resizing, keeping the size as set here
                // next to the size actually applied.
                if (m_pEvents != null)
                    m_pEvents.OrgSize = value;
                this.Size = value;
            }
        }

        public virtual System.Drawing.Font ControlFont
        {
            set
            {
                if (m_pEvents != null)
                    m_pEvents.OrgFont = value;
                base.Font = value;
            }
        }

        /// <summary>
        /// Requires m_pEvents, so this must follow a successful construction. Each call adds
        /// another Image_Paint subscription to Paint.
        /// </summary>
        public virtual void OnLoadedResource()
        {
            m_pEvents.initializeEvents(this);
            m_pEvents.OnEvent_Loaded(this, EventArgs.Empty);

            this.Paint += new PaintEventHandler(Image_Paint);
        }

        public virtual void OnClick()
        {
            m_pEvents.OnEvent_Click(this, EventArgs.Empty);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Messages are forwarded to m_pEvents only when the control is not inside a WinForms
            // Form, still has a live handle, and is not disposed. base.WndProc always runs first.
            if (this.FindForm() == null && !this.IsDisposed && this.Created)
            {
                m_pEvents.ActiveXControlSendMessage(ref m);
            }
        }

        private void InitializeComponent()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            m_pMouseIcon = null;
            m_BorderStyle = 1;
            m_SpecialEffect = 0;
            m_MousePointer = 0;
            m_PictureAlignment = 2;
            m_PictureSizeMode = 0;
            m_PictureTiling = false;
            m_BackStyle = 1;
            m_BackColor = Color.Empty;
        }

        private void CustomMouseIcon()
        {
            // A new cursor is built only when MousePointer is 99 and an icon stream exists. Any
            // other value leaves the current cursor in place.
            if (m_MousePointer == 99)
            {
                if (m_pMouseIcon != null)
                {
                    Cursor oldCursor = m_pCustomCursor;
                    m_pCustomCursor = new Cursor(m_pMouseIcon);
                    this.Cursor = m_pCustomCursor;
                    // The old cursor is disposed only after the new one is assigned, so the
                    // control never holds a disposed cursor.
                    if (oldCursor != null)
                        oldCursor.Dispose();
                    // Rewinds the stream so the next rebuild can read the icon again from the
                    // start.
                    m_pMouseIcon.Position = 0;
                }
            }
        }

        private void Image_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rc = this.ClientRectangle;

            Graphics g = e.Graphics;
            // The Graphics state is saved before Module1.ctv and restored after it, so any
            // transform or clip set by that call is undone before Module1.ctw draws the border.
            GraphicsState gs = g.Save();

            Module1.ctv(m_pImage, g, rc, m_PictureAlignment, -1, m_PictureSizeMode, m_PictureTiling);

            g.Restore(gs);

            Module1.ctw(g, rc, m_SpecialEffect, m_BorderStyle, m_BorderColor);
        }

        /// <summary>
        /// The finally block makes sure base.Dispose runs even when releasing the streams, events
        /// or cursor throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
