/*
 * Provides low-level memory helpers for control handling. These cover sized allocation with a size
 * limit, copies of pointers and pointer pairs, growable pointer arrays kept as begin, end and
 * capacity words, and teardown of linked nodes. Several one-word holders keep a raw pointer and
 * report whether it is set. GCHandle slots let an unmanaged struct refer to a Windows Forms
 * ControlCollection: ibr must allocate the slot before ibt, ibu or ibv use it, and ibs frees it
 * once. ibd and ibe add a control to the collection reached at offset 192 of WControls and adjust
 * its z-order; ibe keeps per-kind counters that hzy resets.
 */
using System.Windows.Forms;
using System.Drawing;
using std;
using TalretecVBA;
using TalretecVBA.VariantUtil.Internal;
using FensaFen;
using TalretecVBA.Storage.Forms;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;


internal unsafe partial class Module1
{
	internal static ahr* hvh(aht* self, uint _Count)
	{
		void* result = null;
		if (_Count != 0u)
		{
			// 178956970 is the largest count whose byte size still fits a uint. 178956970 × 24 =
			// 4,294,967,280, but 178956971 × 24 would pass 4,294,967,295 and wrap to a tiny size.
			if (178956970u < _Count)
			{
				kzj();
				return null;
			}
			result = @new(_Count * 24u);
			if (result == null)
			{
				kzj();
				return null;
			}
		}
		return (ahr*)((void*)result);
	}

	/// <summary>
	/// Uses the same limit and allocation as hvh, with an ahx owner in place of an aht. The owner
	/// pointer is never read.
	/// </summary>
	internal static ahr* hvi(ahx* self, uint _Count)
	{
		void* result = null;
		if (_Count != 0u)
		{
			if (178956970u < _Count)
			{
				kzj();
				return null;
			}
			result = @new(_Count * 24u);
			if (result == null)
			{
				kzj();
				return null;
			}
		}
		return (ahr*)((void*)result);
	}

	/// <summary>
	/// Copies the null-terminated 16-bit string _Source into _Dest with wcscpy_s, declaring a
	/// capacity of 32 elements, so _Dest must really hold 32. A source longer than 31 characters
	/// makes wcscpy_s fail rather than write past 32 elements. The wcscpy_s status is returned, and
	/// zero means success.
	/// </summary>
	internal static int hvj(d.afm* _Dest, ushort* _Source)
	{
		return wcscpy_s((ushort*)_Dest, 32u, _Source);
	}

	/// <summary>
	/// Rounding a whole number changes nothing, so the result is just _Left as a double, for
	/// example 7 gives 7.0.
	/// </summary>
	internal static double hvk(uint _Left)
	{
		return round(_Left);
	}

	/// <summary>
	/// Builds a two-word pair in place. The first 4 bytes take the pointer value stored at _Val1
	/// and the next 4 bytes the value stored at _Val2. The pointers are copied, not what they point
	/// to. hwy copies such a pair, and hvq returns the address of its first word.
	/// </summary>
	internal static ahl* hvl(ahl* self, VBAFormCtrl** _Val1, WControl** _Val2)
	{
		*(int*)self = *(int*)_Val1;
		*(int*)((byte*)self + 4) = *(int*)_Val2;
		return self;
	}

	internal static ahl* hvm(ahl* _Arg)
	{
		return _Arg;
	}

	internal static ahl* hvo(ahl* _Val)
	{
		return _Val;
	}

	internal static void hvp(aht* self, ahl* _Ptr)
	{
	}

	internal static VBAFormCtrl** hvq(ahl* _Val)
	{
		return (VBAFormCtrl**)_Val;
	}

	internal static ahr** hvr(ahr** _Val)
	{
		return _Val;
	}

	internal static void hvs(aht* self, ahr** _Ptr)
	{
	}

