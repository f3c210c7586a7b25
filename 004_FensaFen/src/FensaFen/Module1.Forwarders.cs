/*
 * Several entry points exist under two names that reach one global method: hpk and
 * SetMousePointer, DrawPicture and the first ctv overload, ctw and DrawSpecialEffect. Every method
 * passes its arguments through unchanged and returns what the global method returns; only kgw
 * stays inside this class. The single piece of state is bqb, shared by all callers in the
 * namespace.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FensaFen
{
    // Inside namespace FensaFen, Module1 means this class: these hand the calls on to the global Module1.
    internal unsafe partial class Module1
    {
        // The tab selected when a tab strip starts changing its selection, to go back to when the change is cancelled.
        internal static int bqb;

        /// <summary>
        /// Both names reach global hpk.
        /// </summary>
        internal static void hpk(Control pControl, int mousePointer) => global::Module1.hpk(pControl, mousePointer);
        internal static void SetMousePointer(Control pControl, int mousePointer) => global::Module1.hpk(pControl, mousePointer);
        /// <summary>
        /// The two overloads let callers pass lParam as an int or as a pointer; each forwards the
        /// same arguments to the global SendMessageW.
        /// </summary>
        internal static int SendMessageW(HWND__* hWnd, uint msg, uint wParam, int lParam) => global::Module1.SendMessageW(hWnd, msg, wParam, lParam);
        internal static int SendMessageW(HWND__* hWnd, uint msg, uint wParam, void* lParam) => global::Module1.SendMessageW(hWnd, msg, wParam, lParam);
        internal static int BitBlt(HDC__* dest, int x, int y, int width, int height, HDC__* src, int srcX, int srcY, uint rop) => global::Module1.BitBlt(dest, x, y, width, height, src, srcX, srcY, rop);
        internal static int ShowCaret(HWND__* hWnd) => global::Module1.ShowCaret(hWnd);
        internal static int HideCaret(HWND__* hWnd) => global::Module1.HideCaret(hWnd);
        internal static void free(void* p) => global::Module1.free(p);

        internal static void DrawPicture(Stream pImage, Graphics pGraph, Rectangle dest, int pictureAlignment, int picturePosition, int pictureSizeMode, bool pictureTiling)
            => global::Module1.DrawPicture(pImage, pGraph, dest, pictureAlignment, picturePosition, pictureSizeMode, pictureTiling);
        /// <summary>
        /// This ctv overload matches DrawPicture's picture-only parameters; the next one forwards
        /// colour, font, text and position to another DrawPicture overload.
        /// </summary>
        internal static void ctv(Stream pImage, Graphics pGraph, Rectangle dest, int pictureAlignment, int picturePosition, int pictureSizeMode, bool pictureTiling)
            => global::Module1.DrawPicture(pImage, pGraph, dest, pictureAlignment, picturePosition, pictureSizeMode, pictureTiling);
        internal static void ctv(Stream pImage, Graphics pGraph, Rectangle dest, ValueType pForeColor, Font pFont, string pText, int picturePosition)
            => global::Module1.DrawPicture(pImage, pGraph, dest, pForeColor, pFont, pText, picturePosition);
        internal static Rectangle ctw(Graphics pGraph, Rectangle dest, int specialEffect, int borderStyle, ValueType borderColor)
            => global::Module1.DrawControlBorder(pGraph, dest, specialEffect, borderStyle, borderColor);
        internal static Rectangle DrawSpecialEffect(Graphics pGraph, Rectangle dest, int specialEffect, int borderStyle, ValueType borderColor)
            => global::Module1.DrawControlBorder(pGraph, dest, specialEffect, borderStyle, borderColor);

        /// <summary>
        /// The _eat helpers pass the SAFEARRAY or variant pointer straight through, with nothing
        /// checked here.
        /// </summary>
        internal static uint _eatgetElemSize(tagSAFEARRAY* array) => global::Module1._eatgetElemSize(array);
        internal static int _eatgetVariantElement(tagSAFEARRAY* array, uint index, tagTVariant* result) => global::Module1._eatgetVariantElement(array, index, result);
        internal static void _eatfreesaarrayData(tagSAFEARRAY* array) => global::Module1._eatfreesaarrayData(array);
        internal static void _eatdestroysaarrayDataOnly(tagSAFEARRAY* array) => global::Module1._eatdestroysaarrayDataOnly(array);
        internal static void _eatdestroyvariant(void* variant) => global::Module1._eatdestroyvariant(variant);
        internal static int _eatunlocksaarray(tagSAFEARRAY* array) => global::Module1._eatunlocksaarray(array);
        /// <summary>
        /// The message is passed by ref, so changes the global method makes to it reach the caller.
        /// </summary>
        internal static void _eatfireOnActiveXControlKey(WControl* pWControl, ref Message m) => global::Module1._eatfireOnActiveXControlKey(pWControl, ref m);

        /// <summary>
        /// These carry no access modifier and so are private: only this class's own parts can call
        /// them.
        /// </summary>
        static Control hmd(agx* handleSlot) => global::Module1.hmd(handleSlot);
        /// <summary>
        /// kgw alone does not go to the global Module1; it calls the kgv of this class.
        /// </summary>
        static System.Drawing.Image kgw(amn* a) => kgv(a);
        static int gnp(int* value, tagTVariant* result) => global::Module1.gnp(value, result);
        static int hgi(IClass** value, tagTVariant* result) => global::Module1.hgi(value, result);
        static int hpw(WControl* a, tagTVariant* @params, tagTVariant* result) => global::Module1.hpw(a, @params, result);
        static int hpx(WControl* a, tagTVariant* @params, tagTVariant* result) => global::Module1.hpx(a, @params, result);
        static int hqa(WControl* a, tagTVariant* @params, tagTVariant* result) => global::Module1.hqa(a, @params, result);
        static int hqb(WControl* a, tagTVariant* @params, tagTVariant* result) => global::Module1.hqb(a, @params, result);
        static int hsh(WControl* a, tagTVariant* @params, tagTVariant* result) => global::Module1.hsh(a, @params, result);
    }
}
