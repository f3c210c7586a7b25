// Stand-in for what the native TalretecVBA engine, Win32, the CRT and OLE give the form controls' Module1:
// variants, BSTRs, the engine heap (EngineMemory, below 4 GB), window longs and a few window messages.
// Not the engine: the STL and ATL internals its C++ side used are kept as plain no-ops here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal unsafe partial class Module1
{
    const ushort VT_EMPTY = 0, VT_NULL = 1, VT_I2 = 2, VT_I4 = 3, VT_R4 = 4, VT_R8 = 5, VT_CY = 6, VT_DATE = 7, VT_BSTR = 8,
        VT_DISPATCH = 9, VT_ERROR = 10, VT_BOOL = 11, VT_VARIANT = 12, VT_I1 = 16, VT_UI1 = 17, VT_UI2 = 18, VT_UI4 = 19,
        VT_I8 = 20, VT_UI8 = 21, VT_INT = 22, VT_UINT = 23, VT_ARRAY = 0x2000, VT_BYREF = 0x4000;
    const int DISP_E_TYPEMISMATCH = -2147352571, DISP_E_OVERFLOW = -2147352566, E_OUTOFMEMORY = -2147024882, E_POINTER = -2147467261;

    // ---- CRT
    internal static void* @new(uint size) => TalretecVBA.EngineMemory.Alloc(size);
    internal static void delete(void* p) => TalretecVBA.EngineMemory.Free(p);
    internal static void free(void* p) => TalretecVBA.EngineMemory.Free(p);
    internal static void* memmove(void* dest, void* src, uint count) { Buffer.MemoryCopy(src, dest, count, count); return dest; }
    internal static int memcpy_s(void* dest, uint destSize, void* src, uint count)
    {
        // A destination that is too small gives 34 and leaves the destination as it was. The CRT's
        // memcpy_s also fills the destination with zeros in that case, and returns EINVAL for null
        // pointers, which are not checked here.
        if (count > destSize) return 34;
        Buffer.MemoryCopy(src, dest, destSize, count);
        return 0;
    }
    internal static int wcscpy_s(ushort* dest, uint size, ushort* src)
    {
        uint i = 0;
        for (; src[i] != 0; i++)
            if (i + 1 >= size) { *dest = 0; return 34; }
            else dest[i] = src[i];
        dest[i] = 0;
        return 0;
    }
    internal static double round(double x) => Math.Round(x, MidpointRounding.AwayFromZero);
    /// <summary>
    /// The squares are summed directly, so large arguments overflow to infinity here, unlike the
    /// CRT's _hypot, which avoids that intermediate overflow.
    /// </summary>
    internal static double _hypot(double x, double y) => Math.Sqrt(x * x + y * y);
    internal static void __ExceptionPtrCopy(void* dest, void* src) { *(long*)dest = *(long*)src; }
    internal static int _atexit_m(delegate*<void> f) { AppDomain.CurrentDomain.ProcessExit += (s, e) => f(); return 0; }
    internal static void gsu() { }
    internal static void kzj() => throw new OutOfMemoryException();
    internal static void kzi(std.exception* self) { }
    internal static void gqk(int hr) => Marshal.ThrowExceptionForHR(hr);
    internal static void _com_issue_error(int hr) => Marshal.ThrowExceptionForHR(hr);
    /// <summary>
    /// Flags, argument count and arguments are dropped, and the code appears only in the message
    /// text, while Windows passes all of them to the handler in the exception record.
    /// </summary>
    internal static void RaiseException(uint code, uint flags, uint count, void* args) => throw new SEHException("exception 0x" + code.ToString("X8"));
    internal static void RaiseException(uint code, uint flags, uint count, int args) => RaiseException(code, flags, count, null);
    internal static uint GetLastError() => (uint)Marshal.GetLastWin32Error();
    internal static int kyv(_RTL_CRITICAL_SECTION* section, uint spin, uint flags) => 1;
    internal static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section) { }

    // ---- BSTR
    internal static ushort* kyh(ushort* text)
    {
        if (text == null) return null;
        uint n = 0;
        while (text[n] != 0) n++;
        return TalretecVBA.EngineMemory.AllocString(text, n * 2);
    }
    internal static void kyo(ushort* bstr) => TalretecVBA.EngineMemory.FreeString(bstr);
    internal static void kyo(int bstr) => kyo((ushort*)(uint)bstr);
    internal static void kyo(uint bstr) => kyo((ushort*)bstr);
    internal static void SysFreeString(int bstr) => kyo(bstr);
    internal static uint SysStringByteLen(uint bstr) => TalretecVBA.EngineMemory.StringByteLength((ushort*)bstr);
    internal static ushort* SysAllocStringByteLen(int psz, uint len) => TalretecVBA.EngineMemory.AllocString((ushort*)(uint)psz, len);

    // ---- variants
    internal static void kya(tagTVariant* v) { *(long*)v = 0; *((long*)v + 1) = 0; }
    /// <summary>
    /// All 16 bytes are zeroed here, while OLE's VariantInit sets only vt to VT_EMPTY.
    /// </summary>
    internal static void VariantInit(tagVARIANT* v) => kya((tagTVariant*)v);

    internal static int kxy(tagTVariant* v)
    {
        if (v == null) return E_POINTER;
        if (v->vt == VT_BSTR) kyo(v->bstrVal);
        else if ((v->vt & (VT_ARRAY | VT_BYREF)) == VT_ARRAY) SafeArrayDestroy(v->parray);
        kya(v);
        return 0;
    }

    internal static int kxz(tagTVariant* dest, tagTVariant* src)
    {
        if (dest == null || src == null) return E_POINTER;
        if (dest == src) return 0;
        kxy(dest);
        *dest = *src;
        if (src->vt == VT_BSTR && src->bstrVal != null)
        {
            dest->bstrVal = TalretecVBA.EngineMemory.AllocString(src->bstrVal, TalretecVBA.EngineMemory.StringByteLength(src->bstrVal));
            if (dest->bstrVal == null) { dest->vt = VT_EMPTY; return E_OUTOFMEMORY; }
        }
        else if ((src->vt & (VT_ARRAY | VT_BYREF)) == VT_ARRAY && src->parray != null)
            dest->parray = SafeArrayCopy(src->parray);
        return 0;
    }
    /// <summary>
    /// A VT_DISPATCH value is copied as a bare pointer with no AddRef, and kxy releases nothing
    /// when it clears one, unlike OLE's VariantCopy and VariantClear.
    /// </summary>
    internal static int VariantCopy(tagVARIANT* dest, tagVARIANT* src) => kxz((tagTVariant*)dest, (tagTVariant*)src);

    static tagTVariant* Deref(tagTVariant* v)
    {
        if ((v->vt & ~VT_BYREF) == VT_VARIANT && (v->vt & VT_BYREF) != 0) return v->pvarVal;
        return v;
    }

    // The value of a scalar variant as a double; false for types that carry no number.
    static bool ToNumber(tagTVariant* v, out double value, out int hr)
    {
        v = Deref(v);
        hr = 0;
        bool byRef = (v->vt & VT_BYREF) != 0;
        byte* p = byRef ? (byte*)v->byref : (byte*)&v->llVal;
        switch (v->vt & ~VT_BYREF)
        {
            case VT_EMPTY: value = 0; return true;
            case VT_I2: value = *(short*)p; return true;
            case VT_I4: case VT_INT: case VT_ERROR: value = *(int*)p; return true;
            case VT_R4: value = *(float*)p; return true;
            case VT_R8: case VT_DATE: value = *(double*)p; return true;
            case VT_CY: value = *(long*)p / 10000.0; return true;
            case VT_BOOL: value = *(short*)p != 0 ? -1 : 0; return true;
            case VT_I1: value = *(sbyte*)p; return true;
            case VT_UI1: value = *p; return true;
            case VT_UI2: value = *(ushort*)p; return true;
            case VT_UI4: case VT_UINT: value = *(uint*)p; return true;
            case VT_I8: value = *(long*)p; return true;
            case VT_UI8: value = *(ulong*)p; return true;
            case VT_BSTR:
                ushort* s = byRef ? (ushort*)*(uint*)p : v->bstrVal;
                string text = s == null ? "" : new string((char*)s).Trim();
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                    || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    return true;
                if (bool.TryParse(text, out bool flag)) { value = flag ? -1 : 0; return true; }
                break;
        }
        value = 0;
        hr = DISP_E_TYPEMISMATCH;
        return false;
    }

    /// <summary>A variant to a 32-bit integer, rounding halves to even as the engine's CLng does.</summary>
    internal static int kzo(tagTVariant* v, int* result)
    {
        if (v == null || result == null) return E_POINTER;
        if (!ToNumber(v, out double value, out int hr)) return hr;
        value = Math.Round(value, MidpointRounding.ToEven);
        if (value > int.MaxValue || value < int.MinValue) return DISP_E_OVERFLOW;
        *result = (int)value;
        return 0;
    }

    /// <summary>A variant to a new BSTR in *result.</summary>
    internal static int kyn(tagTVariant* v, ushort** result)
    {
        if (v == null || result == null) return E_POINTER;
        v = Deref(v);
        ushort vt = (ushort)(v->vt & ~VT_BYREF);
        string text;
        if (vt == VT_BSTR)
        {
            ushort* s = (v->vt & VT_BYREF) != 0 ? (ushort*)*(uint*)v->byref : v->bstrVal;
            *result = s == null ? TalretecVBA.EngineMemory.AllocString("") : TalretecVBA.EngineMemory.AllocString(s, TalretecVBA.EngineMemory.StringByteLength(s));
            return 0;
        }
        if (vt == VT_NULL) return DISP_E_TYPEMISMATCH;
        if (!ToNumber(v, out double value, out int hr)) return hr;
        text = vt == VT_BOOL ? (value != 0 ? "True" : "False") : vt == VT_EMPTY ? "" : value.ToString(CultureInfo.CurrentCulture);
        *result = TalretecVBA.EngineMemory.AllocString(text);
        return *result == null ? E_OUTOFMEMORY : 0;
    }

    // ---- OLE colours: the 4-byte OLE_COLOR, with 0x80 in the top byte for a system colour index.
    internal static void kyd(OleColor* self) => *(uint*)self = 0;
    internal static uint kyc(OleColor* self) => *(uint*)self & 0xFF;
    internal static uint kzt(OleColor* self) => *(uint*)self;
    internal static void kzs(OleColor* self, uint color) => *(uint*)self = color;
    internal static uint GetSysColor(uint index)
    {
        KnownColor[] table = { KnownColor.ScrollBar, KnownColor.Desktop, KnownColor.ActiveCaption, KnownColor.InactiveCaption, KnownColor.Menu,
            KnownColor.Window, KnownColor.WindowFrame, KnownColor.MenuText, KnownColor.WindowText, KnownColor.ActiveCaptionText,
            KnownColor.ActiveBorder, KnownColor.InactiveBorder, KnownColor.AppWorkspace, KnownColor.Highlight, KnownColor.HighlightText,
            KnownColor.Control, KnownColor.ControlDark, KnownColor.GrayText, KnownColor.ControlText, KnownColor.InactiveCaptionText,
            KnownColor.ControlLightLight, KnownColor.ControlDarkDark, KnownColor.ControlLight, KnownColor.InfoText, KnownColor.Info };
        // Indices from 25 up give 0 here, while Windows also has colours for several higher
        // indices, such as COLOR_HOTLIGHT and COLOR_MENUBAR.
        return index < table.Length ? (uint)ColorTranslator.ToWin32(Color.FromKnownColor(table[index])) : 0;
    }

    // ---- the engine's objects
    internal static uint kyg(ITalretecVBAUnknown* self) => 0;
    internal static void gtt(ITalretecVBADispatch* self, ITalretecVBADispatch* other) => CopyDispatch(self, other);
    internal static CTalretecVBAInternalEventsListener* gyw(dc* self, int listener) { *(int*)self = listener; return (CTalretecVBAInternalEventsListener*)(uint)listener; }
    internal static CTalretecVBAInternalEventsListener* gyw(EventsListenerPtr* self, int listener) => gyw((dc*)self, listener);
    internal static void kze(Talretec.Util.Matrix3* target, Talretec.Util.Matrix3* source) { }

    // ---- screen and windows: one device context for the screen, window longs kept per window.
    static readonly Dictionary<long, int> s_windowLongs = new Dictionary<long, int>();
    internal static HDC__* GetDC(HWND__* hWnd) => (HDC__*)1;
    internal static int ReleaseDC(HWND__* hWnd, HDC__* dc) => 1;
    /// <summary>
    /// Only LOGPIXELSX (88) and LOGPIXELSY (90) are answered, from a bitmap's Graphics, and every
    /// other index gives 0, unlike GDI, which answers many more.
    /// </summary>
    internal static int GetDeviceCaps(HDC__* dc, int index)
    {
        using (var bitmap = new Bitmap(1, 1))
        using (var graphics = Graphics.FromImage(bitmap))
            return index == 88 ? (int)graphics.DpiX : index == 90 ? (int)graphics.DpiY : 0;
    }
    /// <summary>
    /// A quotient outside the int range is not caught here, while Windows' MulDiv returns -1 for
    /// it, as it does for a zero denominator.
    /// </summary>
    internal static int MulDiv(int number, int numerator, int denominator)
        => denominator == 0 ? -1 : (int)Math.Round((long)number * numerator / (double)denominator, MidpointRounding.AwayFromZero);
    internal static int SetWindowLongW(HWND__* hWnd, int index, int value)
    {
        // The values live only in this table, keyed by handle and index, and no window is touched.
        // A style set through GWL_STYLE therefore changes nothing on screen, unlike in Windows.
        long key = ((long)hWnd << 8) ^ index;
        s_windowLongs.TryGetValue(key, out int old);
        s_windowLongs[key] = value;
        return old;
    }
    internal static int GetWindowLongW(HWND__* hWnd, int index) { s_windowLongs.TryGetValue(((long)hWnd << 8) ^ index, out int v); return v; }
    internal static int GetObjectW(void* h, int size, void* buffer) => 0;
    internal static int ShowCaret(HWND__* hWnd) => 1;
    internal static int HideCaret(HWND__* hWnd) => 1;
    /// <summary>
    /// Copies no pixels and returns 0, the value Windows uses for a failed BitBlt.
    /// </summary>
    internal static int BitBlt(HDC__* dest, int x, int y, int width, int height, HDC__* src, int srcX, int srcY, uint rop) => 0;

    // The messages the controls send to themselves: repaint, and a tab control's current selection.
    internal static int SendMessageW(HWND__* hWnd, uint msg, uint wParam, int lParam)
    {
        Control control = Control.FromHandle((IntPtr)hWnd);
        if (control == null) return 0;
        switch (msg)
        {
            case 15: control.Refresh(); return 0;
            case 0x130B: return (control as TabControl)?.SelectedIndex ?? -1;
            case 0x130C:
                if (control is TabControl tabs) { int old = tabs.SelectedIndex; tabs.SelectedIndex = (int)wParam; return old; }
                return -1;
        }
        // Every other message, and any handle that is not a WinForms control, gives 0 without
        // reaching a window procedure, unlike Windows.
        return 0;
    }
    internal static int SendMessageW(HWND__* hWnd, uint msg, uint wParam, void* lParam) => SendMessageW(hWnd, msg, wParam, (int)(long)lParam);

    // ---- STL and ATL internals of the engine's C++ side: nothing to keep on this side.
    internal static void gzo(std.gm* self, bool built, uint size) { }
    internal static void gzo(std.basic_string_Unicode_* self, bool built, uint size) { }
    internal static void gze(std.basic_string_DoubleByte_* self, bool built, uint size) { }
    internal static std.gm* gzk(std.gm* self, std.gm* right, uint offset, uint count) => self;
    internal static std.basic_string_Unicode_* gzk(std.basic_string_Unicode_* self, std.basic_string_Unicode_* right, uint offset, uint count) => self;
    internal static std.basic_string_DoubleByte_* gyh(std.basic_string_DoubleByte_* self, std.basic_string_DoubleByte_* right, uint offset, uint count) => self;
    internal static std.basic_string_DoubleByte_* gyh(std.basic_string_DoubleByte_* self, sbyte* text, uint length) => self;
    internal static void laa(_Container_base0* self) { }
}

