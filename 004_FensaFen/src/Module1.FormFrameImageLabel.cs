/*
 * Implements handlers for form, frame, image and label objects, each taking a parameter and a
 * result tagTVariant and returning an int status. A setter converts a variant into the integer
 * kept 16 bytes before the form and applies it, scaled by screen DPI, to the managed form's
 * ScrollWidth; a getter reads the same integer back. Most form handlers pass the form pointer
 * unchanged, or moved 56 bytes on, to shared control handlers, while most frame handlers report
 * ERR_NOT_SUPPORTED. Groups of GCHandle helpers let unmanaged structs hold a managed form,
 * application context, frame, image or label: each group allocates an empty handle, sets its
 * target, reads it, and frees it once.
 */
using TalretecVBA;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;

internal partial class Module1
{
    /// <summary>
    /// Sets the stored integer and the form's scroll width. A null parameter block gives
    /// ERR_MISSING_PARAMETER. A variant of type 1 succeeds with 0 and changes nothing. Any other
    /// type is converted by kzo into the integer 16 bytes before the form, and a negative kzo
    /// status is returned with the scroll width left alone.
    /// </summary>
    internal static unsafe int jcy(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        int num = ERR_MISSING_PARAMETER;
        if (@params != null)
        {
            tagTVariant* ptr;
            // When the low 12 bits of the type word are 12, bit 0x4000 is set and bit 0x2000 is
            // clear, the pointer at offset 8 is followed. Later checks then see the variant it
            // refers to, not the outer one.
            if (((ushort)(*(short*)@params) & 4095) == 12 && (((ushort)(*(short*)@params) & 16384) != 0 && ((ushort)(*(short*)@params) & 8192) == 0))
            {
                ptr = (tagTVariant*)(*(int*)((IntPtr)@params + 8));
            }
            else
            {
                ptr = @params;
            }
            if (((ushort)(*(short*)ptr) & 4095) != 1)
            {
                // The conversion writes into the same integer that jcz reads, so a later get
                // returns what this set stored.
                num = Module1.kzo(ptr, (int*)((IntPtr)a - 16));
                if (num >= 0)
                {
                    // The scroll width is the stored value times the horizontal DPI of the control
                    // 192 bytes before the form, divided by 72. At 96 DPI a stored 150 gives 96 ×
                    // 150 / 72 = 200, and at 72 DPI the value is unchanged. The cast to int
                    // truncates toward zero, so 96 × 100 / 72 = 133.33 becomes 133.
                    Graphics graphics = Module1.hmd((agx*)((IntPtr)a - 192)).CreateGraphics();
                    Module1.jdp((eg*)((IntPtr)a + 4)).ScrollWidth = (int)((double)graphics.DpiX * (double)(float)*(int*)((IntPtr)a - 16) / 72.0);
                    if (graphics != null)
                    {
                        // The Graphics object exists only to read DPI and is released here once
                        // the width is set.
                        graphics.Dispose();
                    }
                }
            }
            else
            {
                num = 0;
            }
        }
        return num;
    }

    /// <summary>
    /// Returns the integer jcy stores 16 bytes before the form, written into result by gnp, with
    /// gnp's status.
    /// </summary>
    internal static unsafe int jcz(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.gnp((int*)((IntPtr)a - 16), result);
    }

    internal static unsafe int jdc(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    /// <summary>
    /// Moves to the managed form slot 4 bytes into the form and toggles its cursor. Help becomes
    /// Arrow, and any other cursor, Arrow or not, becomes Help.
    /// </summary>
    internal static unsafe int jdl(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        a = (WForm*)((IntPtr)a + 4);
        _ = Module1.jdp((eg*)a).Cursor;
        if (Module1.jdp((eg*)a).Cursor == Cursors.Help)
        {
            Module1.jdp((eg*)a).Cursor = Cursors.Arrow;
        }
        else
        {
            Module1.jdp((eg*)a).Cursor = Cursors.Help;
        }
        return ERR_NOT_SUPPORTED;
    }

    /// <summary>
    /// Allocates an empty GCHandle and stores its 32-bit value in the slot, so the form struct can
    /// later refer to its managed form. jdo sets the target, jdp reads it and jdn frees it. This
    /// call must come first.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe eg* jdm(eg* a)
    {
        int num = (int)(IntPtr)GCHandle.Alloc(null);
        *(int*)a = num;
        return a;
    }

    /// <summary>
    /// Frees the handle and clears the slot. A cleared slot converts to a zero handle, which
    /// GCHandle refuses, so jdo and jdp must not run afterwards and jdn must not run twice.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void jdn(eg* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Free();
        *(int*)a = 0;
    }

