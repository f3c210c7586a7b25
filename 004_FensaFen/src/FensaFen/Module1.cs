/*
 * Links unmanaged form-control structures to managed objects and answers dispatch-style calls on
 * them. Each structure keeps a 32-bit slot holding the value of a GCHandle to a managed Label,
 * ListBox, MultiPage, Font, OptionButton, Page, Stream or Image. Helper families allocate an empty
 * handle, set its target, read it back and free it, in that order; freeing also zeroes the slot.
 * Methods taking a structure pointer, params and result find their control through slots at fixed
 * byte offsets, act on it or delegate to shared handlers, and mostly just return 0.
 * MarkAccelerator rewrites a caption's mnemonic mark, and kgk builds an unmanaged palette block on
 * first use.
 */
#pragma warning disable 1634, 1691
#pragma warning disable 1591

using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using TalretecVBA;

namespace FensaFen
{
    internal partial class Module1
    {
        // The caption with its old mnemonic marks taken out and one put before the accelerator's letter.
        internal static string MarkAccelerator(string caption, string accelerator)
        {
            // Strips existing mnemonic marks but keeps escaped ampersands: each "&&" is parked as
            // a NUL character, every remaining "&" is removed, and the NULs are turned back into
            // "&&". For "&Save && Exit" this yields "Save && Exit".
            string text = caption.Replace("&&", "\0").Replace("&", "").Replace("\0", "&&");
            // An empty accelerator gives -1 at once, so the caption comes back stripped but
            // unmarked. A null caption or accelerator throws on the first member access.
            int num = accelerator.Length == 0 ? -1 : text.IndexOf(accelerator);
            // Falls back to a case-insensitive search when the exact-case search misses. For
            // caption "Close" and accelerator "S", the exact search gives -1 and the lower-case
            // search finds "s" at index 3, so the result is "Clo&se".
            if (num == -1 && accelerator.Length > 0)
                num = text.ToLower().IndexOf(accelerator.ToLower());
            // The mark goes before the first match only. With "Save && Exit" and "x" the match is
            // at index 9, giving "Save && E&xit". When nothing matches, the stripped text is
            // returned unchanged.
            return num != -1 ? text.Insert(num, "&") : text;
        }

        /// <summary>
        /// Reads the Label held by the handle whose value sits in the slot's first four bytes; jrb
        /// below does exactly the same. The cast yields null when the handle has no target and
        /// throws when the target is not a Label.
        /// </summary>
        [SecuritySafeCritical]
        internal unsafe static Label jra(amh* a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (Label)h.Target;
        }

        [SecuritySafeCritical]
        internal unsafe static Label jrb(amh* a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (Label)h.Target;
        }

        /// <summary>
        /// Finds the list box through the handle slot 4 bytes past a. It detaches the data source
        /// before emptying the items and reports 0 whatever the list held.
        /// </summary>
        internal unsafe static int jsg(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            var @this = (WListBox *)((uint)a + 4u);
            ((ListBox)juy((ami *)@this)).DataSource = null;
            ((ListBox)juy((ami *)@this)).Items.Clear();
            return 0;
        }

