/*
 * Helpers for form-control wrappers, narrow and wide string buffers and a two-byte element array,
 * all working on raw memory at fixed byte offsets, with addresses cast through int as 32-bit
 * values. Wrapper copies go through gtt for the part reached through the dispatch view and then
 * copy one more word. The matching teardown helpers call a control-specific release routine and
 * free the memory only when bit 0 of their flags is set. Strings keep their length at offset 16
 * and their capacity at offset 20, and every allocator helper follows one rule: a zero count gives
 * null, and an oversize or failed request goes to kzj. Managed controls and streams are reached
 * through GCHandle values stored as ints, which must be allocated before they are read and freed
 * last.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

internal partial class Module1
{
    /// <summary>
    /// Copies one option-button wrapper into another. gtt copies the part both share through the
    /// dispatch view, then the word at offset 32 is copied across, so the two wrappers end with
    /// equal values there. Returns self so that calls can be chained.
    /// </summary>
    internal static unsafe FensaFen.CTalretecVBAWOptionButton* gxa(FensaFen.CTalretecVBAWOptionButton* self, FensaFen.CTalretecVBAWOptionButton* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        *(int*)((int)self + 32) = (*(int*)((int)other + 32));
        return self;
    }

    /// <summary>
    /// Tears down a wrapper. fds runs on every call, and delete frees the memory only when bit 0 of
    /// flags is set: flags 1 or 3 free it, while flags 0 or 2 leave it allocated. The pointer
    /// passed in is returned in every case.
    /// </summary>
    internal static unsafe void* gxb(FensaFen.CTalretecVBAWOptionButton* self, uint flags)
    {
        fds(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Copies only the part reached through the dispatch view. Unlike gxa, it copies no word at
    /// offset 32.
    /// </summary>
    internal static unsafe CTalretecVBAFormsCOptionButton* gxc(CTalretecVBAFormsCOptionButton* self, CTalretecVBAFormsCOptionButton* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        return self;
    }

    /// <summary>
    /// Leaves self unchanged and never reads other, so copying this type copies nothing.
    /// </summary>
    internal static unsafe CTalretecVBAFormsOptionButton* gxd(CTalretecVBAFormsOptionButton* self, CTalretecVBAFormsOptionButton* other)
    {
        return self;
    }

    /// <summary>
    /// Same as gxd: self is returned as it was.
    /// </summary>
    internal static unsafe CTalretecVBAFormsIMdcOptionButton* gxe(CTalretecVBAFormsIMdcOptionButton* self, CTalretecVBAFormsIMdcOptionButton* other)
    {
        return self;
    }

    /// <summary>
    /// Scroll-bar copy in the same two steps as gxa: gtt, then the word at offset 32.
    /// </summary>
    internal static unsafe FensaFen.CTalretecVBAWScrollBar* gxf(FensaFen.CTalretecVBAWScrollBar* self, FensaFen.CTalretecVBAWScrollBar* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        *(int*)((int)self + 32) = (*(int*)((int)other + 32));
        return self;
    }

    /// <summary>
    /// Scroll-bar teardown: fkx always runs, and delete runs only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* gxg(FensaFen.CTalretecVBAWScrollBar* self, uint flags)
    {
        fkx(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Copies only the dispatch part through gtt.
    /// </summary>
    internal static unsafe CTalretecVBAFormsCScrollBar* gxh(CTalretecVBAFormsCScrollBar* self, CTalretecVBAFormsCScrollBar* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        return self;
    }

    internal static unsafe CTalretecVBAFormsScrollBar* gxi(CTalretecVBAFormsScrollBar* self, CTalretecVBAFormsScrollBar* other)
    {
        return self;
    }

    internal static unsafe CTalretecVBAFormsIScrollBar* gxj(CTalretecVBAFormsIScrollBar* self, CTalretecVBAFormsIScrollBar* other)
    {
        return self;
    }

    /// <summary>
    /// Spin-button copy: gtt for the shared part, then the word at offset 32.
    /// </summary>
    internal static unsafe FensaFen.CTalretecVBAWSpinButton* gxk(FensaFen.CTalretecVBAWSpinButton* self, FensaFen.CTalretecVBAWSpinButton* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        *(int*)((int)self + 32) = (*(int*)((int)other + 32));
        return self;
    }

    /// <summary>
    /// Spin-button teardown: fpg first, then delete only when flags has bit 0 set.
    /// </summary>
    internal static unsafe void* gxl(FensaFen.CTalretecVBAWSpinButton* self, uint flags)
    {
        fpg(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }

    internal static unsafe CTalretecVBAFormsCSpinButton* gxm(CTalretecVBAFormsCSpinButton* self, CTalretecVBAFormsCSpinButton* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        return self;
    }

    internal static unsafe CTalretecVBAFormsSpinButton* gxn(CTalretecVBAFormsSpinButton* self, CTalretecVBAFormsSpinButton* other)
    {
        return self;
    }

    internal static unsafe CTalretecVBAFormsISpinbutton* gxo(CTalretecVBAFormsISpinbutton* self, CTalretecVBAFormsISpinbutton* other)
    {
        return self;
    }

    /// <summary>
    /// Tab-strip copy: gtt, then the word at offset 32 is copied across.
    /// </summary>
    internal static unsafe FensaFen.CTalretecVBAWTabStrip* gxp(FensaFen.CTalretecVBAWTabStrip* self, FensaFen.CTalretecVBAWTabStrip* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        *(int*)((int)self + 32) = (*(int*)((int)other + 32));
        return self;
    }

    /// <summary>
    /// Tab-strip teardown: fvj always runs, and freeing depends on bit 0 of flags.
    /// </summary>
    internal static unsafe void* gxq(FensaFen.CTalretecVBAWTabStrip* self, uint flags)
    {
        fvj(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }

    internal static unsafe CTalretecVBAFormsCTabStrip* gxr(CTalretecVBAFormsCTabStrip* self, CTalretecVBAFormsCTabStrip* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        return self;
    }

    internal static unsafe CTalretecVBAFormsTabStrip* gxs(CTalretecVBAFormsTabStrip* self, CTalretecVBAFormsTabStrip* other)
    {
        return self;
    }

    internal static unsafe CTalretecVBAFormsITabStrip* gxt(CTalretecVBAFormsITabStrip* self, CTalretecVBAFormsITabStrip* other)
    {
        return self;
    }

    /// <summary>
    /// Text-box copy: gtt, then the word at offset 32.
    /// </summary>
    internal static unsafe FensaFen.CTalretecVBAWTextBox* gxu(FensaFen.CTalretecVBAWTextBox* self, FensaFen.CTalretecVBAWTextBox* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        *(int*)((int)self + 32) = (*(int*)((int)other + 32));
        return self;
    }

    /// <summary>
    /// Text-box teardown: gas always runs, and delete runs only for flags with bit 0 set.
    /// </summary>
    internal static unsafe void* gxv(FensaFen.CTalretecVBAWTextBox* self, uint flags)
    {
        gas(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }

    internal static unsafe CTalretecVBAFormsCTextBox* gxw(CTalretecVBAFormsCTextBox* self, CTalretecVBAFormsCTextBox* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        return self;
    }

    internal static unsafe CTalretecVBAFormsTextBox* gxx(CTalretecVBAFormsTextBox* self, CTalretecVBAFormsTextBox* other)
    {
        return self;
    }

    internal static unsafe CTalretecVBAFormsIMdcText* gxy(CTalretecVBAFormsIMdcText* self, CTalretecVBAFormsIMdcText* other)
    {
        return self;
    }

    /// <summary>
    /// Toggle-button copy: gtt, then the word at offset 32.
    /// </summary>
    internal static unsafe FensaFen.CTalretecVBAWToggleButton* gxz(FensaFen.CTalretecVBAWToggleButton* self, FensaFen.CTalretecVBAWToggleButton* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        *(int*)((int)self + 32) = (*(int*)((int)other + 32));
        return self;
    }

    /// <summary>
    /// Toggle-button teardown: gic first, then delete when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* gya(FensaFen.CTalretecVBAWToggleButton* self, uint flags)
    {
        gic(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }

    internal static unsafe CTalretecVBAFormsCToggleButton* gyb(CTalretecVBAFormsCToggleButton* self, CTalretecVBAFormsCToggleButton* other)
    {
        gtt((ITalretecVBADispatch*)self, (ITalretecVBADispatch*)other);
        return self;
    }

    internal static unsafe CTalretecVBAFormsToggleButton* gyc(CTalretecVBAFormsToggleButton* self, CTalretecVBAFormsToggleButton* other)
    {
        return self;
    }

    internal static unsafe CTalretecVBAFormsIMdcToggleButton* gyd(CTalretecVBAFormsIMdcToggleButton* self, CTalretecVBAFormsIMdcToggleButton* other)
    {
        return self;
    }

    /// <summary>
    /// Builds a narrow string as a copy of _Right. Length and capacity are zeroed before gze is
    /// called, so gze never sees leftover values at those offsets. The four-argument gyh then gets
    /// offset 0 and count uint.MaxValue.
    /// </summary>
    [SpecialName]
    internal static unsafe std.basic_string_DoubleByte_* gyf(std.basic_string_DoubleByte_* self, std.basic_string_DoubleByte_* _Right)
    {
        *(int*)((int)self + 16) = 0;
        *(int*)((int)self + 20) = 0;
        gze(self, false, 0);
        gyh(self, _Right, 0, uint.MaxValue);
        return self;
    }

    /// <summary>
    /// Builds a narrow string from a zero-terminated byte string. The length is counted by hand and
    /// passed to the three-argument gyh.
    /// </summary>
    internal static unsafe std.basic_string_DoubleByte_* gyf(std.basic_string_DoubleByte_* self, sbyte* _Ptr)
    {
        *(int*)((int)self + 16) = 0;
        *(int*)((int)self + 20) = 0;
        gze(self, false, 0);
        uint length = 0;
        // An empty input skips the scan and leaves length at 0. _Ptr is read before any check, so
        // it must not be null.
        if (*_Ptr != 0)
        {
            sbyte* end = _Ptr;
            do
            {
                end = (sbyte*)((int)end + 1);
            }            while (*end != 0);
            // The length is the distance to the terminator and leaves the terminator out: for
            // "abc", end stops at _Ptr + 3 and the length is 3.
            length = (uint)((int)end - (int)_Ptr);
        }
        gyh(self, _Ptr, length);
        return self;
    }

    /// <summary>
    /// Releases the narrow string by calling gze with true, where the constructors pass false.
    /// </summary>
    internal static unsafe void gyg(std.basic_string_DoubleByte_* self)
    {
        gze(self, true, 0);
        return;
    }

    /// <summary>
    /// Assigns a zero-terminated byte string. The length is counted the same way as in the gyf
    /// overload above, and _Ptr must not be null for the same reason.
    /// </summary>
    internal static unsafe std.basic_string_DoubleByte_* gyh(std.basic_string_DoubleByte_* self, sbyte* _Ptr)
    {
        uint length = 0;
        if (*_Ptr != 0)
        {
            sbyte* end = _Ptr;
            do
            {
                end = (sbyte*)((int)end + 1);
            }            while (*end != 0);
            length = (uint)((int)end - (int)_Ptr);
        }
        return gyh(self, _Ptr, length);
    }

    /// <summary>
    /// Builds a wide string as a copy of _Right. Length and capacity are zeroed before gzo, then
    /// gzk gets offset 0 and count uint.MaxValue.
    /// </summary>
    [SpecialName]
    internal static unsafe std.basic_string_Unicode_* gyi(std.basic_string_Unicode_* self, std.basic_string_Unicode_* _Right)
    {
        *(int*)((int)self + 16) = 0;
        *(int*)((int)self + 20) = 0;
        gzo(self, false, 0);
        gzk(self, _Right, 0, uint.MaxValue);
        return self;
    }

    /// <summary>
    /// Builds an empty wide string: length and capacity are zeroed before gzo runs with false.
    /// </summary>
    internal static unsafe std.basic_string_Unicode_* gyi(std.basic_string_Unicode_* self)
    {
        *(int*)((int)self + 16) = 0;
        *(int*)((int)self + 20) = 0;
        gzo(self, false, 0);
        return self;
    }

    /// <summary>
    /// Releases the wide string by calling gzo with true.
    /// </summary>
    internal static unsafe void gyj(std.basic_string_Unicode_* self)
    {
        gzo(self, true, 0);
        return;
    }

    /// <summary>
    /// Self-assignment is skipped, so gzk never copies a string onto itself. Self is returned in
    /// both cases.
    /// </summary>
    internal static unsafe std.basic_string_Unicode_* gyk(std.basic_string_Unicode_* self, std.basic_string_Unicode_* _Right)
    {
        if (self != _Right)
        {
            gzk(self, _Right, 0, uint.MaxValue);
        }
        return self;
    }

    /// <summary>
    /// Starts an empty array. The data pointer at offset 0, the element count at offset 4 and the
    /// word at offset 8 are all zeroed, which is the same state gys leaves behind.
    /// </summary>
    internal static unsafe ATL.CSimpleArray_wchar_* gyq(ATL.CSimpleArray_wchar_* self)
    {
        *(int*)self = 0;
        *(int*)((int)self + 4) = 0;
        *(int*)((int)self + 8) = 0;
        return self;
    }

    /// <summary>
    /// Returns the element count stored at offset 4.
    /// </summary>
    internal static unsafe int gyr(ATL.CSimpleArray_wchar_* self)
    {
        return *(int*)((int)self + 4);
    }

    /// <summary>
    /// Empties the array. free runs only when the data pointer is non-zero, and the slot is cleared
    /// after it, so a second call finds 0 and frees nothing. The count and the word at offset 8 are
    /// reset in both cases.
    /// </summary>
    internal static unsafe void gys(ATL.CSimpleArray_wchar_* self)
    {
        uint buffer = (uint)(*(int*)self);
        if (buffer != 0)
        {
            free(buffer);
            *(int*)self = 0;
        }
        *(int*)((int)self + 4) = 0;
        *(int*)((int)self + 8) = 0;
    }

    /// <summary>
    /// Returns the address of element nIndex, where each element is two bytes wide. With a count of
    /// 3, index 2 gives data + 4, while index 3 or -1 fails the check.
    /// </summary>
    internal static unsafe ushort* gyt(ATL.CSimpleArray_wchar_* self, int nIndex)
    {
        if ((nIndex >= 0) && (nIndex < (*(int*)((int)self + 4))))
        {
            return ((ushort*)(((int)(nIndex * 2)) + (*(int*)self)));
        }
        // An index outside 0 to count minus 1 raises a structured exception with a fixed code; the
        // null return comes after that call.
        RaiseException(3221225612, 1, 0, 0);
        return null;
    }

    /// <summary>
    /// Reads the first word of t and passes it to the int overload of gyw.
    /// </summary>
    internal static unsafe CTalretecVBAInternalEventsListener* gyw(TalretecVBA.EventsListenerPtr* self, TalretecVBA.EventsListenerPtr* t)
    {
        return gyw(self, (*(int*)t));
    }

    /// <summary>
    /// Length of a narrow string, read from offset 16.
    /// </summary>
    internal static unsafe uint gzd(std.basic_string_DoubleByte_* self)
    {
        return (uint)(*(int*)((int)self + 16));
    }

    internal static unsafe std.allocator_DoubleByte_* gzf(std.allocator_DoubleByte_* self)
    {
        return self;
    }

    /// <summary>
    /// Zeroes length and capacity. The allocator argument is not read.
    /// </summary>
    internal static unsafe std.String_val_DoubleByte_* gzg(std.String_val_DoubleByte_* self, std.allocator_DoubleByte_* allocator)
    {
        *(int*)((int)self + 16) = 0;
        *(int*)((int)self + 20) = 0;
        return self;
    }

    /// <summary>
    /// Returns the allocator argument; self is not read.
    /// </summary>
    internal static unsafe std.allocator_DoubleByte_Rebound_* gzh(std.String_val_DoubleByte_* self, std.allocator_DoubleByte_Rebound_* allocator)
    {
        return allocator;
    }

    internal static unsafe std.allocator_DoubleByte_Rebound_* gzi(std.allocator_DoubleByte_Rebound_* self, std.allocator_DoubleByte_Rebound_* allocator)
    {
        return allocator;
    }

    /// <summary>
    /// Copies the whole of _Right by passing offset 0 and count uint.MaxValue to the four-argument
    /// gzk.
    /// </summary>
    internal static unsafe std.basic_string_Unicode_* gzk(std.basic_string_Unicode_* self, std.basic_string_Unicode_* _Right)
    {
        return gzk(self, _Right, 0, uint.MaxValue);
    }

    /// <summary>
    /// Length of a wide string, read from offset 16.
    /// </summary>
    internal static unsafe uint gzl(std.basic_string_Unicode_* self)
    {
        return (uint)(*(int*)((int)self + 16));
    }

    /// <summary>
    /// Sets the wide length and writes a zero terminator right after the last character. Wide text
    /// sits inline at self while the capacity at offset 20 is below 8, and behind a pointer at
    /// offset 0 from 8 up. With _Newsize 3, the two zero bytes go at byte offset 6. _Newsize is not
    /// checked against capacity, so the caller must keep it within the buffer.
    /// </summary>
    internal static unsafe void gzm(std.basic_string_Unicode_* self, uint _Newsize)
    {
        *(int*)((int)self + 16) = (int)_Newsize;
        ushort* buffer;
        if ((uint)(*(int*)((int)self + 20)) >= 8)
        {
            buffer = (*(ushort**)self);
        }
        else
        {
            buffer = (ushort*)self;
        }
        *(short*)(((int)(_Newsize * 2)) + (int)buffer) = 0;
    }

    internal static unsafe std.allocator_Unicode_* gzr(std.allocator_Unicode_* self)
    {
        return self;
    }

    /// <summary>
    /// Zeroes length and capacity; the allocator argument is not read.
    /// </summary>
    internal static unsafe std.String_val_Unicode_* gzs(std.String_val_Unicode_* self, std.allocator_Unicode_* allocator)
    {
        *(int*)((int)self + 16) = 0;
        *(int*)((int)self + 20) = 0;
        return self;
    }

    internal static unsafe void gzt(std.String_val_Unicode_* self, std.allocator_Unicode_Rebound_* allocator)
    {
        return;
    }

    internal static unsafe std.allocator_Unicode_Rebound_* gzu(std.String_val_Unicode_* self, std.allocator_Unicode_Rebound_* allocator)
    {
        return allocator;
    }

    internal static unsafe std.allocator_Unicode_Rebound_* gzv(std.allocator_Unicode_Rebound_* self, std.allocator_Unicode_Rebound_* allocator)
    {
        return allocator;
    }

    /// <summary>
    /// Tells whether _Ptr points into the string's current text, that is, from its first byte up to
    /// but not including begin plus length. The text sits behind a pointer once the capacity at
    /// offset 20 is 16 or more, and inline at self below that. With inline text at 0x1000 and
    /// length 5, 0x1004 gives true and 0x1005 gives false. A null _Ptr gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool hae(std.basic_string_DoubleByte_* self, sbyte* _Ptr)
    {
        var inside = false;
        if (_Ptr != null)
        {
            uint capacity = (uint)(*(int*)((int)self + 20));
            sbyte* begin;
            if (capacity >= 16)
            {
                begin = (sbyte*)(*(int*)self);
            }
            else
            {
                begin = (sbyte*)self;
            }
            if (_Ptr >= begin)
            {
                sbyte* data;
                if (capacity >= 16)
                {
                    data = (sbyte*)(*(int*)self);
                }
                else
                {
                    data = (sbyte*)self;
                }
                if ((sbyte*)((*(int*)((int)self + 16)) + ((int)data)) > _Ptr)
                {
                    inside = true;
                }
            }
        }
        return inside;
    }

    internal static unsafe std.allocator_DoubleByte_Rebound_* hah(std.allocator_DoubleByte_Rebound_* self)
    {
        return self;
    }

    internal static unsafe std.allocator_DoubleByte_Rebound_* hah(std.allocator_DoubleByte_Rebound_* self, std.allocator_DoubleByte_* _Right)
    {
        return self;
    }

    /// <summary>
    /// Frees a narrow buffer with delete; _Count is not read.
    /// </summary>
    internal static unsafe void hai(std.allocator_DoubleByte_Rebound_* self, sbyte* _Ptr, uint _Count)
    {
        delete(_Ptr);
        return;
    }

    internal static unsafe std.allocator_DoubleByte_* haj(std.allocator_DoubleByte_* self, std.allocator_DoubleByte_* _Al)
    {
        return self;
    }

    /// <summary>
    /// Zeroes the words at offsets 16 and 20 and returns self.
    /// </summary>
    internal static unsafe std.basic_string_DoubleByte_u_t* hak(std.basic_string_DoubleByte_u_t* self)
    {
        *(int*)((int)self + 16) = 0;
        *(int*)((int)self + 20) = 0;
        return self;
    }

    /// <summary>
    /// Returns a constant and never reads self.
    /// </summary>
    internal static unsafe uint hal(std.basic_string_Unicode_* self)
    {
        return 2147483646;
    }

    [SpecialName]
    internal static unsafe std.allocator_Unicode_* gzr(std.allocator_Unicode_* self, std.allocator_Unicode_* other)
    {
        return self;
    }

    internal static unsafe std.allocator_Unicode_Rebound_* han(std.allocator_Unicode_Rebound_* self)
    {
        return self;
    }

    internal static unsafe std.allocator_Unicode_Rebound_* han(std.allocator_Unicode_Rebound_* self, std.allocator_Unicode_* _Right)
    {
        return self;
    }

    /// <summary>
    /// Frees a wide buffer with delete; _Count is not read.
    /// </summary>
    internal static unsafe void hao(std.allocator_Unicode_Rebound_* self, ushort* _Ptr, uint _Count)
    {
        delete(_Ptr);
        return;
    }

    internal static unsafe std.allocator_Unicode_* hap(std.allocator_Unicode_* self, std.allocator_Unicode_* _Al)
    {
        return self;
    }

    /// <summary>
    /// Zeroes the words at offsets 16 and 20 and returns self.
    /// </summary>
    internal static unsafe std.basic_string_Unicode_u_t* haq(std.basic_string_Unicode_u_t* self)
    {
        *(int*)((int)self + 16) = 0;
        *(int*)((int)self + 20) = 0;
        return self;
    }

    /// <summary>
    /// Returns a constant and never reads self.
    /// </summary>
    internal static unsafe uint har(std.basic_string_DoubleByte_* self)
    {
        return 4294967294;
    }

    internal static unsafe std.allocator_DoubleByte_* hat(std.allocator_DoubleByte_* self, std.allocator_DoubleByte_* allocator)
    {
        return allocator;
    }

    [SpecialName]
    internal static unsafe std.allocator_DoubleByte_* gzf(std.allocator_DoubleByte_* self, std.allocator_DoubleByte_* other)
    {
        return self;
    }

    /// <summary>
    /// Frees a narrow buffer with delete; count is not read.
    /// </summary>
    internal static unsafe void hau(std.allocator_DoubleByte_* self, sbyte* _Ptr, uint count)
    {
        delete(_Ptr);
        return;
    }

    internal static unsafe std.allocator_Unicode_* hav(std.allocator_Unicode_* self, std.allocator_Unicode_* allocator)
    {
        return allocator;
    }

    /// <summary>
    /// Frees a wide buffer with delete; count is not read.
    /// </summary>
    internal static unsafe void haw(std.allocator_Unicode_* self, ushort* _Ptr, uint count)
    {
        delete(_Ptr);
        return;
    }

    internal static unsafe ushort* hax(std.allocator_Unicode_Rebound_* self, uint _Count)
    {
        void* memory = null;
        bool tooLarge = false;
        if (_Count != 0)
        {
            if (_Count <= 2147483647)
            {
                memory = ((void*)@new((uint)(_Count << 1)));
                if (memory == null)
                {
                    kzj();
                }
            }
            else
            {
                tooLarge = true;
            }
        }
        if (tooLarge)
        {
            kzj();
        }
        return ((ushort*)memory);
    }

    /// <summary>
    /// The largest count hax accepts before it calls kzj.
    /// </summary>
    internal static unsafe uint hay(std.allocator_Unicode_Rebound_* self)
    {
        return 2147483647;
    }

    internal static unsafe sbyte* haz(std.allocator_DoubleByte_Rebound_* self, uint _Count)
    {
        void* memory = null;
        bool tooLarge = false;
        if (_Count != 0)
        {
            if (_Count <= uint.MaxValue)
            {
                memory = ((void*)@new((uint)_Count));
                if (memory == null)
                {
                    kzj();
                }
            }
            else
            {
                tooLarge = true;
            }
        }
        if (tooLarge)
        {
            kzj();
        }
        return ((sbyte*)memory);
    }

    /// <summary>
    /// The narrow limit, uint.MaxValue.
    /// </summary>
    internal static unsafe uint hba(std.allocator_DoubleByte_Rebound_* self)
    {
        return 0xFFFFFFFF;
    }

    internal static unsafe ushort* hbb(std.allocator_Unicode_* self, uint _Count)
    {
        void* memory = null;
        bool tooLarge = false;
        if (_Count != 0)
        {
            if (_Count <= 2147483647)
            {
                memory = ((void*)@new((uint)(_Count << 1)));
                if (memory == null)
                {
                    kzj();
                }
            }
            else
            {
                tooLarge = true;
            }
        }
        if (tooLarge)
        {
            kzj();
        }
        return ((ushort*)memory);
    }

    /// <summary>
    /// Matches the count limit that hbb checks.
    /// </summary>
    internal static unsafe uint hbc(std.allocator_Unicode_* _Al)
    {
        return 2147483647;
    }

    internal static unsafe sbyte* hbd(std.allocator_DoubleByte_* self, uint _Count)
    {
        void* memory = null;
        bool tooLarge = false;
        if (_Count != 0)
        {
            if (_Count <= uint.MaxValue)
            {
                memory = ((void*)@new((uint)_Count));
                if (memory == null)
                {
                    kzj();
                }
            }
            else
            {
                tooLarge = true;
            }
        }
        if (tooLarge)
        {
            kzj();
        }
        return ((sbyte*)memory);
    }

    internal static unsafe uint hbe(std.allocator_DoubleByte_* _Al)
    {
        return 0xFFFFFFFF;
    }

    internal static unsafe uint hbf(std.allocator_Unicode_* self)
    {
        return 2147483647;
    }

    internal static unsafe uint hbg(std.allocator_DoubleByte_* self)
    {
        return 0xFFFFFFFF;
    }

    /// <summary>
    /// Returns self without storing pszCategoryName; the numbered category helpers below behave the
    /// same way.
    /// </summary>
    internal static unsafe ATL.CTraceCategory1* hbk(ATL.CTraceCategory1* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory2* hbl(ATL.CTraceCategory2* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory3* hbm(ATL.CTraceCategory3* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory4* hbn(ATL.CTraceCategory4* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory5* hbo(ATL.CTraceCategory5* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory6* hbp(ATL.CTraceCategory6* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory7* hbq(ATL.CTraceCategory7* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory8* hbr(ATL.CTraceCategory8* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory9* hbs(ATL.CTraceCategory9* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory10* hbt(ATL.CTraceCategory10* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory11* hbu(ATL.CTraceCategory11* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory12* hbv(ATL.CTraceCategory12* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory13* hbw(ATL.CTraceCategory13* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory14* hbx(ATL.CTraceCategory14* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory15* hby(ATL.CTraceCategory15* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory16* hbz(ATL.CTraceCategory16* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory17* hca(ATL.CTraceCategory17* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory18* hcb(ATL.CTraceCategory18* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory19* hcc(ATL.CTraceCategory19* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory20* hcd(ATL.CTraceCategory20* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory21* hce(ATL.CTraceCategory21* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory22* hcf(ATL.CTraceCategory22* self, ushort* pszCategoryName)
    {
        return self;
    }

    internal static unsafe ATL.CTraceCategory23* hcg(ATL.CTraceCategory23* self, ushort* pszCategoryName)
    {
        return self;
    }

    /// <summary>
    /// Release goes through gys, so the buffer is freed and all three fields are zeroed.
    /// </summary>
    internal static unsafe void hch(ATL.CSimpleArray_wchar_* self)
    {
        gys(self);
        return;
    }

    /// <summary>
    /// Always reports the two allocators as unequal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool hci(std.allocator_Unicode_Rebound_* _Left, std.allocator_Unicode_Rebound_* _Right)
    {
        return false;
    }

    /// <summary>
    /// Stores one pointer by copying the word at value into *_Ptr. A null _Ptr returns at once and
    /// nothing is written. constructed is set true on every normal path, so the finally block calls
    /// the two-argument delete on target only when the write throws.
    /// </summary>
    internal static unsafe void hcj(std.allocator_DoubleByte_Rebound_* self, sbyte** _Ptr, sbyte** value)
    {
        sbyte** target = _Ptr;
        var constructed = false;
        try
        {
            if (_Ptr == null)
            {
                constructed = true;
                return;
            }
            *(int*)_Ptr = *(int*)value;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(target, _Ptr);
            }
        }
    }

    /// <summary>
    /// A pointer element needs no release, so this returns at once.
    /// </summary>
    internal static unsafe void hck(std.allocator_DoubleByte_Rebound_* self, sbyte** _Ptr)
    {
        return;
    }

    /// <summary>
    /// Returns the pointer unchanged.
    /// </summary>
    internal static unsafe sbyte* hcl(sbyte* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Wide counterpart of hcj, with the same null check and the same cleanup when the write fails.
    /// </summary>
    internal static unsafe void hcm(std.allocator_Unicode_Rebound_* self, ushort** _Ptr, ushort** value)
    {
        ushort** target = _Ptr;
        var constructed = false;
        try
        {
            if (_Ptr == null)
            {
                constructed = true;
                return;
            }
            *(int*)_Ptr = *(int*)value;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(target, _Ptr);
            }
        }
    }

    internal static unsafe void hcn(std.allocator_Unicode_Rebound_* self, ushort** _Ptr)
    {
        return;
    }

    internal static unsafe ushort* hco(ushort* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Allocates wide characters under the same rules as hbb; hint is not read.
    /// </summary>
    internal static unsafe ushort* hcp(uint _Count, ushort* hint)
    {
        void* memory = null;
        bool tooLarge = false;
        if (_Count != 0)
        {
            if (_Count <= 2147483647)
            {
                memory = ((void*)@new((uint)(_Count << 1)));
                if (memory == null)
                {
                    kzj();
                }
            }
            else
            {
                tooLarge = true;
            }
        }
        if (tooLarge)
        {
            kzj();
        }
        return ((ushort*)memory);
    }

    /// <summary>
    /// Allocates bytes under the same rules as hbd; hint is not read.
    /// </summary>
    internal static unsafe sbyte* hcq(uint _Count, sbyte* hint)
    {
        void* memory = null;
        bool tooLarge = false;
        if (_Count != 0)
        {
            if (_Count <= uint.MaxValue)
            {
                memory = ((void*)@new((uint)_Count));
                if (memory == null)
                {
                    kzj();
                }
            }
            else
            {
                tooLarge = true;
            }
        }
        if (tooLarge)
        {
            kzj();
        }
        return ((sbyte*)memory);
    }

    /// <summary>
    /// Always reports the two allocators as equal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool hcw(std.allocator_Unicode_Rebound_* _Left, std.allocator_Unicode_Rebound_* _Right)
    {
        return true;
    }

    internal static unsafe sbyte** hcx(sbyte** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same pointer store as hcj: nothing is written for a null _Ptr, and delete runs only if the
    /// write throws.
    /// </summary>
    internal static unsafe void hcy(std.allocator_DoubleByte_* _Al, sbyte** _Ptr, sbyte** value)
    {
        sbyte** target = _Ptr;
        var constructed = false;
        try
        {
            if (_Ptr == null)
            {
                constructed = true;
                return;
            }
            *(int*)_Ptr = *(int*)value;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(target, _Ptr);
            }
        }
    }

    internal static unsafe void hcz(std.allocator_DoubleByte_* _Al, sbyte** _Ptr)
    {
        return;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool hda(std.allocator_Unicode_* left, std.allocator_Unicode_* right)
    {
        return true;
    }

    internal static unsafe ushort** hdb(ushort** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same pointer store as hcm, for wide-character pointers.
    /// </summary>
    internal static unsafe void hdc(std.allocator_Unicode_* _Al, ushort** _Ptr, ushort** value)
    {
        ushort** target = _Ptr;
        var constructed = false;
        try
        {
            if (_Ptr == null)
            {
                constructed = true;
                return;
            }
            *(int*)_Ptr = *(int*)value;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(target, _Ptr);
            }
        }
    }

    internal static unsafe void hdd(std.allocator_Unicode_* _Al, ushort** _Ptr)
    {
        return;
    }

    [SpecialName]
    internal static unsafe std.allocator_Element_* hde(std.allocator_Element_* self, std.allocator_Element_* other)
    {
        return self;
    }

    /// <summary>
    /// Same pointer store as hcy.
    /// </summary>
    internal static unsafe void hdg(std.allocator_DoubleByte_* self, sbyte** _Ptr, sbyte** value)
    {
        sbyte** target = _Ptr;
        var constructed = false;
        try
        {
            if (_Ptr == null)
            {
                constructed = true;
                return;
            }
            *(int*)_Ptr = *(int*)value;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(target, _Ptr);
            }
        }
    }

    internal static unsafe void hdh(std.allocator_DoubleByte_* self, sbyte** _Ptr)
    {
        return;
    }

    /// <summary>
    /// Same pointer store as hdc.
    /// </summary>
    internal static unsafe void hdi(std.allocator_Unicode_* self, ushort** _Ptr, ushort** value)
    {
        ushort** target = _Ptr;
        var constructed = false;
        try
        {
            if (_Ptr == null)
            {
                constructed = true;
                return;
            }
            *(int*)_Ptr = *(int*)value;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(target, _Ptr);
            }
        }
    }

    internal static unsafe void hdj(std.allocator_Unicode_* self, ushort** _Ptr)
    {
        return;
    }

    /// <summary>
    /// Addresses are 32-bit ints throughout this code, so the pointer-sized call forwards straight
    /// to SetWindowLongW.
    /// </summary>
    internal static unsafe int SetWindowLongPtrW(HWND__* hWnd, int nIndex, int dwNewLong)
    {
        return SetWindowLongW(hWnd, nIndex, dwNewLong);
    }

    /// <summary>
    /// Forwards to GetWindowLongW for the same reason as SetWindowLongPtrW.
    /// </summary>
    internal static unsafe int GetWindowLongPtrW(HWND__* hWnd, int nIndex)
    {
        return GetWindowLongW(hWnd, nIndex);
    }

    internal static unsafe int hez(WCheckBox* self, TalretecVBA.tagTVariant* @params, TalretecVBA.tagTVariant* result)
    {
        return gnp((int*)((int)self - 96), result);
    }

    /// <summary>
    /// Returns a fixed failure code without writing result.
    /// </summary>
    internal static unsafe int hfa(WCheckBox* self, TalretecVBA.tagTVariant* @params, TalretecVBA.tagTVariant* result)
    {
        return -2147221117;
    }

    internal static unsafe int hfq(WCheckBox* self, TalretecVBA.tagTVariant* @params, TalretecVBA.tagTVariant* result)
    {
        return 0;
    }

    internal static unsafe int hfr(WCheckBox* self, TalretecVBA.tagTVariant* @params, TalretecVBA.tagTVariant* result)
    {
        return 0;
    }

    /// <summary>
    /// Does nothing and returns.
    /// </summary>
    internal static unsafe void hfu(_stTControlDataEx* self)
    {
        return;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe gcroot_Control_* hga(gcroot_Control_* self, Control t)
    {
        // Rebuilds the GCHandle from the int stored in self and points it at t. Self must already
        // hold an allocated handle, because converting a zero IntPtr to GCHandle throws
        // InvalidOperationException.
        System.Runtime.InteropServices.GCHandle handle = ((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self));
        handle.Target = t;
        return self;
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe gcroot_CheckBox_* hgb(gcroot_CheckBox_* self)
    {
        // Allocates a normal GCHandle with no target and stores its address in self as an int, so
        // hgd, hge and hgf have a handle to work with; hgc must run last to free it.
        System.IntPtr handle = (System.IntPtr)GCHandle.Alloc(null);
        *(int*)self = (int)handle.ToPointer();
        return self;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void hgc(gcroot_CheckBox_* self)
    {
        // Frees the handle and zeroes the slot. Any read of the slot afterwards converts a zero
        // IntPtr, which throws.
        System.Runtime.InteropServices.GCHandle handle = ((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self));
        handle.Free();
        *(int*)self = 0;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe gcroot_CheckBox_* hgd(gcroot_CheckBox_* self, FensaFen.CheckBox t)
    {
        // Points the existing handle at t; no new handle is allocated.
        System.Runtime.InteropServices.GCHandle handle = ((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self));
        handle.Target = t;
        return self;
    }

    [SecuritySafeCritical]
    internal static unsafe FensaFen.CheckBox hge(gcroot_CheckBox_* self)
    {
        System.Runtime.InteropServices.GCHandle handle = ((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self));
        // Casts the handle's target to CheckBox. A null target returns null, and an object of
        // another type throws InvalidCastException.
        return (FensaFen.CheckBox)handle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe FensaFen.CheckBox hgf(gcroot_CheckBox_* self)
    {
        // Reads the same target as hge, in the same way.
        System.Runtime.InteropServices.GCHandle handle = ((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self));
        return (FensaFen.CheckBox)handle.Target;
    }

    /// <summary>
    /// Returns 0 and never reads self.
    /// </summary>
    internal static unsafe int hgl(WControlExtenalEvent* self)
    {
        return 0;
    }

    /// <summary>
    /// Both hgm overloads ignore their arguments and do nothing.
    /// </summary>
    internal static unsafe void hgm(WControlExtenalEvent* self, TalretecVBA.tagTVariant* first)
    {
        return;
    }

    internal static unsafe void hgm(WControlExtenalEvent* self, TalretecVBA.tagTVariant* first, TalretecVBA.tagTVariant* second)
    {
        return;
    }

    /// <summary>
    /// Builds a variant that holds a float. The first two bytes get type tag 4 and the value goes
    /// at offset 8; the bytes between them are not written.
    /// </summary>
    internal static unsafe TalretecVBA.VariantUtil.CVariant* ctr(TalretecVBA.VariantUtil.CVariant* self, float fltSrc)
    {
        *(short*)self = 4;
        *(float*)((int)self + 8) = fltSrc;
        return self;
    }

    /// <summary>
    /// True when the first word of the holder is zero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool hgn(TalretecVBA.VariantUtil.Internal.StrHolder* self)
    {
        return (*(int*)self == 0);
    }

    /// <summary>
    /// Zeroes the first three words and returns self; the matching hgp does nothing.
    /// </summary>
    internal static unsafe TControlData* hgo(TControlData* self)
    {
        *(int*)self = 0;
        *(int*)((int)self + 4) = 0;
        *(int*)((int)self + 8) = 0;
        return self;
    }

    internal static unsafe void hgp(TControlData* self)
    {
        return;
    }

    [SecuritySafeCritical]
    internal static unsafe Stream hgr(gcroot_Stream_* self)
    {
        // Reads the Stream target of the handle stored in self. A null target returns null, and an
        // object of another type throws InvalidCastException.
        System.Runtime.InteropServices.GCHandle handle = ((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self));
        return (Stream)handle.Target;
    }

    internal static unsafe Stream hgs(WPicture* self)
    {
        // The stream handle sits at offset 4 of the picture wrapper.
        return hgr((gcroot_Stream_*)((int)self + 4));
    }

    /// <summary>
    /// Forwards to GetObjectW with the same arguments and returns its result.
    /// </summary>
    internal static unsafe int GetObject(void* h, int c, void* pv)
    {
        return GetObjectW(h, c, pv);
    }

    internal static unsafe int hgt(CTalretecVBAOleColor* self)
    {
        // Reads the color through kzt and returns it as an int, so 0xFFFFFFFF comes back as -1.
        return (int)kzt((TalretecVBA.Storage.Forms.OleColor*)self);
    }

    internal static unsafe CTalretecVBAOleColor* hgu(CTalretecVBAOleColor* self, int lOleColor)
    {
        // The unchecked cast keeps the bit pattern, so -1 is stored through kzs as 0xFFFFFFFF.
        kzs((TalretecVBA.Storage.Forms.OleColor*)self, unchecked((uint)lOleColor));
        return self;
    }

    internal static unsafe int isNotParamNull(TalretecVBA.tagTVariant* @params)
    {
        var hr = 0;
        // Only the low twelve bits of the first ushort are compared with 1, so flag bits above
        // them do not affect the test. A match gives a fixed failure code, and anything else gives
        // 0.
        if (((*(ushort*)@params) & 4095) == 1)
        {
            hr = ERR_INVALID_USE_OF_NULL;
        }
        return hr;
    }

    /// <summary>
    /// Packs value into the four color bytes. Byte 3 gets 0x80, bytes 1 and 2 get zero, and byte 0
    /// gets the low byte of value. Value 5 yields the little-endian word 0x80000005, and value 300
    /// keeps only 44.
    /// </summary>
    internal static unsafe void hgw(CTalretecVBAOleColor* self, int value)
    {
        *(sbyte*)((int)self + 3) = unchecked((sbyte)0x80);
        *(sbyte*)((int)self + 2) = 0;
        *(sbyte*)((int)self + 1) = 0;
        *(sbyte*)self = ((sbyte)value);
        return;
    }

    internal static unsafe CTalretecVBAOleColor* hgu(CTalretecVBAOleColor* self, TalretecVBA.Storage.Forms.OleColor* pOleColor)
    {
        // Copies the color from pOleColor: kzt reads it and kzs stores it in self.
        kzs((TalretecVBA.Storage.Forms.OleColor*)self, kzt(pOleColor));
        return self;
    }

    internal static unsafe int hii(WComboBox* self, TalretecVBA.tagTVariant* @params, TalretecVBA.tagTVariant* result)
    {
        // Fetches the combo box from the handle at offset 4 twice, once to read BoundColumn and
        // once to call GetValue with that column and result. The status is always 0, and @params
        // is not read.
        hmi((gcroot_ComboBox_*)((int)self + 4)).GetValue(hmi((gcroot_ComboBox_*)((int)self + 4)).BoundColumn, result);
        return 0;
    }

    internal static unsafe int hjb(WComboBox* self, TalretecVBA.tagTVariant* @params, TalretecVBA.tagTVariant* result)
    {
        // Returns 0 without reading @params or writing result.
        return 0;
    }
}
