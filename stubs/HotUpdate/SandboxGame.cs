// Stand-in for the game's hot-update assembly (HotUpdate.bytes): MMGame.Sandbox.SandboxGame, driven by SandboxGameDriver.
using HotUpdateStandIn;

namespace MMGame.Sandbox
{
    public static class SandboxGame
    {
        public static void Awake()
        {
            HotUpdateLog.Print("MMGame.Sandbox.SandboxGame.Awake");
        }

        public static void Start()
        {
            HotUpdateLog.Print("MMGame.Sandbox.SandboxGame.Start");
        }

        public static void Update()
        {
            HotUpdateLog.PrintOnce("MMGame.Sandbox.SandboxGame.Update");
        }

        public static void LateUpdate()
        {
            HotUpdateLog.PrintOnce("MMGame.Sandbox.SandboxGame.LateUpdate");
        }

        public static void OnApplicationQuit()
        {
            HotUpdateLog.Print("MMGame.Sandbox.SandboxGame.OnApplicationQuit");
        }
    }
}