        /// <summary>
        /// Like most dispatch-shaped methods in this class, this ignores its arguments, writes
        /// nothing to result and reports 0.
        /// </summary>
        internal unsafe static int jsy(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int jtf(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int jtg(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int jtj(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int jtl(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int jtm(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int jtn(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int jto(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int jub(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Writes the value of the list box's bound column into result through GetValue and reports
        /// 0. The list box is found through the slot 4 bytes past a, as in jsg.
        /// </summary>
        internal unsafe static int jud(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            var @this = (WListBox *)((uint)a + 4u);
            ((ListBox)juy((ami *)@this)).GetValue(((ListBox)juy((ami *)@this)).BoundColumn, result);
            return 0;
        }

        internal unsafe static int jum(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Resets the selection and the focused item on the list box reached 140 bytes past a. It
        /// then passes the original pointer to hsh and returns hsh's status, so the local reset has
        /// already happened even when hsh fails.
        /// </summary>
        internal unsafe static int jup(WListBox *a, tagTVariant *@params, tagTVariant *result)
        {
            var @this = (WListBox *)((uint)a + 140u);
            ((ListBox)juy((ami *)@this)).SelectedIndices.Clear();
            ((ListBox)juy((ami *)@this)).FocusedItem = null;
            return hsh((WControl *)a, @params, result);
        }

        /// <summary>
        /// Turns the ColumnHeads flag of the list box reached 188 bytes past a into 1 for true and
        /// 0 for false.
        /// </summary>
        internal unsafe static int juq(WListBox *a)
        {
            return ((ListBox)juy((ami *)((uint)a + 188u))).ColumnHeads ? 1 : 0;
        }

        /// <summary>
        /// Starts the ListBox slot lifecycle by allocating a handle with no target and storing its
        /// value in the slot. After this, juw can set the ListBox and jux or juy can read it. The
        /// same pointer is returned so calls can be chained.
        /// </summary>
        [SecuritySafeCritical,DebuggerStepThrough]
        internal unsafe static ami *juu(ami *a)
        {
            var t = (IntPtr)GCHandle.Alloc(null);
            *(int*)a = (int)t;
            return a;
        }

        /// <summary>
        /// Frees the handle and zeroes the slot. Before juw, jux or juy touch the slot again, juu
        /// must run to put a live handle back.
        /// </summary>
        [DebuggerStepThrough,SecurityCritical]
        internal unsafe static void juv(ami *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            h.Free();
            *(int*)a = 0;
        }

        /// <summary>
        /// Replaces the target of the handle already in the slot instead of allocating a new one,
        /// so juu must have run on this slot first.
        /// </summary>
        [DebuggerStepThrough,SecurityCritical]
        internal unsafe static ami *juw(ami *a, ListBox t)
        {
            var h = new IntPtr(*(int*)a);
            var g = (GCHandle)h;
            g.Target = t;
            return a;
        }

        /// <summary>
        /// jux and juy read the slot the same way and return its ListBox target, or null if none
        /// has been set.
        /// </summary>
        [SecuritySafeCritical]
        internal unsafe static ListBox jux(ami *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (ListBox)h.Target;
        }

        [SecuritySafeCritical]
        internal unsafe static ListBox juy(ami *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (ListBox)h.Target;
        }

        /// <summary>
        /// Reports 0 without acting.
        /// </summary>
        internal unsafe static int jvm(WMultiPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Returns one fixed negative status on every call and leaves result untouched, unlike the
        /// stubs that report 0.
        /// </summary>
        internal unsafe static int jwj(WMultiPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return -2147221499;
        }

        /// <summary>
        /// Hands result to hgi along with the pointer 28 bytes before a, and returns hgi's status.
        /// </summary>
        internal unsafe static int jwk(WMultiPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return hgi((IClass **)((uint)a - 28u), result);
        }

        /// <summary>
        /// Repeats the ListBox slot sequence for a MultiPage: jwx allocates an empty handle, jwz
        /// sets its target, jxa and jxb read it, and jwy frees it and zeroes the slot.
        /// </summary>
        [SecuritySafeCritical,DebuggerStepThrough]
        internal unsafe static amj *jwx(amj *a)
        {
            var t = (IntPtr)GCHandle.Alloc(null);
            *(int*)a = (int)t;
            return a;
        }

        [SecurityCritical,DebuggerStepThrough]
        internal unsafe static void jwy(amj *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            h.Free();
            *(int*)a = 0;
        }

        /// <summary>
        /// Needs a live handle in the slot from jwx, because it only retargets that handle.
        /// </summary>
        [DebuggerStepThrough,SecurityCritical]
        internal unsafe static amj *jwz(amj *a, MultiPage t)
        {
            var h = new IntPtr(*(int*)a);
            var g = (GCHandle)h;
            g.Target = t;
            return a;
        }

        [SecuritySafeCritical]
        internal unsafe static MultiPage jxa(amj *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (MultiPage)h.Target;
        }

        [SecuritySafeCritical]
        internal unsafe static MultiPage jxb(amj *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (MultiPage)h.Target;
        }

        /// <summary>
        /// Unlike the allocate-then-set helpers, this allocates a handle that already holds the
        /// control and stores it in one step. Whatever value the slot held before is not read.
        /// </summary>
        internal unsafe static agx* hsx(agx *a, System.Windows.Forms.Control t)
        {
            var h = (IntPtr)GCHandle.Alloc(t);
            *(int*)a = (int)h;
            return a;
        }

        /// <summary>
        /// Allocates an empty handle for the Font slot that jyc fills later. The overload below
        /// allocates one that already holds the Font.
        /// </summary>
        [SecuritySafeCritical,DebuggerStepThrough]
        internal unsafe static amk *jya(amk *a)
        {
            var t = (IntPtr)GCHandle.Alloc(null);
            *(int*)a = (int)t;
            return a;
        }

        internal unsafe static amk* jya(amk *a, System.Drawing.Font t)
        {
            var h = (IntPtr)GCHandle.Alloc(t);
            *(int*)a = (int)h;
            return a;
        }

        /// <summary>
        /// Frees the Font handle and zeroes the slot, whichever jya overload created it.
        /// </summary>
        [SecurityCritical,DebuggerStepThrough]
        internal unsafe static void jyb(amk *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            h.Free();
            *(int*)a = 0;
        }

        /// <summary>
        /// Sets the target of the handle created by either jya overload; the slot must still hold a
        /// live handle.
        /// </summary>
        [SecurityCritical,DebuggerStepThrough]
        internal unsafe static amk *jyc(amk *a, System.Drawing.Font t)
        {
            var h = new IntPtr(*(int*)a);
            var g = (GCHandle)h;
            g.Target = t;
            return a;
        }

        /// <summary>
        /// jyd and jye both return the Font target unchanged, or null when the handle is empty.
        /// </summary>
        [SecuritySafeCritical]
        internal unsafe static System.Drawing.Font jyd(amk *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (System.Drawing.Font)h.Target;
        }

        [SecuritySafeCritical]
        internal unsafe static System.Drawing.Font jye(amk *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (System.Drawing.Font)h.Target;
        }

        /// <summary>
        /// Hands result to gnp along with the int pointer 96 bytes before a, and returns gnp's
        /// status.
        /// </summary>
        internal unsafe static int kaj(WOptionButton *a, tagTVariant *@params, tagTVariant *result)
        {
            return gnp((int*)((uint)a - 96u), result);
        }

        /// <summary>
        /// kam and kar report 0 without acting.
        /// </summary>
        internal unsafe static int kam(WOptionButton *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kar(WOptionButton *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Repeats the slot lifecycle for an OptionButton: kav allocates an empty handle, kax sets
        /// its target, kay and kaz read it, and kaw frees it and zeroes the slot.
        /// </summary>
        [SecuritySafeCritical,DebuggerStepThrough]
        internal unsafe static amm *kav(amm *a)
        {
            var t = (IntPtr)GCHandle.Alloc(null);
            *(int*)a = (int)t;
            return a;
        }

        [DebuggerStepThrough,SecurityCritical]
        internal unsafe static void kaw(amm *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            h.Free();
            *(int*)a = 0;
        }

        [SecurityCritical,DebuggerStepThrough]
        internal unsafe static amm *kax(amm *a, OptionButton t)
        {
            var h = new IntPtr(*(int*)a);
            var g = (GCHandle)h;
            g.Target = t;
            return a;
        }

        [SecuritySafeCritical]
        internal unsafe static OptionButton kay(amm *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (OptionButton)h.Target;
        }

        [SecuritySafeCritical]
        internal unsafe static OptionButton kaz(amm *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (OptionButton)h.Target;
        }

        /// <summary>
        /// Copies two bits of the tab flag onto the control reached through the slot 64 bytes past
        /// a. Bit 1 sets Enabled and bit 0 sets Visible. A flag of 3 gives enabled and visible, 2
        /// gives enabled but hidden, 1 gives visible but disabled, and 0 gives neither.
        /// </summary>
        internal unsafe static void kbk(WPage *a, TalretecVBA.Storage.Forms.TabStripTabFlag *pFlag)
        {
            var @this = (WPage *)((uint)a + 64u);
            hmd((agx *)@this).Enabled = (*(uint*)pFlag >> 1 & 1u) != 0u;
            hmd((agx *)@this).Visible = (*(uint*)pFlag & 1u) != 0u;
        }

        /// <summary>
        /// Builds a string from the character pointer stored 92 bytes past a; the string
        /// constructor reads up to the first NUL. The result becomes the tool tip of the Page held
        /// in the slot 260 bytes past a.
        /// </summary>
        internal unsafe static void kbl(WPage *a)
        {
            var t = *(char**)((uint)a + 92u);
            kfc((ajf *)((uint)a + 260u)).setToolTipText(new string(t));
        }

        /// <summary>
        /// Delegates to hgi with the pointer 28 bytes before a, the same way jwk does for a
        /// MultiPage.
        /// </summary>
        internal unsafe static int kbn(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return hgi((IClass **)((uint)a - 28u), result);
        }

        /// <summary>
        /// This WPage method and the many below that only return 0 leave result untouched.
        /// </summary>
        internal unsafe static int kbo(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kbp(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kbq(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kbr(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kbs(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kbt(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kbu(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kbv(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kbw(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Runs the shared hqa handler first and refreshes the tool tip only when hqa's status is
        /// not negative, so a failed update keeps the old tip. The text comes from the character
        /// pointer 36 bytes past a and goes to the Page held 204 bytes past a.
        /// </summary>
        internal unsafe static int kbx(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            var r = hqa((WControl *)a, @params, result);
            if (r >= 0)
            {
                var t = *(char**)((uint)a + 36u);
                kfc((ajf *)((uint)a + 204u)).setToolTipText(new string(t));
            }
            return r;
        }

        /// <summary>
        /// Treats a as a WControl and returns hqb's status.
        /// </summary>
        internal unsafe static int kby(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return hqb((WControl *)a, @params, result);
        }

        internal unsafe static int kbz(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kca(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcb(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcc(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcd(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kce(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcf(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcg(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kch(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kci(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Forwards to hpw, and kck below forwards to hpx; both treat a as a WControl and return
        /// the callee's status.
        /// </summary>
        internal unsafe static int kcj(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return hpw((WControl *)a, @params, result);
        }

        internal unsafe static int kck(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return hpx((WControl *)a, @params, result);
        }

        internal unsafe static int kcl(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcm(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcn(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kco(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcp(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcq(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcr(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcs(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kct(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcu(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcv(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcw(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcx(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcy(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kcz(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kda(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdb(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdc(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdd(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kde(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdf(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdg(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdh(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdi(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdj(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdk(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdl(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdm(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdn(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdo(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdp(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdq(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdr(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kds(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdt(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdu(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdv(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdw(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdx(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdy(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kdz(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kea(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int keb(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kec(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int ked(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kee(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kef(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int keg(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int keh(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kei(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kej(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kek(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kel(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kem(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int ken(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int keo(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kep(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int keq(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int ker(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kes(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int ket(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int keu(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kew(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kex(WPage *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Repeats the slot lifecycle for a Page: kez allocates an empty handle, kfb sets its
        /// target, kfc reads it, and kfa frees it and zeroes the slot. kbl and kbx reach their Page
        /// through kfc.
        /// </summary>
        [SecuritySafeCritical,DebuggerStepThrough]
        internal unsafe static ajf *kez(ajf *a)
        {
            var t = (IntPtr)GCHandle.Alloc(null);
            *(int*)a = (int)t;
            return a;
        }

        [DebuggerStepThrough,SecurityCritical]
        internal unsafe static void kfa(ajf *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            h.Free();
            *(int*)a = 0;
        }

        [DebuggerStepThrough,SecurityCritical]
        internal unsafe static ajf *kfb(ajf *a, Page t)
        {
            var h = new IntPtr(*(int*)a);
            var g = (GCHandle)h;
            g.Target = t;
            return a;
        }

        [SecuritySafeCritical]
        internal unsafe static Page kfc(ajf *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (Page)h.Target;
        }

        /// <summary>
        /// kfu and kfv report 0 without acting.
        /// </summary>
        internal unsafe static int kfu(WPages *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        internal unsafe static int kfv(WPages *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Hands result to gnp along with the int pointer 12 bytes past a, and returns gnp's
        /// status.
        /// </summary>
        internal unsafe static int kgi(WPicture *a, tagTVariant *@params, tagTVariant *result)
        {
            return gnp((int*)((uint)a + 12u), result);
        }

        /// <summary>
        /// Builds the palette block on first use. The int 16 bytes past a caches the block's
        /// address. While that int is zero, the block is built from the Image reached through the
        /// slot 8 bytes past a, stored there, and passed to gnp. Later calls skip the build and
        /// pass the cached block to gnp as it is.
        /// </summary>
        internal unsafe static int kgk(WPicture *a, tagTVariant *@params, tagTVariant *result)
        {
            // This value is returned when an exception is caught. gnp is the last call in the try
            // block, so its status is assigned only if it returns.
            var hr = -2147467259;
            var paletteSlot = (WPicture *)((uint)a + 16u);
            if (*(int*)paletteSlot == 0)
            {
                try
                {
                    var palette = kgw((amn *)((uint)a + 8u)).Palette;
                    // An image with no palette entries leaves the slot at zero. gnp then receives
                    // that zero, and the next call tries the build again.
                    if (palette.Entries.Length != 0)
                    {
                        // The block holds an int of flags, an int count, and then one ARGB int per
                        // entry, so N entries need 4*N+8 bytes. For example, 2 entries take 16
                        // bytes.
                        var block = Marshal.AllocHGlobal(palette.Entries.Length * 4 + 8);
                        Marshal.WriteInt32(block, 0, palette.Flags);
                        var countPtr = (IntPtr)(block.ToInt64() + 4L);
                        Marshal.WriteInt32(countPtr, 0, palette.Entries.Length);
                        var n = 0;
                        while (n < palette.Entries.Length)
                        {
                            var color = palette.Entries[n];
                            var argb = color.ToArgb();
                            // Entry n is written at offset n*4+8, right after the two header ints;
                            // with 2 entries they land at offsets 8 and 12.
                            var entryPtr = (IntPtr)(block.ToInt64() + (n * 4 + 8));
                            Marshal.WriteInt32(entryPtr, 0, argb);
                            n = n + 1;
                        }
                        // The block's address is stored in the 32-bit slot as an int, the same
                        // width used for the handle slots.
                        paletteSlot = (WPicture *)((uint)a + 16u);
                        *(int*)paletteSlot = (int)block.ToInt64();
                    }
                    hr = gnp((int*)paletteSlot, result);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Cached path: reuses the block built on an earlier call, so palette changes made
                // to the image after that call are not seen.
                hr = gnp((int*)paletteSlot, result);
            }
            return hr;
        }

        internal unsafe static int kgo(WPicture *a, tagTVariant *@params, tagTVariant *result)
        {
            return 0;
        }

        /// <summary>
        /// Starts the Stream slot lifecycle with an empty handle for kgr to fill; the overload
        /// below allocates one that already holds the stream.
        /// </summary>
        [SecuritySafeCritical,DebuggerStepThrough]
        internal unsafe static re *kgp(re *a)
        {
            var t = (IntPtr)GCHandle.Alloc(null);
            *(int*)a = (int)t;
            return a;
        }

        internal unsafe static re* kgp(re *a, Stream t)
        {
            var h = (IntPtr)GCHandle.Alloc(t);
            *(int*)a = (int)h;
            return a;
        }

        /// <summary>
        /// Frees the Stream handle and zeroes the slot, whichever kgp overload created it.
        /// </summary>
        [DebuggerStepThrough,SecurityCritical]
        internal unsafe static void kgq(re *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            h.Free();
            *(int*)a = 0;
        }

        /// <summary>
        /// Retargets the handle already in the slot, so a kgp call must come first.
        /// </summary>
        [SecurityCritical,DebuggerStepThrough]
        internal unsafe static re *kgr(re *a, Stream t)
        {
            var h = new IntPtr(*(int*)a);
            var g = (GCHandle)h;
            g.Target = t;
            return a;
        }

        /// <summary>
        /// Repeats the slot lifecycle for an Image: kgs allocates an empty handle, kgu sets its
        /// target, kgv reads it, and kgt frees it and zeroes the slot.
        /// </summary>
        [DebuggerStepThrough,SecuritySafeCritical]
        internal unsafe static amn *kgs(amn *a)
        {
            var t = (IntPtr)GCHandle.Alloc(null);
            *(int*)a = (int)t;
            return a;
        }

        [SecurityCritical,DebuggerStepThrough]
        internal unsafe static void kgt(amn *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            h.Free();
            *(int*)a = 0;
        }

        [DebuggerStepThrough,SecurityCritical]
        internal unsafe static amn *kgu(amn *a, System.Drawing.Image t)
        {
            var h = new IntPtr(*(int*)a);
            var g = (GCHandle)h;
            g.Target = t;
            return a;
        }

        /// <summary>
        /// Returns the Image target, or null when the handle is empty; a target of another type
        /// makes the cast throw.
        /// </summary>
        [SecuritySafeCritical]
        internal unsafe static System.Drawing.Image kgv(amn *a)
        {
            var t = new IntPtr(*(int*)a);
            var h = (GCHandle)t;
            return (System.Drawing.Image)h.Target;
        }
    }
}
