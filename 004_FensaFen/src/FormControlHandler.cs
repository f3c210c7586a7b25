/*
 * Form members callable from script, each taking a WForm and returning an HRESULT-style int where
 * 0 means success. Most drawing, scale and zoom members are stubs that return ERR_AFFECT_RUNTIME.
 * The scroll setters read a variant argument into an int field on the WForm, then convert that
 * value from points to pixels with the window's DPI and write the result to the form. The scroll
 * getters report the stored field, not the form's pixel value. The close helpers act on the owner
 * window handle recorded on the WForm.
 */
using System;

using System.Runtime.InteropServices;
using TalretecVBA;


using System.Windows.Forms;
using System.Drawing;


unsafe partial class FormControlHandler
{
    /// <summary>
    /// Used at form close to turn input back on for the owner window.
    /// </summary>
    [DllImport("user32.dll")]
    static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

    /// <summary>
    /// Variant type codes: VT_TYPEMASK keeps the low 12 bits that hold the base type, while
    /// VT_ARRAY and VT_BYREF are flag bits above them.
    /// </summary>
    const ushort VT_NULL = 1;
    const ushort VT_VARIANT = 12;
    const ushort VT_ARRAY = 0x2000;
    const ushort VT_BYREF = 0x4000;
    const ushort VT_TYPEMASK = 0x0FFF;
    /// <summary>
    /// Both error codes are negative, so callers that test hr &gt;= 0 treat them as failures.
    /// </summary>
    const int ERR_MISSING_PARAMETER = -2147221499;
    const int ERR_AFFECT_RUNTIME = -2147221059;

    /// <summary>
    /// Acts only for a modal form with a nonzero recorded owner handle, and re-enables that owner
    /// so it accepts input again. A zero handle, or a lookup that yields IntPtr.Zero, skips the
    /// call.
    /// </summary>
    public void UpdateUserFormAtFormClose(WForm _pThis)
    {
        if (_pThis.form.Modal == true)
        {
            if (_pThis.hwndOwner != 0)
            {

                IntPtr hWndOwner = GetWindowHandle(_pThis.hwndOwner);
                if (hWndOwner != IntPtr.Zero)
                    EnableWindow(hWndOwner, true);
            }
        }
    }

