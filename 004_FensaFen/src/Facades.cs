/*
 * Gives several static classes in the global namespace one-line methods that pass their arguments
 * unchanged to Module1, so the same mouse-pointer, picture and border call can be reached under
 * different class and method names. None of them adds logic, and the only state is the shared tab
 * index in Globals.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

// The names under which the controls call the drawing and mouse-pointer helpers of Module1.

internal static class Globals
{
    // The tab selected before a MultiPage's selection changes, to go back to when the change is cancelled.
    internal static int OldSelectedIndex;

    /// <summary>
    /// Same target as the mouse-pointer methods of TalretecCommon, Utilities and WindowsApi.
    /// </summary>
    internal static void SetMousePointer(Control pControl, int mousePointer) => Module1.hpk(pControl, mousePointer);

    internal static void DrawImage(Stream pImage, Graphics pGraph, Rectangle dest, int pictureAlignment, int picturePosition, int pictureSizeMode, bool pictureTiling)
        => Module1.DrawPicture(pImage, pGraph, dest, pictureAlignment, picturePosition, pictureSizeMode, pictureTiling);

    internal static Rectangle DrawSpecialEffect(Graphics pGraph, Rectangle dest, int specialEffect, int borderStyle, ValueType borderColor)
        => Module1.DrawControlBorder(pGraph, dest, specialEffect, borderStyle, borderColor);
}

internal static class TalretecCommon
{
    internal static void TalretecCheckBoxPropertyMousePointer(Control pControl, int mousePointer) => Module1.hpk(pControl, mousePointer);

    /// <summary>
    /// Despite its name this only forwards to Module1.DrawPicture, as Globals.DrawImage does.
    /// </summary>
    internal static void CleanTransparency(Stream pImage, Graphics pGraph, Rectangle dest, int pictureAlignment, int picturePosition, int pictureSizeMode, bool pictureTiling)
        => Module1.DrawPicture(pImage, pGraph, dest, pictureAlignment, picturePosition, pictureSizeMode, pictureTiling);

    /// <summary>
    /// Likewise only forwards to DrawControlBorder and returns its rectangle.
    /// </summary>
    internal static Rectangle CreateFramePanel(Graphics pGraph, Rectangle dest, int specialEffect, int borderStyle, ValueType borderColor)
        => Module1.DrawControlBorder(pGraph, dest, specialEffect, borderStyle, borderColor);
}

internal static class Utilities
{
    internal static void SetVBAMousePointer(Control pControl, int mousePointer) => Module1.hpk(pControl, mousePointer);
}

/// <summary>
/// Marked unsafe because SendMessageW takes a raw window handle and a raw lParam pointer.
/// </summary>
internal static unsafe class WindowsApi
{
    internal static void SetMousePointer(Control pControl, int mousePointer) => Module1.hpk(pControl, mousePointer);

    /// <summary>
    /// Forwards the message and returns Module1.SendMessageW's int result.
    /// </summary>
    internal static int SendMessageW(HWND__* hWnd, uint msg, uint wParam, void* lParam) => Module1.SendMessageW(hWnd, msg, wParam, lParam);

    internal static Rectangle DrawBorder(Graphics pGraph, Rectangle dest, int specialEffect, int borderStyle, ValueType borderColor)
        => Module1.DrawControlBorder(pGraph, dest, specialEffect, borderStyle, borderColor);
}

internal static class ComBuiltIn
{
    /// <summary>
    /// Names just two pointer codes, 0 and 99; the helpers above take the code as a plain int.
    /// </summary>
    internal enum MousePointer
    {
        DEFAULT = 0,
        CUSTOM = 99,
    }
}
