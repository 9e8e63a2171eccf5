using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// A closed Catmull-Rom spline through the nodes of one path, parametrised by chord length: a node's Len is
// the straight distance from the first node, summed node to node. Distances along the curve itself, as
// things on the track keep them, are arc lengths.
public class SplineInterpolator {
	public class SplineNode {
		public GameObject gameObject;
		public float Len;
		public PathNode Node;
	}

	public struct TransformRotation {
		public Vector3 pos;
		public Vector3 tangent;
	}

	public List<SplineNode> mNodes = new List<SplineNode>();
	float chordLen;
	// The curve sampled evenly in chord length, with the arc length up to each sample.
	List<float> chord = new List<float>();
	List<float> arc = new List<float>();
	const int samplesPerNode = 16;

	public SplineInterpolator(Transform root, SplineController sc) {
		foreach(Transform child in root) {
			if(mNodes.Count > 0)
				chordLen += Vector3.Distance(Point(mNodes.Count - 1), child.position);
			mNodes.Add(new SplineNode { gameObject = child.gameObject, Len = chordLen, Node = child.GetComponent<PathNode>() });
		}
		chordLen += Vector3.Distance(Point(mNodes.Count - 1), Point(0));
		int samples = mNodes.Count * samplesPerNode;
		Vector3 last = Point(0);
		for(int i = 0; i <= samples; i++) {
			chord.Add(chordLen * i / samples);
			Vector3 next = At(chord[i]);
			arc.Add(i == 0 ? 0 : arc[i - 1] + Vector3.Distance(last, next));
			last = next;
		}
		sc.Len = chordLen;
		sc.RealLen = arc[samples];
	}

	static float Wrap(float value, float loop) {
		return (value % loop + loop) % loop;
	}

	int Index(int i) {
		return (i % mNodes.Count + mNodes.Count) % mNodes.Count;
	}

	Vector3 Point(int i) {
		return mNodes[Index(i)].gameObject.transform.position;
	}

	// The chord parameter of node i, counting whole loops for i outside the nodes.
	float Knot(int i) {
		return mNodes[Index(i)].Len + (i - Index(i)) / mNodes.Count * chordLen;
	}

	Vector3 At(float t) {
		t = Wrap(t, chordLen);
		int i = mNodes.FindLastIndex(n => n.Len <= t);
		float h = Knot(i + 1) - Knot(i), u = (t - Knot(i)) / h;
		Vector3 m0 = (Point(i + 1) - Point(i - 1)) * (h / (Knot(i + 1) - Knot(i - 1)));
		Vector3 m1 = (Point(i + 2) - Point(i)) * (h / (Knot(i + 2) - Knot(i)));
		return Point(i) * (2*u*u*u - 3*u*u + 1) + m0 * (u*u*u - 2*u*u + u) + Point(i + 1) * (-2*u*u*u + 3*u*u) + m1 * (u*u*u - u*u);
	}

	// Reads value off one list of samples and gives the matching value of the other.
	static float Map(List<float> from, List<float> to, float value) {
		int i = from.BinarySearch(value);
		i = System.Math.Clamp(i < 0 ? ~i - 1 : i, 0, from.Count - 2);
		return Mathf.Lerp(to[i], to[i + 1], (value - from[i]) / (from[i + 1] - from[i]));
	}

	public float DistToReal(float len, float totalLen) {
		return Map(chord, arc, Wrap(len, totalLen));
	}

	// The point at arc length dist, wrapped into the loop, with the direction of increasing dist.
	public TransformRotation GetReparametrized(float dist, float realLen) {
		float t = Map(arc, chord, Wrap(dist, realLen));
		return new TransformRotation { pos = At(t), tangent = (At(t + 0.01f) - At(t - 0.01f)).normalized };
	}

	// The first node ahead of dist.
	public SplineNode GetBranchIfExist(float dist, float realLen) {
		dist = Wrap(dist, realLen);
		return mNodes.FirstOrDefault(n => DistToReal(n.Len, chordLen) > dist) ?? mNodes[0];
	}

	// The last node at or behind dist.
	public SplineNode GetBranchBehindIfExist(float dist, float realLen) {
		dist = Wrap(dist, realLen);
		return mNodes.Last(n => DistToReal(n.Len, chordLen) <= dist);
	}
}
