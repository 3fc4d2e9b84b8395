using System;

namespace TsShareNet
{
    public enum SpecialFolder
    {
        ProgramFiles = (int)Environment.SpecialFolder.ProgramFiles
    }

    public static class QuadaRoEnvironment
    {
        /// <summary>
        /// The system's folder of the given kind.
        /// </summary>
        public static string GetFolderPath(SpecialFolder folder)
        {
            return Environment.GetFolderPath((Environment.SpecialFolder)folder);
        }
    }
}
