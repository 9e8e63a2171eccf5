using UnityEngine;
using System.Collections.Generic;

public class TrackManager : MonoBehaviour {
	public class Path {
		public Transform root;
		public SplineInterpolator si;
		public SplineController sc;
	}

	public List<Path> paths = new List<Path>();

	// Each child is the root of one looping path, its children the path's nodes in order.
	void Awake () {
		foreach(Transform root in transform) {
			var sc = new SplineController();
			paths.Add(new Path { root = root, si = new SplineInterpolator(root, sc), sc = sc });
		}
	}
}
