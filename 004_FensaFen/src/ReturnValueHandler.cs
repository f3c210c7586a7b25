/*
 * Holds a script's return value on a WReturnValue. SetReturnValue copies its argument into the
 * value field, following one by-reference variant level, and GetReturnValue passes that field to
 * TMethod.DefaultMethod.
 */
using TalretecVBA;
using TalretecVBA.VariantUtil;


using System.Windows.Forms;



unsafe class ReturnValueHandler
{
    const ushort VT_ERROR = 10;
    const ushort VT_VARIANT = 12;
    const ushort VT_ARRAY = 0x2000;
    const ushort VT_BYREF = 0x4000;
    const ushort VT_TYPEMASK = 0x0FFF;
    const int ERR_MISSING_PARAMETER = -2147221499;

    public int SetReturnValue(WReturnValue _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        int hr = ERR_MISSING_PARAMETER;
        if (_Params != null)
        {
            tagTVariant* v = _Params;
            if ((v->vt & VT_TYPEMASK) == VT_VARIANT && (v->vt & VT_BYREF) != 0 && (v->vt & VT_ARRAY) == 0)
                v = v->pvarVal;

            fixed (CVariant* target = &_pThis.value)
            {
                // No copy is made when the source is the field itself.
                if ((tagTVariant*)target != v)
                {
                    int copyResult = TMethod.VariantCopy((tagTVariant*)target, v);
                    // A failed copy still ends with hr = 0. Instead, the field becomes a VT_ERROR
                    // that holds the failure code.
                    if (copyResult < 0)
                    {
                        ((tagTVariant*)target)->vt = VT_ERROR;
                        ((tagTVariant*)target)->scode = copyResult;
                    }
                }
            }
            hr = 0;
        }

        return hr;
    }

    public int GetReturnValue(WReturnValue _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        fixed (CVariant* value = &_pThis.value)
        {
            return TMethod.DefaultMethod(value, _Result);
        }
    }

}
