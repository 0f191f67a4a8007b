/*
 * Logs four constants at start-up; any key not yet stored is added with the given default and
 * saved to the cache file.
 */
using UnityEngine;

using Parse;


public class ParseConstantsTest : MonoBehaviour
{
    private void Start()
    {
        Debug.Log(ParseConstants.instance.GetInt("VKReceiverBonus", 0));
        Debug.Log(ParseConstants.instance.GetInt("VKSenderBonus", 0));

        Debug.Log(ParseConstants.instance.GetInt("Dr", 123));
        Debug.Log(ParseConstants.instance.GetFloat("Pi", 3.12f));
    }
}
