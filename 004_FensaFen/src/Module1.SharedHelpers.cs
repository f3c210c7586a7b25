using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// Module1's managed helpers that the other parts call: the variant writers, the WControl property
// handlers, the wrapper teardowns and the SAFEARRAY helpers of the list data sources.
internal unsafe partial class Module1
{
    /// <summary>
    /// Failure codes returned as HRESULTs by the handlers below; the handlers in this file treat
    /// any negative hr as failure and return it unchanged.
    /// </summary>
    const int ERR_MISSING_PARAMETER = -2147221499;
    const int ERR_INVALID_USE_OF_NULL = -2147221410;
    const int ERR_SET_NOT_SUPPORTED_AT_RUNTIME = -2147221122;
    const int ERR_NOT_SUPPORTED = -2147221059;
    const int DISP_E_BADINDEX = -2147352565;
    const int E_UNEXPECTED = -2147418113;

    #region variant writers
    internal static int gnp(int* value, tagTVariant* result)
    {
        // Each writer returns E_POINTER on a null result and passes result to kxy before setting
        // vt and the value, so the new value is written over whatever kxy leaves there.
        if (result == null) return E_POINTER;
        kxy(result);
        result->vt = VT_I4;
        result->lVal = *value;
        return 0;
    }

    internal static int hmp(double* value, tagTVariant* result)
    {
        if (result == null) return E_POINTER;
        kxy(result);
        result->vt = VT_R8;
        result->dblVal = *value;
        return 0;
    }

    internal static int hgg(bool* value, tagTVariant* result)
    {
        if (result == null) return E_POINTER;
        kxy(result);
        result->vt = VT_BOOL;
        // True is stored as -1, with all bits set as VARIANT_TRUE requires, not as 1; false is 0.
        result->boolVal = (short)(*value ? -1 : 0);
        return 0;
    }

    internal static int hgi(IClass** value, tagTVariant* result)
    {
        if (result == null) return E_POINTER;
        kxy(result);
        result->vt = VT_DISPATCH;
        // The pointer is stored as given, so a null IClass* produces a VT_DISPATCH holding null,
        // which hra relies on for a control without a parent.
        result->pdispVal = *value;
        return 0;
    }

    static int WriteString(string text, tagTVariant* result)
    {
        if (result == null) return E_POINTER;
        kxy(result);
        result->vt = VT_BSTR;
        // A null text becomes an empty BSTR rather than a null one; hqw relies on this when Tag is
        // not a string.
        result->bstrVal = TalretecVBA.EngineMemory.AllocString(text ?? "");
        return 0;
    }
    #endregion

    #region WControl property handlers
    // The value a setter is given: a ByRef variant is followed, as Module1.hqa (ControlTipText) does.
    static tagTVariant* Argument(tagTVariant* args)
    {
        // 4095 masks off the VT_ARRAY and VT_BYREF flag bits to get the base type. Only one level
        // is followed, and only for a ByRef variant that is not an array; any other argument is
        // used as it is.
        if ((args->vt & 4095) == VT_VARIANT && (args->vt & VT_BYREF) != 0 && (args->vt & VT_ARRAY) == 0)
            return args->pvarVal;
        return args;
    }

    static int ToDouble(tagTVariant* args, out double value)
    {
        value = 0;
        // value stays 0 on every failure path. A missing argument and a Null argument are reported
        // separately before ToNumber sees the value, and ToNumber's own hr is passed on when it
        // fails.
        if (args == null) return ERR_MISSING_PARAMETER;
        tagTVariant* v = Argument(args);
        if ((v->vt & 4095) == VT_NULL) return ERR_INVALID_USE_OF_NULL;
        return ToNumber(v, out value, out int hr) ? 0 : hr;
    }

    /// <summary>
    /// The Control is obtained by passing the agx at byte +8 of the WControl to hmd; every handler
    /// below reaches the WinForms control this way.
    /// </summary>
    static Control ControlOf(WControl* control) => hmd((agx*)((byte*)control + 8));

    // Left, Top, Width and Height are kept in points at +72, +80, +64 and +56, the old values 32 bytes further.
    static int SetPosition(WControl* control, tagTVariant* args, int offset)
    {
        // On a failed conversion nothing is written, neither the stored point value nor the
        // window.
        int hr = ToDouble(args, out double points);
        if (hr < 0) return hr;
        double* slot = (double*)((byte*)control + offset);
        *(double*)((byte*)slot + 32) = *slot;
        *slot = points;
        Control window = ControlOf(control);
        using (Graphics graphics = window.CreateGraphics())
        {
            // Points convert to pixels as points * DPI / 72, rounded. Left (+72) and Width (+64)
            // use the horizontal DPI, and Height and Top use the vertical DPI. Example: 36 points
            // at 96 DPI gives 36 * 96 / 72 = 48 pixels.
            int pixels = (int)Math.Round(points * (offset == 72 || offset == 64 ? graphics.DpiX : graphics.DpiY) / 72.0);
            switch (offset)
            {
                case 56: window.Height = pixels; break;
                case 64: window.Width = pixels; break;
                case 72: window.Left = pixels; break;
                // Any offset other than 56, 64 or 72 sets Top; callers pass only 80 here.
                default: window.Top = pixels; break;
            }
        }
        return 0;
    }

