/*
 * RawImage whose mesh is a rounded rectangle, either filled or drawn as an outline Thickness wide.
 * OnPopulateMesh splits the rect into a middle band, top and bottom strips, and four corners. The
 * corners are quarter-circle fans when filled and ring quadrants when outlined. MeshData carries
 * the VertexHelper, the running vertex index and the outer rect through the helpers. AddVert maps
 * each position into uvRect relative to the outer rect, so the texture spans the whole shape and
 * not each piece separately. ExecuteAlways makes it redraw in the editor too.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	[ExecuteAlways]
	public class RoundedRawImage : RawImage
	{
		[SerializeField] [Range(0, 200)] private float Radius = 10;
		[SerializeField] [Range(0, 20)] private float Thickness = 3;
		[SerializeField] private bool Outline;

		private struct MeshData
		{
			public UIVertex vert;
			public RoundedRawImage rr;
			public float outerMinX,
				outerWidth,
				outerMinY,
				outerHeight;
			public VertexHelper vh;
			public int vertCount;
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			var meshData = new MeshData { rr = this, vh = vh };

			meshData.vh.Clear();
			// A fully transparent color produces an empty mesh.
			if (color.a == 0f)
				return;

			meshData.vert = UIVertex.simpleVert;
			meshData.vertCount = 0;

			var rect = GetPixelAdjustedRect();
			meshData.outerMinX = rect.xMin;
			meshData.outerMinY = rect.yMin + 0.001f;
			float maxX = rect.xMax;
			float maxY = rect.yMax;
			meshData.outerWidth = rect.width;
			meshData.outerHeight = rect.height;

			// Inner bounds are inset by Radius. For a rect spanning 0..100 with Radius 10, the
			// inner x bounds are 10..90.
			float innerMinX = meshData.outerMinX + Radius;
			float innerMinY = meshData.outerMinY + Radius + 0.001f;
			float innerMaxX = maxX - Radius;
			float innerMaxY = maxY - Radius;

			if (Outline)
			{
				// The outline draws only left and right bars of Thickness between the inner y
				// bounds. The filled version draws one full-width middle band.
				AddRect(meshData.outerMinX, innerMinY, meshData.outerMinX + Thickness, innerMaxY, ref meshData);
				AddRect(maxX - Thickness, innerMinY, maxX, innerMaxY, ref meshData);
			}

			else
				AddRect(meshData.outerMinX, innerMinY, maxX, innerMaxY, ref meshData);

			// Top strip between the inner x bounds. When outlined it is only Thickness tall.
			AddRect(innerMinX, Outline ? maxY - Thickness : innerMaxY, innerMaxX, maxY, ref meshData);

			if (Outline)
			{
				// The upper-right arc runs from 0 to π/2 and the upper-left from π/2 to π. Four
				// vertices give three 30-degree segments.
				AddQuadrant(innerMaxX, innerMaxY, Radius, Radius - Thickness, 4, 0, 0.5f * Mathf.PI, ref meshData);
				AddQuadrant(innerMinX, innerMaxY, Radius, Radius - Thickness, 4, 0.5f * Mathf.PI, Mathf.PI, ref meshData);
			}
			else
			{
				AddQuarterCircle(innerMaxX, innerMaxY, Radius, 4, 0, 0.5f * Mathf.PI, ref meshData);
				AddQuarterCircle(innerMinX, innerMaxY, Radius, 4, 0.5f * Mathf.PI, Mathf.PI, ref meshData);
			}

			// Bottom strip, mirroring the top one.
			AddRect(innerMinX, meshData.outerMinY, innerMaxX, Outline ? meshData.outerMinY + Thickness : innerMinY, ref meshData);

			if (Outline)
			{
				// Lower-left arc from π to 1.5π, lower-right from 1.5π to 2π.
				AddQuadrant(innerMinX, innerMinY, Radius, Radius - Thickness, 4, Mathf.PI, 1.5f * Mathf.PI, ref meshData);
				AddQuadrant(innerMaxX, innerMinY, Radius, Radius - Thickness, 4, 1.5f * Mathf.PI, 2 * Mathf.PI, ref meshData);
			}
			else
			{
				AddQuarterCircle(innerMinX, innerMinY, Radius, 4, Mathf.PI, 1.5f * Mathf.PI, ref meshData);
				AddQuarterCircle(innerMaxX, innerMinY, Radius, 4, 1.5f * Mathf.PI, 2 * Mathf.PI, ref meshData);
			}
		}

		private int AddVert(float x, float y, ref MeshData meshData)
		{
			meshData.vert.position.x = x;
			meshData.vert.position.y = y;
			meshData.vert.color = color;
			// The UV is a linear position within the outer rect. A vertex halfway across gets a u
			// value halfway between uvRect.xMin and uvRect.xMax.
			meshData.vert.uv0.x = Mathf.LerpUnclamped(uvRect.xMin, uvRect.xMax, (x - meshData.outerMinX) / meshData.outerWidth);
			meshData.vert.uv0.y = Mathf.LerpUnclamped(uvRect.yMin, uvRect.yMax, (y - meshData.outerMinY) / meshData.outerHeight);
			meshData.vh.AddVert(meshData.vert);
			// Returns the index the vertex was given in the VertexHelper, then advances the
			// counter.
			return meshData.vertCount++;
		}

		private int AddRect(float minX, float minY, float maxX, float maxY, ref MeshData meshData)
		{
			int v0 = AddVert(minX, minY, ref meshData);
			int v1 = AddVert(minX, maxY, ref meshData);
			int v2 = AddVert(maxX, maxY, ref meshData);
			int v3 = AddVert(maxX, minY, ref meshData);

			// Two triangles that share the v0–v2 diagonal cover the quad.
			meshData.vh.AddTriangle(v0, v1, v2);
			meshData.vh.AddTriangle(v2, v3, v0);
			return v0;
		}

		private void AddQuarterCircle(float centerX, float centerY, float radius, int numVerts, float startAngle,
			float endAngle, ref MeshData meshData)
		{
			// numVerts points span numVerts - 1 segments, so numVerts must be at least 2. For
			// example, π/2 over 3 segments gives steps of π/6.
			float angleStep = (endAngle - startAngle) / (numVerts - 1);
			float currAngle = startAngle;
			// The center vertex is shared by every triangle of the fan.
			int iCenter = AddVert(centerX, centerY, ref meshData);

			int last = AddVert(
				centerX + Mathf.Cos(currAngle) * radius,
				centerY + Mathf.Sin(currAngle) * radius,
				ref meshData);

			for (int i = 1; i < numVerts; i++)
			{
				currAngle += angleStep;
				int p = AddVert(
					centerX + Mathf.Cos(currAngle) * radius,
					centerY + Mathf.Sin(currAngle) * radius,
					ref meshData);

				meshData.vh.AddTriangle(iCenter, last, p);
				last = p;
			}
		}

		private void AddQuadrant(float centerX, float centerY, float outerRadius, float innerRadius, int numVerts,
			float startAngle, float endAngle, ref MeshData meshData)
		{
			float angleStep = (endAngle - startAngle) / (numVerts - 1);
			float currAngle = startAngle;
			float cos = Mathf.Cos(currAngle);
			float sin = Mathf.Sin(currAngle);

			int iOuter = AddVert(
				centerX + cos * outerRadius, centerY + sin * outerRadius,
				ref meshData);

			int iInner = AddVert(
				centerX + cos * innerRadius, centerY + sin * innerRadius,
				ref meshData);

			for (int i = 1; i < numVerts; i++)
			{
				currAngle += angleStep;
				cos = Mathf.Cos(currAngle);
				sin = Mathf.Sin(currAngle);

				int nextOuter = AddVert(
					centerX + cos * outerRadius, centerY + sin * outerRadius,
					ref meshData);

				int nextInner = AddVert(
					centerX + cos * innerRadius, centerY + sin * innerRadius,
					ref meshData);

				// Each step joins the previous and the next inner/outer pair into a quad, split
				// into two triangles.
				meshData.vh.AddTriangle(iInner, iOuter, nextOuter);
				meshData.vh.AddTriangle(nextOuter, nextInner, iInner);
				iOuter = nextOuter;
				iInner = nextInner;
			}
		}
	}
}
