/*
 * Places a marker where a path, given as a spline's point list, first crosses a frame drawn inside
 * the camera's visible area, and turns its arrow along that path. Init stores the spline and
 * builds the frame from the main camera's orthographic size and the screen size, assuming the view
 * is centred on the world origin. It then walks the points pair by pair, using SegmentsIntersects
 * to find the first crossing and SegmentsIntersectionPoint to place the marker there. SetAlpha
 * fades both sprites together.
 */
using UnityEngine;
using System;

internal class AttackMarker : BaseBehaviour
{
    public tk2dSprite sprite;
    public tk2dSprite arrow;
    /// <summary>
    /// Init rotates only this transform's z angle; sprite and arrow are touched only by SetAlpha.
    /// </summary>
    public Transform arrowTransform;
    public Vector3 offset = new Vector3(0,0);
    /// <summary>
    /// Set by Init. Init, Y and X all index pts[0] and pts[1], so the spline needs at least two
    /// points.
    /// </summary>
    private BSpline spline;
    
    /// <summary>
    /// Returns a*px + b*py + c for the line through the two points: zero on the line, with the sign
    /// giving the side. The magnitude is the distance times the segment length. For the line
    /// (0,0)-(2,0) and the point (1,3): a = 0, b = -2, c = 0, so d = -6.
    /// </summary>
    float DistancePointToLine(float lx1, float ly1, float lx2, float ly2, float px, float py)
    {
        float a = ly2 - ly1;
        float b = lx1 - lx2;
        float c = lx1*(ly1 - ly2) + ly1*(lx2 - lx1);
        
        float d = a*px + b*py + c;
        
        return d;
    }
    
    /// <summary>
    /// Counts only a proper crossing: each segment's endpoints must lie strictly on opposite sides
    /// of the other's line. Touching, ending on the other segment, or being collinear gives a zero
    /// product and returns false.
    /// </summary>
    bool SegmentsIntersects(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        Vector3 p = new Vector3(p2.x - p1.x, p2.y - p1.y, 0);
        Vector3 q = new Vector3(p4.x - p3.x, p4.y - p3.y, 0);
    
        float f1 = DistancePointToLine(p3.x, p3.y, p4.x, p4.y, p1.x, p1.y);
        float f2 = DistancePointToLine(p3.x, p3.y, p4.x, p4.y, p2.x, p2.y);
        
        float f3 = DistancePointToLine(p1.x, p1.y, p2.x, p2.y, p3.x, p3.y);
        float f4 = DistancePointToLine(p1.x, p1.y, p2.x, p2.y, p4.x, p4.y);
        
        if(f1*f2 >= 0)
            return false;
        
        if(f3*f4 >= 0)
            return false;
    
        return true;
    }
    
    /// <summary>
    /// Call only after SegmentsIntersects is true; then f1 and f2 have opposite signs and the
    /// denominator is non-zero. f1 and f2 share one scale factor, so their ratio gives how far
    /// along p1→p2 the line p3-p4 is crossed. For f1 = 2 and f2 = -6, k = 0.25, and the result is
    /// p1 + 0.25·(p2 - p1).
    /// </summary>
    Vector3 SegmentsIntersectionPoint(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        Vector3 p = new Vector3(p2.x - p1.x, p2.y - p1.y, 0);
        
        float f1 = DistancePointToLine(p3.x, p3.y, p4.x, p4.y, p1.x, p1.y);
        float f2 = DistancePointToLine(p3.x, p3.y, p4.x, p4.y, p2.x, p2.y);
        
        float f3 = DistancePointToLine(p1.x, p1.y, p2.x, p2.y, p3.x, p3.y);
        float f4 = DistancePointToLine(p1.x, p1.y, p2.x, p2.y, p4.x, p4.y);
        
        
        float k = Mathf.Abs(f1)/(Mathf.Abs(f1)+Mathf.Abs(f2));
        
        // z is forced to 0 whatever the inputs' z values are.
        Vector3 res = new Vector3(p1.x, p1.y, 0);
        res += p*k;
        
        return res;
    }

