using System.IO;

namespace LPM
{
    public static class FileVerifier
    {
        // a pack installer is a non-empty Windows executable ("MZ" header)
        public static bool VerifyFile(string path)
        {
            if (!File.Exists(path)) return false;
            using (var fs = File.OpenRead(path))
            {
                return fs.Length > 2 && fs.ReadByte() == 'M' && fs.ReadByte() == 'Z';
            }
        }
    }
}
