/*
 * Returns the largest half-size along X or Y among the listed renderers, taken from their
 * world-space bounds extents; both results start at 0, so an empty list gives 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class BoundsCalculater : BaseBehaviour
{
    public List<Renderer> elements = new List<Renderer>();

    public float GetBoundsX()
    {
        float boundsX = 0;
        // Unlike GetBoundsY, this counts renderers whose object is inactive or whose renderer is
        // disabled.
        foreach (var element in elements)
        {
            var el = element.bounds.extents.x;
            if (boundsX < el)
            {
                boundsX = el;
            }
        }
        return boundsX;
    }

    public float GetBoundsY()
    {
        float boundsY = 0;
        foreach (var element in elements)
        {
            if (!element.gameObject.activeSelf
                || !element.enabled)
            {
                continue;
            }

            var el = element.bounds.extents.y;
            if (boundsY < el)
            {
                boundsY = el;
            }
        }
        return boundsY;
    }
}
