using System.Diagnostics;
using MMLib;

namespace BELVOLOR
{
    /// <summary>
    /// The game's data log of the first (mini) package: marks each step of its download and unzip
    /// on the INFO channel, with the time each step took.
    /// </summary>
    public static class DataLogMain
    {
        private static Stopwatch m_DownloadWatch = new Stopwatch();
        private static Stopwatch m_UnzipWatch = new Stopwatch();

        public static void OnDownloadFirstPackStart()
        {
            m_DownloadWatch.Reset();
            m_DownloadWatch.Start();
            MMLogger.LogInfo("DataLog FirstPack download start");
        }

        public static void OnDownloadFirstPackFinish()
        {
            m_DownloadWatch.Stop();
            MMLogger.LogInfo("DataLog FirstPack download finish, " + m_DownloadWatch.ElapsedMilliseconds + " ms");
        }

        public static void OnUnzipFirstPackStart()
        {
            m_UnzipWatch.Reset();
            m_UnzipWatch.Start();
            MMLogger.LogInfo("DataLog FirstPack unzip start");
        }

        public static void OnUnzipFirstPackFinish()
        {
            m_UnzipWatch.Stop();
            MMLogger.LogInfo("DataLog FirstPack unzip finish, " + m_UnzipWatch.ElapsedMilliseconds + " ms");
        }
    }
}
