/*
 * Static helpers for a forms layer that works directly on native memory and draws through GDI+.
 * The variant, color, string-holder and error-code helpers read and write fixed byte offsets; in
 * the variant layout a 16-bit type sits at offset 0 and a payload at offset 8, and pointers are
 * stored and read as 32-bit ints. The picture helpers turn resource bytes into a stream that
 * Image.FromStream can read, then draw it aligned, centered, stretched, zoomed or tiled into a
 * Graphics. DrawControlBorder paints a border and returns the inner rectangle left for content.
 * The rest are small teardown and C-runtime-style wrappers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

internal partial class Module1
{
    /// <summary>
    /// Hands the variant to kxy and always reports 0, whatever kxy did.
    /// </summary>
    internal static unsafe int CVariantClear(TalretecVBA.VariantUtil.CVariant* self)
    {
        kxy((TalretecVBA.tagTVariant*)self);
        return 0;
    }

    internal static unsafe void CVariantDestroy(TalretecVBA.VariantUtil.CVariant* self)
    {
        kxy((TalretecVBA.tagTVariant*)self);
    }

    /// <summary>
    /// Writes type 11 at offset 0 and a 16-bit flag at offset 8: -1 for true and 0 for false. The ~
    /// turns -1 into 0 when bSrc is false.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.CVariant* CVariantConstruct(TalretecVBA.VariantUtil.CVariant* self, [MarshalAs(UnmanagedType.U1)] bool bSrc)
    {
        *(short*)((IntPtr)self) = 11;
        int num = -1;
        if (!bSrc)
        {
            num = ~num;
        }
        *(short*)((IntPtr)self + 8) = (short)num;
        return self;
    }

    /// <summary>
    /// Returns the 32-bit value stored at offset 20 of the internal class, read as the dispatch
    /// pointer.
    /// </summary>
    internal static unsafe ITalretecVBADispatch* InternalClassGetDispatch(CTalretecVBAInternalClass* self)
    {
        return (ITalretecVBADispatch*)*(int*)((IntPtr)self + 20);
    }

    /// <summary>
    /// Returns the 32-bit value stored at offset 8 of the dispatch object, read as the class
    /// pointer.
    /// </summary>
    internal static unsafe TalretecVBA.IClass* DispatchGetClass(ITalretecVBADispatch* self)
    {
        return (TalretecVBA.IClass*)*(int*)((IntPtr)self + 8);
    }

    /// <summary>
    /// Copies the unmanaged stream into memory and returns it as-is if ImageConverter accepts the
    /// bytes. Otherwise it reads the bytes as a cursor and re-saves that cursor as an icon stream,
    /// which Image.FromStream in DrawPicture can read. Returns null if anything throws, including
    /// when pStream is null. pStream is closed on every path.
    /// </summary>
    internal static MemoryStream ConvertToImageStream(UnmanagedMemoryStream pStream)
    {
        MemoryStream result;
        MemoryStream memoryStream = null;
        try
        {
            // The copy is rewound before validation so that, if it is returned, the caller reads
            // it from the start.
            result = new MemoryStream();
            pStream.CopyTo(result);
            result.Position = 0L;
            if (new ImageConverter().IsValid(result.ToArray()))
            {
                memoryStream = result;
            }
            else
            {
                // Fallback path: the bytes are treated as a cursor and drawn into a bitmap the
                // size of the cursor's icon, for example 32x32.
                Cursor cursor = new Cursor(result);
                IntPtr handle = cursor.Handle;
                Size size = System.Drawing.Icon.FromHandle(handle).Size;
                Bitmap bitmap = new Bitmap(size.Width, size.Height);
                Graphics graphics = Graphics.FromImage(bitmap);
                if (graphics != null)
                {
                    Rectangle rectangle = new Rectangle(0, 0, size.Width, size.Height);
                    cursor.DrawStretched(graphics, rectangle);
                    memoryStream = new MemoryStream();
                    // GetHicon creates a native icon handle that GDI+ does not free, so it is
                    // destroyed right after the icon is saved.
                    IntPtr hicon = bitmap.GetHicon();
                    System.Drawing.Icon.FromHandle(hicon).Save(memoryStream);
                    NativeDestroyIcon(hicon);
                    graphics.Dispose();
                }

                bitmap.Dispose();
                cursor.Dispose();
            }

            // If Graphics.FromImage gave null, memoryStream is still null here, so this throws and
            // the catch turns the result into null.
            memoryStream.Position = 0L;
        }
        catch (Exception)
        {
        }

        pStream?.Close();
        return memoryStream;
    }

    /// <summary>
    /// Releases the HICON created by Bitmap.GetHicon in ConvertToImageStream.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
    private static extern bool NativeDestroyIcon(IntPtr hIcon);

    /// <summary>
    /// Draws the image inside a box of dest's size, anchored at (0,0) rather than at dest's
    /// location. On each axis where the image is smaller, it keeps its own size and is centered.
    /// Where it is larger, it is squeezed to dest's size from the origin. For dest 100x50 and an
    /// image 40x60, the target is x=30, y=0, 40 wide and 50 high.
    /// </summary>
    internal static void DrawPicture(Stream pImage, Graphics pGraph, Rectangle dest, ValueType pForeColor, Font pFont, string pText, int picturePosition)
    {
        if (pImage != null)
        {
            pImage.Position = 0L;
            Image image = Image.FromStream(pImage);
            // The resolution is matched to the target so that drawing by pixels does not rescale
            // the image for DPI. Only Bitmap images can be changed this way.
            if (image.HorizontalResolution != pGraph.DpiX || image.VerticalResolution != pGraph.DpiY)
            {
                (image as Bitmap)?.SetResolution(pGraph.DpiX, pGraph.DpiY);
            }

            int num = dest.Size.Width - image.Size.Width;
            int num2 = dest.Size.Height - image.Size.Height;
            int num3 = num > 0 ? image.Size.Width : dest.Size.Width;
            int num4 = num2 > 0 ? image.Size.Height : dest.Size.Height;
            int num5 = num > 0 ? num / 2 : 0;
            int num6 = num2 > 0 ? num2 / 2 : 0;
            Rectangle rectangle = new Rectangle(num5, num6, num3, num4);
            pGraph.DrawImage(image, rectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            image.Dispose();
        }
    }

    /// <summary>
    /// Draws with rules chosen by picturePosition, pictureSizeMode, pictureAlignment and
    /// pictureTiling. If picturePosition is above -1, or pictureSizeMode is 1, the image is
    /// stretched to fill dest. Otherwise it is drawn unscaled at an aligned offset, or painted
    /// through a texture brush when tiling or zoom needs one. Mode 3 first rescales the image to
    /// keep its aspect ratio.
    /// </summary>
    internal static void DrawPicture(Stream pImage, Graphics pGraph, Rectangle dest, int pictureAlignment, int picturePosition, int pictureSizeMode, [MarshalAs(UnmanagedType.U1)] bool pictureTiling)
    {
        if (pImage != null)
        {
            // Nearest-neighbor interpolation keeps pixel edges sharp when the image is stretched.
            pGraph.InterpolationMode = InterpolationMode.NearestNeighbor;
            pImage.Position = 0L;
            Image image = Image.FromStream(pImage);
            if (image.HorizontalResolution != pGraph.DpiX || image.VerticalResolution != pGraph.DpiY)
            {
                (image as Bitmap)?.SetResolution(pGraph.DpiX, pGraph.DpiY);
            }

            float num = 0f;
            float num2 = 0f;
            // flag stays true only when a single unscaled draw at the aligned point is enough.
            // Zoom mode, or tiling with an image smaller than dest, clears it and takes the
            // texture-brush path.
            bool flag = true;
            if (picturePosition > -1)
            {
                pGraph.DrawImage(image, dest, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            }
            else if (pictureSizeMode != 1)
            {
                // Zoom: the axis where the image overflows dest more (ties count as width) gets
                // dest's size, and the other axis is scaled to keep the aspect ratio. For dest
                // 200x100 and an image 400x100, the result is 200x50.
                if (pictureSizeMode == 3)
                {
                    flag = false;
                    if (dest.Size.Width == image.Width && dest.Size.Height == image.Height)
                    {
                        pGraph.DrawImage(image, dest, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                        image.Dispose();
                        return;
                    }
                    Size size = dest.Size;
                    int num3 = image.Width - size.Width;
                    int num4 = image.Height - size.Height;
                    if (num3 > num4 || num3 == num4)
                    {
                        size.Height = (int)((float)dest.Size.Width * (float)image.Height / (float)image.Width);
                    }
                    else if (num3 < num4)
                    {
                        size.Width = (int)((float)dest.Size.Height * (float)image.Width / (float)image.Height);
                    }

                    // The zoomed image is rendered once into a new bitmap, which replaces image.
                    // Later code therefore sees the zoomed size, and the final Dispose frees this
                    // bitmap.
                    Bitmap bitmap = new Bitmap(size.Width, size.Height);
                    Graphics graphics = Graphics.FromImage(bitmap);
                    if (graphics != null)
                    {
                        graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                        Rectangle rectangle = new Rectangle(0, 0, size.Width, size.Height);
                        graphics.DrawImage(image, rectangle);
                        graphics.Dispose();
                        image.Dispose();
                        image = bitmap;
                    }
                }

                int width = image.Width;
                int height = image.Height;
                if (pictureTiling && (width < dest.Size.Width || height < dest.Size.Height))
                {
                    flag = false;
                }

                // Alignment gives the top-left offset within dest. 0 and any other unlisted value
                // keep (0,0); 1 is right; 2 is centered on both axes; 3 is bottom; 4 is
                // bottom-right. Centering uses integer division, so (101-20)/2 gives 40.
                switch (pictureAlignment)
                {
                    case 1:
                        num = dest.Size.Width - width;
                        break;
                    case 2:
                        num = (dest.Size.Width - width) / 2;
                        num2 = (dest.Size.Height - height) / 2;
                        break;
                    case 3:
                        num2 = dest.Size.Height - height;
                        break;
                    case 4:
                        num = dest.Size.Width - width;
                        num2 = dest.Size.Height - height;
                        break;
                }

                if (!flag)
                {
                    // When tiling, each positive offset is stepped back by whole tiles until it is
                    // 0 or less. Tiles then cover the area before the aligned point too; for
                    // example, an x offset of 30 with width 20 becomes -10.
                    if (pictureTiling)
                    {
                        if (num > 0f)
                        {
                            do
                            {
                                num -= width;
                            }
                            while (num > 0f);
                        }

                        if (num2 > 0f)
                        {
                            do
                            {
                                num2 -= (float)height;
                            }
                            while (num2 > 0f);
                        }
                    }
                }
                else
                {
                    Point point = new Point((int)num, (int)num2);
                    pGraph.DrawImage(image, point);
                    image.Dispose();
                    return;
                }

                // The brush wraps the image by tiling or by clamping. The translation is applied
                // to pGraph itself, so the fill rectangle starts at the offset. Its size is dest
                // minus the offset, so a negative offset from the tiling loop makes it larger.
                Rectangle rectangle2 = new Rectangle(0, 0, width, height);
                TextureBrush textureBrush = new TextureBrush(image, rectangle2);
                textureBrush.WrapMode = !pictureTiling ? WrapMode.Clamp : WrapMode.Tile;
                pGraph.TranslateTransform(num, num2);
                Rectangle rectangle3 = new Rectangle(0, 0, (int)((float)dest.Size.Width - num), (int)((float)dest.Size.Height - num2));
                pGraph.FillRectangle(textureBrush, rectangle3);
                textureBrush.Dispose();
            }
            else
            {
                pGraph.DrawImage(image, dest, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            }

            image.Dispose();
        }
    }

    /// <summary>
    /// Maps specialEffect to a 3D border style; 4, 5 and unlisted values keep Flat. It then draws
    /// either that 3D border or a solid colored line, and returns the rectangle inside the border.
    /// With borderStyle 0 and a nonzero effect, (0,0,100,50) becomes (2,2,96,46). With a nonzero
    /// borderStyle and a color, the line is drawn 1 pixel in and the result shrinks by 2 per side.
    /// With no border drawn, dest is returned unchanged.
    /// </summary>
    internal static Rectangle DrawControlBorder(Graphics pGraph, Rectangle dest, int specialEffect, int borderStyle, ValueType borderColor)
    {
        Rectangle rectangle = dest;
        Border3DStyle b3DStyle = Border3DStyle.Flat;
        switch (specialEffect)
        {
            case 0:
                b3DStyle = Border3DStyle.Flat;
                break;
            case 1:
                b3DStyle = Border3DStyle.Raised;
                break;
            case 2:
                b3DStyle = Border3DStyle.Sunken;
                break;
            case 3:
                b3DStyle = Border3DStyle.Etched;
                break;
            case 4:
                break;
            case 5:
                break;
            case 6:
                b3DStyle = Border3DStyle.Bump;
                break;
        }

        if (borderStyle == 0)
        {
            if (specialEffect != 0)
            {
                ControlPaint.DrawBorder3D(pGraph, dest, b3DStyle);
                rectangle.Inflate(-2, -2);
            }
        }
        else if (borderColor != null)
        {
            rectangle.Inflate(-1, -1);
            // borderColor arrives as a boxed value and is unboxed to Color, so any other boxed
            // type throws here.
            ControlPaint.DrawBorder(pGraph, rectangle, (Color)borderColor, ButtonBorderStyle.Solid);
            rectangle.Inflate(-1, -1);
        }

        return rectangle;
    }

    /// <summary>
    /// Hands the variant storage to kya and returns the same pointer, so the call can be chained.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.CVariant* CVariantConstruct(TalretecVBA.VariantUtil.CVariant* self)
    {
        kya((TalretecVBA.tagTVariant*)self);
        return self;
    }

    /// <summary>
    /// Copies pSrc into self through kxz and passes on its result code without touching self on
    /// failure.
    /// </summary>
    internal static unsafe int CVariantCopy(TalretecVBA.VariantUtil.CVariant* self, TalretecVBA.tagTVariant* pSrc)
    {
        return kxz((TalretecVBA.tagTVariant*)((IntPtr)self), pSrc);
    }

    /// <summary>
    /// Unlike CVariantCopy, a negative result from kxz is kept inside the variant: its type becomes
    /// 10 and the code is stored at offset 8.
    /// </summary>
    internal static unsafe void CVariantInternalCopy(TalretecVBA.VariantUtil.CVariant* self, TalretecVBA.tagTVariant* pSrc)
    {
        int num = kxz((TalretecVBA.tagTVariant*)((IntPtr)self), pSrc);
        if (num < 0)
        {
            *(short*)((IntPtr)self) = 10;
            *(int*)((IntPtr)self + 8) = num;
        }
    }

    /// <summary>
    /// Assigning a variant to itself is skipped, so kxz is never handed the same storage as both
    /// source and destination. As in CVariantInternalCopy, a failed copy leaves self holding the
    /// error code.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.CVariant* CVariantAssign(TalretecVBA.VariantUtil.CVariant* self, TalretecVBA.VariantUtil.CVariant* varSrc)
    {
        if ((IntPtr)self != (IntPtr)varSrc)
        {
            int num = kxz((TalretecVBA.tagTVariant*)((IntPtr)self), (TalretecVBA.tagTVariant*)((IntPtr)varSrc));
            if (num < 0)
            {
                *(short*)((IntPtr)self) = 10;
                *(int*)((IntPtr)self + 8) = num;
            }
        }

        return self;
    }

    /// <summary>
    /// Stores the caller's type and 32-bit value unchecked. The caller must pass a type that
    /// matches the value.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.CVariant* CVariantConstruct(TalretecVBA.VariantUtil.CVariant* self, int nSrc, ushort vtSrc)
    {
        *(short*)((IntPtr)self) = (short)vtSrc;
        *(int*)((IntPtr)self + 8) = nSrc;
        return self;
    }

    /// <summary>
    /// Moves the 16-byte variant into pDest instead of copying it. pDest's old contents go through
    /// kxy first; after the raw copy, self's type is set to 0 so self no longer refers to the moved
    /// payload. A null pDest returns a fixed negative code and leaves self unchanged.
    /// </summary>
    internal static unsafe int CVariantDetach(TalretecVBA.VariantUtil.CVariant* self, TalretecVBA.tagTVariant* pDest)
    {
        if (pDest == null)
        {
            return -2147467261;
        }

        kxy(pDest);
        memcpy_s(pDest, 16u, self, 16u);
        *(short*)((IntPtr)self) = 0;
        return 0;
    }

    /// <summary>
    /// The first 32-bit field of the object is read as the events-listener pointer.
    /// </summary>
    internal static unsafe CTalretecVBAInternalEventsListener* DcGetEventsListener(TalretecVBA.dc* self)
    {
        return (CTalretecVBAInternalEventsListener*)*(int*)((IntPtr)self);
    }

    /// <summary>
    /// The events-listener pointer sits at offset 4 of the dispatch object, one slot before the
    /// class pointer that DispatchGetClass reads at offset 8.
    /// </summary>
    internal static unsafe CTalretecVBAInternalEventsListener* DispatchGetEventsListener(ITalretecVBADispatch* self)
    {
        return (CTalretecVBAInternalEventsListener*)*(int*)((IntPtr)self + 4);
    }

    internal static unsafe CTalretecVBAOleColor* OleColorConstruct(CTalretecVBAOleColor* self)
    {
        kyd((TalretecVBA.Storage.Forms.OleColor*)self);
        return self;
    }

    internal static unsafe void OleColorDestroy(CTalretecVBAOleColor* self)
    {
    }

    /// <summary>
    /// Byte 3 holds the color type. Types 0 and 2 read bytes 0, 1 and 2 as red, green and blue, so
    /// bytes 10 20 30 00 (hex) give RGB(16,32,48). Type 128 asks GetSysColor for the index from kyc
    /// and splits the result low byte first. Any other type gives opaque black.
    /// </summary>
    internal static unsafe Color OleColorToColor(CTalretecVBAOleColor* self)
    {
        short num = 0;
        short num2 = 0;
        short num3 = 0;
        int num4 = *(byte*)((IntPtr)self + 3);
        switch (num4)
        {
            case 0:
            case 2:
                num = *(byte*)((IntPtr)self);
                num2 = *(byte*)((IntPtr)self + 1);
                num3 = *(byte*)((IntPtr)self + 2);
                break;
            case 128:
                uint sysColor = GetSysColor(kyc((TalretecVBA.Storage.Forms.OleColor*)self));
                num = (byte)sysColor;
                num2 = (byte)((ushort)sysColor >> 8);
                num3 = (byte)(sysColor >> 16);
                break;
        }

        return Color.FromArgb(num, num2, num3);
    }

    /// <summary>
    /// Returns fully transparent black whatever self holds.
    /// </summary>
    internal static unsafe Color OleColorTransparent(CTalretecVBAOleColor* self)
    {
        return Color.FromArgb(0, 0, 0, 0);
    }

    /// <summary>
    /// The top byte of value becomes the color type in byte 3. Type 0 stores the low three bytes of
    /// value in order, so 0x00302010 gives bytes 10 20 30. Type 128 stores 0 in byte 0, then bits
    /// 8-15 and bits 0-7. For any other type only byte 3 changes.
    /// </summary>
    internal static unsafe void OleColorSetValue(CTalretecVBAOleColor* self, int value)
    {
        byte colorType = (byte)((uint)value >> 24);
        *(byte*)((IntPtr)self + 3) = colorType;
        int num = colorType;
        if (num != 0)
        {
            if (num == 128)
            {
                *(sbyte*)((IntPtr)self) = 0;
                *(sbyte*)((IntPtr)self + 1) = (sbyte)(value >> 8);
                *(sbyte*)((IntPtr)self + 2) = (sbyte)value;
            }
        }
        else
        {
            *(sbyte*)((IntPtr)self) = (sbyte)value;
            *(sbyte*)((IntPtr)self + 1) = (sbyte)(value >> 8);
            *(sbyte*)((IntPtr)self + 2) = (sbyte)(value >> 16);
        }
    }

    /// <summary>
    /// Reads the 32-bit value at offset 32. If it is nonzero, 48 is subtracted before it goes to
    /// hpq; zero stays zero. The other control wrappers follow the same pattern with their own
    /// offset, subtrahend and, for some, an extra 8.
    /// </summary>
    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWCheckBox* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void DispatchDestroy(ITalretecVBADispatch* self)
    {
    }

    /// <summary>
    /// Every ReleaseFormsObject overload does the same thing: it reinterprets its pointer as
    /// ITalretecVBAUnknown and hands it to kyg.
    /// </summary>
    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIMdcCheckBox* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsCheckBox* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIControl* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsControl* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsCControl* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWComboBox* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIMdcCombo* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsComboBox* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWCommandButton* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsICommandButton* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ControlsWrapperDestroy(FensaFen.CTalretecVBAWControls* self)
    {
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsControls* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIDataAutoWrapper* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsDataObject* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    /// <summary>
    /// Form wrappers read offset 28 and subtract 256, then add 8 after the zero check, so a zero
    /// field passes 8 to hpq rather than 0.
    /// </summary>
    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWForm* self)
    {
        int num = *(int*)((IntPtr)self + 28);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 256;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex + 8);
    }

    /// <summary>
    /// The first 32-bit field of eg holds a GCHandle value. It is turned back into the handle and
    /// the target is cast to Form, which throws if the target is some other type.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe FensaFen.Form GetForm(eg* self)
    {
        IntPtr addr = new IntPtr(*(int*)self);
        GCHandle gcHandle = (GCHandle)addr;
        return (FensaFen.Form)gcHandle.Target;
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIOptionFrame* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAForms_UserForm* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsUserForm* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAForms_IUserForm* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsFont* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsNewFont* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWPage* self)
    {
        int num = *(int*)((IntPtr)self + 28);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 256;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex + 8);
    }

    /// <summary>
    /// Reads the same offset-28 field that DisposeWrapper for pages adjusts before calling hpq,
    /// here returned unadjusted as the forms page.
    /// </summary>
    internal static unsafe CTalretecVBAFormsPage* PageGetFormsPage(FensaFen.CTalretecVBAWPage* self)
    {
        return (CTalretecVBAFormsPage*)*(int*)((IntPtr)self + 28);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIPage* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsPage* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    /// <summary>
    /// Frame wrappers subtract 56 and then add 8, so a nonzero field ends up 48 below its value and
    /// a zero field passes 8.
    /// </summary>
    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWFrame* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 56;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex + 8);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsFrame* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWImage* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIImage* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWLabel* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsILabelControl* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsLabel* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWListBox* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIMdcList* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsListBox* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWMultiPage* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 56;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex + 8);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIMultiPage* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsMultiPage* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWOptionButton* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIMdcOptionButton* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsOptionButton* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsPages* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsPicture* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWScrollBar* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIScrollBar* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsScrollBar* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWSpinButton* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsISpinbutton* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsSpinButton* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    /// <summary>
    /// Tab wrappers read offset 28 and subtract 184 with no extra 8; TabGetFormsTab returns that
    /// same field unadjusted.
    /// </summary>
    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWTab* self)
    {
        int num = *(int*)((IntPtr)self + 28);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 184;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe CTalretecVBAFormsTab* TabGetFormsTab(FensaFen.CTalretecVBAWTab* self)
    {
        return (CTalretecVBAFormsTab*)*(int*)((IntPtr)self + 28);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsTab* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsTabs* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWTabStrip* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 56;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex + 8);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsITabStrip* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsTabStrip* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWTextBox* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIMdcText* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsTextBox* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    /// <summary>
    /// Clears the old contents through kxy, sets type 8 and stores the string pointer from kyh as a
    /// 32-bit payload. If kyh gives null for a non-null source, the variant becomes type 10 with a
    /// fixed negative code. A null source leaves type 8 with a null payload.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.CVariant* CVariantAssign(TalretecVBA.VariantUtil.CVariant* self, ushort* lpszSrc)
    {
        kxy((TalretecVBA.tagTVariant*)self);
        *(short*)((IntPtr)self) = 8;
        ushort* ptr = kyh(lpszSrc);
        *(int*)((IntPtr)self + 8) = (int)ptr;
        if (ptr == null && lpszSrc != null)
        {
            *(short*)((IntPtr)self) = 10;
            *(int*)((IntPtr)self + 8) = -2147024882;
        }

        return self;
    }

    /// <summary>
    /// The type field is set to 0 before kxy runs, so kxy never sees whatever type the storage held
    /// before construction. The rest matches the string CVariantAssign.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.CVariant* CVariantConstruct(TalretecVBA.VariantUtil.CVariant* self, ushort* lpszSrc)
    {
        *(short*)((IntPtr)self) = 0;
        kxy((TalretecVBA.tagTVariant*)self);
        *(short*)((IntPtr)self) = 8;
        ushort* ptr = kyh(lpszSrc);
        *(int*)((IntPtr)self + 8) = (int)ptr;
        if (ptr == null && lpszSrc != null)
        {
            *(short*)((IntPtr)self) = 10;
            *(int*)((IntPtr)self + 8) = -2147024882;
        }

        return self;
    }

    /// <summary>
    /// The enum is combined as bit flags, so each bit set in either argument is set in the result.
    /// </summary>
    internal static FensaFen.TransparentEventType CombineTransparentEventTypes(FensaFen.TransparentEventType left, FensaFen.TransparentEventType right)
    {
        return left | right;
    }

    /// <summary>
    /// Forwards to SendMessageW unchanged and returns its result as an int.
    /// </summary>
    internal static unsafe int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
    {
        return SendMessageW(hWnd, Msg, wParam, lParam);
    }

    internal static unsafe void DisposeWrapper(FensaFen.CTalretecVBAWToggleButton* self)
    {
        int num = *(int*)((IntPtr)self + 32);
        int windowIndex;
        if (num != 0)
        {
            windowIndex = num - 48;
        }
        else
        {
            windowIndex = 0;
        }

        hpq(windowIndex);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsIMdcToggleButton* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    internal static unsafe void ReleaseFormsObject(CTalretecVBAFormsToggleButton* self)
    {
        kyg((ITalretecVBAUnknown*)self);
    }

    /// <summary>
    /// A StrHolder is a single 32-bit string pointer at offset 0; construction starts it empty.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.Internal.StrHolder* StrHolderConstruct(TalretecVBA.VariantUtil.Internal.StrHolder* self)
    {
        *(int*)((IntPtr)self) = 0;
        return self;
    }

    internal static unsafe ushort* StrHolderGet(TalretecVBA.VariantUtil.Internal.StrHolder* self)
    {
        return (ushort*)*(int*)((IntPtr)self);
    }

    /// <summary>
    /// Frees any held string through kyo and clears the slot before returning its address. A callee
    /// can then write a new pointer through it without the old one being lost.
    /// </summary>
    internal static unsafe ushort** StrHolderAddressOf(TalretecVBA.VariantUtil.Internal.StrHolder* self)
    {
        kyo(*(int*)((IntPtr)self));
        *(int*)((IntPtr)self) = 0;
        return (ushort**)((IntPtr)self);
    }

    internal static unsafe void StrHolderFree(TalretecVBA.VariantUtil.Internal.StrHolder* self)
    {
        kyo(*(int*)((IntPtr)self));
        *(int*)((IntPtr)self) = 0;
    }

    internal static unsafe void StrHolderDestroy(TalretecVBA.VariantUtil.Internal.StrHolder* self)
    {
        kyo(*(int*)((IntPtr)self));
        *(int*)((IntPtr)self) = 0;
    }

    /// <summary>
    /// Adopts the pointer that str points at without passing it to kyh. The holder then treats that
    /// string as its own and later hands it to kyo.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.Internal.StrHolder* StrHolderConstruct(TalretecVBA.VariantUtil.Internal.StrHolder* self, ushort** str)
    {
        *(int*)((IntPtr)self) = *(int*)str;
        return self;
    }

    /// <summary>
    /// Values that are zero or negative as signed ints are returned unchanged. Positive values keep
    /// their low 16 bits, ORed with 0x80070000, so 5 becomes 0x80070005.
    /// </summary>
    internal static int HRESULT_FROM_WIN32(uint x)
    {
        uint result;
        if ((int)x <= 0)
        {
            result = x;
        }
        else
        {
            uint num = x & 0xFFFF;
            num |= 0x80070000u;
            result = num;
        }

        return (int)result;
    }

    /// <summary>
    /// _N counts 16-bit characters, so it is doubled into a byte count for memmove; 5 characters
    /// move 10 bytes.
    /// </summary>
    internal static unsafe ushort* wmemmove(ushort* _S1, ushort* _S2, uint _N)
    {
        return (ushort*)memmove((void*)_S1, (void*)_S2, _N << 1);
    }

    internal static double hypot(double x, double y)
    {
        return _hypot(x, y);
    }

    [SpecialName]
    internal static unsafe std.exception_ptr* ExceptionPtrAssign(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy((void*)self, (void*)_Rhs);
        return self;
    }

    /// <summary>
    /// Placement form: returns _Where without allocating, and size is ignored. The matching delete
    /// below does nothing.
    /// </summary>
    internal static unsafe void* @new(uint size, void* _Where)
    {
        return _Where;
    }

    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// A zero count returns the destination without calling memmove; otherwise _Count characters
    /// are moved as _Count*2 bytes.
    /// </summary>
    internal static unsafe ushort* CharTraitsMove(ushort* _First1, ushort* _First2, uint _Count)
    {
        ushort* result;
        if (_Count == 0)
        {
            result = _First1;
        }
        else
        {
            result = (ushort*)memmove(_First1, _First2, _Count << 1);
        }

        return result;
    }

    internal static unsafe void CharTraitsAssign(ushort* _Left, ushort* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Counts bytes up to the first zero byte; "abc" followed by a zero gives 3, and an empty
    /// string gives 0 without entering the loop.
    /// </summary>
    internal static unsafe uint CharTraitsLength(sbyte* _First)
    {
        uint result;
        if (*_First == 0)
        {
            result = 0u;
        }
        else
        {
            sbyte* ptr = _First;
            do
            {
                ptr++;
            }
            while (*ptr != 0);
            result = (uint)(int)(ptr - _First);
        }

        return result;
    }

    /// <summary>
    /// Byte version of CharTraitsMove: a zero count returns the destination, otherwise _Count bytes
    /// are moved.
    /// </summary>
    internal static unsafe sbyte* CharTraitsMove(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        sbyte* result;
        if (_Count == 0)
        {
            result = _First1;
        }
        else
        {
            result = (sbyte*)memmove(_First1, _First2, _Count);
        }

        return result;
    }

    internal static unsafe void CharTraitsAssign(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Copies the parent's first 32-bit field into the iterator's first slot. A null parent leaves
    /// the iterator unchanged.
    /// </summary>
    internal static unsafe void IteratorAdopt(std._Iterator_base12* self, std._Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            *(int*)((IntPtr)self) = *(int*)((IntPtr)_Parent);
        }
    }

    [SpecialName]
    internal static unsafe std.gd* StdAssign(std.gd* self, std.gd* other)
    {
        return self;
    }

    internal static unsafe void RuntimeErrorDestroy(std.runtime_error* self)
    {
        kzi((std.exception*)self);
    }

    /// <summary>
    /// Categories are equal only if they are the same object; their addresses are compared, not
    /// their contents.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ErrorCategoryEquals(std.error_category* self, std.error_category* _Right)
    {
        return self == _Right;
    }

    /// <summary>
    /// An error_code holds its value at offset 0 and its category pointer at offset 4.
    /// </summary>
    internal static unsafe int ErrorCodeValue(std.error_code* self)
    {
        return *(int*)((IntPtr)self);
    }

    internal static unsafe std.error_category* ErrorCodeCategory(std.error_code* self)
    {
        return (std.error_category*)*(int*)((IntPtr)self + 4);
    }

    /// <summary>
    /// Same layout as error_code: value at offset 0, category pointer stored as a 32-bit int at
    /// offset 4.
    /// </summary>
    internal static unsafe std.error_condition* ErrorConditionConstruct(std.error_condition* self, int _Val, std.error_category* _Cat)
    {
        *(int*)((IntPtr)self) = _Val;
        *(int*)((IntPtr)self + 4) = (int)_Cat;
        return self;
    }

    internal static unsafe int ErrorConditionValue(std.error_condition* self)
    {
        return *(int*)((IntPtr)self);
    }

    internal static unsafe std.error_category* ErrorConditionCategory(std.error_condition* self)
    {
        return (std.error_category*)*(int*)((IntPtr)self + 4);
    }
}
