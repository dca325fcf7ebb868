// Stand-in for the maker's data library: only the clean-up of its spool of temporary files.
using System.IO;

namespace Quest.FastData
{
    public static class FastUtil
    {
        public static void CleanupSpool()
        {
            string spool = Path.Combine(Path.GetTempPath(), "FastDataSpool");
            if (Directory.Exists(spool))
            {
                Directory.Delete(spool, true);
            }
        }
    }
}
