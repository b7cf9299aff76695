/*
 * Draws a thick, textured 2D polyline in pixel coordinates with immediate-mode GL, turning each
 * point into two vertices offset along a normal. The constructor stores the points and calls
 * calculateData, which caches a normal and a texture u-coordinate for every point in the chosen
 * mode. render only reads those caches, so updatePoints must be called after the points or the
 * offset change. render binds the material and a pixel matrix, sends every segment into one
 * triangle strip, then restores the matrix.
 */
using System;
using UnityEngine;

namespace MeldeMex
{

public class LineRenderer2D
{
	public LineRenderer2D(Vector2[] points, float width, Material material, LineRenderMode renderMode = LineRenderMode.Strip)
	{ 
		// Normals need at least one neighbour, so fewer than two points throws.
		if(points.Length < 2)
		{
			throw(new Exception("You need at least 2 points to draw a line"));
		}
		
		mPoints = points;
		mLineWidth = width;
		mMaterial = material;
		mRenderMode = renderMode;
	
		calculateData();
	}

	public void render()
	{
		beginDrawLine();
		switch(mRenderMode)
		{			
		case LineRenderMode.Strip:
			{
				int numSegments = mPoints.Length - 1;
				for(int i = 0; i < numSegments; i++)
				{
					// Each segment ends on the same point and normal as the next one begins, so
					// the repeated vertex pair only adds zero-area triangles and the band stays
					// joined.
					drawSegment(mPoints[i], mPoints[i + 1], mNormals[i], mNormals[i + 1], mTexCoords[i], mTexCoords[i + 1], mLineWidth);
				}
			}
			break;
		case LineRenderMode.Lines:
			{
				int numSegments = mPoints.Length - 1;
				for(int i = 0; i < numSegments; i++)
				{
					// Lines mode uses the segment's own perpendicular at both ends instead of the
					// cached normals, giving square segment ends.
					Vector2 normal = (mPoints[i + 1] - mPoints[i]).normalized;
					normal = new Vector2(-normal.y, normal.x);
					drawSegment(mPoints[i], mPoints[i + 1], normal, normal, mTexCoords[i], mTexCoords[i + 1], mLineWidth);
				}
			}
			break;
		case LineRenderMode.Loop:
			{
				int numSegments = mPoints.Length;
				for(int i = 0; i < numSegments - 1; i++)
				{
					drawSegment(mPoints[i], mPoints[(i + 1) % numSegments], mNormals[i], mNormals[(i + 1) % numSegments], mTexCoords[i], mTexCoords[(i + 1) % numSegments], mLineWidth);
				}
				
				int lastPoint = numSegments - 1;
				// The closing segment uses the first coordinate plus 1 so the texture runs on
				// instead of jumping back. With 4 points and offset 0, it runs from 0.75 to 1.0.
				drawSegment(mPoints[lastPoint], mPoints[0],  mNormals[lastPoint], mNormals[0], mTexCoords[lastPoint], mTexCoords[0] + 1.0f, mLineWidth);
			}
			break;
		}
		endDrawLine();
	}
	
