/*
 * Holds a disconnect's error id (default -1) and info text (default empty), and a message as an
 * integer id with its raw bytes.
 */
namespace MMLib.Network
{
    public class DisconnectEventArgs : System.EventArgs
    {
        public int ErrorId;
        public string ErrorInfo;

        public DisconnectEventArgs(string info = "", int errorId = -1)
        {
            this.ErrorInfo = info;
            this.ErrorId = errorId;
        }
    }

    public class MessageData
    {        
        public int MsgId;
        public System.Byte[] MsgData;
    }    
}
