/*
 * Opens a mailto link to m_emailAddress whose body carries the player ID, device ID, the whole
 * save file and the CTNet log. Each part is escaped separately, then all are joined into one body
 * parameter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
    [RequireComponent(typeof(Button))]
    public class DebugEmailLogs : MonoBehaviour
    {
        public string m_emailAddress = "debuglogs@mail.example";

        protected void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Click);
        }

        public void Click()
        {
            EmailLogs();
        }

        string MyEscapeURL(
            string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        void EmailLogs()
        {
            string subject = MyEscapeURL("SonicBoom IDs and Logs");
            string body = MyEscapeURL(string.Format("Player ID: {0}\nDevice ID: {1}\n\n",
                ServerDispatch.SafeLocalPlayerID.ToString(), AlleLor.Utils.GetDeviceId()));
            string saveFile = MyEscapeURL("SAVE FILE: \n" + HLPropertyStore.GetSaveFileAsWholeString());
            string ctnetLog = MyEscapeURL("\nCTNet LOG: \n" + CTNet.GetLogFileAsWholeString());

            Application.OpenURL("mailto:" + m_emailAddress + "?subject=" + subject + "&body=" + body + saveFile + ctnetLog);
        }
    }
}
