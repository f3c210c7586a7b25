/*
 * Script-side wrapper for the clipboard data object that DataObjectHandler reads, writes and
 * clears.
 */
using System.Windows.Forms;

public class WDataObject
{
    public int slot_0;
    public IDataObject handler;
}
