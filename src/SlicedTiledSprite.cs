/*
 * Builds a sliced sprite mesh whose center is tiled at the sprite's native size rather than
 * stretched, while the border slices keep their fixed size. Build first counts tiles per axis and
 * writes triangle indices for a grid of quads. It then computes one column of row heights and
 * their UVs (Pos, uvPos) and sweeps each row along x to emit vertices and UVs. Adjacent tiles
 * repeat a vertex position with different UVs, so each tile restarts the center slice's texture.
 * The arrays go into a new Mesh set on the MeshFilter.
 */
using UnityEngine;

public class SlicedTiledSprite : tk2dSlicedSprite
{
	public bool dontShowLeftPart = false;
	
	public override void Build () {
		// dims is in local space
		
		int centerWidth = (int)Mathf.Ceil((dimensions.x * CurrentSprite.texelSize.x - (borderLeft + borderRight) * CurrentSprite.untrimmedBoundsData[1].x) / (CurrentSprite.untrimmedBoundsData[1].x * (1.0f - borderLeft - borderRight))) + 2;
		
		// Both counts are the number of center tiles needed, rounded up so the last may be
		// partial, plus 2 for the borders. Example: borders of 0.25 each, a native width of 1 unit
		// and a width of 2.5 units give ceil((2.5 - 0.5) / 0.5) + 2 = 6, that is 4 tiles.
		int centerHeight = (int)Mathf.Ceil((dimensions.y * CurrentSprite.texelSize.y - (borderTop + borderBottom) * CurrentSprite.untrimmedBoundsData[1].y) / (CurrentSprite.untrimmedBoundsData[1].y * (1.0f - borderTop - borderBottom))) + 2;
		
		
		int numVertices = centerWidth * centerHeight * 4; 
		meshUvs = new Vector2[numVertices];
		meshVertices = new Vector3[numVertices];
		meshColors = new Color32[numVertices];
		
		// Quads per row are the left border, each tile, a zero-width seam quad between
		// neighbouring tiles, and the right border, so 2 × tiles + 1. With centerWidth 6 that is 6
		// + 3 = 9, and the index stride per vertex row is countWidth + 1.
		int countWidth = centerWidth + (centerWidth - 3 >= 0 ? centerWidth - 3 : 0); 
		int countHeight = centerHeight + (centerHeight - 3 >= 0 ? centerHeight - 3 : 0);
		
		int numIndices = countWidth * countHeight * 6; 
		meshIndices = new int[numIndices]; 
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];
		
		for (int y = 0; y < countHeight; ++y) 
		{
			int countWidth2 = countWidth;
			// With dontShowLeftPart the first quad column is skipped and the rest are packed one
			// slot left, so the unused tail of meshIndices stays zero and forms degenerate
			// triangles.
			if(dontShowLeftPart)
				countWidth2--;
			
			for (int x = 0; x < countWidth; ++x) 
			{
				int x2 = x;
				if(dontShowLeftPart)
				{
					x2=x-1;
					if(x==0)
						continue;
				}
				
				// Need to write 6 indices per rect
				// triangle 1
				meshIndices[(x2 + y*countWidth2)*6 + 0] = (x + 0) + (y + 0) * (countWidth + 1);
				meshIndices[(x2 + y*countWidth2)*6 + 1] = (x + 0) + (y + 1) * (countWidth + 1);
				meshIndices[(x2 + y*countWidth2)*6 + 2] = (x + 1) + (y + 0) * (countWidth + 1);
				// triangle 2
				meshIndices[(x2 + y*countWidth2)*6 + 3] = (x + 1) + (y + 0) * (countWidth + 1);
				meshIndices[(x2 + y*countWidth2)*6 + 4] = (x + 0) + (y + 1) * (countWidth + 1);
				meshIndices[(x2 + y*countWidth2)*6 + 5] = (x + 1) + (y + 1) * (countWidth + 1);
			}
		}
		
		float scaleFactor = CurrentSprite.texelSize.x;
		float scaleFactorY = CurrentSprite.texelSize.y;
		
		Vector3[] raw_pos = CurrentSprite.positions;
		float metaUnitWidth = raw_pos[1].x - raw_pos[0].x;
		float metaUnitHeight = raw_pos[2].y - raw_pos[0].y;
		float topHeight = borderTop * metaUnitHeight;
		float bottomHeight = borderBottom * metaUnitHeight;
		float rightWidth = borderRight * metaUnitWidth;
		float leftWidth = borderLeft * metaUnitWidth;
		float centerWidthSpace = (1.0f - borderLeft - borderRight);
		float centerHeightSpace = (1.0f - borderTop - borderBottom);
		float centerWidthMeta = centerWidthSpace * metaUnitWidth;
		float centerHeightMeta = centerHeightSpace * metaUnitHeight;
		
		
		float dimX = dimensions.x * scaleFactor;
		float dimY = dimensions.y * scaleFactorY;
		