	private void calculateData()
	{

		switch(mRenderMode)
		{
		case LineRenderMode.Strip:
		case LineRenderMode.Lines:		
			{
				mNormals = new Vector2[mPoints.Length];
				mTexCoords = new float[mPoints.Length];
												
				// First point - start
				Vector2 normal = (mPoints[1] - mPoints[0]).normalized;
				// Rotating the direction by 90 degrees as (-y, x) gives the normal, so (1,0)
				// becomes (0,1). Two equal neighbouring points normalise to a zero vector, which
				// gives zero width at that point.
				mNormals[0] = new Vector2(-normal.y, normal.x);
				// The first point takes the offset alone and the last point the offset plus 1,
				// so the texture coordinate rises steadily along the whole line.
				mTexCoords[0] = mTexCoordOffset;
				
				// Middle Points - average the segment before and after
				int numPoints = mPoints.Length - 1;
				for(int i = 1;i < numPoints; i++)
				{
					Vector2 p0 = mPoints[i - 1];
					Vector2 p2 = mPoints[i + 1];
					Vector2 tangent = (p2 - p0).normalized;
					
					mNormals[i] = new Vector2(-tangent.y, tangent.x);
					// With 5 points, numPoints is 4, so the coordinates are 0, 0.25, 0.5, 0.75
					// and, at the end, 1.
					mTexCoords[i] = mTexCoordOffset + (float)i / (float)numPoints;
				}
				
				// Final index - end of line
				int lastPointIndex = mPoints.Length - 1;
				Vector2 tangentFinal = (mPoints[lastPointIndex] - mPoints[lastPointIndex - 1]).normalized;
				mNormals[lastPointIndex] = new Vector2(-tangentFinal.y, tangentFinal.x);
				mTexCoords[lastPointIndex] = mTexCoordOffset + 1.0f;
			}
			break;
			
		case LineRenderMode.Loop:
			{
				mNormals = new Vector2[mPoints.Length];
				mTexCoords = new float[mPoints.Length];
				
				int numPoints = mPoints.Length;
				for(int i = 0; i < numPoints; i ++)
				{
					// The indices wrap, so point 0 uses the last point as its previous neighbour
					// and the last point uses point 0 as its next.
					Vector2 p0 = mPoints[(i + numPoints - 1) % numPoints];
					Vector2 p2 = mPoints[(i + 1) % numPoints];
					
					Vector2 tangent = (p2 - p0).normalized;	
					mNormals[i] = new Vector2(-tangent.y, tangent.x);
					// The loop coordinates stop short of 1; render adds 1 on the closing segment.
					mTexCoords[i] = mTexCoordOffset + (float)i / (float)numPoints;
				}
			}
			break;
		}
	}
	
	public void updatePoints()
	{
		calculateData();
	}
	
	/// <summary>
	/// This only stores the offset; the cached coordinates change at the next updatePoints.
	/// </summary>
	public void setTexCoordOffset(float texCoordOffset)
	{
		mTexCoordOffset = texCoordOffset;
	}
	
	private void beginDrawLine()
	{
		mMaterial.SetPass(0);
		GL.PushMatrix();
		// Vertices are given in screen pixels, with the origin at the bottom-left.
		GL.LoadPixelMatrix();
		GL.Begin(GL.TRIANGLE_STRIP);
	}
	
	private void endDrawLine()
	{
		GL.End();
		GL.PopMatrix();
	}
	
	private void drawSegment(Vector2 a, Vector2 b, Vector2 normalA, Vector2 normalB, float texCoordA, float texCoordB, float size)
	{
		// The line spreads half its width to each side. Width 10 at (0,0) with normal (0,1) gives
		// vertices at (0,-5) and (0,5).
		float halfSize = size * 0.5f;
		
		Vector2 aMinus = a - (normalA * halfSize);
		Vector2 aPlus = a + (normalA * halfSize);
		Vector2 bMinus = b - (normalB * halfSize);
		Vector2 bPlus = b + (normalB * halfSize);
	
		// u runs along the line and v goes from 0 on the minus side to 1 on the plus side.
		GL.TexCoord(new Vector2(texCoordA, 0.0f));
		GL.Vertex(aMinus);
		GL.TexCoord(new Vector2(texCoordA, 1.0f));
		GL.Vertex(aPlus);
		
		GL.TexCoord(new Vector2(texCoordB, 0.0f));
		GL.Vertex(bMinus);
		GL.TexCoord(new Vector2(texCoordB, 1.0f));
		GL.Vertex(bPlus);
	}
	
	Material mMaterial;
	float mTexCoordOffset = 0.0f;
	Vector2[] mPoints = null;
	Vector2[] mNormals = null;
	float[] mTexCoords = null;
	float mLineWidth = 10.0f;
	LineRenderMode mRenderMode = LineRenderMode.Strip;
}

}
