// Stand-in for the game's hot-update assembly (HotUpdate.bytes): shared console trace of its calls.
using System;
using System.Collections.Generic;

namespace HotUpdateStandIn
{
    internal static class HotUpdateLog
    {
        private static HashSet<string> m_Printed = new HashSet<string>();

        public static void Print(string call)
        {
            Console.WriteLine("[HotUpdate] " + call);
        }

        // Frame methods print only their first call.
        public static void PrintOnce(string call)
        {
            if (m_Printed.Add(call))
            {
                Print(call);
            }
        }
    }
}