		Vector2[] uvs = CurrentSprite.uvs;
		Vector2 uvScale = uvs[1] - uvs[0];
		Vector2 uvScaleY = uvs[2] - uvs[0];
		int idx = 0, idy = 0;
		Vector3[] Pos = new Vector3[centerHeight * 2 + 1];
		
		Pos[idx++] = new Vector3(0, 0, 0);
		for (int y = 2; y < centerHeight - 1; ++y) 
		{
			Pos[idx++] = new Vector3(0, bottomHeight + (y - 2) * centerHeightMeta, 0);
			// Once the next tile would pass into the top border, the row is clamped to dimY -
			// topHeight and the loop stops, leaving a partial last tile.
			if (bottomHeight + (y - 1) * centerHeightMeta >= dimY - topHeight) 
			{
				Pos[idx++] = new Vector3(0, dimY - topHeight, 0);
				break;
			}
			
			Pos[idx++] = new Vector3(0, bottomHeight + (y - 1) * centerHeightMeta, 0);
		}
		Pos[idx++] = new Vector3(0, dimY, 0);
		
		Vector2[] uvPos = new Vector2[centerHeight * 2 + 1];
		uvPos[idy++] = uvs[0];
		for (int y = 2; y < centerHeight - 1; ++y) 
		{
			if (bottomHeight + (y - 1) * centerHeightMeta >= dimY - topHeight) 
			{ 
				// For a partial tile the UV keeps its end at the edge of the center slice next to
				// the top border and starts earlier by the visible share; for example, percent 0.5
				// shows the half of the center slice nearest that border.
				float percent = ((dimY - topHeight) - bottomHeight - (y - 2) * centerHeightMeta) / (centerHeightMeta);
				uvPos[idy++] = uvs[0] + uvScaleY * (1.0f - borderTop) - uvScaleY * centerHeightSpace * percent;
				uvPos[idy++] = uvs[0] + uvScaleY * (1.0f - borderTop);
				break;
			}
			uvPos[idy++] = uvs[0] + uvScaleY * borderBottom; 
			uvPos[idy++] = uvs[0] + uvScaleY * (borderBottom + centerHeightSpace);
		}
		uvPos[idy++] = uvs[0] + uvScaleY;
		
		idx = 0; idy = 0;
		
		
		for (int y = 0; y < centerHeight + 1; ++y) 
		{
			meshVertices[idx++] = Pos[y];
			
			for (int x = 2; x < centerWidth; ++x) 
			{
				meshVertices[idx++] = Pos[y] + new Vector3(leftWidth + (x - 2) * centerWidthMeta, 0, 0);
				if (leftWidth + (x - 1) * centerWidthMeta >= dimX - rightWidth) 
				{
					meshVertices[idx++] = Pos[y] + new Vector3(dimX - rightWidth, 0, 0);
					break;
				}
				meshVertices[idx++] = Pos[y] + new Vector3(leftWidth + (x - 1) * centerWidthMeta, 0, 0);
			}
			meshVertices[idx++] = Pos[y] + new Vector3(dimX, 0, 0);
			
			meshUvs[idy++] = uvPos[y];
			for (int x = 2; x < centerWidth; ++x) 
			{
				if (leftWidth + (x - 1) * centerWidthMeta >= dimX - rightWidth) 
				{ // partially display, across 2 bounds
					float percent = ((dimX - rightWidth) - leftWidth - (x - 2) * centerWidthMeta) / (centerWidthMeta);
					meshUvs[idy++] = uvPos[y] + uvScale * (1.0f - borderRight) - uvScale * centerWidthSpace  * percent;
					meshUvs[idy++] = uvPos[y] + uvScale * (1.0f - borderRight); 
					break;
				}
				
				meshUvs[idy++] = uvPos[y] + uvScale  * borderLeft; 
				meshUvs[idy++] = uvPos[y] + uvScale * (borderLeft + centerWidthSpace);
			}
			meshUvs[idy++] = uvPos[y] + uvScale;
		}
		// Positions are built unscaled and multiplied by the sprite's scale only here, after all
		// clamping.
		for (int i = 0; i < numVertices; ++i)
			meshVertices[i] = Vector3.Scale(meshVertices[i], scale);
		
		tk2dSpriteGeomGen.SetSpriteColors(meshColors, 0, numVertices, _color, collectionInst.premultipliedAlpha);
		
		Mesh mesh = new Mesh();
		mesh.vertices = meshVertices;
		mesh.uv = meshUvs;
		mesh.colors32 = meshColors;
		mesh.triangles= meshIndices;
		mesh.RecalculateBounds();

		// Assign to meshfilter
		GetComponent<MeshFilter>().mesh = mesh;
	}
}