    public void Init(BSpline _spline)
    {
        spline = _spline;
        
        // World units per screen pixel. For orthographicSize 384 and Screen.height 768, scale is
        // 1, so the view's half-width in world units is Screen.width/2.
        float scale = Camera.main.orthographicSize*2/Screen.height;
        
        // The insets are subtracted directly in world units from the view's half-extents. The top
        // edge is raised to top between left2 and right2, with shoulders at top_x on the left and
        // top_x_ on the right.
        float top = Camera.main.orthographicSize - 90;
        float top_x = Camera.main.orthographicSize - 150;
        float top_x_ = Camera.main.orthographicSize - 130;
        float bottom = -Camera.main.orthographicSize + 150;
        
        float left = -Screen.width*scale/2 + 50;
        float left2 = -Screen.width*scale/2 + 150;
        float right = Screen.width*scale/2 - 50;
        float right2 = Screen.width*scale/2 - 130;
        
        // Together the eight edges tested below close one outline:
        // tl→tl_x→tl_→tr_→tr→tr_x→br→bl→tl.
        Vector3 tl = new Vector3(left, top_x, 0);
        Vector3 tl_x = new Vector3(left2, top_x, 0);
        Vector3 tl_ = new Vector3(left2, top, 0);
        Vector3 tr_x = new Vector3(right, top_x_, 0);
        Vector3 tr = new Vector3(right2, top_x_, 0);
        Vector3 tr_ = new Vector3(right2, top, 0);
        Vector3 bl = new Vector3(left, bottom, 0);
        Vector3 br = new Vector3(right, bottom, 0);
        
        float tmpX = spline.pts[0].x;
        float tmpY = spline.pts[0].y;
        float tmpX2 = spline.pts[1].x;
        float tmpY2 = spline.pts[1].y;
        
        // If no segment crosses the frame, the marker stays at the first point without the y
        // shift, and the arrow keeps its previous rotation.
        Vector3 p = new Vector3();
        p = spline.pts[0];
        
        // The first spline segment, in point order, that crosses any frame edge wins. Within a
        // segment, edges are tested in the fixed order below, and break ends the scan.
        for(int i = 0;i<spline.pts.Length - 1;i++)
        {
            // Each branch repeats the same steps for one frame edge: place p at the crossing,
            // shift its y, rotate the arrow from the segment's slope, then stop.
            if(SegmentsIntersects(spline.pts[i], spline.pts[i + 1], tl, tl_x))
            {
                p = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], tl, tl_x);
                p.y += 2000;
                // A vertical segment divides by zero, giving ±infinity, and Atan of that is ±90°.
                // Example: (10,0)→(0,10) has slope -1, giving -45°, and x falls, so a stays -45.
                // (0,0)→(10,10) gives 45 + 180 = 225.
                float curve = (spline.pts[i + 1].y - spline.pts[i].y)/(spline.pts[i + 1].x - spline.pts[i].x);
                float a = (float)Math.Atan(curve) * 180.0f / Mathf.PI;
                // Atan only covers -90..90, which loses the direction of travel. Adding 180 for
                // left-to-right and vertical segments makes the arrow tell the two directions apart.
                if(spline.pts[i + 1].x >= spline.pts[i].x)
                    a += 180;
                    
                // Quaternion is a struct, so the edited copy must be assigned back to take effect.
                Quaternion q = arrowTransform.localRotation;
                q.eulerAngles = new Vector3(0, 0, a);
                arrowTransform.localRotation = q;
                
                break;
            }
            else if(SegmentsIntersects(spline.pts[i], spline.pts[i + 1], tl_x, tl_))
            {
                p = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], tl_x, tl_);
                p.y += 2000;
                float curve = (spline.pts[i + 1].y - spline.pts[i].y)/(spline.pts[i + 1].x - spline.pts[i].x);
                float a = (float)Math.Atan(curve) * 180.0f / Mathf.PI;
                if(spline.pts[i + 1].x >= spline.pts[i].x)
                    a += 180;
                    
                Quaternion q = arrowTransform.localRotation;
                q.eulerAngles = new Vector3(0, 0, a);
                arrowTransform.localRotation = q;
                
                break;
            }
            else if(SegmentsIntersects(spline.pts[i], spline.pts[i + 1], tl_, tr_))
            {
                p = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], tl_, tr_);
                p.y += 2000;
                float curve = (spline.pts[i + 1].y - spline.pts[i].y)/(spline.pts[i + 1].x - spline.pts[i].x);
                float a = (float)Math.Atan(curve) * 180.0f / Mathf.PI;
                if(spline.pts[i + 1].x >= spline.pts[i].x)
                    a += 180;
                    
                Quaternion q = arrowTransform.localRotation;
                q.eulerAngles = new Vector3(0, 0, a);
                arrowTransform.localRotation = q;
                
                break;
            }
            else if(SegmentsIntersects(spline.pts[i], spline.pts[i + 1], tr_, tr))
            {
                p = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], tr_, tr);
                p.y += 2000;
                float curve = (spline.pts[i + 1].y - spline.pts[i].y)/(spline.pts[i + 1].x - spline.pts[i].x);
                float a = (float)Math.Atan(curve) * 180.0f / Mathf.PI;
                if(spline.pts[i + 1].x >= spline.pts[i].x)
                    a += 180;
                    
                Quaternion q = arrowTransform.localRotation;
                q.eulerAngles = new Vector3(0, 0, a);
                arrowTransform.localRotation = q;
                
                break;
            }
            else if(SegmentsIntersects(spline.pts[i], spline.pts[i + 1], tr, tr_x))
            {
                p = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], tr, tr_x);
                p.y += 2000;
                float curve = (spline.pts[i + 1].y - spline.pts[i].y)/(spline.pts[i + 1].x - spline.pts[i].x);
                float a = (float)Math.Atan(curve) * 180.0f / Mathf.PI;
                if(spline.pts[i + 1].x >= spline.pts[i].x)
                    a += 180;
                    
                Quaternion q = arrowTransform.localRotation;
                q.eulerAngles = new Vector3(0, 0, a);
                arrowTransform.localRotation = q;
                
                break;
            }
            else if(SegmentsIntersects(spline.pts[i], spline.pts[i + 1], bl, br))
            {
                p = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], bl, br);
                p.y += 2000;
                float curve = (spline.pts[i + 1].y - spline.pts[i].y)/(spline.pts[i + 1].x - spline.pts[i].x);
                float a = (float)Math.Atan(curve) * 180.0f / Mathf.PI;
                if(spline.pts[i + 1].x >= spline.pts[i].x)
                    a += 180;
                    
                Quaternion q = arrowTransform.localRotation;
                q.eulerAngles = new Vector3(0, 0, a);
                arrowTransform.localRotation = q;
                
                break;
            }
            else if(SegmentsIntersects(spline.pts[i], spline.pts[i + 1], tl, bl))
            {
                p = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], tl, bl);
                p.y += 2000;
                float curve = (spline.pts[i + 1].y - spline.pts[i].y)/(spline.pts[i + 1].x - spline.pts[i].x);
                float a = (float)Math.Atan(curve) * 180.0f / Mathf.PI;
                if(spline.pts[i + 1].x >= spline.pts[i].x)
                    a += 180;
                    
                Quaternion q = arrowTransform.localRotation;
                q.eulerAngles = new Vector3(0, 0, a);
                arrowTransform.localRotation = q;
                
                break;
            }
            else if(SegmentsIntersects(spline.pts[i], spline.pts[i + 1], tr_x, br))
            {
                p = SegmentsIntersectionPoint(spline.pts[i], spline.pts[i + 1], tr_x, br);
                p.y += 2000;
                float curve = (spline.pts[i + 1].y - spline.pts[i].y)/(spline.pts[i + 1].x - spline.pts[i].x);
                float a = (float)Math.Atan(curve) * 180.0f / Mathf.PI;
                if(spline.pts[i + 1].x >= spline.pts[i].x)
                    a += 180;
                    
                Quaternion q = arrowTransform.localRotation;
                q.eulerAngles = new Vector3(0, 0, a);
                arrowTransform.localRotation = q;
                
                break;
            }
        }
    
        // Sets the world position, either to the crossing found or to the fallback first point.
        cachedTransform.position = p;
    }
    
    /// <summary>
    /// Evaluates the straight line through the first two spline points at x. For points (0,0) and
    /// (2,4), Y(1) = 2. A vertical first segment divides by zero.
    /// </summary>
    float Y(float x)
    {
        float tmpX = spline.pts[0].x;
        float tmpY = spline.pts[0].y;
        float tmpX2 = spline.pts[1].x;
        float tmpY2 = spline.pts[1].y;
        
        float y1 = (tmpY2 - tmpY)/(tmpX2 - tmpX)*(x - tmpX) + tmpY;
        return y1;
    }
    
    /// <summary>
    /// Inverse of Y on the same line: for points (0,0) and (2,4), X(2) = 1. A horizontal first
    /// segment divides by zero.
    /// </summary>
    float X(float y)
    {
        float tmpX = spline.pts[0].x;
        float tmpY = spline.pts[0].y;
        float tmpX2 = spline.pts[1].x;
        float tmpY2 = spline.pts[1].y;
        
        float x1 = (y - tmpY)/(tmpY2 - tmpY)*(tmpX2 - tmpX) + tmpX;
        return x1;
    }
    
    /// <summary>
    /// Applies one alpha to both sprites so the marker and its arrow fade as one.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        sprite.SetAlpha(alpha);
        arrow.SetAlpha(alpha);
    }
}
