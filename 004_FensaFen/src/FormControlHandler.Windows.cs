using System;
using System.Windows.Forms;

unsafe partial class FormControlHandler
{
    // The owner window of a UserForm, kept by the engine as a 32-bit handle.
    IntPtr GetWindowHandle(uint hwnd)
    {
        return new IntPtr(hwnd);
    }

    IClass* GetControlClass(uint hwnd)
    {
        Control control = Control.FromHandle((IntPtr)hwnd);
        return control == null ? null : Module1.hpi(control);
    }

    // Once the form's window is gone, its owner draws its controls again.
    void UpdateControls(WForm _pThis, IClass* pClass)
    {
        Control.FromHandle((IntPtr)_pThis.hwndOwner)?.Invalidate(true);
    }
}
