/*
 * Turns UpdateManager's events into two lines of on-screen text and, for an available update, a
 * confirm button. The button starts the update. The first event that says resources are current
 * loads the hot-update project once.
 */
using UnityEngine;
using MMLib;

namespace BELVOLOR
{
    /// <summary>
    /// Update popup on UICanvas/Dynamic/NormalWindow/UpdatePopup: shows UpdateManager's status,
    /// confirms an update and starts the hot-update project once the resources are current.
    /// </summary>
    public class UpdatePopup : MonoBehaviour
    {
        private string m_strVersion = string.Empty;
        private string m_strStatus = string.Empty;
        private bool m_bWaitConfirm = false;
        private bool m_bGameLoaded = false;

        void Awake()
        {
            MMSingleton<UpdateManager>.Instance.UpdateEvents += OnUpdateEvent;
        }

        void OnDestroy()
        {
            // Unsubscribes from the singleton so it does not keep calling a destroyed popup.
            MMSingleton<UpdateManager>.Instance.UpdateEvents -= OnUpdateEvent;
        }

        void OnUpdateEvent(UpdatingEventArgs args)
        {
            // Local_Pre_1 .. Local_Pre_10 follow UpdateStatus in order: {0} message, {1} done, {2} total, {3} percent.
            ulong percent = args.TotalSize > 0 ? args.NowSize * 100 / args.TotalSize : 0;
            // The text key is the status position plus one, so UPDATING, which is 3, reads
            // Local_Pre_4. With NowSize 512 and TotalSize 2048 the percent is 25, and a zero total
            // gives 0.
            string text = LocalizationHelper.FormatString("Local_Pre_" + ((int)args.Status + 1), args.Msg, args.NowSize, args.TotalSize, percent);
            if (args.Status == UpdateStatus.GET_CUR_VERSION)
            {
                m_strVersion = text;
            }
            else
            {
                m_strStatus = text;
            }
            m_bWaitConfirm = args.Status == UpdateStatus.HAVE_UPDATE;
            // m_bGameLoaded keeps the load to one call even if both NO_UPDATE and UPDATE_FINISH
            // arrive.
            if ((args.Status == UpdateStatus.NO_UPDATE || args.Status == UpdateStatus.UPDATE_FINISH) && !m_bGameLoaded)
            {
                m_bGameLoaded = true;
                MMLogger.Log("UpdatePopup: resources current, loading the hot-update project");
                GameMainUnity.Instance.LoadHotUpdateProject();
            }
        }

        void OnGUI()
        {
            int h = Screen.height / 9;
            GUI.Label(new Rect(50, h * 3, Screen.width - 100, h - 10), m_strVersion);
            GUI.Label(new Rect(50, h * 4, Screen.width - 100, h - 10), m_strStatus);
            // The flag is cleared before StartUpdating, so the button is gone on the next frame.
            if (m_bWaitConfirm && GUI.Button(new Rect(Screen.width / 2 - 150, h * 5, 300, h - 10), LocalizationHelper.FormatString("Local_Pre_13")))
            {
                m_bWaitConfirm = false;
                MMSingleton<UpdateManager>.Instance.StartUpdating();
            }
        }
    }
}
