using UnityEngine;

// Marks a node where the track branches: within radius of it, a thing at the track's edge on the dir side
// goes over to alternatePathNode on the path under alternatePathRoot.
public class PathNode : MonoBehaviour {
	public enum Direction { Left, Right };
	public Direction dir;
	public float radius;
	public GameObject alternatePathRoot;
	public GameObject alternatePathNode;
}
