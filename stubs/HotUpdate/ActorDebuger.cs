// Stand-in for the game's hot-update assembly (HotUpdate.bytes): BELVOLOR.ActorDebuger, called by MonoActorDebuger's buttons.
using HotUpdateStandIn;

namespace BELVOLOR
{
    public static class ActorDebuger
    {
        public static void PauseAI()
        {
            HotUpdateLog.Print("BELVOLOR.ActorDebuger.PauseAI");
        }

        public static void ContinueAI()
        {
            HotUpdateLog.Print("BELVOLOR.ActorDebuger.ContinueAI");
        }

        public static void PopUpDamgeText(float r, float g, float b, int fontSize, float speed, float acce, float duration, int moveType)
        {
            HotUpdateLog.Print(string.Format("BELVOLOR.ActorDebuger.PopUpDamgeText({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})", r, g, b, fontSize, speed, acce, duration, moveType));
        }

        public static void PlayAnimation(int anim)
        {
            HotUpdateLog.Print("BELVOLOR.ActorDebuger.PlayAnimation(" + anim + ")");
        }

        public static void OnSpellStartPause()
        {
            HotUpdateLog.Print("BELVOLOR.ActorDebuger.OnSpellStartPause");
        }

        public static void HurtDamage(int damage, int hurtType)
        {
            HotUpdateLog.Print("BELVOLOR.ActorDebuger.HurtDamage(" + damage + ", " + hurtType + ")");
        }

        public static void AddBuff(int buffId)
        {
            HotUpdateLog.Print("BELVOLOR.ActorDebuger.AddBuff(" + buffId + ")");
        }

        public static void SetSpeedRate(float rate)
        {
            HotUpdateLog.Print("BELVOLOR.ActorDebuger.SetSpeedRate(" + rate + ")");
        }
    }
}
