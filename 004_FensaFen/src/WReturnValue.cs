/*
 * Script-side holder for one return value, kept as a CVariant that ReturnValueHandler copies into
 * and reads.
 */
using TalretecVBA.VariantUtil;
using System.Windows.Forms;

public class WReturnValue
{
    public int slot_0;
    public CVariant value;
}