    /// <summary>
    /// Points the existing handle at t instead of allocating a new one, so calling it again swaps
    /// the target while the slot keeps one handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe eg* jdo(eg* a, FensaFen.Form t)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Target = t;
        return a;
    }

    /// <summary>
    /// Reads the target back as a form. It gives null while no target has been set, and the cast
    /// throws if the handle holds a different type.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe FensaFen.Form jdp(eg* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        return (FensaFen.Form)gchandle.Target;
    }

    /// <summary>
    /// Runs the same allocate, set, read and free sequence as jdm to jdp, here for the application
    /// context. jdt and jdu both read the target the same way.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe ama* jdq(ama* a)
    {
        int num = (int)(IntPtr)GCHandle.Alloc(null);
        *(int*)a = num;
        return a;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void jdr(ama* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Free();
        *(int*)a = 0;
    }

    /// <summary>
    /// Sets the application context on the handle jdq stored; the slot must not be zero here.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ama* jds(ama* a, FensaFen.WApplicationContext t)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Target = t;
        return a;
    }

    [SecuritySafeCritical]
    internal static unsafe FensaFen.WApplicationContext jdt(ama* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        return (FensaFen.WApplicationContext)gchandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe FensaFen.WApplicationContext jdu(ama* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        return (FensaFen.WApplicationContext)gchandle.Target;
    }

    /// <summary>
    /// From here each form handler passes the same address, viewed as a WControl, to a shared
    /// control handler and returns its status unchanged. The form therefore begins with the layout
    /// those handlers expect of a control.
    /// </summary>
    internal static unsafe int jgn(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsm((WControl*)a, @params, result);
    }

    internal static unsafe int jgo(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsl((WControl*)a, @params, result);
    }

    internal static unsafe int jgp(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsk((WControl*)a, @params, result);
    }

    internal static unsafe int jgq(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsj((WControl*)a, @params, result);
    }

    internal static unsafe int jgr(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsi((WControl*)a, @params, result);
    }

    internal static unsafe int jgs(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsh((WControl*)a, @params, result);
    }

    internal static unsafe int jgt(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrq((WControl*)a, @params, result);
    }

    internal static unsafe int jgu(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrk((WControl*)a, @params, result);
    }

    internal static unsafe int jgv(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrb((WControl*)a, @params, result);
    }

    internal static unsafe int jgw(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqu((WControl*)a, @params, result);
    }

    internal static unsafe int jgx(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrl((WControl*)a, @params, result);
    }

    internal static unsafe int jgy(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrp((WControl*)a, @params, result);
    }

    internal static unsafe int jgz(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqj((WControl*)a, @params, result);
    }

    internal static unsafe int jha(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqi((WControl*)a, @params, result);
    }

    internal static unsafe int jhb(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqh((WControl*)a, @params, result);
    }

    internal static unsafe int jhc(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqg((WControl*)a, @params, result);
    }

    internal static unsafe int jhd(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrd((WControl*)a, @params, result);
    }

    internal static unsafe int jhe(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrc((WControl*)a, @params, result);
    }

    internal static unsafe int jhf(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsg((WControl*)a, @params, result);
    }

    internal static unsafe int jhg(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsf((WControl*)a, @params, result);
    }

    internal static unsafe int jhh(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqr((WControl*)a, @params, result);
    }

    internal static unsafe int jhi(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqq((WControl*)a, @params, result);
    }

    internal static unsafe int jhj(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqp((WControl*)a, @params, result);
    }

    internal static unsafe int jhk(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqo((WControl*)a, @params, result);
    }

    internal static unsafe int jhl(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqw((WControl*)a, @params, result);
    }

    internal static unsafe int jhm(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqv((WControl*)a, @params, result);
    }

    internal static unsafe int jhn(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrj((WControl*)a, @params, result);
    }

    internal static unsafe int jho(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hri((WControl*)a, @params, result);
    }

    internal static unsafe int jhp(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqy((WControl*)a, @params, result);
    }

    internal static unsafe int jhq(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqx((WControl*)a, @params, result);
    }

    internal static unsafe int jhr(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hse((WControl*)a, @params, result);
    }

    internal static unsafe int jhs(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsd((WControl*)a, @params, result);
    }

    internal static unsafe int jht(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hra((WControl*)a, @params, result);
    }

    internal static unsafe int jhu(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqz((WControl*)a, @params, result);
    }

    internal static unsafe int jhv(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsb((WControl*)a, @params, result);
    }

    internal static unsafe int jhw(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrr((WControl*)a, @params, result);
    }

    internal static unsafe int jhx(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrz((WControl*)a, @params, result);
    }

    internal static unsafe int jhy(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hry((WControl*)a, @params, result);
    }

    internal static unsafe int jhz(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrx((WControl*)a, @params, result);
    }

    internal static unsafe int jia(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrw((WControl*)a, @params, result);
    }

    internal static unsafe int jib(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrv((WControl*)a, @params, result);
    }

    internal static unsafe int jic(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hru((WControl*)a, @params, result);
    }

    internal static unsafe int jid(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrt((WControl*)a, @params, result);
    }

    internal static unsafe int jie(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrs((WControl*)a, @params, result);
    }

    internal static unsafe int jif(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hpx((WControl*)a, @params, result);
    }

    internal static unsafe int jig(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hpw((WControl*)a, @params, result);
    }

    internal static unsafe int jih(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqn((WControl*)a, @params, result);
    }

    internal static unsafe int jii(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqm((WControl*)a, @params, result);
    }

    internal static unsafe int jij(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hql((WControl*)a, @params, result);
    }

    internal static unsafe int jik(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqk((WControl*)a, @params, result);
    }

    internal static unsafe int jil(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsa((WControl*)a, @params, result);
    }

    internal static unsafe int jim(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrm((WControl*)a, @params, result);
    }

    internal static unsafe int jin(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrn((WControl*)a, @params, result);
    }

    internal static unsafe int jio(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqt((WControl*)a, @params, result);
    }

    internal static unsafe int jip(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqs((WControl*)a, @params, result);
    }

    internal static unsafe int jiq(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqf((WControl*)a, @params, result);
    }

    internal static unsafe int jir(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqe((WControl*)a, @params, result);
    }

    internal static unsafe int jis(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqd((WControl*)a, @params, result);
    }

    internal static unsafe int jit(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqc((WControl*)a, @params, result);
    }

    internal static unsafe int jiu(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrf((WControl*)a, @params, result);
    }

    internal static unsafe int jiv(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hre((WControl*)a, @params, result);
    }

    internal static unsafe int jiw(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqb((WControl*)a, @params, result);
    }

    internal static unsafe int jix(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hqa((WControl*)a, @params, result);
    }

    internal static unsafe int jiy(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hpz((WControl*)a, @params, result);
    }

    internal static unsafe int jiz(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hpy((WControl*)a, @params, result);
    }

    internal static unsafe int jja(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrh((WControl*)a, @params, result);
    }

    internal static unsafe int jjb(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hrg((WControl*)a, @params, result);
    }

    /// <summary>
    /// These two forward the address 56 bytes past the form, so hsc and hro work on a control
    /// located at that offset rather than at the form start.
    /// </summary>
    internal static unsafe int jjc(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hsc((WControl*)((IntPtr)a + 56), @params, result);
    }

    internal static unsafe int jjd(WForm* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hro((WControl*)((IntPtr)a + 56), @params, result);
    }

    /// <summary>
    /// Builds a string from a null-terminated 16-bit string by counting characters up to the
    /// terminator and passing pointer and count to gzk, which fills retstr. An empty string gives a
    /// count of 0 without scanning. For "abc" the loop stops at the terminator after three steps,
    /// giving 3.
    /// </summary>
    internal static unsafe std.gm* gyk(std.gm* retstr, ushort* _Ptr)
    {
        uint num;
        if (*(short*)_Ptr == 0)
        {
            num = 0U;
        }
        else
        {
            ushort* ptr = (ushort*)_Ptr;
            do
            {
                // 2 / 2 is 1, so ptr moves one 16-bit element per pass, and the subtraction below
                // yields elements, not bytes.
                ptr += 2 / 2;
            }
            while (*(short*)ptr != 0);
            num = (uint)(ptr - _Ptr);
        }
        return Module1.gzk(retstr, _Ptr, num);
    }

    /// <summary>
    /// Each frame handler in this run answers ERR_NOT_SUPPORTED and leaves result as it was.
    /// </summary>
    internal static unsafe int jjj(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jjr(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jjs(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    /// <summary>
    /// This is the one frame handler here that does work: it passes the IClass pointer slot 28
    /// bytes before the frame, with result, to hgi and returns hgi's status.
    /// </summary>
    internal static unsafe int jjv(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return Module1.hgi((IClass**)((IntPtr)a - 28), result);
    }

    internal static unsafe int jjw(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jjx(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jka(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jkf(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jkg(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jkh(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jki(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jkj(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jkk(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jkx(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jky(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jkz(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jla(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlb(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlc(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jld(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jle(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlf(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlg(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlh(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jli(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlj(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlk(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jll(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlm(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jln(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlo(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlp(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jls(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlt(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlu(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlv(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlw(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlx(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jly(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jlz(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jma(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmb(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmc(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmd(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jme(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmf(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmg(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmh(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmi(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmj(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmk(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jml(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmm(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmn(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmo(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmp(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmq(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmr(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jms(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    internal static unsafe int jmt(WFrame* a, tagTVariant* @params, tagTVariant* result)
    {
        return ERR_NOT_SUPPORTED;
    }

    /// <summary>
    /// Provides the GCHandle slot for a managed frame: allocate it here, set it with jmw, read it
    /// with jmx or jmy, and free it once with jmv.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe amd* jmu(amd* a)
    {
        int num = (int)(IntPtr)GCHandle.Alloc(null);
        *(int*)a = num;
        return a;
    }

    /// <summary>
    /// After Free the slot holds zero, so jmw, jmx and jmy must not touch it until jmu runs again.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void jmv(amd* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Free();
        *(int*)a = 0;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe amd* jmw(amd* a, FensaFen.Frame t)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Target = t;
        return a;
    }

    [SecuritySafeCritical]
    internal static unsafe FensaFen.Frame jmx(amd* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        return (FensaFen.Frame)gchandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe FensaFen.Frame jmy(amd* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        return (FensaFen.Frame)gchandle.Target;
    }

    /// <summary>
    /// Passes the image object to kyg, cast to the interface pointer type kyg takes.
    /// </summary>
    internal static unsafe void jni(CTalretecVBAFormsImage* a)
    {
        Module1.kyg((ITalretecVBAUnknown*)a);
    }

    /// <summary>
    /// Provides the GCHandle slot for a managed image: jom allocates it empty, joo sets the target,
    /// jop and joq read it back, and jon frees it once and zeros the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe amg* jom(amg* a)
    {
        int num = (int)(IntPtr)GCHandle.Alloc(null);
        *(int*)a = num;
        return a;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void jon(amg* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Free();
        *(int*)a = 0;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe amg* joo(amg* a, FensaFen.Image t)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Target = t;
        return a;
    }

    [SecuritySafeCritical]
    internal static unsafe FensaFen.Image jop(amg* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        return (FensaFen.Image)gchandle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe FensaFen.Image joq(amg* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        return (FensaFen.Image)gchandle.Target;
    }

    /// <summary>
    /// Reports success with 0 for any input and leaves result unwritten.
    /// </summary>
    internal static unsafe int jqo(WLabel* a, tagTVariant* @params, tagTVariant* result)
    {
        return 0;
    }

    /// <summary>
    /// Provides the GCHandle slot for a managed label: jqx allocates it with no target, jqz sets
    /// the target, and jqy frees it and zeros the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe amh* jqx(amh* a)
    {
        int num = (int)(IntPtr)GCHandle.Alloc(null);
        *(int*)a = num;
        return a;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void jqy(amh* a)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Free();
        *(int*)a = 0;
    }

    /// <summary>
    /// Sets the label as the target of the handle jqx stored. A zero slot cannot be turned into a
    /// GCHandle, so jqx must run first.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe amh* jqz(amh* a, FensaFen.Label t)
    {
        IntPtr ptr = new IntPtr(*(int*)a);
        GCHandle gchandle = (GCHandle)ptr;
        gchandle.Target = t;
        return a;
    }
}
