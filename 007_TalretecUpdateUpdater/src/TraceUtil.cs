/*
 * Static trace helpers that accept a format string and arguments but write nothing. The one copy
 * lives in 005 (Talretec.Update.Util.TraceUtil); this name keeps the window's callers as they are.
 */
namespace Talretec.Update.Updater
{
    class TraceUtil : Talretec.Update.Util.TraceUtil
    {
    }
}
