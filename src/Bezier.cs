/*
 * Evaluates quadratic, cubic and Catmull-Rom curves in 3D. In each class, Interp returns the point
 * at parameter t and Velocity returns its derivative. GizmoDraw combines them to draw the curve as
 * 20 straight segments, plus a blue tangent line at t.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using Parse;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class QuadBez {
	public Vector3 st;
	public Vector3 en;
	public Vector3 ctrl;
	
	public QuadBez(Vector3 st, Vector3 en, Vector3 ctrl)
	{
		this.st = st;
		this.en = en;
		this.ctrl = ctrl;
	}

	public Vector3 Interp(float t) {
		float i = 1 - t;
		// Quadratic Bernstein form; at t = 0.5 the weights are 0.25, 0.5 and 0.25, so the curve
		// bends toward ctrl without passing through it.
		return i*i*st + 2*i*t*ctrl + t*t*en;
	}

	public Vector3 Velocity(float t) {
		// Expanded derivative of Interp, equal to 2(1-t)(ctrl-st) + 2t(en-ctrl); at t = 0 it
		// points from st toward ctrl.
		return (2 * st - 4 * ctrl + 2 * en) * t + 2 * ctrl - 2 * st;
	}
	
	public void GizmoDraw(float t) {
		Gizmos.color = Color.red;
		Gizmos.DrawLine (st, ctrl);
		Gizmos.DrawLine (ctrl, en);
		
		Gizmos.color = Color.white;
		Vector3 prev = st;
		for (int i = 1; i <= 20; ++i) {
			float t2 = i/20f;
			Vector3 pt = Interp(t2);
			Gizmos.DrawLine (pt, prev);
			prev = pt;
		}
		
		Gizmos.color = Color.blue;
		Vector3 pos = Interp(t);
		Gizmos.DrawLine (pos, pos + Velocity(t));
	}
}

[Serializable]
[DataContract]
public class CubicBez {
	public Vector3 st;
	public Vector3 en;
	public Vector3 ctrl1;
	public Vector3 ctrl2;
	
	public CubicBez(Vector3 st, Vector3 en, Vector3 ctrl1, Vector3 ctrl2){
		this.st = st;
		this.en = en;
		this.ctrl1 = ctrl1;
		this.ctrl2 = ctrl2;
	}
	
	public Vector3 Interp(float t) {
		float i = 1 - t;
		// The weights (1-t)^3, 3(1-t)^2 t, 3(1-t)t^2 and t^3 sum to 1, so t = 0 gives st and t = 1
		// gives en.
		return i*i*i*st + 3*i*i*t*ctrl1 + 3*i*t*t*ctrl2 + t*t*t*en;
	}
	
	public Vector3 Velocity(float t) {
		return (-3*st + 9*ctrl1 - 9*ctrl2 + 3*en) * t*t +
			(6*st - 12*ctrl1 + 6*ctrl2) * t +
				-3*st + 3*ctrl1;
	}
	
	public void GizmoDraw(float t) {
		Gizmos.color = Color.red;
		Gizmos.DrawLine (st, ctrl1);
		Gizmos.DrawLine (ctrl2, en);
		
		Gizmos.color = Color.white;
		Vector3 prev = st;
		for (int i = 1; i <= 20; ++i) {
			float t2 = i/20f;
			Vector3 pt = Interp(t2);
			Gizmos.DrawLine (pt, prev);
			prev = pt;
		}
		
		Gizmos.color = Color.blue;
		Vector3 pos = Interp(t);
		Gizmos.DrawLine (pos, pos + Velocity(t));
	}
}

[Serializable]
[DataContract]
public class CRSpline {
	public Vector3[] pts;
	
	public CRSpline(params Vector3[] pts) {
		this.pts = new Vector3[pts.Length];
		Array.Copy(pts,this.pts,pts.Length);
	}

	public CRSpline(params Vector2[] pts) {
		this.pts = new Vector3[pts.Length];
		for(int i = 0; i < pts.Length; i++)
		{
			// Shifts x and y by fixed offsets, flips y and places every point at z = -0.7.
			this.pts[i] = new Vector3(pts[i].x - 512, - pts[i].y + 384, -0.7f);
		}
	}
	
	public Vector3 Interp(float t) {
		// t in [0,1] is spread over pts.Length - 3 sections, so four points are the minimum. With
		// 5 points, t = 0.75 gives section 1 with u = 0.5, and t = 1 is clamped to section 1 with
		// u = 1.
		int numSections = pts.Length - 3;
		int currPt = Mathf.Min(Mathf.FloorToInt(t * (float) numSections), numSections - 1);
		float u = t * (float) numSections - (float) currPt;
		
		Vector3 a = pts[currPt];
		Vector3 b = pts[currPt + 1];
		Vector3 c = pts[currPt + 2];
		Vector3 d = pts[currPt + 3];
		
		return .5f * (
			(-a + 3f * b - 3f * c + d) * (u * u * u)
				+ (2f * a - 5f * b + 4f * c - d) * (u * u)
				+ (-a + c) * u
				+ 2f * b
				);
	}
	
	public Vector3 Velocity(float t) {
		int numSections = pts.Length - 3;
		int currPt = Mathf.Min(Mathf.FloorToInt(t * (float) numSections), numSections - 1);
		float u = t * (float) numSections - (float) currPt;
		
		Vector3 a = pts[currPt];
		Vector3 b = pts[currPt + 1];
		Vector3 c = pts[currPt + 2];
		Vector3 d = pts[currPt + 3];
		
		// Derivative with respect to the section-local u, not t, so it is not scaled by
		// numSections.
		return 1.5f * (-a + 3f * b - 3f * c + d) * (u * u)
			+ (2f * a - 5f * b + 4f * c - d) * u + .5f * c - .5f * a;
	}
	
	public void GizmoDraw(float t) {
		Gizmos.color = Color.white;
		// Interp(0) is pts[1]; the curve does not pass through the first point.
		Vector3 prev = Interp(0);
		for (int i = 1; i <= 20; ++i) {
			float t2 = i/20f;
			Vector3 pt = Interp(t2);
			Gizmos.DrawLine (pt, prev);
			prev = pt;
		}
		
		Gizmos.color = Color.blue;
		Vector3 pos = Interp(t);
		Gizmos.DrawLine (pos, pos + Velocity(t));
	}
}
