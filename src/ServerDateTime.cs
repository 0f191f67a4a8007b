/*
 * Returns the current date and time from the device's local clock, with no network request.
 */
using UnityEngine;
using System;

public class ServerDateTime : MonoBehaviour
{
static public DateTime GetDateFromServer ()
{
	
	return DateTime.Now;
}
}
