/*
 * Backs the engine's form controls with WinForms objects, reaching both sides through fixed byte
 * offsets into native structures. Most handlers take a control, an argument variant and a result
 * variant, and return an int status: they read or write fields at set offsets, or call into the
 * matching WinForms control. That control is reached through a slot holding a GCHandle as a 32-bit
 * integer. A slot is allocated with a null target, given its object, read back as often as needed,
 * and finally freed and zeroed. The file also maps cursor codes, converts pixels to HiMetric, and
 * provides accessors for a node-based sorted container of VBAFormCtrl pointers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics;

internal partial class Module1
{
  /// <summary>
  /// Each of these handlers returns 0 without touching the control, args or result.
  /// </summary>
  internal static unsafe int hjc(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => 0;

  internal static unsafe int hjo(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => 0;

  internal static unsafe int hjz(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => 0;

  internal static unsafe int hka(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => 0;

  internal static unsafe int hkn(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => 0;

  internal static unsafe int hlh(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => 0;

  internal static unsafe int hln(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    // The combo's WinForms object comes from the handle slot 4 bytes in, which hln, hlo, hlq, hlr
    // and hls all share.
    Module1.hmi((aha*) ((byte*) comboBox + 4)).Clear();
    return 0;
  }

  internal static unsafe int hlo(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    Module1.hmi((aha*) ((byte*) comboBox + 4)).DropDownList();
    return 0;
  }

  internal static unsafe int hlq(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    Module1.hmi((aha*) ((byte*) comboBox + 4)).TextBox.Copy();
    return 0;
  }

  internal static unsafe int hlr(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    Module1.hmi((aha*) ((byte*) comboBox + 4)).TextBox.Cut();
    return 0;
  }

  internal static unsafe int hls(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    Module1.hmi((aha*) ((byte*) comboBox + 4)).TextBox.Paste();
    return 0;
  }

  internal static unsafe int hlv(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => 0;

  internal static unsafe int hlw(WComboBox* comboBox, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    // The handle slot 140 bytes in is cleared of selected indices and focused item before hsh
    // runs. hsh gets the same combo pointer as a WControl, and its status is returned unchanged.
    WComboBox* listHandle = (WComboBox*) ((byte*) comboBox + 140);
    Module1.hmi((aha*) listHandle).ListBox.SelectedIndices.Clear();
    Module1.hmi((aha*) listHandle).ListBox.FocusedItem = (ListViewItem) null;
    return Module1.hsh((WControl*) comboBox, args, result);
  }

  /// <summary>
  /// This returns 1 when ColumnHeads is set on the combo whose handle sits 188 bytes in, and 0
  /// otherwise.
  /// </summary>
  internal static unsafe int hlx(WComboBox* comboBox) => Module1.hmi((aha*) ((byte*) comboBox + 188)).ColumnHeads ? 1 : 0;

  /// <summary>
  /// This counts the 4-byte entries between the begin pointer at +0 and the end pointer at +4.
  /// Begin 0x1000 with end 0x100C gives 12 &gt;&gt; 2 = 3.
  /// </summary>
  internal static unsafe uint hmb(std.agz* vector) => (uint) ((*(int*) ((byte*) vector + 4) - *(int*) vector) >> 2);

  internal static unsafe TalretecVBA.Storage.Forms.MorphDataColInfo** hmc(std.agz* vector, uint position)
  {
    // The entry's address is begin + position * 4, so position 2 with begin 0x1000 gives 0x1008.
    return (TalretecVBA.Storage.Forms.MorphDataColInfo**) ((int) (position * 4U) + *(int*) vector);
  }

  [SecuritySafeCritical]
  internal static unsafe Control hmd(agx* handleSlot)
  {
    // The slot's 32-bit value is turned back into a GCHandle and its target cast to Control; a
    // null target returns null.
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    return (Control) gcHandle.Target;
  }

  [DebuggerStepThrough]
  [SecuritySafeCritical]
  internal static unsafe aha* hme(aha* handleSlot)
  {
    // The handle starts with a null target, so the slot holds a valid handle before hmg attaches
    // the combo.
    IntPtr ptr = GCHandle.ToIntPtr(GCHandle.Alloc((object) null));
    *(int*) handleSlot = ptr.ToInt32();
    return handleSlot;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void hmf(aha* handleSlot)
  {
    // After the free the slot is zeroed. GCHandle.FromIntPtr(0) throws, so hmg, hmh and hmi must
    // not run on the slot again until hme reallocates it.
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    gcHandle.Free();
    *(int*) handleSlot = 0;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe aha* hmg(aha* handleSlot, FensaFen.ComboBox target)
  {
    // Only the target changes. The slot keeps the same value, so any copy of it now reaches the
    // new combo.
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    gcHandle.Target = (object) target;
    return handleSlot;
  }

  [SecuritySafeCritical]
  internal static unsafe FensaFen.ComboBox hmh(aha* handleSlot)
  {
    // The cast throws if the target is some other type, while a null target returns null. hmi
    // below reads the slot the same way.
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    return (FensaFen.ComboBox) gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal static unsafe FensaFen.ComboBox hmi(aha* handleSlot)
  {
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    return (FensaFen.ComboBox) gcHandle.Target;
  }

  /// <summary>
  /// This writes type tag 3, the tag WEvent names VT_I4, with the int at +8 where the payload sits.
  /// The remaining bytes of the 16-byte variant are left as they were.
  /// </summary>
  internal static unsafe TalretecVBA.VariantUtil.CVariant* ctr(TalretecVBA.VariantUtil.CVariant* variant, int value)
  {
    *(short*) variant = 3;
    *(int*) ((byte*) variant + 8) = value;
    return variant;
  }

  internal static unsafe int hmo(TalretecVBA.VariantUtil.CVariant* variant, TalretecVBA.tagTVariant* source)
  {
    // A null source returns the error code without touching the destination.
    if (source == null)
      return -2147024809;
    Module1.kxy((TalretecVBA.tagTVariant*) variant);
    // kxy gets the destination first, and then the 16-byte copy replaces it. After that the
    // source's tag is set to 0, so only the destination still describes the copied payload.
    Module1.memcpy_s((void*) variant, 16U, (void*) source, 16U);
    *(short*) source = 0;
    return 0;
  }

  /// <summary>
  /// This stores the caller's tag with a double payload at +8; the tag is not checked against the
  /// payload.
  /// </summary>
  internal static unsafe TalretecVBA.VariantUtil.CVariant* ctr(TalretecVBA.VariantUtil.CVariant* variant, double value, ushort valueType)
  {
    *(ushort*) variant = valueType;
    *(double*) ((byte*) variant + 8) = value;
    return variant;
  }

  internal static unsafe void hmr(tagSIZE* sizeInPixels, tagSIZE* sizeInHiMetric)
  {
    // A null pointer on either side goes to gqk with the same code.
    if (sizeInPixels == null)
      Module1.gqk(-2147467261);
    if (sizeInHiMetric == null)
      Module1.gqk(-2147467261);
    // One screen device context serves both capability reads and is released before the
    // arithmetic.
    HDC__* dc = Module1.GetDC(null);
    int deviceCaps1 = Module1.GetDeviceCaps(dc, 88);
    int deviceCaps2 = Module1.GetDeviceCaps(dc, 90);
    // Each axis becomes MulDiv(2540, pixels, capability), rounded; width uses the first capability
    // and height the second. With a capability of 96, 96 pixels give 2540 and 48 give 1270.
    Module1.ReleaseDC(null, dc);
    *(int*) sizeInHiMetric = Module1.MulDiv(2540, *(int*) sizeInPixels, deviceCaps1);
    *(int*) ((byte*) sizeInHiMetric + 4) = Module1.MulDiv(2540, *(int*) ((byte*) sizeInPixels + 4), deviceCaps2);
  }

  /// <summary>
  /// Both 4-byte fields are zeroed and the same pointer is returned.
  /// </summary>
  internal static unsafe TalretecVBA.Storage.Forms.fmPosition* hmt(TalretecVBA.Storage.Forms.fmPosition* position)
  {
    *(int*) position = 0;
    *(int*) ((byte*) position + 4) = 0;
    return position;
  }

  internal static unsafe void hmx(CTalretecVBAFormsCommandButton* button) => Module1.kyg((ITalretecVBAUnknown*) button);

  internal static unsafe int hos(WCommandButton* button, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => 0;

  [DebuggerStepThrough]
  [SecuritySafeCritical]
  internal static unsafe ahb* hox(ahb* handleSlot)
  {
    // CommandButton slots follow the combo cycle. hox allocates with a null target, hoz attaches
    // the button, hpa and hpb read it back, and hoy frees the handle and zeroes the slot.
    IntPtr ptr = GCHandle.ToIntPtr(GCHandle.Alloc((object) null));
    *(int*) handleSlot = ptr.ToInt32();
    return handleSlot;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void hoy(ahb* handleSlot)
  {
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    gcHandle.Free();
    *(int*) handleSlot = 0;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe ahb* hoz(ahb* handleSlot, FensaFen.CommandButton target)
  {
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    gcHandle.Target = (object) target;
    return handleSlot;
  }

  [SecuritySafeCritical]
  internal static unsafe FensaFen.CommandButton hpa(ahb* handleSlot)
  {
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    return (FensaFen.CommandButton) gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal static unsafe FensaFen.CommandButton hpb(ahb* handleSlot)
  {
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    return (FensaFen.CommandButton) gcHandle.Target;
  }

  internal static unsafe TalretecVBA.IClass* hpi(Control pControl)
  {
    // The match is on the exact runtime type, so a subclass of any of these fifteen controls falls
    // through and null comes back.
    TalretecVBA.IClass* vbaClass = null;
    Type controlType = pControl.GetType();
    if (controlType == typeof (FensaFen.Frame))
      vbaClass = ((FensaFen.Frame) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.Form))
      vbaClass = ((FensaFen.Form) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.CheckBox))
      vbaClass = ((FensaFen.CheckBox) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.ToggleButton))
      vbaClass = ((FensaFen.ToggleButton) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.ComboBox))
      vbaClass = ((FensaFen.ComboBox) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.CommandButton))
      vbaClass = ((FensaFen.CommandButton) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.Image))
      vbaClass = ((FensaFen.Image) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.Label))
      vbaClass = ((FensaFen.Label) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.ListBox))
      vbaClass = ((FensaFen.ListBox) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.TabStrip))
      vbaClass = ((FensaFen.TabStrip) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.MultiPage))
      vbaClass = ((FensaFen.MultiPage) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.OptionButton))
      vbaClass = ((FensaFen.OptionButton) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.SpinButton))
      vbaClass = ((FensaFen.SpinButton) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.ScrollBar))
      vbaClass = ((FensaFen.ScrollBar) pControl).talretecVBAClass;
    else if (controlType == typeof (FensaFen.TextBox))
      vbaClass = ((FensaFen.TextBox) pControl).talretecVBAClass;
    return vbaClass;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool hpj(Control pControl)
  {
    // The result is true only for an exact FensaFen.Form with LayoutEvent set. Null, subclasses
    // and other controls all give false.
    bool layoutEvent = false;
    if (pControl != null && pControl.GetType() == typeof (FensaFen.Form))
      layoutEvent = ((FensaFen.Form) pControl).LayoutEvent;
    return layoutEvent;
  }

  internal static void hpk(Control pControl, int mousePointer)
  {
    // Codes 4 and 5, negatives and anything above 15 leave the cursor as it was.
    switch (mousePointer)
    {
      case 0:
        pControl.Cursor = Cursors.Default;
        break;
      case 1:
        pControl.Cursor = Cursors.Arrow;
        break;
      case 2:
        pControl.Cursor = Cursors.Cross;
        break;
      case 3:
        pControl.Cursor = Cursors.IBeam;
        break;
      case 6:
        pControl.Cursor = Cursors.SizeNESW;
        break;
      case 7:
        pControl.Cursor = Cursors.SizeNS;
        break;
      case 8:
        pControl.Cursor = Cursors.SizeNWSE;
        break;
      case 9:
        pControl.Cursor = Cursors.SizeWE;
        break;
      case 10:
        pControl.Cursor = Cursors.UpArrow;
        break;
      case 11:
        pControl.Cursor = Cursors.WaitCursor;
        break;
      case 12:
        pControl.Cursor = Cursors.No;
        break;
      case 13:
        pControl.Cursor = Cursors.AppStarting;
        break;
      case 14:
        pControl.Cursor = Cursors.Help;
        break;
      case 15:
        pControl.Cursor = Cursors.SizeAll;
        break;
    }
  }

  internal static int hpl(Control pControl)
  {
    // The tests follow hpk's order. Any cursor not in the list reads as 0, and codes 4 and 5 are
    // never returned.
    if (pControl.Cursor == Cursors.Default)
      return 0;
    if (pControl.Cursor == Cursors.Arrow)
      return 1;
    if (pControl.Cursor == Cursors.Cross)
      return 2;
    if (pControl.Cursor == Cursors.IBeam)
      return 3;
    if (pControl.Cursor == Cursors.SizeNESW)
      return 6;
    if (pControl.Cursor == Cursors.SizeNS)
      return 7;
    if (pControl.Cursor == Cursors.SizeNWSE)
      return 8;
    if (pControl.Cursor == Cursors.SizeWE)
      return 9;
    if (pControl.Cursor == Cursors.UpArrow)
      return 10;
    if (pControl.Cursor == Cursors.WaitCursor)
      return 11;
    if (pControl.Cursor == Cursors.No)
      return 12;
    if (pControl.Cursor == Cursors.AppStarting)
      return 13;
    if (pControl.Cursor == Cursors.Help)
      return 14;
    return pControl.Cursor == Cursors.SizeAll ? 15 : 0;
  }

  internal static unsafe void hpp(WControl* control)
  {
    // The word 84 bytes in is read as a pointer to a null-terminated UTF-16 string. The WinForms
    // control comes from the handle slot at +56.
    char* toolTip = (char*) *(int*) ((byte*) control + 84);
    // A string is registered as the control's tooltip text, while a null pointer removes the
    // tooltip.
    if (toolTip != null)
      FensaFen.FormToolTip.AddToolTip(Module1.hsz((agx*) ((byte*) control + 56)), new string(toolTip));
    else
      FensaFen.FormToolTip.Remove(Module1.hsz((agx*) ((byte*) control + 56)));
  }

  internal static unsafe void hps(WControl* control)
  {
    // hps, hpu and hpv act only when the control in the +56 slot implements IControl. Otherwise
    // they do nothing, or return 0 in hpu's case.
    IControl loaded = (object) Module1.hsz((agx*) ((byte*) control + 56)) as IControl;
    if (loaded != null)
      loaded.OnLoadedResource();
  }

  internal static unsafe void hpt(WControl* control)
  {
  }

  internal static unsafe int hpu(WControl* control)
  {
    bool val = false;
    IControl loaded = (object) Module1.hsz((agx*) ((byte*) control + 56)) as IControl;
    if (loaded != null)
      val = loaded.IsLoadedResource;
    return val ? 1 : 0;
  }

  internal static unsafe void hpv(WControl* control)
  {
    IControl clicked = (object) Module1.hsz((agx*) ((byte*) control + 56)) as IControl;
    if (clicked != null)
      clicked.OnClick();
  }

  /// <summary>
  /// Setting this property always fails with ERR_SET_NOT_SUPPORTED_AT_RUNTIME.
  /// </summary>
  internal static unsafe int hpw(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => ERR_SET_NOT_SUPPORTED_AT_RUNTIME;

  internal static unsafe int hqa(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    // A null args pointer returns ERR_MISSING_PARAMETER.
    int hr = ERR_MISSING_PARAMETER;
    if (args != null)
    {
      TalretecVBA.tagTVariant* value;
      ushort type = *(ushort*) args;
      // A tag of 12 in the low 12 bits, with 16384 set and 8192 clear, is followed through the
      // pointer at +8 to the variant it refers to. Any other tag is used in place.
      if ((ushort) (type & 4095) == (ushort) 12 && (ushort) (type & 16384) != (ushort) 0 && (ushort) (type & 8192) == (ushort) 0)
        value = (TalretecVBA.tagTVariant*) *(int*) ((byte*) args + 8);
      else
        value = args;
      // Type 1 is refused with ERR_INVALID_USE_OF_NULL, and the stored string is kept.
      if ((ushort) (*(ushort*) value & 4095) == (ushort) 1)
      {
        hr = ERR_INVALID_USE_OF_NULL;
      }
      else
      {
        // The holder 36 bytes in is the word hpp reads at +84, because hpp gets the pointer 48
        // bytes earlier: 36 + 48 = 84. The old string goes to kyo and the word is zeroed before
        // kyn stores the new one.
        TalretecVBA.VariantUtil.Internal.StrHolder* holder = (TalretecVBA.VariantUtil.Internal.StrHolder*) ((byte*) control + 36);
        Module1.kyo((ushort*) *(int*) holder);
        *(int*) holder = 0;
        hr = Module1.kyn(value, (ushort**) holder);
        // The tooltip is refreshed only when kyn returns a non-negative status.
        if (hr >= 0)
          Module1.hpp((WControl*) ((byte*) control - 48));
      }
    }
    return hr;
  }

  /// <summary>
  /// This returns the double at +56 through hmp. hqh, hrs, hry, hru and hrw do the same for +64,
  /// +88, +96, +104 and +112.
  /// </summary>
  internal static unsafe int hqd(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.hmp((double*) ((byte*) control + 56), result);

  internal static unsafe int hqh(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.hmp((double*) ((byte*) control + 64), result);

  internal static unsafe int hql(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    // The handle slot 8 bytes in holds the WinForms control. Only an exact FensaFen.Form that is
    // created, visible and inside a form gets its stored position refreshed.
    agx* formHandle = (agx*) ((byte*) control + 8);
    if (Module1.hmd(formHandle).GetType() == typeof (FensaFen.Form) && Module1.hmd(formHandle).Created && Module1.hmd(formHandle).Visible && Module1.hmd(formHandle).FindForm() != null)
    {
      Graphics graphics = Module1.hmd(formHandle).CreateGraphics();
      // Left + 5 pixels are converted to points at the horizontal DPI, so Left 91 at 96 DPI gives
      // 96 * 72 / 96 = 72.
      double num = (double) (Module1.hmd(formHandle).Left + 5) * 72.0 / (double) graphics.DpiX;
      // +72 and +104 are written together only when the new value differs from +72. hru reads
      // +104.
      if (*(double*) ((byte*) control + 72) != num)
      {
        *(double*) ((byte*) control + 72) = num;
        *(double*) ((byte*) control + 104) = num;
      }
      if (graphics != null)
        graphics.Dispose();
    }
    // Without a refresh, the last value stored at +72 is returned.
    return Module1.hmp((double*) ((byte*) control + 72), result);
  }

  internal static unsafe int hqp(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    agx* formHandle = (agx*) ((byte*) control + 8);
    if (Module1.hmd(formHandle).GetType() == typeof (FensaFen.Form) && Module1.hmd(formHandle).Created && Module1.hmd(formHandle).Visible && Module1.hmd(formHandle).FindForm() != null)
    {
      Graphics graphics = Module1.hmd(formHandle).CreateGraphics();
      // This is hql for the vertical axis, storing into +80 and +112. Top 43 at 96 DPI gives 48 *
      // 72 / 96 = 36.
      double num = (double) (Module1.hmd(formHandle).Top + 5) * 72.0 / (double) graphics.DpiY;
      if (*(double*) ((byte*) control + 80) != num)
      {
        *(double*) ((byte*) control + 80) = num;
        *(double*) ((byte*) control + 112) = num;
      }
      if (graphics != null)
        graphics.Dispose();
    }
    return Module1.hmp((double*) ((byte*) control + 80), result);
  }

  internal static unsafe int hqs(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    int hr = ERR_MISSING_PARAMETER;
    if (args != null)
    {
      TalretecVBA.tagTVariant* value;
      ushort type = *(ushort*) args;
      // The ByRef unwrap here is the same one hqa uses.
      if ((ushort) (type & 4095) == (ushort) 12 && (ushort) (type & 16384) != (ushort) 0 && (ushort) (type & 8192) == (ushort) 0)
        value = (TalretecVBA.tagTVariant*) *(int*) ((byte*) args + 8);
      else
        value = args;
      // Type 1 gives ERR_INVALID_USE_OF_NULL. Any other value goes to kzo, which converts it into
      // the int at +48 that hqt reads back through gnp.
      if ((ushort) (*(ushort*) value & 4095) == (ushort) 1)
        hr = ERR_INVALID_USE_OF_NULL;
      else
        hr = Module1.kzo(value, (int*) ((byte*) control + 48));
    }
    return hr;
  }

  internal static unsafe int hqt(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.gnp((int*) ((byte*) control + 48), result);

  /// <summary>
  /// hrj returns the bool at +120 through hgg, and hrk returns the int at +44 through gnp.
  /// </summary>
  internal static unsafe int hrj(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.hgg((bool*) ((byte*) control + 120), result);

  internal static unsafe int hrk(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.gnp((int*) ((byte*) control + 44), result);

  /// <summary>
  /// This always returns the same fixed error code.
  /// </summary>
  internal static unsafe int hrn(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => -2147467259;

  internal static unsafe int hrs(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.hmp((double*) ((byte*) control + 88), result);

  internal static unsafe int hru(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.hmp((double*) ((byte*) control + 104), result);

  internal static unsafe int hrw(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.hmp((double*) ((byte*) control + 112), result);

  internal static unsafe int hry(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.hmp((double*) ((byte*) control + 96), result);

  internal static unsafe int hsa(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result)
  {
    int hr = E_UNEXPECTED;
    // The bool at +121 is returned only when the control's parent is a FensaFen.Form with
    // LayoutEvent set. A null parent or any other parent gives E_UNEXPECTED.
    if (Module1.hpj(Module1.hmd((agx*) ((byte*) control + 8)).Parent))
      hr = Module1.hgg((bool*) ((byte*) control + 121), result);
    return hr;
  }

  /// <summary>
  /// hsd and hse always return ERR_NOT_SUPPORTED.
  /// </summary>
  internal static unsafe int hsd(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => ERR_NOT_SUPPORTED;

  internal static unsafe int hse(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => ERR_NOT_SUPPORTED;

  /// <summary>
  /// This returns the bool at +124 through hgg.
  /// </summary>
  internal static unsafe int hsm(WControl* control, TalretecVBA.tagTVariant* args, TalretecVBA.tagTVariant* result) => Module1.hgg((bool*) ((byte*) control + 124), result);

  internal static unsafe void hsn(WControl* control, TalretecVBA.IClass* parentClass)
  {
    // Both branches work on the event object that starts 48 bytes before control: a parent class
    // goes to hxy, and null goes to hxz.
    if (parentClass != null)
      Module1.hxy((WControlExtenalEvent*) ((byte*) control - 48), parentClass);
    else
      Module1.hxz((WControlExtenalEvent*) ((byte*) control - 48));
  }

  internal static unsafe void hsp(WControl* control, int stateValue) => Module1.hxr((WControlExtenalEvent*) ((byte*) control - 52));

  /// <summary>
  /// hsq passes property value 2 to hss, and hsr passes the same value to hsv.
  /// </summary>
  internal static unsafe WControl* hsq(WControl* control) => Module1.hss(control, (WControl.PropertyValue) 2);

  internal static unsafe WControl* hsr(WControl* control) => Module1.hsv(control, (WControl.PropertyValue) 2);

  [SecuritySafeCritical]
  [DebuggerStepThrough]
  internal static unsafe agx* hsx(agx* handleSlot)
  {
    // The agx slots read by hmd and hsz are allocated here with a null target.
    IntPtr ptr = GCHandle.ToIntPtr(GCHandle.Alloc((object) null));
    *(int*) handleSlot = ptr.ToInt32();
    return handleSlot;
  }

  /// <summary>
  /// After the free the slot is zeroed, so hsz and hmd must not read it again.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void hsy(agx* handleSlot)
  {
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    gcHandle.Free();
    *(int*) handleSlot = 0;
  }

  [SecuritySafeCritical]
  internal static unsafe Control hsz(agx* handleSlot)
  {
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    return (Control) gcHandle.Target;
  }

  [SecuritySafeCritical]
  [DebuggerStepThrough]
  internal static unsafe ahi* hta(ahi* handleSlot)
  {
    // hta and htb run the same allocate-then-free cycle for ahi slots.
    IntPtr ptr = GCHandle.ToIntPtr(GCHandle.Alloc((object) null));
    *(int*) handleSlot = ptr.ToInt32();
    return handleSlot;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void htb(ahi* handleSlot)
  {
    IntPtr h = new IntPtr(*(int*) handleSlot);
    GCHandle gcHandle = GCHandle.FromIntPtr(h);
    gcHandle.Free();
    *(int*) handleSlot = 0;
  }

  /// <summary>
  /// Each container constructor here (htc, htm, hus, hva, hve) zeroes its two words and then stores
  /// hvf's result as the first word, leaving the second at 0.
  /// </summary>
  internal static unsafe std.ahh* htc(std.ahh* vector)
  {
    *(int*) vector = 0;
    *(int*) ((byte*) vector + 4) = 0;
    *(int*) vector = (int) Module1.hvf((std.ahs*) vector);
    return vector;
  }

  internal static unsafe std.ahk* htd(std.ahj* tree, std.ahk* insertResult, std.ahl* value)
  {
    // hvn does the insertion with false and the comparison cbs, and insertResult is returned
    // holding its outcome.
    Module1.hvn(tree, insertResult, false, value, Module1.cbs);
    return insertResult;
  }

  /// <summary>
  /// The iterator takes the tree's first word.
  /// </summary>
  internal static unsafe std.ahm* htf(std.ahj* tree, std.ahm* iterator)
  {
    *(int*) iterator = *(int*) tree;
    return iterator;
  }

  /// <summary>
  /// Values sit 16 bytes into each node; hti, huk, hux, hug and htu all compute that address.
  /// </summary>
  internal static unsafe std.ahl* hti(std.ahm* iterator) => (std.ahl*) (*(int*) iterator + 16);

  /// <summary>
  /// Iterators are compared by the node pointer they hold, both here and in hum.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool htj(std.ahg* left, std.ahg* right) => *(int*) left != *(int*) right;

  internal static unsafe void htk(std.ahn* container) => Module1.delete((void*) *(int*) container);

  internal static unsafe void htl(std.aho* container) => Module1.delete((void*) *(int*) container);

  internal static unsafe std.ahj* htm(std.ahj* tree, std.ahp* comparer, std.ahq* allocator)
  {
    *(int*) tree = 0;
    *(int*) ((byte*) tree + 4) = 0;
    *(int*) tree = (int) Module1.hvf((std.ahs*) tree);
    return tree;
  }

  /// <summary>
  /// huq does the lookup, and the iterator holds the node it returns.
  /// </summary>
  internal static unsafe std.ahm* htn(std.ahj* tree, std.ahm* iterator, TalretecVBA.Storage.Forms.VBAFormCtrl** key)
  {
    *(int*) iterator = (int) Module1.huq(tree, key);
    return iterator;
  }

  /// <summary>
  /// hto, htr and htq give the node the tree's first word points at, and the words 4 and 8 bytes
  /// into it.
  /// </summary>
  internal static unsafe std.ahr** hto(std.ahj* tree) => (std.ahr**) *(int*) tree;

  internal static unsafe std.ahr** htq(std.ahj* tree) => (std.ahr**) (*(int*) tree + 8);

  internal static unsafe std.ahr** htr(std.ahj* tree) => (std.ahr**) (*(int*) tree + 4);

  internal static unsafe TalretecVBA.Storage.Forms.VBAFormCtrl** htu(std.ahj* tree, std.ahr* node) => (TalretecVBA.Storage.Forms.VBAFormCtrl**) ((byte*) node + 16);

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool htv(std.ahp* comparer, TalretecVBA.Storage.Forms.VBAFormCtrl** left, TalretecVBA.Storage.Forms.VBAFormCtrl** right)
  {
    // Keys are ordered by pointer value as unsigned 32-bit numbers, not by any field of
    // VBAFormCtrl. Equal pointers compare false both ways.
    return (uint) *(int*) left < (uint) *(int*) right;
  }

  internal static unsafe std.ahp* htw(std.ahn* container, std.ahp* comparer) => comparer;

  internal static unsafe std.ahq* htx(std.ahq* allocator) => allocator;

  internal static unsafe void hty(std.ahs* container) => Module1.delete((void*) *(int*) container);

  internal static unsafe std.aht* htz(std.ahs* container, std.aht* allocator) => allocator;

  internal static unsafe void hua(std.aht* allocator, std.ahr* pointer, uint count) => Module1.delete((void*) pointer);

  /// <summary>
  /// Nodes keep links at +0, +4 and +8, flag bytes at +12 and +13, and the value at +16.
  /// </summary>
  internal static unsafe sbyte* hub(std.ahr* node) => (sbyte*) ((byte*) node + 12);

  internal static unsafe sbyte* huc(std.ahr* node) => (sbyte*) ((byte*) node + 13);

  internal static unsafe std.ahr** hud(std.ahr* node) => (std.ahr**) node;

  internal static unsafe std.ahr** hue(std.ahr* node) => (std.ahr**) ((byte*) node + 4);

  internal static unsafe std.ahr** huf(std.ahr* node) => (std.ahr**) ((byte*) node + 8);

  internal static unsafe std.ahl* hug(std.ahr* node) => (std.ahl*) ((byte*) node + 16);

  /// <summary>
  /// huj, huw and hvc build an iterator by storing the node pointer.
  /// </summary>
  internal static unsafe std.ahm* huj(std.ahm* iterator, std.ahr* node, std.ahu* list)
  {
    *(int*) iterator = (int) node;
    return iterator;
  }

  internal static unsafe std.ahl* huk(std.ahm* iterator) => (std.ahl*) (*(int*) iterator + 16);

  internal static unsafe std.ahg* hul(std.ahg* iterator)
  {
    // huy advances the iterator in place, and the same pointer is returned.
    Module1.huy((std.ahv*) iterator);
    return iterator;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool hum(std.ahg* left, std.ahg* right) => *(int*) left == *(int*) right;

  internal static unsafe std.ahr* hun(std.ahv* iterator) => (std.ahr*) *(int*) iterator;

  internal static unsafe std.ahl* huo(std.ahl* value) => value;

  internal static unsafe TalretecVBA.Storage.Forms.VBAFormCtrl** hur(std.ahj* tree, std.ahl* value) => (TalretecVBA.Storage.Forms.VBAFormCtrl**) value;

  internal static unsafe std.ahn* hus(std.ahn* container, std.ahp* comparer, std.ahq* allocator)
  {
    *(int*) container = 0;
    *(int*) ((byte*) container + 4) = 0;
    *(int*) container = (int) Module1.hvf((std.ahs*) container);
    return container;
  }

  internal static unsafe void hut(std.ahs* container, std.ahr* node) => Module1.delete((void*) node);

  internal static unsafe std.aht* huu(std.aht* allocator) => allocator;

  internal static unsafe void huv(std.ahx* allocator, std.ahr* pointer, uint count) => Module1.delete((void*) pointer);

  internal static unsafe std.ahg* huw(std.ahg* iterator, std.ahr* node, std.ahu* list)
  {
    *(int*) iterator = (int) node;
    return iterator;
  }

  internal static unsafe std.ahl* hux(std.ahg* iterator) => (std.ahl*) (*(int*) iterator + 16);

  internal static unsafe std.aho* hva(std.aho* container, std.ahq* allocator)
  {
    *(int*) container = 0;
    *(int*) ((byte*) container + 4) = 0;
    *(int*) container = (int) Module1.hvf((std.ahs*) container);
    return container;
  }

  internal static unsafe std.ahx* hvb(std.ahx* allocator) => allocator;

  internal static unsafe std.ahv* hvc(std.ahv* iterator, std.ahr* node, std.ahu* list)
  {
    *(int*) iterator = (int) node;
    return iterator;
  }

  internal static unsafe void hvd(std.ahj* tree, std.ahr* rootNode)
  {
    std.ahr* node = rootNode;
    // A node whose +13 byte is nonzero ends the walk and is not deleted. Otherwise the loop
    // recurses into the node linked at +8, steps to the node linked at +0 and deletes the one it
    // left, so recursion depth follows the +8 links.
    if (*(sbyte*) ((byte*) rootNode + 13) == (sbyte) 0)
    {
      do
      {
        Module1.hvd(tree, (std.ahr*) *(int*) ((byte*) node + 8));
        node = (std.ahr*) *(int*) node;
        Module1.delete((void*) rootNode);
        rootNode = node;
      }
      while (*(sbyte*) ((byte*) node + 13) == (sbyte) 0);
    }
  }

  internal static unsafe std.ahs* hve(std.ahs* container, std.ahq* allocator)
  {
    *(int*) container = 0;
    *(int*) ((byte*) container + 4) = 0;
    *(int*) container = (int) Module1.hvf(container);
    return container;
  }

  /// <summary>
  /// Both words are zeroed; unlike the constructors above, hvf is not called.
  /// </summary>
  internal static unsafe std.ahu* hvg(std.ahu* list)
  {
    *(int*) list = 0;
    *(int*) ((byte*) list + 4) = 0;
    return list;
  }
}
