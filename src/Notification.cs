using UnityEngine;
using System.Collections;

/// <summary>
/// Notifications are implemented very much like keyboard keys. They have a sender that acts like the 
/// character you typed and name that acts like the actual key that you pressed. They are useful
/// in library development because they can be used to create an API language as strings. They
/// lack a more sophisticated format, such as ActionScript 3.0 events have.
/// </summary>
internal class Notification
{
    /// <summary>
    /// The sender of this notification.
    /// </summary>
    public Component sender;
    /// <summary>
    /// The name that identifies this notification.
    /// </summary>
    public string name;
    /// <summary>
    /// The notification data.
    /// </summary>
    public Hashtable data;

    /// <summary>
    /// Sender and name only. data stays null, so handlers must check it before indexing.
    /// </summary>
    public Notification(Component aSender, string aName)
    {
        sender = aSender;
        name = aName;
    }

    /// <summary>
    /// Stores the given Hashtable reference, so later changes by the sender are visible to
    /// handlers.
    /// </summary>
    public Notification(Component aSender, string aName, Hashtable aData)
    {
        sender = aSender;
        name = aName;
        data = aData;
    }
}
