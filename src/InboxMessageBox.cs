/*
 * Component that only stores a message title and a message body as text.
 */
using UnityEngine;

public class InboxMessageBox : MonoBehaviour {
    public string MessageTitle { get; set; }

    public string MessageBody { get; set; }
}
