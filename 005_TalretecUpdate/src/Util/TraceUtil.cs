/*
 * Trace helpers that accept a format string and arguments but write nothing. The updater window's
 * Talretec.Update.Updater.TraceUtil (007) derives from this class.
 */
namespace Talretec.Update.Util
{
	public class TraceUtil
	{
		public static void OutLine(string format, params object[] args)
		{
		}

		public static void FileOutLine(string format, params object[] args)
		{
		}
	}
}