    static int SetBool(WControl* control, tagTVariant* args, int offset, out bool value)
    {
        value = false;
        if (args == null) return ERR_MISSING_PARAMETER;
        int number;
        // kzo converts the argument to an int, and any nonzero value is true, so 5 stores byte 1
        // and 0 stores byte 0. On failure the byte is left untouched and value stays false.
        int hr = kzo(Argument(args), &number);
        if (hr < 0) return hr;
        value = number != 0;
        *((byte*)control + offset) = (byte)(value ? 1 : 0);
        return 0;
    }

    internal static int hpx(WControl* control, tagTVariant* args, tagTVariant* result) => WriteString(ControlOf(control).Name, result);
    internal static int hpy(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hpz(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqb(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        // +36 is read as a 32-bit pointer to a zero-terminated UTF-16 string; a zero there gives
        // an empty string.
        ushort* text = (ushort*)*(uint*)((byte*)control + 36);
        return WriteString(text == null ? "" : new string((char*)text), result);
    }
    /// <summary>
    /// hqc, hqg, hqk and hqo set Height, Width, Left and Top through SetPosition; the handlers
    /// between them only return ERR_NOT_SUPPORTED.
    /// </summary>
    internal static int hqc(WControl* control, tagTVariant* args, tagTVariant* result) => SetPosition(control, args, 56);
    internal static int hqe(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqf(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqg(WControl* control, tagTVariant* args, tagTVariant* result) => SetPosition(control, args, 64);
    internal static int hqi(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqj(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqk(WControl* control, tagTVariant* args, tagTVariant* result) => SetPosition(control, args, 72);
    internal static int hqm(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqn(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqo(WControl* control, tagTVariant* args, tagTVariant* result) => SetPosition(control, args, 80);
    internal static int hqq(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqr(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hqu(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;

    // Tag.
    internal static int hqv(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        if (args == null) return ERR_MISSING_PARAMETER;
        ushort* text;
        int hr = kyn(Argument(args), &text);
        if (hr < 0) return hr;
        // new string copies the characters, so Tag keeps its text after text is passed to kyo on
        // the next line; the copy has to come first.
        ControlOf(control).Tag = new string((char*)text);
        kyo(text);
        return 0;
    }
    /// <summary>
    /// A Tag holding a non-string object becomes null through as, and WriteString then returns an
    /// empty string.
    /// </summary>
    internal static int hqw(WControl* control, tagTVariant* args, tagTVariant* result) => WriteString(ControlOf(control).Tag as string, result);

    // TabIndex.
    internal static int hqx(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        if (args == null) return ERR_MISSING_PARAMETER;
        int index;
        int hr = kzo(Argument(args), &index);
        // A negative index is clamped to 0, so -3 sets TabIndex 0. The control is unchanged when
        // kzo fails, and kzo's hr is returned either way.
        if (hr >= 0) ControlOf(control).TabIndex = Math.Max(0, index);
        return hr;
    }
    internal static int hqy(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        int index = ControlOf(control).TabIndex;
        return gnp(&index, result);
    }

    // Parent: read-only, the class of the containing control.
    internal static int hqz(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_SET_NOT_SUPPORTED_AT_RUNTIME;
    internal static int hra(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        Control parent = ControlOf(control).Parent;
        // A control with no parent yields a VT_DISPATCH holding null rather than an error.
        IClass* parentClass = parent == null ? null : hpi(parent);
        return hgi(&parentClass, result);
    }

    // SetFocus.
    internal static int hrb(WControl* control, tagTVariant* args, tagTVariant* result) => hsh(control, args, result);

    // Visible.
    internal static int hrc(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        if (args == null) return ERR_MISSING_PARAMETER;
        int visible;
        int hr = kzo(Argument(args), &visible);
        // Any nonzero int shows the control, and 0 hides it; on a failed conversion Visible is
        // left as it was.
        if (hr >= 0) ControlOf(control).Visible = visible != 0;
        return hr;
    }
    internal static int hrd(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        bool visible = ControlOf(control).Visible;
        return hgg(&visible, result);
    }

    internal static int hre(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hrf(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hrg(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hrh(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;

    // TabStop, kept at +120.
    internal static int hri(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        // The byte at +120 is written first, and the Control's TabStop follows only when that
        // succeeds, so the two are set together.
        int hr = SetBool(control, args, 120, out bool value);
        if (hr >= 0) ControlOf(control).TabStop = value;
        return hr;
    }

    // ZOrder: 0 to the front, 1 to the back.
    internal static int hrl(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        int position = 0;
        // With no argument, or an empty one, position stays 0 and the control is brought to the
        // front; any nonzero value, not just 1, sends it to the back.
        if (args != null && (Argument(args)->vt & 4095) != VT_EMPTY)
        {
            int hr = kzo(Argument(args), &position);
            if (hr < 0) return hr;
        }
        if (position == 0) ControlOf(control).BringToFront();
        else ControlOf(control).SendToBack();
        return 0;
    }

    internal static int hrm(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;

    // Move Left, Top, Width, Height: each argument is optional.
    internal static int hrp(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        if (args == null) return ERR_MISSING_PARAMETER;
        int[] offsets = { 72, 80, 64, 56 };
        for (int i = 0; i < 4; i++)
        {
            // The arguments lie in consecutive variants from args, in the order Left, Top, Width,
            // Height to match offsets. An empty or VT_ERROR entry leaves that dimension as it is.
            ushort vt = (ushort)(Argument(args + i)->vt & 4095);
            if (vt == VT_EMPTY || vt == VT_ERROR) continue;
            int hr = SetPosition(control, args + i, offsets[i]);
            // The loop stops at the first failing argument; any dimensions set before it stay set.
            if (hr < 0) return hr;
        }
        return 0;
    }

    // The int kept at +44.
    internal static int hrq(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        if (args == null) return ERR_MISSING_PARAMETER;
        // kzo writes straight into the WControl's int at +44, with no intermediate copy.
        return kzo(Argument(args), (int*)((byte*)control + 44));
    }

    // Object: the control's own class.
    internal static int hrr(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        IClass* own = hpi(ControlOf(control));
        return hgi(&own, result);
    }

    // OldHeight, OldLeft, OldTop, OldWidth are read-only.
    internal static int hrt(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_SET_NOT_SUPPORTED_AT_RUNTIME;
    internal static int hrv(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_SET_NOT_SUPPORTED_AT_RUNTIME;
    internal static int hrx(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_SET_NOT_SUPPORTED_AT_RUNTIME;
    internal static int hrz(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_SET_NOT_SUPPORTED_AT_RUNTIME;

    // LayoutEffect, only inside a Layout event.
    internal static int hsb(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        // hpj is asked about the parent Control. When it returns false the setter fails with
        // E_UNEXPECTED and the byte at +121 is not touched.
        if (!hpj(ControlOf(control).Parent)) return E_UNEXPECTED;
        return SetBool(control, args, 121, out bool value);
    }

    internal static int hsc(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hro(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hsf(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hsg(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;

    // SetFocus.
    internal static int hsh(WControl* control, tagTVariant* args, tagTVariant* result)
    {
        ControlOf(control).Focus();
        return 0;
    }

    internal static int hsi(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hsj(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;
    internal static int hsk(WControl* control, tagTVariant* args, tagTVariant* result) => ERR_NOT_SUPPORTED;

    // The flag kept at +124.
    internal static int hsl(WControl* control, tagTVariant* args, tagTVariant* result) => SetBool(control, args, 124, out bool value);

    /// <summary>
    /// Both return the control they are given without reading property.
    /// </summary>
    internal static WControl* hss(WControl* control, WControl.PropertyValue property) => control;
    internal static WControl* hsv(WControl* control, WControl.PropertyValue property) => control;
    /// <summary>
    /// These three event hooks do nothing with their arguments.
    /// </summary>
    internal static void hxr(WControlExtenalEvent* events) { }
    internal static void hxy(WControlExtenalEvent* events, IClass* parentClass) { }
    internal static void hxz(WControlExtenalEvent* events) { }
    #endregion

    #region wrapper teardowns
    // The control whose wrapper goes away: its gcroot<Control> is at +56 of the window object.
    internal static void hpq(int windowIndex)
    {
        // windowIndex is used as the address of the window object. A zero address, or a zero int
        // in the slot at +56, means there is nothing to release.
        if (windowIndex == 0) return;
        agx* slot = (agx*)((uint)windowIndex + 56);
        if (*(int*)slot == 0) return;
        // The Control is taken from the slot before hsy is called on it and is disposed only
        // afterwards; the null-conditional skips Dispose when hsz yields null.
        Control control = hsz(slot);
        hsy(slot);
        control?.Dispose();
    }

    /// <summary>
    /// Most wrapper types are released through DisposeWrapper; the Controls, DataObject, NewFont,
    /// Pages, Picture and Tabs wrappers have empty bodies.
    /// </summary>
    internal static void cup(FensaFen.CTalretecVBAWCheckBox* self) => DisposeWrapper(self);
    internal static void dan(FensaFen.CTalretecVBAWComboBox* self) => DisposeWrapper(self);
    internal static void din(FensaFen.CTalretecVBAWCommandButton* self) => DisposeWrapper(self);
    internal static void dnq(FensaFen.CTalretecVBAWControls* self) { }
    internal static void doy(FensaFen.CTalretecVBAWDataObject* self) { }
    internal static void dpv(FensaFen.CTalretecVBAWForm* self) => DisposeWrapper(self);
    internal static void dwz(FensaFen.CTalretecVBAWNewFont* self) { }
    internal static void dye(FensaFen.CTalretecVBAWPage* self) => DisposeWrapper(self);
    internal static void ece(FensaFen.CTalretecVBAWFrame* self) => DisposeWrapper(self);
    internal static void eiu(FensaFen.CTalretecVBAWImage* self) => DisposeWrapper(self);
    internal static void ena(FensaFen.CTalretecVBAWLabel* self) => DisposeWrapper(self);
    internal static void esh(FensaFen.CTalretecVBAWListBox* self) => DisposeWrapper(self);
    internal static void eyv(FensaFen.CTalretecVBAWMultiPage* self) => DisposeWrapper(self);
    internal static void fji(FensaFen.CTalretecVBAWPages* self) { }
    internal static void fke(FensaFen.CTalretecVBAWPicture* self) { }
    internal static void ftj(FensaFen.CTalretecVBAWTab* self) => DisposeWrapper(self);
    internal static void fum(FensaFen.CTalretecVBAWTabs* self) { }
    internal static void fds(FensaFen.CTalretecVBAWOptionButton* self) => DisposeWrapper(self);
    internal static void fkx(FensaFen.CTalretecVBAWScrollBar* self) => DisposeWrapper(self);
    internal static void fpg(FensaFen.CTalretecVBAWSpinButton* self) => DisposeWrapper(self);
    internal static void fvj(FensaFen.CTalretecVBAWTabStrip* self) => DisposeWrapper(self);
    internal static void gas(FensaFen.CTalretecVBAWTextBox* self) => DisposeWrapper(self);
    internal static void gic(FensaFen.CTalretecVBAWToggleButton* self) => DisposeWrapper(self);
    #endregion

    #region SAFEARRAY helpers
    /// <summary>
    /// Returns SafeArrayCount for the array, the same bound that _eatgetVariantElement checks
    /// indexes against.
    /// </summary>
    internal static uint _eatgetElemSize(tagSAFEARRAY* array) => SafeArrayCount(array);

    internal static int _eatgetVariantElement(tagSAFEARRAY* array, uint index, tagTVariant* result)
    {
        // Elements are tagTVariant values laid out one after another from pvData, so index selects
        // an element by pointer arithmetic. A null array, null data, or an index equal to or past
        // the count returns DISP_E_BADINDEX; with count 3, only 0 to 2 pass. kxz then receives
        // result and the element.
        if (array == null || array->pvData == null || index >= SafeArrayCount(array)) return DISP_E_BADINDEX;
        return kxz(result, (tagTVariant*)array->pvData + index);
    }

    // The descriptor alone; the caller has freed the data.
    internal static void _eatfreesaarrayData(tagSAFEARRAY* array) => free(array);

    internal static void _eatdestroysaarrayDataOnly(tagSAFEARRAY* array)
    {
        uint count = SafeArrayCount(array);
        // Each element is passed to kxy before the block is freed. Setting pvData to null
        // afterwards makes _eatgetVariantElement return DISP_E_BADINDEX for this array instead of
        // reading the freed block. The descriptor itself stays allocated.
        for (uint i = 0; array->pvData != null && i < count; i++)
            kxy((tagTVariant*)array->pvData + i);
        free(array->pvData);
        array->pvData = null;
    }

    /// <summary>
    /// The pointer is taken as a tagTVariant and handed to kxy.
    /// </summary>
    internal static void _eatdestroyvariant(void* variant) => kxy((tagTVariant*)variant);

    internal static int _eatunlocksaarray(tagSAFEARRAY* array)
    {
        // The lock count never drops below zero; unlocking an array with no locks returns
        // E_UNEXPECTED and changes nothing.
        if (array->cLocks == 0) return E_UNEXPECTED;
        array->cLocks--;
        return 0;
    }

    // Keys of a control outside a form go to the engine's own window, which this side does not reach.
    internal static void _eatfireOnActiveXControlKey(WControl* control, ref Message m) { }
    #endregion
}