internal unsafe partial class Module1
{
    // ---- OLE safe arrays of variants (the only kind the form controls hand over): the descriptor
    // (24 bytes, a second bound at +24 for two dimensions) and the data both live in the engine heap.
    internal static tagSAFEARRAY* SafeArrayCreateVector(uint dims, uint cols, uint rows)
    {
        var array = (tagSAFEARRAY*)@new(16 + 8 * dims);
        if (array == null) return null;
        array->cDims = (ushort)dims;
        array->cbElements = 16;
        array->rgsabound.cElements = dims == 1 ? rows : cols;
        if (dims == 2) (&array->rgsabound)[1].cElements = rows;
        uint count = dims == 1 ? rows : rows * cols;
        array->pvData = count == 0 ? null : @new(count * 16);
        return array;
    }

    internal static uint SafeArrayCount(tagSAFEARRAY* array)
    {
        if (array == null) return 0;
        uint count = 1;
        for (int i = 0; i < array->cDims; i++) count *= (&array->rgsabound)[i].cElements;
        return count;
    }

    internal static tagSAFEARRAY* SafeArrayCopy(tagSAFEARRAY* source)
    {
        if (source == null) return null;
        tagSAFEARRAY* copy = (tagSAFEARRAY*)@new(16 + 8u * source->cDims);
        Buffer.MemoryCopy(source, copy, 16 + 8 * source->cDims, 16 + 8 * source->cDims);
        copy->cLocks = 0;
        uint count = SafeArrayCount(source);
        copy->pvData = count == 0 || source->pvData == null ? null : @new(count * 16);
        for (uint i = 0; copy->pvData != null && i < count; i++)
            kxz((tagTVariant*)copy->pvData + i, (tagTVariant*)source->pvData + i);
        return copy;
    }

