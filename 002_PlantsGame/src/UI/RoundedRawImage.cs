using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	/// <summary>
	/// Draws a RawImage with rounded top and bottom corners, either filled or as an outline of
	/// Thickness. Each corner uses 4 arc vertices.
	/// </summary>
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
			// The vertex state travels by ref through the helpers, which share one running vertex
			// index.
			var a = new MeshData { rr = this, vh = vh };

			a.vh.Clear();
			// Fully transparent images emit no geometry at all.
			if (color.a == 0f)
				return;

			a.vert = UIVertex.simpleVert;
			a.vertCount = 0;

			var rect = GetPixelAdjustedRect();
			a.outerMinX = rect.xMin;
			// The small offsets on the y values nudge the bottom edge up a little.
			a.outerMinY = rect.yMin + 0.001f;
			float maxX = rect.xMax;
			float maxY = rect.yMax;
			a.outerWidth = rect.width;
			a.outerHeight = rect.height;

			float innerMinX = a.outerMinX + Radius;
			float innerMinY = a.outerMinY + Radius + 0.001f;
			float innerMaxX = maxX - Radius;
			float innerMaxY = maxY - Radius;

			if (Outline)
			{
				// In outline mode only the two side strips are drawn, leaving the middle empty.
				AddRect(a.outerMinX, innerMinY, a.outerMinX + Thickness, innerMaxY, ref a);
				AddRect(maxX - Thickness, innerMinY, maxX, innerMaxY, ref a);
			}

			else
				AddRect(a.outerMinX, innerMinY, maxX, innerMaxY, ref a);

			// Top band. In outline mode it is only Thickness tall.
			AddRect(innerMinX, Outline ? maxY - Thickness : innerMaxY, innerMaxX, maxY, ref a);

			if (Outline)
			{
				// Ring corners with an inner radius of Radius - Thickness. Thickness should not
				// exceed Radius, or the ring turns inside out.
				AddQuadrant(innerMaxX, innerMaxY, Radius, Radius - Thickness, 4, 0, 0.5f * Mathf.PI, ref a);
				AddQuadrant(innerMinX, innerMaxY, Radius, Radius - Thickness, 4, 0.5f * Mathf.PI, Mathf.PI, ref a);
			}
			else
			{
				AddQuarterCircle(innerMaxX, innerMaxY, Radius, 4, 0, 0.5f * Mathf.PI, ref a);
				AddQuarterCircle(innerMinX, innerMaxY, Radius, 4, 0.5f * Mathf.PI, Mathf.PI, ref a);
			}

			AddRect(innerMinX, a.outerMinY, innerMaxX, Outline ? a.outerMinY + Thickness : innerMinY, ref a);

			if (Outline)
			{
				AddQuadrant(innerMinX, innerMinY, Radius, Radius - Thickness, 4, Mathf.PI, 1.5f * Mathf.PI, ref a);
				AddQuadrant(innerMaxX, innerMinY, Radius, Radius - Thickness, 4, 1.5f * Mathf.PI, 2 * Mathf.PI, ref a);
			}
			else
			{
				AddQuarterCircle(innerMinX, innerMinY, Radius, 4, Mathf.PI, 1.5f * Mathf.PI, ref a);
				AddQuarterCircle(innerMaxX, innerMinY, Radius, 4, 1.5f * Mathf.PI, 2 * Mathf.PI, ref a);
			}
		}

		private int AddVert(float x, float y, ref MeshData a)
		{
			a.vert.position.x = x;
			a.vert.position.y = y;
			a.vert.color = color;
			// UVs are mapped from the outer rect into uvRect, so the texture spans the whole
			// shape, corners included.
			a.vert.uv0.x = Mathf.LerpUnclamped(uvRect.xMin, uvRect.xMax, (x - a.outerMinX) / a.outerWidth);
			a.vert.uv0.y = Mathf.LerpUnclamped(uvRect.yMin, uvRect.yMax, (y - a.outerMinY) / a.outerHeight);
			a.vh.AddVert(a.vert);
			return a.vertCount++;
		}

		private int AddRect(float minX, float minY, float maxX, float maxY, ref MeshData a)
		{
			int v0 = AddVert(minX, minY, ref a);
			int v1 = AddVert(minX, maxY, ref a);
			int v2 = AddVert(maxX, maxY, ref a);
			int v3 = AddVert(maxX, minY, ref a);

			a.vh.AddTriangle(v0, v1, v2);
			a.vh.AddTriangle(v2, v3, v0);
			return v0;
		}

		/// <summary>
		/// Fan triangles around the center. numVerts must be at least 2, or the angle step divides
		/// by zero.
		/// </summary>
		private void AddQuarterCircle(float centerX, float centerY, float radius, int numVerts, float startAngle,
			float endAngle, ref MeshData a)
		{
			float angle = (endAngle - startAngle) / (numVerts - 1);
			float currAngle = startAngle;
			int iCenter = AddVert(centerX, centerY, ref a);

			int last = AddVert(
				centerX + Mathf.Cos(currAngle) * radius,
				centerY + Mathf.Sin(currAngle) * radius,
				ref a);

			for (int i = 1; i < numVerts; i++)
			{
				currAngle += angle;
				int p = AddVert(
					centerX + Mathf.Cos(currAngle) * radius,
					centerY + Mathf.Sin(currAngle) * radius,
					ref a);

				a.vh.AddTriangle(iCenter, last, p);
				last = p;
			}
		}

		/// <summary>
		/// Builds a ring segment as a strip of quads between two arcs, split into two triangles
		/// each.
		/// </summary>
		private void AddQuadrant(float centerX, float centerY, float outerRadius, float innerRadius, int numVerts,
			float startAngle, float endAngle, ref MeshData a)
		{
			float angle = (endAngle - startAngle) / (numVerts - 1);
			float currAngle = startAngle;
			float cos = Mathf.Cos(currAngle);
			float sin = Mathf.Sin(currAngle);

			int iOuter = AddVert(
				centerX + cos * outerRadius, centerY + sin * outerRadius,
				ref a);

			int iInner = AddVert(
				centerX + cos * innerRadius, centerY + sin * innerRadius,
				ref a);

			for (int i = 1; i < numVerts; i++)
			{
				currAngle += angle;
				cos = Mathf.Cos(currAngle);
				sin = Mathf.Sin(currAngle);

				int p = AddVert(
					centerX + cos * outerRadius, centerY + sin * outerRadius,
					ref a);

				int pi = AddVert(
					centerX + cos * innerRadius, centerY + sin * innerRadius,
					ref a);

				a.vh.AddTriangle(iInner, iOuter, p);
				a.vh.AddTriangle(p, pi, iInner);
				iOuter = p;
				iInner = pi;
			}
		}
	}
}
