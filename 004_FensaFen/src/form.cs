/*
 * WControls carries a class pointer, and WForm adds the window, the owner handle, the scroll
 * values in points and the FormControl that FormControlHandler drives.
 */
using TalretecVBA;

public unsafe class WControls
{
    public int slot_0;

    public IClass* pClass;


}
public class WForm : WControls
{
    public System.Windows.Forms.Control window;
    public uint hwndOwner;
    public int scrollTop;
    public int scrollLeft;
    public int scrollHeight;
    public FormControl form;
}
