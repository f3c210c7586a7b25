/*
 * Shows a web page inside a WPF page by floating a borderless Windows Forms window, holding a
 * WinForms WebBrowser, over a placeholder element and keeping it aligned as the owner window moves
 * or the placeholder resizes. UpdateBrowser drives it: Initialize checks that a URI answers over
 * HTTP, renders an offscreen snapshot of the page through WebpageCapture, and points the overlay
 * at the page. Visible shows either the overlay or an error panel. Hide copies what the overlay
 * currently shows into a preview image before hiding it. The overlay stays fully transparent until
 * its document has finished loading and it has been asked to show, and it can be captured only
 * after that.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Forms;
using Talretec.Update.Control;
using UserControl = System.Windows.Controls.UserControl;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace Talretec.Update.Updater.Page.Web
{
    class WebpageCapture
    {
        const int CaptureTimeout = 30 * 1000;   // 30초

        /// <summary>
        /// Converts the GDI+ bitmap to a WPF BitmapSource through a GDI handle; the finally block
        /// releases the handle and the bitmap whether or not the conversion succeeds. A failed or
        /// timed-out capture gives null.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource GetImageFromURL(string url, int width, int height)
        {
            System.Drawing.Bitmap Result = _GetImageFromURL(url, width, height);
            if (Result == null)
                return null;

            IntPtr intptr = Result.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    intptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                Talretec.Win32.LoadDllBase.DeleteObject(intptr);
                Result.Dispose();
            }
        }

        private static System.Drawing.Bitmap _GetImageFromURL(string URL, int width, int height)
        {
            // A separate browser that is never shown renders the page to a bitmap and is disposed
            // on return.
            using (WebBrowser captureBrowser = new WebBrowser())
            {
                captureBrowser.ScrollBarsEnabled = false;
                captureBrowser.TabStop = false;

                try
                {
                    System.Drawing.Bitmap Result = null;
                    captureBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(
                        (sender, e) =>
                        {
                            // DocumentCompleted can fire before the whole page is complete, for
                            // example for frames, so drawing waits until the browser reports
                            // Complete.
                            if (captureBrowser.ReadyState != WebBrowserReadyState.Complete) return;

                            System.Drawing.Size browserSize = new System.Drawing.Size(width, height);
                            captureBrowser.Size = browserSize;

                            // Result is captured by the lambda, so assigning it here ends the wait
                            // loop below.
                            Result = new System.Drawing.Bitmap(browserSize.Width, browserSize.Height);
                            captureBrowser.DrawToBitmap(Result,
                                 new System.Drawing.Rectangle(
                                     System.Drawing.Point.Empty,
                                     browserSize));
                        }
                        );
                    captureBrowser.Navigate(URL);
                    // A page that never completes gives no image (null) after CaptureTimeout.
                    int started = Environment.TickCount;
                    // The event arrives through this thread's message queue, so messages are
                    // pumped with DoEvents while waiting, and the caller is blocked for up to 30
                    // seconds. Subtracting TickCount values keeps the elapsed time correct when
                    // the counter wraps around.
                    while (Result == null && Environment.TickCount - started < CaptureTimeout)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                    return Result;
                }
                catch (Exception)
                {
                    // Any exception during navigation or drawing yields no image instead of
                    // propagating.
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Holds the WinForms browser in its own top-level form, which is moved and sized to cover the
    /// placeholder element's rectangle on screen.
    /// </summary>
    class WebBrowserOverlayWF
    {
        private class Win32
        {
            [System.Runtime.InteropServices.DllImport("user32.dll")]
            internal static extern bool ClientToScreen(
                System.IntPtr hWnd, ref POINT lpPoint);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            internal static extern bool MoveWindow(System.IntPtr hWnd,
                int X, int Y, int nWidth, int nHeight, bool bRepaint);

            public struct POINT
            {
                public int X;
                public int Y;

                public POINT(int x, int y)
                {
                    this.X = x;
                    this.Y = y;
                }

                public POINT(System.Windows.Point pt)
                {
                    this.X = System.Convert.ToInt32(pt.X);
                    this.Y = System.Convert.ToInt32(pt.Y);
                }
            }
        }

        System.Windows.Window _owner;
        System.Windows.FrameworkElement _placementTarget;

        System.Windows.Forms.WebBrowser _wb = new System.Windows.Forms.WebBrowser();

        Form_WithoutActivation _form;

        /// <summary>
        /// Set by the first completed document and never reset, so later navigations become opaque
        /// as soon as the overlay is shown.
        /// </summary>
        bool m_webDocumentCompleted;
        /// <summary>
        /// True once the form has been made opaque; GetCurrentScreenImage returns null until then.
        /// </summary>
        bool m_actived;

        public WebBrowserOverlayWF(System.Windows.FrameworkElement placementTarget)
        {
            _placementTarget = placementTarget;
            System.Windows.Window owner = System.Windows.Window.GetWindow(placementTarget);
            // Without an owner window, no form, handlers or browser parenting are set up.
            if (owner != null)
            {
                _owner = owner;
                _form = new Form_WithoutActivation();
                _form.Opacity = owner.Opacity;
                _form.ShowInTaskbar = false;
                _form.FormBorderStyle = FormBorderStyle.None;

                if (_owner.FlowDirection == System.Windows.FlowDirection.RightToLeft)
                {
                    _form.RightToLeftLayout = true;
                    _form.RightToLeft = RightToLeft.Yes;
                }

                _wb.Dock = DockStyle.Fill;
                _wb.ScrollBarsEnabled = false;
                _form.Controls.Add(_wb);

                // Moving the owner or resizing the placeholder re-aligns the form; both handlers
                // go through Reposition, which does nothing while the form is hidden.
                owner.LocationChanged += (sender, e) => OnSizeLocationChanged();
                _placementTarget.SizeChanged += (sender, e) => OnSizeLocationChanged();
                _wb.DocumentCompleted += _wb_DocumentCompleted;
                // The form needs the owner's window handle, which exists only after
                // SourceInitialized, so the first show is deferred until then when the owner is
                // not yet visible.
                if (owner.IsVisible)
                {
                    InitialShow();
                }
                else owner.SourceInitialized += (sender, e) => InitialShow();

                // The overlay ends hidden and transparent even if InitialShow just showed it, so
                // it only appears through VisibleShow.
                VisibleHide();
            }
        }

        public void SetUri(System.Uri uri)
        {
            _wb.Navigate(uri);
        }

        public void VisibleShow()
        {  
            // The form becomes visible but stays transparent until a document has completed;
            // _VisibleWebBrowser raises the opacity only when both conditions hold.
            _form.Visible = true;
            _VisibleWebBrowser();
        }

        public void VisibleHide()
        {
            _form.Opacity = 0;
            _form.Visible = false;
        }

        public System.Windows.Media.ImageSource GetCurrentScreenImage()
        {
            if (m_actived == false)
                return null;

            if ((int)_placementTarget.ActualWidth == 0 || (int)_placementTarget.ActualHeight == 0)
                return null;

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(
                (int)_placementTarget.ActualWidth,
                (int)_placementTarget.ActualHeight);

            System.Windows.Media.ImageSource imageSource;
            using (bmp)
            {
                using (System.Drawing.Graphics memoryGraphics = System.Drawing.Graphics.FromImage(bmp))
                {
                    // Copies the screen pixels starting at the form's top-left corner, so whatever
                    // is on screen there is captured, at the placeholder's width and height
                    // truncated to whole numbers.
                    memoryGraphics.CopyFromScreen(
                        new System.Drawing.Point(_form.Left, _form.Top),
                        new System.Drawing.Point(0, 0),  // Memory Device Content 복사 시작 위치
                        new System.Drawing.Size(bmp.Width, bmp.Height));
                }

                IntPtr hBitmap = bmp.GetHbitmap();
                try
                {
                    imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero, 
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    // GetHbitmap creates a GDI object that must be deleted here; the GDI+ bitmap
                    // itself is released by the using block.
                    Talretec.Win32.LoadDllBase.DeleteObject(hBitmap);
                }
            }

            return imageSource;
        }

        private void OnSizeLocationChanged()
        {
            Reposition();
        }

        private void Reposition()
        {
            if (_form.Visible)
            {
                // The placeholder's top-left corner in owner coordinates, with its size carried as
                // a second point.
                System.Windows.Point pt = _placementTarget.TranslatePoint(new System.Windows.Point(), _owner);
                System.Windows.Point ptEx = new System.Windows.Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight);
                if (_owner.FlowDirection == System.Windows.FlowDirection.RightToLeft)
                {
                    pt.X = (int)(_owner.ActualWidth - pt.X);
                    pt.X = (int)(pt.X +_placementTarget.ActualWidth);
                }

                System.Windows.Interop.HwndSource source = (System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(_owner);
                System.Windows.Media.CompositionTarget target = source.CompositionTarget;
                // WPF works in device-independent units and MoveWindow needs pixels; at 150%
                // scaling a width of 300 becomes 450.
                pt = target.TransformToDevice.Transform(pt);
                ptEx = target.TransformToDevice.Transform(ptEx);


                Win32.POINT pt32 = new Win32.POINT(pt);
                Win32.POINT pt32Ex = new Win32.POINT(ptEx);
                // ClientToScreen turns the owner-client position into screen coordinates; the size
                // point is left alone because MoveWindow takes a width and height.
                Win32.ClientToScreen(source.Handle, ref pt32); // pt32를 변경해줌


                Win32.MoveWindow(_form.Handle, pt32.X, pt32.Y, pt32Ex.X, pt32Ex.Y, true);
            }
        }

        private void _wb_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // The flag is set before _VisibleWebBrowser runs, so a form already asked to show
            // becomes opaque now.
            m_webDocumentCompleted = true;
            _VisibleWebBrowser();
        }

        private void _VisibleWebBrowser()
        {
            if (m_webDocumentCompleted == false)
                return;

            if (_form.Visible == false)
                return;

            _form.Opacity = 1;
            m_actived = true;
        }

        private void InitialShow()
        {
            // Form.Show needs an IWin32Window owner. A temporary NativeWindow wraps the WPF handle
            // so the form is owned by the WPF window and stays above it, and the handle is then
            // released without destroying that window.
            System.Windows.Forms.NativeWindow owner = new System.Windows.Forms.NativeWindow();
            owner.AssignHandle(((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(_owner)).Handle);
            _form.Show(owner);
            owner.ReleaseHandle();
        }

        private class Form_WithoutActivation : System.Windows.Forms.Form
        {
            /// <summary>
            /// Showing the overlay does not take focus away from the WPF window.
            /// </summary>
            protected override bool ShowWithoutActivation
            {
                get
                {
                    return true;
                }
            }
        }
    }

    /// <summary>
    /// UpdateBrowser.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UpdateBrowser : UserControl
    {
        /// <summary>
        /// Created once, in OnApplyTemplate; null before that.
        /// </summary>
        WebBrowserOverlayWF m_webOverlayWF;

        System.Windows.Media.ImageSource m_captureIamge;
        Uri m_navigateUri;
        /// <summary>
        /// Set when Initialize receives no URI; Visible then shows the error panel instead of the
        /// browser.
        /// </summary>
        bool m_errorOccured;

        public UpdateBrowser()
        {
            InitializeComponent();
        }

        // Define an OnApplyTemplate method which is executed on the visual tree is instantiated
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Initialize may run before the template is applied, so a URI stored earlier is
            // navigated to here once the overlay exists.
            if (m_webOverlayWF == null)
            {
                m_webOverlayWF = new WebBrowserOverlayWF(_webBrowserPlacementTarget);

                if (m_navigateUri != null)
                    m_webOverlayWF.SetUri(m_navigateUri);
            }

            if (m_captureIamge != null)
            {
                PreviewImage.Source = m_captureIamge;
            }

        }

        public bool Initialize(string uriPath)
        {
            Uri infoUri = null;
            // TryCreate leaves infoUri null for a relative or malformed string, which the Uri
            // overload treats as a missing link.
            Uri.TryCreate(uriPath, UriKind.Absolute, out infoUri);

            return Initialize(infoUri);
        }

        public bool Initialize(Uri uri)
        {
            if (uri == null) // Information Link 를 못받아왔을 경우,
            {
                m_errorOccured = true;
                return false;
            }

            // An unreachable URI returns false without changing the stored URI or snapshot.
            if (CheckUri(uri) == true)
            {
                m_navigateUri = uri;
                // Blocks until the offscreen capture finishes or times out; a failed capture
                // stores null.
                m_captureIamge = WebpageCapture.GetImageFromURL(uri.AbsoluteUri, (int)this.Width, (int) this.Height);

                if (m_webOverlayWF != null && m_navigateUri != null)
                {
                    m_webOverlayWF.SetUri(m_navigateUri);
                }

                return true;
            }

            return false;
        }

        bool CheckUri(Uri uri)
        {
            // The URI already loaded is accepted again without a network request.
            if (m_navigateUri != null && m_navigateUri.Equals(uri) == true)
                return true;

            bool returnValue = false;
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() == false || uri == null)
                return returnValue;          
    
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
                if (request != null)
                {
                    // GetResponse throws for error statuses such as 404 and for connection
                    // failures, which the empty catch turns into false; any response that arrives
                    // counts as reachable.
                    response = (HttpWebResponse) request.GetResponse();
                    if (response != null)
                    {
                        returnValue = true;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (response != null)
                {
                    // Closing the response releases its connection; it runs whether or not the
                    // request succeeded.
                    response.Close();
                    response = null;
                }
            }

            return returnValue;
        }

        public void Visible()
        {
            // The error panel replaces the overlay entirely; the placeholder and the overlay stay
            // hidden in that case.
            if (m_errorOccured == true)
            {
                WebpageErrorOccured.Visibility = Visibility.Visible;
            }
            else
            {
                _webBrowserPlacementTarget.Visibility = Visibility.Visible;
                if (m_webOverlayWF != null)
                    m_webOverlayWF.VisibleShow();
            }

            // The static preview is hidden either way, since the live overlay or the error panel
            // now covers that area.
            PreviewImage.Visibility = Visibility.Hidden;
        }

        public void Hide()
        {
           // try to capture image for EventTrigger useing [Screen Reader]
            System.Windows.Media.ImageSource capture = m_webOverlayWF != null ? m_webOverlayWF.GetCurrentScreenImage() : null;
            // While the overlay still shows, its current pixels are put in PreviewImage so a still
            // picture stays in place after the floating form hides. A null capture leaves the
            // preview as it was.
            if (capture != null)
            {
                PreviewImage.Source = capture; 
                PreviewImage.Visibility = Visibility.Visible;
            }

            WebpageErrorOccured.Visibility = Visibility.Collapsed;
            _webBrowserPlacementTarget.Visibility = Visibility.Collapsed;


            if (m_webOverlayWF != null)
                m_webOverlayWF.VisibleHide();
        }
    }
}
