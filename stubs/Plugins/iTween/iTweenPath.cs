// Stand-in for iTween's iTweenPath: a named list of nodes that GetPath finds by name (any letter case) while the path's object is enabled.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();
	static Dictionary<string, iTweenPath> paths = new Dictionary<string, iTweenPath>();

	void OnEnable()
	{
		paths[pathName.ToLowerInvariant()] = this;
	}

	void OnDisable()
	{
		iTweenPath p;
		if (paths.TryGetValue(pathName.ToLowerInvariant(), out p) && p == this) paths.Remove(pathName.ToLowerInvariant());
	}

	public static Vector3[] GetPath(string requestedName)
	{
		iTweenPath p;
		if (requestedName != null && paths.TryGetValue(requestedName.ToLowerInvariant(), out p) && p != null) return p.nodes.ToArray();
		Debug.Log("No path with that name (" + requestedName + ") exists!");
		return null;
	}
}
