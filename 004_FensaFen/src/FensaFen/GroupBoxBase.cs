/*
 * Draws a group box whose frame comes from TalretecCommon.CreateFramePanel instead of the stock
 * GroupBox border, and keeps an inner Panel sized to the area inside that frame. The constructor
 * adds the panel as the first child control. Each OnPaint pass hides the base drawing, draws the
 * frame from the border settings, and moves and resizes the panel to the returned inner rectangle.
 * It then paints the caption over the top edge. The border properties only store their value and
 * ask for a repaint once the window handle exists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace FensaFen
{
	/// <summary>
	/// 프로젝트 호환문제로, IControl을 구현할 수 없고, 부득이하게 새로운 클래스를 생성하여 상속받는다.
	/// </summary>
	public class GroupBoxBase : GroupBox
	{
		private System.ComponentModel.Container components;
		private Panel m_Panel;
		private Rectangle m_InnerRectangle;
		private Color m_BorderColor;
		private int m_BorderStyle;
		private int m_SpecialEffect;

		public GroupBoxBase()
		: base()
		{
            // If InitializeComponent throws, the finally block disposes the half-built control
            // before the exception leaves the constructor.
            bool construction_succeeded = false;
            try
            {
                InitializeComponent();
                construction_succeeded = true;
            }
            finally
            {
                if (!construction_succeeded)
                {
                    this.Dispose(true);
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////////// 속성
        public Color BorderColor
        {
            get
            {
                return m_BorderColor;
            }
            set
            {
                m_BorderColor = value;
                if (this.Created) { this.Invalidate(); }
            }
        }

        public int BorderType
        {
            get
            {
                return m_BorderStyle;
            }
            set
            {
                m_BorderStyle = value;
                // BorderType and SpecialEffect exclude each other: a nonzero value here resets
                // SpecialEffect to 0, and the SpecialEffect setter does the reverse, so at most
                // one of them is nonzero.
                if (value != 0)
                {
                    m_SpecialEffect = 0;
                }
                if (this.Created) { this.Invalidate(); }
            }
        }

        public int SpecialEffect
        {
            get
            {
                return m_SpecialEffect;
            }
            set
            {
                m_SpecialEffect = value;
                if (value != 0)
                {
                    m_BorderStyle = 0;
                }
                if (this.Created) { this.Invalidate(); }
            }
        }

        /// <summary>
        /// Exposes the inner panel, which OnPaint places over the area inside the frame.
        /// </summary>
        public Panel Panel
        {
            get
            {
                return m_Panel;
            }
        }

        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs in the finally block, so the control is torn down even if
            // disposing components throws.
            if (disposing)
            {
                try
                {
                    if ((components != null)) { components.Dispose(); }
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

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The base GroupBox paint runs with an empty clip, so its Paint handlers still fire
            // but none of its border or text reaches the screen; restoring the saved state removes
            // that clip for the drawing below.
            GraphicsState grfx1 = g.Save();
            Rectangle bounds = new Rectangle(0, 0, 0, 0);
            g.SetClip(bounds);
            base.OnPaint(e);
            g.Restore(grfx1);
            Rectangle clientRect = this.ClientRectangle;
            if (!string.IsNullOrEmpty(this.Text)) // 타이틀이 있을 때
            {
                // With a caption, the frame's top moves down to about the middle of the text so
                // the line passes behind the title; e.g. FontHeight 13 gives Y = 13/2 − 1 = 5, and
                // the height shrinks by 5.
                clientRect.Y = (this.FontHeight / 2) - 1;
                clientRect.Height -= clientRect.Y;

            }

            Rectangle rect;

            rect = TalretecCommon.CreateFramePanel(g, clientRect, m_SpecialEffect, m_BorderStyle, m_BorderColor);
            m_InnerRectangle = rect;
            // Controls[0] is the panel added in InitializeComponent; it is moved and sized on
            // every paint, so it follows changes to the size and border.
            this.Controls[0].Location = m_InnerRectangle.Location;
            this.Controls[0].Size = m_InnerRectangle.Size;

            Rectangle titleRect;
            Size TextBound;

            GraphicsState grfx2;

            int minwidth;

            titleRect = m_InnerRectangle;
            titleRect.Y = ClientRectangle.Y;
            // The caption is drawn only on the TextRenderer path; with UseCompatibleTextRendering
            // set, this method paints no title.
            if (!UseCompatibleTextRendering)
            {
                grfx2 = g.Save();

                // The title area starts 10 px in from the frame's inner left edge and is at most
                // the inner width minus 20.
                titleRect.X += 10;
                titleRect.Width -= 20;
                titleRect.Height -= 2;

                TextFormatFlags tff = TextFormatFlags.NoPadding;
                tff |= this.ShowKeyboardCues ? 0 : (TextFormatFlags.HidePrefix | TextFormatFlags.NoPadding);
                if (this.RightToLeft == RightToLeft.Yes) { tff |= TextFormatFlags.Right | TextFormatFlags.RightToLeft; }

                TextBound = new Size(titleRect.Width, Int32.MaxValue);
                TextBound = TextRenderer.MeasureText(this.Text, this.Font, TextBound, tff);

                // The measured width is clamped to the available width, so a long caption is cut;
                // e.g. a 300 px text in a 180 px slot keeps 180.
                minwidth = (TextBound.Width > titleRect.Width) ? titleRect.Width : TextBound.Width;

                titleRect.Width = minwidth;
                titleRect.Height = TextBound.Height;

                // Widened by 2 px on each side, the title box is filled with BackColor to erase
                // the frame line under it, and the clip keeps that fill inside the box.
                titleRect.Inflate(2, 0);
                g.SetClip(titleRect);

                using (SolidBrush backBrush = new SolidBrush(this.BackColor))
                {
                    g.FillRectangle(backBrush, titleRect);
                }

                // Shrinking by 4 px per side leaves the text rectangle 2 px narrower on each side
                // than the measured width.
                titleRect.Inflate(-4, 0);

                if (Enabled)
                {
                    TextRenderer.DrawText(g, this.Text, this.Font, titleRect, this.ForeColor, tff);
                }
                else
                {
                    // A disabled box draws its caption in the embossed disabled style against
                    // BackColor.
                    ControlPaint.DrawStringDisabled(g, this.Text, this.Font, this.BackColor, titleRect, tff);
                }

                g.Restore(grfx2);
            }
        }

        private void InitializeComponent()
        {
            m_Panel = new Panel();
            this.m_Panel.AutoScroll = false;
            this.m_Panel.Name = "panel";
            this.m_Panel.TabIndex = 0;
            this.m_Panel.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.m_Panel);
        }
    }
}
