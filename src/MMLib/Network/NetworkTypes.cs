/*
 * Callback shapes for connecting, disconnecting and each received message's id and bytes.
 */
namespace MMLib.Network
{
    public delegate void ConnectedEventHandler(object sender, System.EventArgs e);

    public delegate void DisconnectedEventHandler(object sender, DisconnectEventArgs e);

    public delegate void NetMsgHandler(int msgId, byte[] msgData);
}
