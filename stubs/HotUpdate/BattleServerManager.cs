// Stand-in for the game's hot-update assembly (HotUpdate.bytes): DQ.BattleServer.BattleServerManager, made and driven by BattleServerEntry.
using HotUpdateStandIn;

namespace DQ.BattleServer
{
    public class BattleServerManager
    {
        public void Initialize()
        {
            HotUpdateLog.Print("DQ.BattleServer.BattleServerManager.Initialize");
        }

        public void Update()
        {
            HotUpdateLog.PrintOnce("DQ.BattleServer.BattleServerManager.Update");
        }

        public void Close()
        {
            HotUpdateLog.Print("DQ.BattleServer.BattleServerManager.Close");
        }

        public void StartServer(int port, string ipAddress)
        {
            HotUpdateLog.Print("DQ.BattleServer.BattleServerManager.StartServer(" + port + ", " + ipAddress + ")");
        }
    }
}
