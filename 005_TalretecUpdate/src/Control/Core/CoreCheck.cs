namespace Talretec.Update.Control.Core
{
	/// <summary>
	/// Summary description for CoreCheck.
	/// </summary>
	internal class CoreCheck : CoreCommon
	{
	}
}
