// The lengths of one path's loop: Len along the chords between its nodes, RealLen along the curve.
public class SplineController {
	public float Len;
	public float RealLen;
}
