/*
 * Base for objects that move along TrackManager paths using dist (distance along the path) and
 * offset (sideways). Start picks the path whose root is initialPath and then calls TrackStart.
 * Update wraps dist, may switch paths at a branch, calls UpdateTrack, and then, unless disable is
 * set, places the transform offset along the tangent's perpendicular, keeping y.
 */
using UnityEngine;

public class TrackThing : MonoBehaviour {
	public float dist;
	public float offset;
	public TrackManager track;
	public TrackManager.Path currentPath;
	public Transform initialPath;
	protected float trackwidth = 32.5f;
	protected bool disable;
	void Start () {
		foreach(var p in track.paths) {
			if(p.root == initialPath)
				currentPath = p;
		}
		TrackStart();
	}

	public virtual void UpdateTrack() {
	}

	public virtual void TrackStart() {
	}

	public virtual void Switch(SplineInterpolator.TransformRotation from, SplineInterpolator.TransformRotation to) {
	}
	int numSwitches;
	float accruedSwitchesTime;

	// Update is called once per frame
	void Update () {
		accruedSwitchesTime += Time.deltaTime;
		dist = (dist%currentPath.sc.RealLen + currentPath.sc.RealLen)%currentPath.sc.RealLen;
		var branch = currentPath.si.GetBranchIfExist(dist, currentPath.sc.RealLen);
		var branchBehind = currentPath.si.GetBranchBehindIfExist(dist, currentPath.sc.RealLen);

		if(branch.Node != null || branchBehind.Node != null) {
			// When both exist, the branch behind is used.
			var useBranch = branchBehind.Node == null ? branch : branchBehind;

			// Switching needs the object at the edge, within the node's radius, and on the side
			// the node's dir names.
			if(Mathf.Abs(offset) >= trackwidth && Vector3.Distance(useBranch.Node.gameObject.transform.position, gameObject.transform.position) <= useBranch.Node.radius) {
				if((offset > 0 && useBranch.Node.dir == PathNode.Direction.Left) || (offset < 0 && useBranch.Node.dir == PathNode.Direction.Right)) {
					foreach(var p in track.paths) {
						if(p.root == useBranch.Node.alternatePathRoot.transform) {
							foreach(var node in p.si.mNodes) {
								if(node.gameObject == useBranch.Node.alternatePathNode) {
									// Carries the distance past the branch onto the other path,
									// then projects the current position onto it for a sideways
									// offset and trims dist by the forward gap, keeping the world
									// position.
									float distFrom0 = currentPath.si.DistToReal(useBranch.Len, currentPath.sc.Len);
									float distThroughSection = dist - distFrom0;
									float nextDistFrom0 = p.si.DistToReal(node.Len, p.sc.Len);
									float nextFullDist = nextDistFrom0 + distThroughSection;
									SplineInterpolator.TransformRotation curPos = currentPath.si.GetReparametrized(dist, currentPath.sc.RealLen);
									SplineInterpolator.TransformRotation nextPos = p.si.GetReparametrized(nextFullDist, p.sc.RealLen);
									Vector3 projected = Vector3.Cross(nextPos.tangent, Vector3.up).normalized;
									float offset1 = Vector3.Dot(transform.position - nextPos.pos, projected);
									Vector3 nextOffsetPoint = nextPos.pos + projected * offset1;
									float forwardOffset = Vector3.Dot(nextOffsetPoint - transform.position, nextPos.tangent);
									nextFullDist -= forwardOffset;
									nextPos = p.si.GetReparametrized(nextFullDist, p.sc.RealLen);
									// The switch happens only if the projected offset lies within
									// the new path's width.
									if(Mathf.Abs(offset1) < trackwidth) {
										Switch(curPos, nextPos);
										currentPath = p;
										dist = nextFullDist;
										offset = offset1;

									}
									break;
								}
							}
							break;
						}
					}
				}
			}
		}

		// Wraps again, because dist from a switch may fall outside the new length.
		dist = (dist%currentPath.sc.RealLen + currentPath.sc.RealLen)%currentPath.sc.RealLen;

		UpdateTrack();

		if(disable)
			return;
		SplineInterpolator.TransformRotation next = currentPath.si.GetReparametrized(dist, currentPath.sc.RealLen);
		// Side vector is tangent × up, and y stays unchanged.
		Vector3 offsetPoint = next.pos + Vector3.Cross(next.tangent, Vector3.up).normalized * offset;
		offsetPoint.y = transform.position.y;
		transform.position = offsetPoint;
	}
}
