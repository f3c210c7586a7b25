// Stand-in for the native TalretecVBA engine (a host program that is not rebuilt here): the structs whose fields
// the form controls read, in the engine's 32-bit layout. Pointer slots are 32-bit ints exposed as pointer
// properties, so whatever the host places in them must lie below 4 GB.
using System;
using System.Runtime.InteropServices;


/// <summary>The engine's dispatch object: +4 the events listener, +8 the class of the object.</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct ITalretecVBADispatch
{
    [FieldOffset(0)] public int vtbl;
    [FieldOffset(4)] public int listener;
    [FieldOffset(8)] public int klass;
    [FieldOffset(12)] public int refCount;
    [FieldOffset(16)] public int owner;
    [FieldOffset(20)] public int extra;
    public CTalretecVBAInternalEventsListener* pEventListener { get => (CTalretecVBAInternalEventsListener*)(uint)listener; set => listener = (int)value; }
    public IClass* pClass { get => (IClass*)(uint)klass; set => klass = (int)value; }
    public IClass* pIClass { get => pClass; set => pClass = value; }
    public IClass* m_pClass { get => pClass; set => pClass = value; }
    public IClass* Class { get => pClass; set => pClass = value; }
    public IClass* pMyClass { get => pClass; set => pClass = value; }
    public IClass* GetTypeInfo() => pClass;
}

/// <summary>The listener the engine hangs at dispatch +4: the function it calls with each event
/// (the dispatch, the event id, the argument count and the 16-byte arguments).</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct CTalretecVBAInternalEventsListener
{
    public IntPtr pfnFireEvent;
}

/// <summary>The listener's callback: dispatch, event id, argument count, arguments (last argument first is not assumed).</summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public unsafe delegate int FireEventProc(ITalretecVBADispatch* pDispatch, int dispId, int argc, tagTVariant* argv);

[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct tagSAFEARRAY
{
    [FieldOffset(0)] public ushort cDims;
    [FieldOffset(2)] public ushort fFeatures;
    [FieldOffset(4)] public uint cbElements;
    [FieldOffset(8)] public uint cLocks;
    [FieldOffset(12)] int data;
    [FieldOffset(16)] public tagSAFEARRAYBOUND rgsabound;
    public void* pvData { get => (void*)(uint)data; set => data = (int)value; }
}

[StructLayout(LayoutKind.Sequential)]
public struct tagSAFEARRAYBOUND
{
    public uint cElements;
    public int lLbound;
}

[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct tagWINDOWPOS
{
    [FieldOffset(0)] public int hwnd;
    [FieldOffset(4)] public int hwndInsertAfter;
    [FieldOffset(8)] public int x;
    [FieldOffset(12)] public int y;
    [FieldOffset(16)] public int cx;
    [FieldOffset(20)] public int cy;
    [FieldOffset(24)] public uint flags;
}

/// <summary>The engine's control wrapper; the handlers read its fields by offset.</summary>
[StructLayout(LayoutKind.Explicit, Size = 128)]
public struct WControl
{
    [FieldOffset(0)] public int vtbl;
    public enum PropertyValue { }
}

namespace TalretecVBA
{
    /// <summary>The engine's 16-byte variant (OLE VARIANT layout).</summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public unsafe struct tagTVariant
    {
        [FieldOffset(0)] public ushort vt;
        [FieldOffset(2)] public ushort wReserved1;
        [FieldOffset(4)] public ushort wReserved2;
        [FieldOffset(6)] public ushort wReserved3;
        [FieldOffset(8)] public int scode;
        [FieldOffset(8)] public int lVal;
        [FieldOffset(8)] public short iVal;
        [FieldOffset(8)] public byte bVal;
        [FieldOffset(8)] public short boolVal;
        [FieldOffset(8)] public float fltVal;
        [FieldOffset(8)] public double dblVal;
        [FieldOffset(8)] public long llVal;
        [FieldOffset(8)] int ptr;
        public tagTVariant* pvarVal { get => (tagTVariant*)(uint)ptr; set => ptr = (int)value; }
        public ushort* bstrVal { get => (ushort*)(uint)ptr; set => ptr = (int)value; }
        public tagSAFEARRAY* parray { get => (tagSAFEARRAY*)(uint)ptr; set => ptr = (int)value; }
        public IClass* pdispVal { get => (IClass*)(uint)ptr; set => ptr = (int)value; }
        public void* byref { get => (void*)(uint)ptr; set => ptr = (int)value; }
    }

    public struct IClass { }
    public struct dc { }
    public struct EventsListenerPtr { }
    public struct TString { }
}
namespace TalretecVBA.VariantUtil
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct CVariant { public tagTVariant v; }
}
namespace TalretecVBA.VariantUtil.Internal
{
    public struct StrHolder { }
}
namespace TalretecVBA.Storage.Forms
{
    public struct VBAFormCtrl { }
    public struct OleSiteConcreteControl { }
    public struct MorphDataColInfo { }
    public struct OleColor { }
    public struct TabStripTabFlag { }
    public struct fmPosition { }
    public struct fmSize { }
    public enum fmScrollBars { fmScrollBarsNone, fmScrollBarsHorizontal, fmScrollBarsVertical, fmScrollBarsBoth }
}
namespace Talretec.Type { public struct Uncopyable { } }
namespace Talretec.Util { public struct Matrix3 { } public struct Transform2D { } }
namespace d { public struct afm { } }
namespace FensaFen
{
    public struct CTalretecVBAWCheckBox { } public struct CTalretecVBAWComboBox { } public struct CTalretecVBAWCommandButton { }
    public struct CTalretecVBAWControls { } public struct CTalretecVBAWDataObject { } public struct CTalretecVBAWForm { }
    public struct CTalretecVBAWFrame { } public struct CTalretecVBAWImage { } public struct CTalretecVBAWLabel { }
    public struct CTalretecVBAWListBox { } public struct CTalretecVBAWMultiPage { } public struct CTalretecVBAWNewFont { }
    public struct CTalretecVBAWOptionButton { } public struct CTalretecVBAWPage { } public struct CTalretecVBAWPages { }
    public struct CTalretecVBAWPicture { } public struct CTalretecVBAWScrollBar { } public struct CTalretecVBAWSpinButton { }
    public struct CTalretecVBAWTab { } public struct CTalretecVBAWTabStrip { } public struct CTalretecVBAWTabs { }
    public struct CTalretecVBAWTextBox { } public struct CTalretecVBAWToggleButton { }
}

namespace TalretecVBA
{
    /// <summary>The engine's default property handlers: a value out to the caller's result, a parameter in.</summary>
    public static unsafe class TMethod
    {
        public static int VariantCopy(tagTVariant* target, tagTVariant* source) => Module1.kxz(target, source);
        public static int DefaultMethod(CVariant* value, tagTVariant* result) => Module1.kxz(result, (tagTVariant*)value);
        public static int DefaultMethod(int* value, tagTVariant* result) => Module1.gnp(value, result);
        public static int DefaultMethod(IClass** value, tagTVariant* result) => Module1.hgi(value, result);
        public static int GetParam(tagTVariant* value, int* result) => Module1.kzo(value, result);
    }
}