    internal static void SafeArrayDestroy(tagSAFEARRAY* array)
    {
        // The lock count is not checked, so a locked array is freed anyway, while Windows'
        // SafeArrayDestroy refuses it with DISP_E_ARRAYISLOCKED.
        if (array == null) return;
        uint count = SafeArrayCount(array);
        for (uint i = 0; array->pvData != null && i < count; i++)
            kxy((tagTVariant*)array->pvData + i);
        free(array->pvData);
        free(array);
    }
}

internal unsafe partial class Module1
{
    // ---- the engine's std::map/std::vector internals behind the control collections: an empty head node,
    // lookups that find nothing, inserts and erasures with nothing to keep on this side.
    internal static _Nil cbs;
    internal static void* hvf(std.ahs* container) => @new(32);
    internal static void* huq(std.ahj* tree, VBAFormCtrl** key) => (void*)(uint)*(int*)tree;
    internal static void hvn(std.ahj* tree, std.ahk* result, bool left, std.ahl* value, _Nil nil) { }
    internal static void huy(std.ahv* iterator) { }
    internal static void hvy(std.ahv* iterator) { }
    internal static ahr* hws(aho* self, ahl* value) => (ahr*)hvf((std.ahs*)self);
    internal static void iws(_stControlInfos* self) { }
    internal static void ibz(ajd* self) { }
    internal static void iez(aje* self) { }
    internal static void iey(aje* self, uint count) { }
    internal static void ifa(aje* self, aih* result, aii where, uint count, _stControlInfos** value) { }
    internal static void igf(aiu* self) { }
    internal static void ige(aiu* self, uint count) { }
    internal static void* ihe(ajd* self, std.gm* key) => (void*)(uint)*(int*)self;
    internal static void ijc(akp* self) { }
    internal static void* ima(ajx* self) => @new(32);
}

internal unsafe partial class Module1
{
    internal static void free(uint p) => free((void*)p);
    internal static std.gm* gzk(std.gm* self, ushort* text, uint length) => self;
}