    /// <summary>
    /// Finds a class pointer from the owner handle and passes it with the form to UpdateControls;
    /// if the pointer is null, nothing is updated.
    /// </summary>
    public void UpdateMessage_NCDESTROY(WForm _pThis)
    {
        IClass* pClass = GetControlClass(_pThis.hwndOwner);

        if (pClass != null)
        {
            UpdateControls(_pThis, pClass);
        }
    }
    /// <summary>
    /// Pins the form's pClass field so its address can be passed, and returns what
    /// TMethod.DefaultMethod reports for it; _Params is ignored.
    /// </summary>
    public int Activate(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        fixed (IClass** pClass = &_pThis.pClass)
        {
            return TMethod.DefaultMethod(pClass, _Result);
        }

    }
    /// <summary>
    /// Like every stub below that returns ERR_AFFECT_RUNTIME, this ignores its parameters and
    /// leaves _Result untouched.
    /// </summary>
    public int Circle(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    /// <summary>
    /// Cls does the same as the Refresh member: it calls form.Refresh and always returns 0.
    /// </summary>
    public int Cls(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)

    {
        _pThis.form.Refresh();
        return 0;
    }

    public int Hide(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // Hide always reports success, whatever HideForm does.
        _pThis.form.HideForm();
        return 0;
    }

    public int Line(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }

    public int Move(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }

    public int Point(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int PopupMenu(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int PSet(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int Print(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int PrintForm(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int PaintPicture(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int TextHeight(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int TextWidth(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int WhatsThisMode(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int Refresh(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        _pThis.form.Refresh();
        return 0;
    }
    public int Repaint(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }

    public int Scale(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }

    public int get_ScaleHeight(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int set_ScaleHeight(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int get_ScaleLeft(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int set_ScaleLeft(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int get_ScaleMode(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int set_ScaleMode(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int get_ScaleTop(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int set_ScaleTop(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int get_ScaleWidth(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int set_ScaleWidth(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int ScaleX(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int ScaleY(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int get_ScrollBars(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int set_ScrollBars(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int get_ScrollWidth(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int set_ScrollWidth(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int get_Zoom(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }
    public int set_Zoom(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // return unsupported fcn for runtime
        return ERR_AFFECT_RUNTIME;
    }

    public int set_ScrollHeight(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        // This value is returned only when _Params is null; every other path sets hr.
        int hr = ERR_MISSING_PARAMETER;
        if(_Params != null)
        {
            tagTVariant* v = _Params;
            // A by-reference variant that points to another variant, and is not an array, is
            // followed one level so the inner value is read.
            if ((v->vt & VT_TYPEMASK) == VT_VARIANT && (v->vt & VT_BYREF) != 0 && (v->vt & VT_ARRAY) == 0)
                v = v->pvarVal;

            // A Null argument is accepted as a no-op: hr becomes 0 and neither the stored field
            // nor the form changes.
            if ((v->vt & VT_TYPEMASK) != VT_NULL)
            {
                // The field is pinned so GetParam can write the parsed value straight into it.
                fixed (int* value = &_pThis.scrollHeight)
                {
                    hr = TMethod.GetParam(v, value);
                }
                // The form is updated only when GetParam succeeds.
                if (hr >= 0)
                {
                    // A Graphics object is created here only to read the window's DPI, and it is
                    // disposed right after.
                    Graphics graphics = _pThis.window.CreateGraphics();
                    // The stored value is treated as points (1/72 inch) and turned into pixels
                    // with the vertical DPI. At 96 DPI, 72 gives 96*72/72 = 96 pixels, and 100
                    // gives 133.33, which the int cast truncates to 133.
                    _pThis.form.ScrollHeight = (int)((double)graphics.DpiY * (double)(float)_pThis.scrollHeight / 72.0);
                    if (graphics != null)
                        graphics.Dispose();
                }
            }
            else
                hr = 0;
        }
        return hr;
    }
    /// <summary>
    /// Reports the stored scrollHeight field, which is the value as set before pixel conversion,
    /// through DefaultMethod.
    /// </summary>
    public int get_ScrollHeight(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        fixed (int* value = &_pThis.scrollHeight)
        {
            return TMethod.DefaultMethod(value, _Result);
        }
    }

    /// <summary>
    /// Follows the same steps as set_ScrollHeight, but converts with the horizontal DPI because
    /// left is a horizontal offset.
    /// </summary>
    public int set_ScrollLeft(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        int hr = ERR_MISSING_PARAMETER;
        if (_Params != null)
        {
            tagTVariant* v = _Params;
            if ((v->vt & VT_TYPEMASK) == VT_VARIANT && (v->vt & VT_BYREF) != 0 && (v->vt & VT_ARRAY) == 0)
                v = v->pvarVal;

            if ((v->vt & VT_TYPEMASK) != VT_NULL)
            {
                fixed (int* value = &_pThis.scrollLeft)
                {
                    hr = TMethod.GetParam(v, value);
                }
                if (hr >= 0)
                {
                    Graphics graphics = _pThis.window.CreateGraphics();
                    // At 120 DPI, a stored value of 36 gives 120*36/72 = 60 pixels.
                    _pThis.form.ScrollLeft = (int)((double)graphics.DpiX * (double)(float)_pThis.scrollLeft / 72.0);
                    if (graphics != null)
                        graphics.Dispose();
                }
            }
            else
                hr = 0;
        }
        return hr;
    }
    /// <summary>
    /// Returns the stored point value of scrollLeft, not the form's pixel offset.
    /// </summary>
    public int get_ScrollLeft(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        fixed (int* value = &_pThis.scrollLeft)
        {
            return TMethod.DefaultMethod(value, _Result);
        }

    }

    /// <summary>
    /// Follows the same steps as set_ScrollHeight, using DpiY because top is a vertical offset.
    /// </summary>
    public int set_ScrollTop(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        int hr = ERR_MISSING_PARAMETER;
        if (_Params != null)
        {
            tagTVariant* v = _Params;
            if ((v->vt & VT_TYPEMASK) == VT_VARIANT && (v->vt & VT_BYREF) != 0 && (v->vt & VT_ARRAY) == 0)
                v = v->pvarVal;

            if ((v->vt & VT_TYPEMASK) != VT_NULL)
            {
                fixed (int* value = &_pThis.scrollTop)
                {
                    hr = TMethod.GetParam(v, value);
                }
                if (hr >= 0)
                {
                    Graphics graphics = _pThis.window.CreateGraphics();
                    _pThis.form.ScrollTop = (int)((double)graphics.DpiY * (double)(float)_pThis.scrollTop / 72.0);
                    if (graphics != null)
                        graphics.Dispose();
                }
            }
            else
                hr = 0;
        }
        return hr;
    }
    /// <summary>
    /// Returns the stored point value of scrollTop through DefaultMethod.
    /// </summary>
    public int get_ScrollTop(WForm _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        fixed (int* value = &_pThis.scrollTop)
        {
            return TMethod.DefaultMethod(value, _Result);
        }

    }




}
