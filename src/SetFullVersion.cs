/*
 * An empty singleton whose only behaviour comes from its Singleton base.
 */
using UnityEngine;

public class SetFullVersion : Singleton<SetFullVersion>
{
	public SetFullVersion() {
	}
}
