/*
 * Keeps one clipboard data object on a WDataObject: GetData reads the clipboard into its handler
 * field, SetData puts that object back on the clipboard, and Clear disposes the object if it can
 * and drops it.
 */
using System;
using TalretecVBA;

unsafe struct DataObjectHandler
{
    public int Clear(WDataObject _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        if (_pThis.handler != null)
        {
            IDisposable disposable = _pThis.handler as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }
        _pThis.handler = null;
        return 0;
    }
    public int SetData(WDataObject _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        if (_pThis.handler != null)
            System.Windows.Forms.Clipboard.SetDataObject(_pThis.handler);
        return 0;
    }

    public int GetData(WDataObject _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        _pThis.handler = System.Windows.Forms.Clipboard.GetDataObject();
        return 0;
    }

    public int SetText(WDataObject _pThis, tagTVariant* _Params, tagTVariant* _Result)
    {
        return 0;
    }
}
