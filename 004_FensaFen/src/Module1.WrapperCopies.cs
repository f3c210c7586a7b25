internal unsafe partial class Module1
{
    /// <summary>
    /// Two conditions are equal only when both the category word at offset 4 and the value at
    /// offset 0 match, with the category compared first. This is the layout MakeErrorCondition
    /// writes, so value 2 under category P equals another condition only if that one also holds 2
    /// and P.
    /// </summary>
    internal static bool ErrorConditionEquals(std.error_condition* left, std.error_condition* _Right)
    {
        int equal;
        if ((*(int*)((nint)left + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) != 0 && *(int*)left == *(int*)_Right)
        {
            equal = 1;
        }
        else
        {
            equal = 0;
        }
        return equal != 0;
    }

    /// <summary>
    /// Writes the error value at offset 0 and the category's address, narrowed to 32 bits, at
    /// offset 4. It then returns the same result pointer so the call can be chained. Nothing is
    /// allocated and no other bytes are touched.
    /// </summary>
    internal static std.error_condition* MakeErrorCondition(std.error_category* category, std.error_condition* result, int _Errval)
    {
        *(int*)result = _Errval;
        *(int*)((nint)result + 4) = (int)category;
        return result;
    }

    /// <summary>
    /// True only when the code's category word at offset 4 is this category's address and the
    /// code's value at offset 0 equals _Errval. A code with the same number under another category
    /// is not equivalent.
    /// </summary>
    internal static bool ErrorCategoryEquivalent(std.error_category* category, std.error_code* _Code, int _Errval)
    {
        int equal;
        if (((nint)category == *(int*)((nint)_Code + 4) ? 1 : 0) != 0 && *(int*)_Code == _Errval)
        {
            equal = 1;
        }
        else
        {
            equal = 0;
        }
        return equal != 0;
    }

    /// <summary>
    /// All three destroy helpers pass the object to kzi, viewed as its exception base, so the
    /// derived error types add no teardown of their own here.
    /// </summary>
    internal static void DestroySystemErrorBase(std._System_error* error)
    {
        kzi((std.exception*)error);
    }

    internal static void DestroySystemError(std.system_error* error)
    {
        kzi((std.exception*)error);
    }

    internal static void DestroyIosFailure(std.ios_base.failure* error)
    {
        kzi((std.exception*)error);
    }

    /// <summary>
    /// Returns the pointer as given and writes no fields.
    /// </summary>
    internal static std._Ignore* GetIgnore(std._Ignore* target)
    {
        return target;
    }

    /// <summary>
    /// The source is ignored and the target comes back unchanged, so copying carries no state.
    /// </summary>
    internal static std.gn* CopyGn(std.gn* target, std.gn* source)
    {
        return target;
    }

    /// <summary>
    /// Only negative HRESULTs count as failure. Zero and positive success codes such as 1 return
    /// without calling _com_issue_error.
    /// </summary>
    internal static void CheckComResult(int hr)
    {
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    internal static _variant_t* CopyVariantT(_variant_t* target, _variant_t* varSrc)
    {
        // VariantInit must run first because VariantCopy clears the destination before copying
        // into it. Without this step that clear would act on whatever bytes the new object
        // happened to hold.
        VariantInit((tagVARIANT*)target);
        int hr = VariantCopy((tagVARIANT*)target, (tagVARIANT*)varSrc);
        // Only negative results reach _com_issue_error. On success the initialized and filled
        // target is returned.
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
        return target;
    }

    internal static TalretecVBA.TString* CopyTString(TalretecVBA.TString* target, TalretecVBA.TString* _Right)
    {
        *(int*)((nint)target + 16) = 0;
        *(int*)((nint)target + 20) = 0;
        // The words at offsets 16 and 20 are zeroed before gzo and gzk run, so those calls see
        // zeros there rather than leftover memory.
        gzo((std.gm*)target, false, 0U);
        gzk((std.gm*)target, (std.gm*)_Right, 0U, uint.MaxValue);
        return target;
    }

    internal static TalretecVBA.VariantUtil.CVariant* InitCVariant(TalretecVBA.VariantUtil.CVariant* target, TalretecVBA.VariantUtil.CVariant* varSrc)
    {
        *(short*)target = 0;
        // The type tag is set to 0 before kxz runs, so the copy starts from a value that holds
        // nothing.
        int hr = kxz((TalretecVBA.tagTVariant*)target, (TalretecVBA.tagTVariant*)varSrc);
        // A failed copy does not throw. The target is tagged 10 and the failing HRESULT is stored
        // at offset 8, so the caller finds an error-tagged value instead of an exception.
        if (hr < 0)
        {
            *(short*)target = 10;
            *(int*)((nint)target + 8) = hr;
        }
        return target;
    }

    /// <summary>
    /// Writes tag 2 at offset 0 and the 16-bit value at offset 8. The bytes between them are not
    /// written.
    /// </summary>
    internal static TalretecVBA.VariantUtil.CVariant* InitCVariant(TalretecVBA.VariantUtil.CVariant* target, short nSrc)
    {
        *(short*)target = 2;
        *(short*)((nint)target + 8) = nSrc;
        return target;
    }

    /// <summary>
    /// The category name is not read and no field is set, so the target is returned as it came.
    /// </summary>
    internal static ATL.CTraceCategory* InitTraceCategory(ATL.CTraceCategory* target, ushort* pszCategoryName)
    {
        return target;
    }

    internal static void ThrowException(uint dwExceptionCode, uint dwExceptionFlags)
    {
        // No argument array is passed, so a handler sees only the exception code and flags.
        RaiseException(dwExceptionCode, dwExceptionFlags, 0U, null);
    }

    /// <summary>
    /// The HRESULT is the object's only state and sits at offset 0.
    /// </summary>
    internal static ATL.CAtlException* InitAtlException(ATL.CAtlException* target, int hr)
    {
        *(int*)target = hr;
        return target;
    }

    internal static void DestroyCriticalSection(ATL.CComCriticalSection* section)
    {
    }

    /// <summary>
    /// Returns 0 when kyv succeeds. Otherwise it turns the thread's last error into an HRESULT, and
    /// nothing is thrown.
    /// </summary>
    internal static int InitCriticalSection(ATL.CComCriticalSection* section)
    {
        int hr = 0;
        // kyv returning 0 is the failure case, and only then is GetLastError read.
        if (kyv((_RTL_CRITICAL_SECTION*)section, 0U, 0U) == 0)
        {
            uint lastError = GetLastError();
            uint result;
            // Values that are zero or already negative as an int pass through unchanged. A
            // positive code keeps its low 16 bits and gets the fixed high word 0x8007, so 5
            // becomes 0x80070005, which is negative as an int.
            if ((int) lastError <= 0)
                result = lastError;
            else {
                result = (lastError & 65535U | 2147942400U);
            }
            hr = (int) result;
        }
        return hr;
    }

    /// <summary>
    /// Always reports 0. The section passed in must have been initialized, and it must not be
    /// entered again after DeleteCriticalSection.
    /// </summary>
    internal static int TermCriticalSection(ATL.CComCriticalSection* section)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
        return 0;
    }

    internal static HINSTANCE__* GetModuleInstance(ATL.CAtlBaseModule* module)
    {
        // The instance handle is the 32-bit word at offset 4 of the module object.
        return (HINSTANCE__*)(*(int*)((nint)module + 4));
    }

    internal static ATL.CComBSTR* CopyBstr(ATL.CComBSTR* target, ATL.CComBSTR* src)
    {
        // The duplicate is stored even when it is null. The failure call then runs only when the
        // source held a string but the copy came back null, so a null source gives a null target
        // without error.
        ushort* copy = DuplicateBstr(src);
        *(int*)target = (int) copy;
        if (*(int*)src != 0 && copy == null)
        {
            gqk(-2147024882);
        }
        return target;
    }

    internal static ushort* DuplicateBstr(ATL.CComBSTR* source)
    {
        uint text = *(uint*)source;
        // A null source yields null, not an allocated empty string.
        if (text == 0U)
        {
            return null;
        }
        if (text != 0U)
        {
            // Copying by byte length via SysAllocStringByteLen keeps embedded nulls and odd byte
            // counts intact.
            return SysAllocStringByteLen(*(int*)source, SysStringByteLen(text));
        }
        return SysAllocStringByteLen(0, 0U);
    }

    internal static bool IsBstrEmpty(ATL.CComBSTR* text)
    {
        // Only a null pointer counts as empty. An allocated string of length zero reports false.
        return *(int*)text == 0;
    }

    internal static void FreeBstr(ATL.CComBSTR* text)
    {
        // SysFreeString accepts null, so calling this on an empty wrapper does nothing.
        SysFreeString(*(int*)text);
    }

    internal static ATL.CComVariant* CopyComVariant(ATL.CComVariant* target, ATL.CComVariant* varSrc)
    {
        *(short*)target = 0;
        int hr = VariantCopy((tagVARIANT*)target, (tagVARIANT*)varSrc);
        // On failure the target is tagged 10 with the HRESULT at offset 8 before gqk is called.
        // The object is therefore left in a defined state whatever gqk does.
        if (hr < 0)
        {
            *(short*)target = 10;
            *(int*)((nint)target + 8) = hr;
            gqk(hr);
        }
        return target;
    }

    /// <summary>
    /// The HRESULT is returned without marking the target. The target must already hold a valid
    /// variant, because VariantCopy clears it before copying.
    /// </summary>
    internal static int InternalCopyVariant(ATL.CComVariant* target, tagVARIANT* pSrc)
    {
        return VariantCopy((tagVARIANT*)target, pSrc);
    }

    /// <summary>
    /// Unlike CopyComVariant, this does not reset the type first, so the target's current contents
    /// must be a valid variant. On failure it is marked with tag 10 and the HRESULT, then gqk is
    /// called.
    /// </summary>
    internal static void InternalCopyVariantOrThrow(ATL.CComVariant* target, tagVARIANT* pSrc)
    {
        int hr = VariantCopy((tagVARIANT*)target, pSrc);
        if (hr < 0)
        {
            *(short*)target = 10;
            *(int*)((nint)target + 8) = hr;
            gqk(hr);
        }
    }

    internal static ATL.CHandle* MoveHandle(ATL.CHandle* target, ATL.CHandle* h)
    {
        // The handle is read before the source is cleared, so a move onto itself still keeps the
        // handle. Afterwards only the target owns it, and the source holds 0.
        void* handle = (void*)(*(int*)h);
        *(int*)h = 0;
        *(int*)target = (int) handle;
        return target;
    }

    /// <summary>
    /// Any handle the target already held is overwritten, not closed, so releasing it beforehand is
    /// the caller's job.
    /// </summary>
    internal static void AttachHandle(ATL.CHandle* target, void* h)
    {
        *(int*)target = (int) h;
    }

    internal static void* DetachHandle(ATL.CHandle* target)
    {
        // Ownership passes to the caller. The wrapper is left holding 0, so it no longer refers to
        // the handle.
        void* handle = (void*)(*(int*)target);
        *(int*)target = 0;
        return handle;
    }

    internal static ATL.CAtlReleaseManagedClassFactories* InitReleaseManagedClassFactories(ATL.CAtlReleaseManagedClassFactories* target)
    {
        // No field is written, so the target is returned unchanged.
        return target;
    }

    internal static void RegisterReleaseManagedClassFactories()
    {
        // Registers gsu's address with _atexit_m so it runs at exit. Each call adds another
        // registration, so calling this twice runs gsu twice.
        _atexit_m(&gsu);
    }

    internal static ATL.CRegKey* MoveRegKey(ATL.CRegKey* target, ATL.CRegKey* key)
    {
        // All three fields are read before the source is cleared: key handle at 0, WOW64 access
        // flags at 4 and transaction manager at 8. This keeps a move onto itself intact and leaves
        // the source holding no key.
        HKEY__* hKEY__ = (HKEY__*)(*(int*)key);
        uint samWOW64 = *(uint*)((nint)key + 4);
        ATL.CAtlTransactionManager* transactionManager = (ATL.CAtlTransactionManager*)(*(int*)((nint)key + 8));
        *(int*)key = 0;
        *(int*)((nint)key + 4) = 0;
        *(int*)((nint)key + 8) = 0;
        *(int*)target = (int) hKEY__;
        *(int*)((nint)target + 4) = (int) samWOW64;
        *(int*)((nint)target + 8) = (int) transactionManager;
        return target;
    }

    internal static HKEY__* DetachRegKey(ATL.CRegKey* target)
    {
        // The access flags and transaction manager are cleared along with the handle, so the
        // wrapper is fully empty and a later attach starts from zero.
        HKEY__* hKEY__ = (HKEY__*) (*(int*)target);
        *(int*)target = 0;
        *(int*)((nint)target + 4) = 0;
        *(int*)((nint)target + 8) = 0;
        return hKEY__;
    }

    /// <summary>
    /// The new key is stored with flags and transaction manager reset to 0. A key the wrapper
    /// already held is overwritten, not closed.
    /// </summary>
    internal static void AttachRegKey(ATL.CRegKey* target, HKEY__* hKey)
    {
        *(int*)target = (int) hKey;
        *(int*)((nint)target + 4) = 0;
        *(int*)((nint)target + 8) = 0;
    }

    internal static int InitWinModule(ATL._ATL_WIN_MODULE70* pWinModule)
    {
        // A null module and a size word at offset 0 other than 44 both return the same fixed
        // failure code before anything is written.
        if (pWinModule == null)
        {
            return -2147024809;
        }
        if (*(int*)pWinModule != 44)
        {
            return -2147024809;
        }
        *(int*)((nint)pWinModule + 28) = 0;
        // The word at offset 28 is zeroed before the critical section at offset 4 is set up. The
        // result is that setup's HRESULT, so offset 28 stays zeroed even if the setup fails.
        return Module1.InitCriticalSection((ATL.CComCriticalSection*)((nint)pWinModule + 4));
    }

    internal static void FreeStringDispId(ATL.CComTypeInfoHolder.stringdispid* entry)
    {
        // Only the string at offset 0 is freed. The rest of the entry is left as it was.
        SysFreeString(*(int*)entry);
    }

    /// <summary>
    /// Each axis is scaled by a device value over 2540, the number of HiMetric units in an inch.
    /// For example, with a device value of 96, a width of 5080 gives MulDiv(96, 5080, 2540) = 192
    /// pixels, and MulDiv rounds its 64-bit intermediate rather than truncating.
    /// </summary>
    internal static void HiMetricToPixel(tagSIZE* lpSizeInHiMetric, tagSIZE* lpSizeInPix)
    {
        // Both pointers are checked before the screen device context is acquired, so a null
        // argument reaches gqk without any GDI work.
        if (lpSizeInHiMetric == null)
        {
            gqk(-2147467261);
        }
        if (lpSizeInPix == null)
        {
            gqk(-2147467261);
        }
        // GetDC(null) returns the whole-screen context. Both values are read and the context is
        // released before the results are written, so it is never held across the arithmetic.
        HDC__* dc = GetDC(null);
        int deviceCaps = GetDeviceCaps(dc, 88);
        int deviceCaps2 = GetDeviceCaps(dc, 90);
        ReleaseDC(null, dc);
        *(int*)lpSizeInPix = MulDiv(deviceCaps, *(int*)lpSizeInHiMetric, 2540);
        *(int*)((nint)lpSizeInPix + 4) = MulDiv(deviceCaps2, *(int*)((nint)lpSizeInHiMetric + 4), 2540);
    }

    internal static Talretec.Type.Uncopyable* CopyUncopyable(Talretec.Type.Uncopyable* target, Talretec.Type.Uncopyable* source)
    {
        return target;
    }

    internal static Talretec.Util.Transform2D* CopyTransform2D(Talretec.Util.Transform2D* target, Talretec.Util.Transform2D* source)
    {
        // The transform is copied by delegating to kze, with both objects viewed as Matrix3.
        kze((Talretec.Util.Matrix3*)target, (Talretec.Util.Matrix3*)source);
        return target;
    }

    internal static TalretecUnicodeIterator* CopyUnicodeIterator(TalretecUnicodeIterator* target, TalretecUnicodeIterator* i)
    {
        *(int*)target = *(int*)i;
        return target;
    }

    internal static ushort* GetPathString(CTalretecPath* path)
    {
        // The path's character data starts at offset 0. No copy is made, so the pointer stays
        // valid only while the path object is alive and unchanged.
        return (ushort*) path;
    }

    internal static TalretecVBA.Storage.Forms.fmSize* InitFmSize(TalretecVBA.Storage.Forms.fmSize* target, int w, int h)
    {
        *(int*)target = w;
        *(int*)((nint)target + 4) = h;
        return target;
    }

    internal static FensaFen.CTalretecVBAWTab* CopyWTab(FensaFen.CTalretecVBAWTab* target, FensaFen.CTalretecVBAWTab* source)
    {
        // The shared dispatch fields are copied first. Then the tab's own slot at offset 28 is
        // copied as a plain word, so both wrappers refer to the same value and nothing here counts
        // the extra holder.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWTab(FensaFen.CTalretecVBAWTab* target, uint flags)
    {
        // ftj tears down the tab's contents. Bit 0 of flags alone decides whether the storage is
        // also freed, so with flags 0 the object is emptied but its memory remains.
        Module1.ftj(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCTab* CopyFormsCTab(CTalretecVBAFormsCTab* target, CTalretecVBAFormsCTab* source)
    {
        // Only the dispatch fields are copied, since this wrapper adds no slot of its own here.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static ITalretecVBADispatch* CopyDispatch(ITalretecVBADispatch* target, ITalretecVBADispatch* source)
    {
        // Offset 4 is passed through gyw with the source's raw word, while offsets 8 through 20
        // are copied bitwise. The word at offset 0 is never written, so the target keeps its own.
        Module1.gyw((TalretecVBA.dc*)((nint)target + 4), *(int*)((nint)source + 4));
        *(int*)((nint)target + 8) = *(int*)((nint)source + 8);
        *(int*)((nint)target + 12) = *(int*)((nint)source + 12);
        *(int*)((nint)target + 16) = *(int*)((nint)source + 16);
        *(int*)((nint)target + 20) = *(int*)((nint)source + 20);
        return target;
    }

    internal static CTalretecVBAFormsTab* CopyFormsTab(CTalretecVBAFormsTab* target, CTalretecVBAFormsTab* source)
    {
        // The source is ignored, so the target comes back unchanged.
        return target;
    }

    internal static ITalretecVBAUnknown* CopyUnknown(ITalretecVBAUnknown* target, ITalretecVBAUnknown* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWTabs* CopyWTabs(FensaFen.CTalretecVBAWTabs* target, FensaFen.CTalretecVBAWTabs* source)
    {
        // Same shape as CopyWTab: dispatch fields first, then the slot at offset 28 copied as a
        // plain word.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWTabs(FensaFen.CTalretecVBAWTabs* target, uint flags)
    {
        // fum runs before the optional free, because the contents must be released while the
        // object's memory is still valid.
        Module1.fum(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCTabs* CopyFormsCTabs(CTalretecVBAFormsCTabs* target, CTalretecVBAFormsCTabs* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsTabs* CopyFormsTabs(CTalretecVBAFormsTabs* target, CTalretecVBAFormsTabs* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsPicture* GetPicture(FensaFen.CTalretecVBAWPicture* picture)
    {
        // The wrapped picture is the word at offset 28, the same slot CopyWPicture copies. A
        // copied wrapper therefore returns the same pointer as its source.
        return (CTalretecVBAFormsPicture*)(*(int*)((nint)picture + 28));
    }

    internal static FensaFen.CTalretecVBAWPicture* CopyWPicture(FensaFen.CTalretecVBAWPicture* target, FensaFen.CTalretecVBAWPicture* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWPicture(FensaFen.CTalretecVBAWPicture* target, uint flags)
    {
        // fke releases the picture wrapper's contents. The storage is freed only when bit 0 of
        // flags is set.
        Module1.fke(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCPicture* CopyFormsCPicture(CTalretecVBAFormsCPicture* target, CTalretecVBAFormsCPicture* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsPicture* CopyFormsPicture(CTalretecVBAFormsPicture* target, CTalretecVBAFormsPicture* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWNewFont* CopyWNewFont(FensaFen.CTalretecVBAWNewFont* target, FensaFen.CTalretecVBAWNewFont* source)
    {
        // The font wrapper copies its slot at offset 28 after the dispatch fields, the same as the
        // tab, page and picture wrappers.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWNewFont(FensaFen.CTalretecVBAWNewFont* target, uint flags)
    {
        // dwz tears down the font wrapper. With bit 0 clear, the memory stays allocated.
        Module1.dwz(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCNewFont* CopyFormsCNewFont(CTalretecVBAFormsCNewFont* target, CTalretecVBAFormsCNewFont* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsNewFont* CopyFormsNewFont(CTalretecVBAFormsNewFont* target, CTalretecVBAFormsNewFont* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsFont* CopyFormsFont(CTalretecVBAFormsFont* target, CTalretecVBAFormsFont* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWDataObject* CopyWDataObject(FensaFen.CTalretecVBAWDataObject* target, FensaFen.CTalretecVBAWDataObject* source)
    {
        // The data object wrapper's own slot is the word at offset 28, copied as a plain value.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWDataObject(FensaFen.CTalretecVBAWDataObject* target, uint flags)
    {
        // doy runs first. Then bit 0 of flags decides whether the memory is freed.
        Module1.doy(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCDataObject* CopyFormsCDataObject(CTalretecVBAFormsCDataObject* target, CTalretecVBAFormsCDataObject* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsDataObject* CopyFormsDataObject(CTalretecVBAFormsDataObject* target, CTalretecVBAFormsDataObject* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsIDataAutoWrapper* CopyFormsIDataAutoWrapper(CTalretecVBAFormsIDataAutoWrapper* target, CTalretecVBAFormsIDataAutoWrapper* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWControls* CopyWControls(FensaFen.CTalretecVBAWControls* target, FensaFen.CTalretecVBAWControls* source)
    {
        // The controls collection copies its slot at offset 28 as a plain word after the dispatch
        // fields.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWControls(FensaFen.CTalretecVBAWControls* target, uint flags)
    {
        // dnq empties the collection wrapper before the optional free.
        Module1.dnq(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCControls* CopyFormsCControls(CTalretecVBAFormsCControls* target, CTalretecVBAFormsCControls* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsControls* CopyFormsControls(CTalretecVBAFormsControls* target, CTalretecVBAFormsControls* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWForm* CopyWForm(FensaFen.CTalretecVBAWForm* target, FensaFen.CTalretecVBAWForm* source)
    {
        // The form wrapper's slot at offset 28 is shared by value between source and target after
        // the copy.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWForm(FensaFen.CTalretecVBAWForm* target, uint flags)
    {
        // dpv tears down the form wrapper. The free happens only when bit 0 of flags is set.
        Module1.dpv(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCUserForm* CopyFormsCUserForm(CTalretecVBAFormsCUserForm* target, CTalretecVBAFormsCUserForm* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAForms_IUserForm* CopyFormsIUserForm(CTalretecVBAForms_IUserForm* target, CTalretecVBAForms_IUserForm* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsUserForm* CopyFormsUserForm(CTalretecVBAFormsUserForm* target, CTalretecVBAFormsUserForm* source)
    {
        return target;
    }

    internal static CTalretecVBAForms_UserForm* CopyFormsUserFormInterface(CTalretecVBAForms_UserForm* target, CTalretecVBAForms_UserForm* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsIOptionFrame* CopyFormsIOptionFrame(CTalretecVBAFormsIOptionFrame* target, CTalretecVBAFormsIOptionFrame* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWPage* CopyWPage(FensaFen.CTalretecVBAWPage* target, FensaFen.CTalretecVBAWPage* source)
    {
        // The page wrapper follows the offset-28 layout used by the tab and form wrappers.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWPage(FensaFen.CTalretecVBAWPage* target, uint flags)
    {
        // dye releases the page wrapper's contents before the memory is possibly freed.
        Module1.dye(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCPage* CopyFormsCPage(CTalretecVBAFormsCPage* target, CTalretecVBAFormsCPage* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsPage* CopyFormsPage(CTalretecVBAFormsPage* target, CTalretecVBAFormsPage* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsIPage* CopyFormsIPage(CTalretecVBAFormsIPage* target, CTalretecVBAFormsIPage* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWPages* CopyWPages(FensaFen.CTalretecVBAWPages* target, FensaFen.CTalretecVBAWPages* source)
    {
        // The pages collection copies its slot at offset 28 after the shared dispatch fields.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 28) = *(int*)((nint)source + 28);
        return target;
    }

    internal static void* DeleteWPages(FensaFen.CTalretecVBAWPages* target, uint flags)
    {
        // fji runs before the bit-0 check, so teardown happens whether or not the memory is freed.
        Module1.fji(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCPages* CopyFormsCPages(CTalretecVBAFormsCPages* target, CTalretecVBAFormsCPages* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsPages* CopyFormsPages(CTalretecVBAFormsPages* target, CTalretecVBAFormsPages* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWCheckBox* CopyWCheckBox(FensaFen.CTalretecVBAWCheckBox* target, FensaFen.CTalretecVBAWCheckBox* source)
    {
        // Control wrappers keep their own slot at offset 32 rather than 28. Offsets 24 and 28 are
        // left as the target had them, because neither CopyDispatch nor this line writes them.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 32) = *(int*)((nint)source + 32);
        return target;
    }

    internal static void* DeleteWCheckBox(FensaFen.CTalretecVBAWCheckBox* target, uint flags)
    {
        // cup tears down the check box wrapper. Bit 0 of flags selects whether its memory is then
        // freed.
        Module1.cup(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCCheckBox* CopyFormsCCheckBox(CTalretecVBAFormsCCheckBox* target, CTalretecVBAFormsCCheckBox* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsCheckBox* CopyFormsCheckBox(CTalretecVBAFormsCheckBox* target, CTalretecVBAFormsCheckBox* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsCControl* CopyFormsCControl(CTalretecVBAFormsCControl* target, CTalretecVBAFormsCControl* source)
    {
        // The source is ignored, and the target is returned as it came.
        return target;
    }

    internal static CTalretecVBAFormsIMdcCheckBox* CopyFormsIMdcCheckBox(CTalretecVBAFormsIMdcCheckBox* target, CTalretecVBAFormsIMdcCheckBox* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsControl* CopyFormsControl(CTalretecVBAFormsControl* target, CTalretecVBAFormsControl* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsIControl* CopyFormsIControl(CTalretecVBAFormsIControl* target, CTalretecVBAFormsIControl* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWComboBox* CopyWComboBox(FensaFen.CTalretecVBAWComboBox* target, FensaFen.CTalretecVBAWComboBox* source)
    {
        // The combo box also uses the offset-32 slot, copied as a plain word after the dispatch
        // fields.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 32) = *(int*)((nint)source + 32);
        return target;
    }

    internal static void* DeleteWComboBox(FensaFen.CTalretecVBAWComboBox* target, uint flags)
    {
        // dan releases the combo box wrapper before the optional free.
        Module1.dan(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCComboBox* CopyFormsCComboBox(CTalretecVBAFormsCComboBox* target, CTalretecVBAFormsCComboBox* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsComboBox* CopyFormsComboBox(CTalretecVBAFormsComboBox* target, CTalretecVBAFormsComboBox* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsIMdcCombo* CopyFormsIMdcCombo(CTalretecVBAFormsIMdcCombo* target, CTalretecVBAFormsIMdcCombo* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWCommandButton* CopyWCommandButton(FensaFen.CTalretecVBAWCommandButton* target, FensaFen.CTalretecVBAWCommandButton* source)
    {
        // The command button copies only the dispatch fields and its word at offset 32.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 32) = *(int*)((nint)source + 32);
        return target;
    }

    internal static void* DeleteWCommandButton(FensaFen.CTalretecVBAWCommandButton* target, uint flags)
    {
        // din runs first, and the memory is freed only when bit 0 of flags is set.
        Module1.din(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCCommandButton* CopyFormsCCommandButton(CTalretecVBAFormsCCommandButton* target, CTalretecVBAFormsCCommandButton* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsICommandButton* CopyFormsICommandButton(CTalretecVBAFormsICommandButton* target, CTalretecVBAFormsICommandButton* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWFrame* CopyWFrame(FensaFen.CTalretecVBAWFrame* target, FensaFen.CTalretecVBAWFrame* source)
    {
        // The frame wrapper keeps its slot at offset 32, like the other control wrappers.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 32) = *(int*)((nint)source + 32);
        return target;
    }

    internal static void* DeleteWFrame(FensaFen.CTalretecVBAWFrame* target, uint flags)
    {
        // ece tears down the frame wrapper ahead of the optional free.
        Module1.ece(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCFrame* CopyFormsCFrame(CTalretecVBAFormsCFrame* target, CTalretecVBAFormsCFrame* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsFrame* CopyFormsFrame(CTalretecVBAFormsFrame* target, CTalretecVBAFormsFrame* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWImage* CopyWImage(FensaFen.CTalretecVBAWImage* target, FensaFen.CTalretecVBAWImage* source)
    {
        // The image wrapper copies its offset-32 word as a plain value, so source and target share
        // it.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 32) = *(int*)((nint)source + 32);
        return target;
    }

    internal static void* DeleteWImage(FensaFen.CTalretecVBAWImage* target, uint flags)
    {
        // eiu releases the image wrapper's contents, and bit 0 of flags decides whether the memory
        // goes too.
        Module1.eiu(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCImage* CopyFormsCImage(CTalretecVBAFormsCImage* target, CTalretecVBAFormsCImage* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsIImage* CopyFormsIImage(CTalretecVBAFormsIImage* target, CTalretecVBAFormsIImage* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWLabel* CopyWLabel(FensaFen.CTalretecVBAWLabel* target, FensaFen.CTalretecVBAWLabel* source)
    {
        // The label follows the offset-32 layout after the shared dispatch fields.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 32) = *(int*)((nint)source + 32);
        return target;
    }

    internal static void* DeleteWLabel(FensaFen.CTalretecVBAWLabel* target, uint flags)
    {
        // ena tears down the label wrapper before the bit-0 free.
        Module1.ena(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCLabel* CopyFormsCLabel(CTalretecVBAFormsCLabel* target, CTalretecVBAFormsCLabel* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsLabel* CopyFormsLabel(CTalretecVBAFormsLabel* target, CTalretecVBAFormsLabel* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsILabelControl* CopyFormsILabelControl(CTalretecVBAFormsILabelControl* target, CTalretecVBAFormsILabelControl* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWListBox* CopyWListBox(FensaFen.CTalretecVBAWListBox* target, FensaFen.CTalretecVBAWListBox* source)
    {
        // The list box copies its slot at offset 32 after the dispatch fields.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 32) = *(int*)((nint)source + 32);
        return target;
    }

    internal static void* DeleteWListBox(FensaFen.CTalretecVBAWListBox* target, uint flags)
    {
        // esh runs first. With flags 0 the list box memory remains allocated.
        Module1.esh(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCListBox* CopyFormsCListBox(CTalretecVBAFormsCListBox* target, CTalretecVBAFormsCListBox* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsListBox* CopyFormsListBox(CTalretecVBAFormsListBox* target, CTalretecVBAFormsListBox* source)
    {
        return target;
    }

    internal static CTalretecVBAFormsIMdcList* CopyFormsIMdcList(CTalretecVBAFormsIMdcList* target, CTalretecVBAFormsIMdcList* source)
    {
        return target;
    }

    internal static FensaFen.CTalretecVBAWMultiPage* CopyWMultiPage(FensaFen.CTalretecVBAWMultiPage* target, FensaFen.CTalretecVBAWMultiPage* source)
    {
        // The multi-page wrapper uses the offset-32 slot, copied as a plain word.
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        *(int*)((nint)target + 32) = *(int*)((nint)source + 32);
        return target;
    }

    internal static void* DeleteWMultiPage(FensaFen.CTalretecVBAWMultiPage* target, uint flags)
    {
        // eyv tears down the multi-page wrapper, and the storage is freed only when bit 0 of flags
        // is set.
        Module1.eyv(target);
        if ((flags & 1U) != 0U)
        {
            delete((void*)target);
        }
        return target;
    }

    internal static CTalretecVBAFormsCMultiPage* CopyFormsCMultiPage(CTalretecVBAFormsCMultiPage* target, CTalretecVBAFormsCMultiPage* source)
    {
        Module1.CopyDispatch((ITalretecVBADispatch*)target, (ITalretecVBADispatch*)source);
        return target;
    }

    internal static CTalretecVBAFormsMultiPage* CopyFormsMultiPage(CTalretecVBAFormsMultiPage* target, CTalretecVBAFormsMultiPage* source)
    {
        return target;
    }

    /// <summary>
    /// The source is ignored, so the target is returned unchanged.
    /// </summary>
    internal static CTalretecVBAFormsIMultiPage* CopyFormsIMultiPage(CTalretecVBAFormsIMultiPage* target, CTalretecVBAFormsIMultiPage* source)
    {
        return target;
    }
}
