/*
 * A TabPage that carries a native IClass pointer taken from the dispatch given to its constructor.
 * It also holds page settings kept only in fields: accelerator, transition values, and a picture
 * stream with its alignment, size mode and tiling. The picture setters repaint only once the
 * window exists. setToolTipText lets a tooltip registered for the parent in FormToolTip override
 * the page's own text.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;

/////////////////////////////////////////////////////////////////////////////
// Page

namespace FensaFen
{
    unsafe public class Page : TabPage
    {
        #region constructor
        unsafe public Page(ITalretecVBADispatch* pDispatch)
        {
            TalretecVBA.IClass* pClass = pDispatch->pMyClass;
            m_pClass = pClass;
            bool bViewCreated = false;
            try
            {
	            InitializeComponent();

	            bViewCreated = true;
            }
            finally
            {
	            // If InitializeComponent throws, the base TabPage is disposed before the exception
	            // leaves the constructor.
	            if (!bViewCreated)
		            base.Dispose(true);
            }
        }
	#endregion
	#region propertys
	unsafe public TalretecVBA.IClass* talretecVBAClass
	{
		get{return m_pClass;}
	}

	public string Accelerator
	{
		get{ return m_Accelerator;}
		// Only the first character is kept, so "Alt" becomes "A"; null and empty strings are
		// stored as given.
		set{m_Accelerator = String.IsNullOrEmpty(value) ? value : value.Substring(0,1);}
	}

	public int TransitionEffect
	{
		get{return m_TransitionEffect;}
		set{m_TransitionEffect = value;}
	}
	public int TransitionPeriod
	{
		get{return m_TransitionPeriod;}
		set{m_TransitionPeriod = value;}
	}
	public Stream Picture
	{
		get{return m_pImage;}
		set
		{
			m_pImage = value;
			// Before the handle is created the value is only stored; Invalidate is needed just for
			// a created control.
			if(Created)
				this.Invalidate();
		}
	}
	public int PictureAlignment
	{
		get{return m_PictureAlignment;}
		set
		{
			m_PictureAlignment = value;
			if(Created)
				this.Invalidate();
		}
	}

	public int PictureSizeMode
	{
		get{return m_PictureSizeMode;}
		set
		{
			m_PictureSizeMode = value;
			if(Created)
				this.Invalidate();
		}
	}
	public bool PictureTiling
	{
		get{return m_PictureTiling;}
		set
		{
			m_PictureTiling = value;
			if(Created)
				this.Invalidate();
		}
	}
	#endregion

	#region methods
	public void setToolTipText(string tooltip)
	{
		string pageTooltip = tooltip;
		string multipageTooltip = null;
		if(Parent!=null)
			multipageTooltip = FormToolTip.GetToolTip(Parent);
		// A non-empty parent tooltip wins: with the parent registered as "Options" and a page
		// tooltip of "Page 1", the page shows "Options". FormToolTip returns null until AddToolTip
		// has run once.
		if(!String.IsNullOrEmpty(multipageTooltip))
			pageTooltip= multipageTooltip;
		this.ToolTipText = pageTooltip;
	}
	#endregion

	#region =====================================================================
	#region private_methods
	private unsafe void __disposing()
	{
		if (components != null) 
			components.Dispose();
	}

	private void InitializeComponent()
	{
		this.m_TransitionEffect = 0;
		this.m_TransitionPeriod = 0;
	}
	#endregion
	#endregion
	#region IDisposable 구현
	[HandleProcessCorruptedStateExceptions()]
	unsafe protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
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

	#region memberVariables
	unsafe private TalretecVBA.IClass* m_pClass;
	private int m_TransitionEffect;
	private int m_TransitionPeriod;
	private int m_PictureAlignment;
	private int m_PictureSizeMode;
	private bool m_PictureTiling;
	private System.IO.Stream m_pImage=null;
	private string m_Accelerator;
	private System.ComponentModel.Container components=null;
	#endregion
    };
}
