/*
 * Static trace helpers that accept a format string and arguments but write nothing.
 */
namespace Talretec.Update.Updater
{
    class TraceUtil
    {
        public static void OutLine(string format, params object[] args)
		{
		}

		public static void FileOutLine(string format, params object[] args)
		{
		}
    }
}
