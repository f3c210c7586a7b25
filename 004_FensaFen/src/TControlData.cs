/*
 * A sequential record packed to 4 bytes, holding raw pointers to form data and to one control's
 * site data, plus a requery pointer that starts at zero.
 */
using System;
using System.Runtime.InteropServices;
using TalretecVBA.Storage.Forms;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public unsafe struct TControlData
{
    public IntPtr pFormData;
    public IntPtr conData;

    public IntPtr requery;

    public TControlData(VBAFormCtrl* _pFormData, OleSiteConcreteControl* _pConData)
    {
        this.pFormData = (IntPtr)_pFormData;
        this.conData = (IntPtr)_pConData;
        this.requery = IntPtr.Zero;
    }
};