	/// <summary>
	/// Stores the 4-byte value held at _Right into the slot _Ptr; a null _Ptr leaves memory
	/// untouched. hwh and hwr do the same for ahx owners. hwv, hww and hwx copy both words of an
	/// eight-byte pair the same way.
	/// </summary>
	internal static unsafe void hvt(aht* self, ahr** _Ptr, ahr** _Right)
	{
		ahr** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
			}
			else
			{
				*(int*)_Ptr = *(int*)_Right;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Applies the same zero, limit and null checks as hvh. No owner is involved, so only _Count
	/// decides the size.
	/// </summary>
	internal static unsafe ahr* hvu(uint _Count, ahr* hint)
	{
		void* result = null;
		if (_Count != 0u)
		{
			if (178956970u < _Count)
			{
				kzj();
				return null;
			}
			result = @new(_Count * 24u);
			if (result == null)
			{
				kzj();
				return null;
			}
		}
		return (ahr*)((void*)result);
	}

	internal static void hvv(ahj* self, _Nil nil)
	{
	}

	internal static ahm* hvw(ahm* self)
	{
		hvy((ahv*)self);
		return self;
	}

	internal static ahg* hvx(ahg* self)
	{
		hvy((ahv*)self);
		return self;
	}

	internal static VBAFormCtrl** hvz(VBAFormCtrl** _Arg)
	{
		return _Arg;
	}

	internal static WControl** hwa(WControl** _Arg)
	{
		return _Arg;
	}

	internal static void hwe(ahx* _Al, ahl* _Ptr)
	{
	}

	internal static void hwf(ahx* _Al, ahr** _Ptr)
	{
	}

	internal static ahr** hwg(ahr** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void hwh(ahx* _Al, ahr** _Ptr, ahr** _Right)
	{
		ahr** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
			}
			else
			{
				*(int*)_Ptr = *(int*)_Right;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// These four size queries return the same limit that hvh, hvi and hvu enforce. A count that
	/// passes this check is therefore never refused by those allocators for size.
	/// </summary>
	internal static uint hwi(ahj* _Myal)
	{
		return 178956970u;
	}

	internal static uint hwj(aht* self)
	{
		return 178956970u;
	}

	internal static uint hwk(ahx* _Al)
	{
		return 178956970u;
	}

	internal static uint hwl(ahx* self)
	{
		return 178956970u;
	}

	/// <summary>
	/// Passes _Val to hws with the owner viewed as aho; the nil tag does not take part in the call.
	/// </summary>
	internal static ahr* hwm(ahj* self, _Nil nil, ahl* _Val)
	{
		return hws((aho*)self, _Val);
	}

	internal static ahm* hwn(ahm* _Arg)
	{
		return _Arg;
	}

	internal static ahm* hwo(ahm* _Arg)
	{
		return _Arg;
	}

	internal static void hwp(ahx* self, ahl* _Ptr)
	{
	}

	internal static void hwq(ahx* self, ahr** _Ptr)
	{
	}

	internal static unsafe void hwr(ahx* self, ahr** _Ptr, ahr** _Right)
	{
		ahr** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
			}
			else
			{
				*(int*)_Ptr = *(int*)_Right;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void hwu(aho* self, ahr* _Pnode)
	{
		delete((void*)_Pnode);
	}

	internal static unsafe void hwv(aht* self, ahl* _Ptr, ahl* _Right)
	{
		ahl* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
			}
			else
			{
				*(int*)_Ptr = *(int*)_Right;
				*(int*)((byte*)_Ptr + 4) = *(int*)((byte*)_Right + 4);
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void hww(ahx* _Al, ahl* _Ptr, ahl* _Right)
	{
		ahl* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
			}
			else
			{
				*(int*)_Ptr = *(int*)_Right;
				*(int*)((byte*)_Ptr + 4) = *(int*)((byte*)_Right + 4);
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void hwx(ahx* self, ahl* _Ptr, ahl* _Right)
	{
		ahl* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
			}
			else
			{
				*(int*)_Ptr = *(int*)_Right;
				*(int*)((byte*)_Ptr + 4) = *(int*)((byte*)_Right + 4);
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static ahl* hwy(ahl* self, ahl* _Right)
	{
		*(int*)self = *(int*)_Right;
		*(int*)((byte*)self + 4) = *(int*)((byte*)_Right + 4);
		return self;
	}

	internal static VBAFormCtrl** hwz(VBAFormCtrl** _Arg)
	{
		return _Arg;
	}

	internal static WControl** hxa(WControl** _Arg)
	{
		return _Arg;
	}

	internal static bool* hxc(bool* _Arg)
	{
		return _Arg;
	}

	internal static void hxd(_Iterator_base0* self, void* _Parent)
	{
	}

	internal static unsafe sbyte* hxe(sbyte* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Exchanges two bytes through a temporary. Passing the same address twice leaves that byte
	/// unchanged.
	/// </summary>
	internal static unsafe void hxf(sbyte* _Left, sbyte* _Right)
	{
		sbyte b = *_Left;
		*_Left = *_Right;
		*_Right = b;
	}

	/// <summary>
	/// Replaces the pointer held in the holder's first word with the one stored at str. When they
	/// differ, the old value is first handed to kyo and the slot cleared, then the new value is
	/// stored. When they are equal, kyo is not called, so assigning the held pointer to itself
	/// keeps it. The held pointer is returned either way, and *str is left as it was.
	/// </summary>
	internal static unsafe ushort* hxh(StrHolder* self, ushort** str)
	{
		uint num = (uint)(*(int*)self);
		if ((int)num != *(int*)str)
		{
			kyo((uint)num);
			*(int*)self = 0;
			*(int*)self = *(int*)str;
		}
		return (ushort*)(void*)*(int*)self;
	}

	/// <summary>
	/// Clears the holder's single word. After this hyj reports false and hyk yields a null
	/// IClassInfo.
	/// </summary>
	internal static unsafe mm* hyh(mm* self)
	{
		*(int*)self = 0;
		return self;
	}

	/// <summary>
	/// Returns true exactly when the first word is nonzero. The inner test yields 1 for zero and
	/// the outer test flips it, so a held 0 gives false and anything else gives true. hyo, hys and
	/// hzd apply the same test to their holders, while hzf returns the opposite.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool hyj(mm* self)
	{
		return ((((byte)(((*(int*)self) == 0) ? 1 : 0)) == 0) ? 1 : 0) != 0;
	}

	internal static IClassInfo* hyk(mm* self)
	{
		return (IClassInfo*)((void*)(*(int*)self));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool hyo(aia* self)
	{
		return ((((byte)(((*(int*)self) == 0) ? 1 : 0)) == 0) ? 1 : 0) != 0;
	}

	internal static ITypeLib* hyp(aia* self)
	{
		return (ITypeLib*)((void*)(*(int*)self));
	}

	internal static aib* hyq(aib* self)
	{
		*(int*)self = 0;
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool hys(aib* self)
	{
		return ((((byte)(((*(int*)self) == 0) ? 1 : 0)) == 0) ? 1 : 0) != 0;
	}

	internal static IClass* hyt(aib* self)
	{
		return (IClass*)((void*)(*(int*)self));
	}

	internal static IClass* hyu(aib* self)
	{
		return (IClass*)((void*)(*(int*)self));
	}

	internal static aic* hyw(aic* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal static WControlEventListener* hyy(aic* self)
	{
		return (WControlEventListener*)((void*)(*(int*)self));
	}

	internal static WControlEventListener* hyz(aic* self)
	{
		return (WControlEventListener*)((void*)(*(int*)self));
	}

	internal static aid* hzb(aid* self)
	{
		*(int*)self = 0;
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool hzd(aid* self)
	{
		return ((((byte)(((*(int*)self) == 0) ? 1 : 0)) == 0) ? 1 : 0) != 0;
	}

	internal static IFuncInfo* hze(aid* self)
	{
		return (IFuncInfo*)((void*)(*(int*)self));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool hzf(aid* self)
	{
		return ((byte)(((*(int*)self) == 0) ? 1 : 0)) != 0;
	}

	/// <summary>
	/// Adds one to the 32-bit count four bytes into the listener and returns the new count. For
	/// example, a stored 1 becomes 2 and 2 is returned.
	/// </summary>
	internal static unsafe uint hzh(WControlEventListener* self)
	{
		uint num = (uint)(*(int*)((byte*)self + 4) + 1);
		uint result = num;
		*(int*)((byte*)self + 4) = (int)num;
		return result;
	}

	/// <summary>
	/// Hands the held pointer to the caller and leaves zero in the holder. A later hxh call on this
	/// holder then compares against zero instead of the returned value.
	/// </summary>
	internal static unsafe ushort* hzj(StrHolder* self)
	{
		int num = *(int*)self;
		*(int*)self = 0;
		return (ushort*)(void*)num;
	}

	/// <summary>
	/// Fills the three-word control data from pData. The first two words are copied and the third
	/// always starts at zero; with a null pData all three words are zero.
	/// </summary>
	internal static TControlData* hgo(TControlData* self, TControlData* pData)
	{
		if (pData != null)
		{
			*(int*)self = *(int*)pData;
			*(int*)((byte*)self + 4) = *(int*)((byte*)pData + 4);
			*(int*)((byte*)self + 8) = 0;
		}
		else
		{
			*(int*)self = 0;
			*(int*)((byte*)self + 4) = 0;
			*(int*)((byte*)self + 8) = 0;
		}
		return self;
	}

	internal static void hzr(air* self)
	{
		gzo((gm*)((byte*)self + 4), true, 0u);
	}

	/// <summary>
	/// Runs iws on the record, then frees its memory only when bit 0 of _Flags is set. A caller
	/// passing 0 has the contents cleaned up but keeps the storage. The incoming address is
	/// returned in both cases.
	/// </summary>
	internal static unsafe void* hzx(_stControlInfos* self, uint _Flags)
	{
		iws(self);
		if ((_Flags & 1u) != 0u)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	/// <summary>
	/// Passes the member at offset 196 to ibz, then zeros six words, including the counters at 248
	/// and 252 that ibe uses to order new controls. After this reset, the next control ibe adds is
	/// brought to the front again.
	/// </summary>
	internal static unsafe void hzy(WControls* self)
	{
		ibz((ajd*)((byte*)self + 196));
		*(int*)((byte*)self + 248) = 0;
		*(int*)((byte*)self + 252) = 0;
		*(int*)((byte*)self + 232) = 0;
		*(int*)((byte*)self + 236) = 0;
		*(int*)((byte*)self + 240) = 0;
		*(int*)((byte*)self + 244) = 0;
	}

	/// <summary>
	/// Turns flag bits 4 and 8 into a scroll-bar value: bit 4 alone gives 1, bit 8 alone gives 2,
	/// and both give 3 (1 | 2). A null flag pointer, or neither bit set, gives 0. iaf maps bits 1
	/// and 2 the same way.
	/// </summary>
	internal static int iae(WControls* self, FormScrollBarFlags* flag)
	{
		int result = 0;
		if (flag != null)
		{
			uint num = *(uint*)flag;
			result = (((num & 4u) != 0u) ? 1 : 0);
			if ((num & 8u) != 0u)
			{
				result = (int)((fmScrollBars)(result & 1 | 2));
			}
		}
		return result;
	}

	internal static int iaf(WControls* self, FormScrollBarFlags* flag)
	{
		int result = 0;
		if (flag != null)
		{
			uint num = *(uint*)flag;
			result = (((num & 1u) != 0u) ? 1 : 0);
			if ((num & 2u) != 0u)
			{
				result = (int)((fmScrollBars)(result & 1 | 2));
			}
		}
		return result;
	}

	/// <summary>
	/// Each handler in this run answers ERR_NOT_SUPPORTED without reading its arguments or writing
	/// _Result.
	/// </summary>
	internal static int iak(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int ial(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int iam(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int ian(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int iao(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int iap(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int iaq(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int iar(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int ias(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int iaz(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int iax(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	internal static int iay(WControls* self, tagTVariant* _Params, tagTVariant* _Result)
	{
		return ERR_NOT_SUPPORTED;
	}

	/// <summary>
	/// Adds pSource to the collection held at offset 192 and brings it to the front. For kinds
	/// other than none, selection and frame, it then looks for an overlapping container. pSource's
	/// client area is mapped to screen coordinates and then into the client coordinates of the
	/// control at offset 64. That control's children are scanned by index, as many as the
	/// collection at offset 192 holds.
	/// </summary>
	internal static void ibd(WControls* self, clsIDCacheIndex clsID, System.Windows.Forms.Control pSource)
	{
		ibv((ajc*)((byte*)self + 192)).Add(pSource);
		pSource.BringToFront();
		int num;
		switch (clsID)
		{
		case clsIDCacheIndex.csIDNone:
		case clsIDCacheIndex.csIDSelection:
		case clsIDCacheIndex.csIDFrame:
			break;
		default:
		{
			Rectangle clientRectangle = pSource.ClientRectangle;
			Rectangle rect = pSource.RectangleToScreen(clientRectangle);
			Rectangle rect2 = rect;
			rect2 = hmd((agx*)((byte*)self + 64)).RectangleToClient(rect);
			int count = ibv((ajc*)((byte*)self + 192)).Count;
			num = 0;
			if (0 < count)
			{
				do
				{
					System.Windows.Forms.Control pSelect = hmd((agx*)((byte*)self + 64)).Controls[num];
					Rectangle clientRectangle2 = pSelect.ClientRectangle;
					Rectangle rect3 = pSelect.RectangleToScreen(clientRectangle2);
					Rectangle rect4 = hmd((agx*)((byte*)self + 64)).RectangleToClient(rect3);
					// The first overlapping Frame, MultiPage or ListBox at index num moves pSource
					// to num + 1, right after that container in the child order. Windows Forms
					// draws higher indices further back, so for example an overlapping Frame at
					// index 2 puts pSource at 3, behind it.
					if (rect2.IntersectsWith(rect4))
					{
						Type type = pSelect.GetType();
						if (type == typeof(FensaFen.Frame) || type == typeof(FensaFen.MultiPage) || type == typeof(FensaFen.ListBox))
						{
							ibv((ajc*)((byte*)self + 192)).SetChildIndex(pSource, num + 1);
							// This break leaves the do-while loop, not the switch, so the scan
							// stops at the first match.
							break;
						}
					}
					num++;
				}
				while (num < count);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Adds pSource and orders it by kind with two counters: the word at 248 counts none, selection
	/// and frame controls, and the word at 252 counts frames only. A zero counter brings the
	/// control to the front; otherwise it goes to the index equal to the counter before
	/// incrementing. Tracing from zero, a none control goes to the front (248 = 1). A frame then
	/// goes to the front (252 = 1, 248 = 2), and the next none control lands at index 2. Other
	/// kinds are only added.
	/// </summary>
	internal static void ibe(WControls* self, clsIDCacheIndex clsID, System.Windows.Forms.Control pSource)
	{
		ajc* ptr = (ajc*)((byte*)self + 192);
		ibv(ptr).Add(pSource);
		int num;
		switch (clsID)
		{
		case clsIDCacheIndex.csIDNone:
		case clsIDCacheIndex.csIDSelection:
			num = *(int*)((byte*)self + 248);
			if (num != 0)
			{
				*(int*)((byte*)self + 248) = num + 1;
				ibv(ptr).SetChildIndex(pSource, num);
			}
			else
			{
				pSource.BringToFront();
				*(int*)((byte*)self + 248) = *(int*)((byte*)self + 248) + 1;
			}
			break;
		case clsIDCacheIndex.csIDFrame:
			num = *(int*)((byte*)self + 252);
			if (num != 0)
			{
				*(int*)((byte*)self + 252) = num + 1;
				ibv(ptr).SetChildIndex(pSource, num);
			}
			else
			{
				pSource.BringToFront();
				*(int*)((byte*)self + 252) = *(int*)((byte*)self + 252) + 1;
			}
			*(int*)((byte*)self + 248) = *(int*)((byte*)self + 248) + 1;
			break;
		}
	}

	/// <summary>
	/// Gives the element count of a four-byte-element array as (end − begin) &gt;&gt; 2, reading
	/// begin at offset 0 and end at offset 4. For example, begin 0x1000 and end 0x1010 give 4. ibl,
	/// ice, idf, idy, iea, iec, iee and ieg compute it the same way.
	/// </summary>
	internal static uint ibi(aiv* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	internal static VBAFormCtrl** ibk(aiv* self)
	{
		return (VBAFormCtrl**)(*(int*)self);
	}

	internal static uint ibl(aiw* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	/// <summary>
	/// Allocates a GCHandle with no target and keeps its 32-bit value in the first word, so an
	/// unmanaged struct can reach a managed ControlCollection. ibt sets the target, ibu and ibv
	/// read it back, and ibs frees it. This call must come before any of them.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static ajc* ibr(ajc* self)
	{
		// Alloc with one argument makes a Normal handle, which keeps its target alive until Free
		// is called.
		IntPtr value = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = value.ToInt32();
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ibs(ajc* self)
	{
		// Frees the handle and leaves zero in the slot. Converting zero back to a GCHandle throws,
		// so ibt, ibu and ibv must not run on a freed slot, and ibs must not run twice.
		GCHandle handle = (GCHandle)new IntPtr(*(int*)self);
		handle.Free();
		*(int*)self = 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static ajc* ibt(ajc* self, System.Windows.Forms.Control.ControlCollection t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)self);
		handle.Target = t;
		return self;
	}

	[SecuritySafeCritical]
	internal static System.Windows.Forms.Control.ControlCollection ibu(ajc* self)
	{
		return (System.Windows.Forms.Control.ControlCollection)((GCHandle)new IntPtr(*(int*)self)).Target;
	}

	[SecuritySafeCritical]
	internal static System.Windows.Forms.Control.ControlCollection ibv(ajc* self)
	{
		return (System.Windows.Forms.Control.ControlCollection)((GCHandle)new IntPtr(*(int*)self)).Target;
	}

	/// <summary>
	/// Zeros both words, then stores in the first word the pointer ima returns for this object; the
	/// second word stays zero. iei builds the same two-word state, and its other arguments do not
	/// enter the result.
	/// </summary>
	internal static ait* ibw(ait* self)
	{
		*(int*)self = 0;
		*(int*)((byte*)self + 4) = 0;
		*(int*)self = (int)ima((ajx*)self);
		return self;
	}

	/// <summary>
	/// Starts an empty array, with the begin, end and capacity words at offsets 0, 4 and 8 all
	/// zero, as icg and ice expect.
	/// </summary>
	internal static aje* ica(aje* self)
	{
		*(int*)self = 0;
		*(int*)((byte*)self + 4) = 0;
		*(int*)((byte*)self + 8) = 0;
		return self;
	}

	internal static void icb(aje* self)
	{
		iez(self);
	}

	internal static aih* icc(aje* self, aih* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal static aih* icd(aje* self, aih* result)
	{
		*(int*)result = *(int*)((byte*)self + 4);
		return result;
	}

	internal static uint ice(aje* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	/// <summary>
	/// Appends one element. When _Val points into the array's own storage (begin ≤ _Val &lt; end),
	/// its index is taken first, because iey may move the storage and leave _Val pointing at freed
	/// memory. The value is then read from the new location at that index. iey grows the array only
	/// when end equals capacity at offset 8. The element is written at end, and end moves on by 4
	/// bytes.
	/// </summary>
	internal static unsafe void icg(aje* self, _stControlInfos** _Val)
	{
		uint num = (uint)(*(int*)((byte*)self + 4));
		if ((uint)_Val < num && (uint)(*(int*)self) <= (uint)_Val)
		{
			// For example, begin 0x2000 and _Val 0x2008 give index 2, so the value is re-read at
			// begin + 8 after any growth.
			int index = ((int)_Val - *(int*)self) >> 2;
			if (num == (uint)(*(int*)((byte*)self + 8)))
			{
				iey(self, 1u);
			}
			_stControlInfos** source = (_stControlInfos**)(index * 4 + *(int*)self);
			_stControlInfos** ptr = (_stControlInfos**)(*(int*)((byte*)self + 4));
			_stControlInfos** ptr2 = ptr;
			bool flag = false;
			try
			{
				if (ptr == null)
				{
					flag = true;
				}
				else
				{
					*(int*)ptr = *(int*)source;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					delete((void*)ptr2, (void*)ptr);
				}
			}
			*(int*)((byte*)self + 4) = *(int*)((byte*)self + 4) + 4;
		}
		else
		{
			if (num == (uint)(*(int*)((byte*)self + 8)))
			{
				iey(self, 1u);
			}
			// A value from outside the array can be read straight from _Val, even after growth.
			_stControlInfos** ptr4 = (_stControlInfos**)(*(int*)((byte*)self + 4));
			if (ptr4 != null)
			{
				*(int*)ptr4 = *(int*)_Val;
			}
			*(int*)((byte*)self + 4) = *(int*)((byte*)self + 4) + 4;
		}
	}

	/// <summary>
	/// Inserts a single copy of *_Val before _Where by passing a count of 1 to ifa; result goes to
	/// ifa and is returned.
	/// </summary>
	internal static aih* ich(aje* self, aih* result, aii _Where, _stControlInfos** _Val)
	{
		ifa(self, result, _Where, 1u, _Val);
		return result;
	}

	/// <summary>
	/// Runs laa on the container base, then sets end back to begin. This empties the array while
	/// the capacity word keeps its value.
	/// </summary>
	internal static void icj(aje* self)
	{
		laa((_Container_base0*)self);
		*(int*)((byte*)self + 4) = *(int*)self;
	}

	[SecuritySafeCritical]
	internal static FensaFen.Page ick(ajf* self)
	{
		return (FensaFen.Page)((GCHandle)new IntPtr(*(int*)self)).Target;
	}

	internal static ajh* icn(ajg* self, ajh* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal static aif* icp(aif* self, aip* _First_arg, aip* _Last_arg)
	{
		*(int*)self = (int)_First_arg;
		*(int*)((byte*)self + 4) = (int)_Last_arg;
		return self;
	}

	internal static ajj* ict(aji* self, ajj* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal static aig* icv(aig* self, air* _First_arg, air* _Last_arg)
	{
		*(int*)self = (int)_First_arg;
		*(int*)((byte*)self + 4) = (int)_Last_arg;
		return self;
	}

	internal static aih* icw(aih* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal static _stControlInfos** icx(aih* self)
	{
		return (_stControlInfos**)(*(int*)self);
	}

	/// <summary>
	/// Returns true when the two iterators hold different positions, that is when their first words
	/// differ. idn and idp do the same, while idk compares the words as unsigned numbers for
	/// less-than.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ida(aii* self, aii* _Right)
	{
		return ((byte)((((byte)(((*(int*)self) == *(int*)_Right) ? 1 : 0)) == 0) ? 1 : 0)) != 0;
	}

	internal static aiu* idb(aiu* self)
	{
		*(int*)self = 0;
		*(int*)((byte*)self + 4) = 0;
		*(int*)((byte*)self + 8) = 0;
		return self;
	}

	internal static void idc(aiu* self)
	{
		igf(self);
	}

	internal static ajk* idd(aiu* self, ajk* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal static ajk* ide(aiu* self, ajk* result)
	{
		*(int*)result = *(int*)((byte*)self + 4);
		return result;
	}

	internal static uint idf(aiu* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	/// <summary>
	/// Performs the same append as icg for an array of IClass pointers, with ige doing the growth
	/// and the same re-read for values inside the array.
	/// </summary>
	internal static unsafe void idg(aiu* self, IClass** _Val)
	{
		uint num = (uint)(*(int*)((byte*)self + 4));
		if ((uint)_Val < num && (uint)(*(int*)self) <= (uint)_Val)
		{
			int index = ((int)_Val - *(int*)self) >> 2;
			if (num == (uint)(*(int*)((byte*)self + 8)))
			{
				ige(self, 1u);
			}
			IClass** source = (IClass**)(index * 4 + *(int*)self);
			IClass** ptr = (IClass**)(*(int*)((byte*)self + 4));
			IClass** ptr2 = ptr;
			bool flag = false;
			try
			{
				if (ptr == null)
				{
					flag = true;
				}
				else
				{
					*(int*)ptr = *(int*)source;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					delete((void*)ptr2, (void*)ptr);
				}
			}
			*(int*)((byte*)self + 4) = *(int*)((byte*)self + 4) + 4;
		}
		else
		{
			if (num == (uint)(*(int*)((byte*)self + 8)))
			{
				ige(self, 1u);
			}
			IClass** ptr4 = (IClass**)(*(int*)((byte*)self + 4));
			if (ptr4 != null)
			{
				*(int*)ptr4 = *(int*)_Val;
			}
			*(int*)((byte*)self + 4) = *(int*)((byte*)self + 4) + 4;
		}
	}

	internal static ajk* idh(ajk* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal static IClass** idi(ajk* self)
	{
		return (IClass**)(*(int*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool idk(ajl* self, ajl* _Right)
	{
		return ((byte)((((uint)(*(int*)self)) < ((uint)(*(int*)_Right))) ? 1 : 0)) != 0;
	}

	/// <summary>
	/// Returns the address 16 bytes past the node pointer the iterator holds; ido does the same for
	/// ajh iterators.
	/// </summary>
	internal static air* idl(ajj* self)
	{
		return (air*)((void*)(*(int*)self + 16));
	}

	internal static ajj* idm(ajj* self)
	{
		ijc((akp*)self);
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool idn(ail* self, ail* _Right)
	{
		return ((byte)((((byte)(((*(int*)self) == *(int*)_Right) ? 1 : 0)) == 0) ? 1 : 0)) != 0;
	}

	internal static aip* ido(ajh* self)
	{
		return (aip*)((void*)(*(int*)self + 16));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool idp(aik* self, aik* _Right)
	{
		return ((byte)((((byte)(((*(int*)self) == *(int*)_Right) ? 1 : 0)) == 0) ? 1 : 0)) != 0;
	}

	/// <summary>
	/// Frees the block whose address sits in the first word. The word keeps that address, so the
	/// same object must not be freed through again.
	/// </summary>
	internal static unsafe void idq(ajm* self)
	{
		delete((void*)(*(int*)self));
	}

	internal static unsafe void idr(ajn* self)
	{
		delete((void*)(*(int*)self));
	}

	internal static unsafe void ids(ajo* self)
	{
		delete((void*)(*(int*)self));
	}

	internal static unsafe void idt(ajp* self)
	{
		delete((void*)(*(int*)self));
	}

	internal static unsafe void idu(ajq* self)
	{
		delete((void*)(*(int*)self));
	}

	internal static unsafe void idv(ajr* self)
	{
		delete((void*)(*(int*)self));
	}

	internal static ajs* idw(aiv* self, ajs* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal static uint idy(aix* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	internal static uint iea(aiy* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	internal static uint iec(aiz* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	internal static uint iee(aja* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	internal static uint ieg(ajb* self)
	{
		return (uint)((*(int*)((byte*)self + 4) - *(int*)self) >> 2);
	}

	internal static ajd* iei(ajd* self, ajt* _Parg, aju* _Al)
	{
		*(int*)self = 0;
		*(int*)((byte*)self + 4) = 0;
		*(int*)self = (int)ima((ajx*)self);
		return self;
	}

	internal static ajv* iej(ajd* self, ajv* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal static ajv* iek(ajd* self, ajv* result, gm* _Keyval)
	{
		*(int*)result = (int)ihe(self, _Keyval);
		return result;
	}

	/// <summary>
	/// Tears down linked nodes. A node is processed while its byte at offset 13 is zero, and a
	/// nonzero byte ends the walk. For each node, the links at offset 8 are removed by recursion
	/// first, then gzo runs on the field at offset 16 and the node is deleted. The walk moves on
	/// through the pointer at offset 0. Only offset-8 links recurse, so stack depth grows with
	/// those, while offset-0 links are followed in the loop.
	/// </summary>
	internal static void iel(ajd* self, std.ajw* _Rootnode)
	{
		std.ajw* ptr = _Rootnode;
		if (*(sbyte*)((byte*)_Rootnode + 13) == 0)
		{
			do
			{
				iel(self, (std.ajw*)(*(int*)((byte*)ptr + 8)));
				// The offset-0 link is read before delete, since the node holding it is gone
				// afterwards.
				ptr = (std.ajw*)(*(int*)ptr);
				gzo((gm*)((byte*)_Rootnode + 16), true, 0u);
				delete((void*)_Rootnode);
				_Rootnode = ptr;
			}
			while (*(sbyte*)((byte*)ptr + 13) == 0);
		}
	}

	/// <summary>
	/// iem returns the pointer held in the first word; ien and ieo return the addresses 8 and 4
	/// bytes past it.
	/// </summary>
	internal static std.ajw** iem(ajd* self)
	{
		return (std.ajw**)(*(int*)self);
	}

	internal static std.ajw** ien(ajd* self)
	{
		return (std.ajw**)(*(int*)self + 8);
	}

	internal static std.ajw** ieo(ajd* self)
	{
		return (std.ajw**)(*(int*)self + 4);
	}
}
