// Stand-in for the game's hot-update assembly (HotUpdate.bytes): DQ.GameMain and DQ.CS2GSHandler, the calls its hosts make.
using HotUpdateStandIn;

namespace DQ
{
    public static class GameMain
    {
        public static void StartGame()
        {
            HotUpdateLog.Print("DQ.GameMain.StartGame");
        }

        public static void Update()
        {
            HotUpdateLog.PrintOnce("DQ.GameMain.Update");
        }

        public static void LateUpdate()
        {
            HotUpdateLog.PrintOnce("DQ.GameMain.LateUpdate");
        }

        public static void Terminate()
        {
            HotUpdateLog.Print("DQ.GameMain.Terminate");
        }

        public static void ResetGame(bool param)
        {
            HotUpdateLog.Print("DQ.GameMain.ResetGame(" + param + ")");
        }

        // ILManager calls ResetGame with no argument; non-public so reflection's public look-up by name stays unambiguous.
        private static void ResetGame()
        {
            HotUpdateLog.Print("DQ.GameMain.ResetGame()");
        }

        public static void ReloadLoginScene()
        {
            HotUpdateLog.Print("DQ.GameMain.ReloadLoginScene");
        }

        public static void Exit()
        {
            HotUpdateLog.Print("DQ.GameMain.Exit");
        }
    }

    public static class CS2GSHandler
    {
        public static void ReqServerTime()
        {
            HotUpdateLog.Print("DQ.CS2GSHandler.ReqServerTime");
        }
    }
}
