/*
 * Holds a 2D convex outline and tests polygons for collision with the separating axis method.
 * readFromModelMesh builds the outline from the X and Y of a mesh's first part, sorts the points
 * by angle and re-centers them on the bounding-box middle. Position and the stored bounds are
 * measured from that middle, and computeBoundingRect caches absolute bounds that
 * polygonListsCollision uses as a cheap box test on listB before calling collision. The static
 * lists are shared scratch space that every collision call clears and refills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IndieEngine;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using IndieEngine.Components;

namespace GameSample
{
	public class Polygon
	{

		/// <summary>
		/// Points are in local space around middle, and their order defines the edges, with the
		/// last point linked back to the first.
		/// </summary>
		private Vector2[] points;
		private Vector2 min;
		private Vector2 max;
		public bool enabled = true;
		private Vector2 position = new Vector2(0f, 0f);
		private Vector2 middle = new Vector2(0f, 0f);
		public int numPoints
		{
			get { return points.Length; }
			// Setting the count allocates a new empty array and discards the old points.
			set { points = new Vector2[value]; }
		}
		public Vector2 getPoint(int point)
		{
			// An index equal to the count wraps to point 0, so the last edge closes the polygon.
			if (point < numPoints)
				return points[point];
			else if (point == points.Length)
				return points[0];
			else
				throw new Exception("invalid point index:" + point);
		}
		public void setPoint(int point, Vector2 value)
		{
			if (point < numPoints)
				points[point] = value;
			else
				throw new Exception("invalid point index:" + point);
		}
		public Vector2 getEdgeDirection(int edge)
		{
			return getPoint(edge + 1) - getPoint(edge);
		}

		public Vector2[] Points
		{
			get { return points; }
			set { points = value; }
		}
		public Vector2 Position
		{
			// Adds the middle removed from the points back in, giving the world position of the
			// polygon's reference origin.
			get { return position + middle; }
			set
			{
				position = value;
				// Refreshes the cached absolute bounds that polygonListsCollision reads for listB.
				computeBoundingRect();
			}
		}

		public Vector2 Max
		{

			get { return max; }
			set { max = value; }
		}
		public Vector2 Min
		{

			get { return min; }
			set { min = value; }
		}
		public void readFromModelMesh(ModelMesh mesh)
		{

			// Each vertex is read as six floats, and only the first two (X and Y) are used.
			float[] vertexData = new float[mesh.MeshParts[0].VertexBuffer.VertexCount * 6];
			mesh.MeshParts[0].VertexBuffer.GetData<float>(vertexData);

			short[] indexData = new short[mesh.MeshParts[0].IndexBuffer.IndexCount];
			mesh.MeshParts[0].IndexBuffer.GetData<short>(indexData);

			// get all the points in the collada mesh
			Dictionary<Vector2, object> dict = new Dictionary<Vector2, object>();
			for (int i = mesh.MeshParts[0].VertexOffset; i < mesh.MeshParts[0].VertexOffset + mesh.MeshParts[0].NumVertices; i++)
			{
				Vector2 v = new Vector2(vertexData[i * 6], vertexData[i * 6 + 1]);
				// Vertices repeated across triangles collapse to one outline point, since the
				// dictionary is used as a set.
				if (!dict.ContainsKey(v))
					dict.Add(v, null);
			}

			List<Vector2> points = new List<Vector2>(dict.Keys.ToArray());

			// find the midpoint, this could be replaced with the middle of the object in blender
			Vector2 min = points[0];
			Vector2 max = points[0];
			foreach (Vector2 p in points)
			{
				if (p.X < min.X)
					min.X = p.X;
				if (p.Y < min.Y)
					min.Y = p.Y;
				if (p.X > max.X)
					max.X = p.X;
				if (p.Y > max.Y)
					max.Y = p.Y;
			}

			// this isn't a proper midpoint, it just splits the difference between the min and max
			// values of the mesh
			Vector2 middle = (max + min) / 2;

			// sort the points clockwise
			points.Sort(delegate(Vector2 a, Vector2 b)
			{
				// Orders the points by their angle around the middle of the bounding box, which
				// gives a consistent winding for the edge loop.
				return (CommonTools.angleFrom(a - middle) < CommonTools.angleFrom(b - middle))
					? -1 : 1;
			});


			// set the points
			this.points = points.ToArray();

			// recompute the middle using the bounding rectangle
			computeMiddleAndBoundingRect();

		}

		public void computeBoundingRect()
		{
			min = points[0];
			max = points[0];
			for (int i = 1; i < points.Length; i++)
			{
				if (points[i].X < min.X)
					min.X = points[i].X;
				if (points[i].Y < min.Y)
					min.Y = points[i].Y;
				if (points[i].X > max.X)
					max.X = points[i].X;
				if (points[i].Y > max.Y)
					max.Y = points[i].Y;
			}
			// These bounds are in world space, adding position and middle, and are read directly
			// by polygonListsCollision.
			absMinX = min.X + position.X + middle.X;
			absMaxX = max.X + position.X + middle.X;
			absMinY = min.Y + position.Y + middle.Y;
			absMaxY = max.Y + position.Y + middle.Y;
		}

		// finds the real middle and sets the bounding rect around the middle
		public void computeMiddleAndBoundingRect()
		{
			computeBoundingRect();
			// After this shift the points are centered, so min equals -max, and middle keeps the
			// offset that Position adds back.
			middle = (max + min) / 2;

			min -= middle;
			max -= middle;
			for (int i = 0; i < points.Length; i++)
				points[i] -= middle;

		}

		private float absMinX;
		private float absMaxX;
		private float absMinY;
		private float absMaxY;

		public static bool fastCollision(Polygon A, Polygon B)
		{
			// min and max are relative to the middle, so they are placed around Position.
			Vector2 ApMin = A.Position + A.min;
			Vector2 ApMax = A.Position + A.max;
			Vector2 BpMin = B.Position + B.min;
			Vector2 BpMax = B.Position + B.max;

			// handle the collision detection fastly
			if (ApMax.X < BpMin.X || BpMax.Y < ApMin.Y ||
			BpMax.X < ApMin.X || ApMax.Y < BpMin.Y)
				return false;


			return true;
		}

		// projects onto the perpendicular axis
		private void getProjection(Vector2 perpendicular, out float start, out float end)
		{
			// Returns the interval covered by the local points along the axis; the axis need not
			// be unit length, so the values are scaled by its length.
			start = end = Vector2.Dot(getPoint(0), perpendicular);
			for (int i = 1; i < numPoints; i++)
			{
				float p = Vector2.Dot(getPoint(i), perpendicular);
				if (p < start)
					start = p;
				else if (p > end)
					end = p;
			}
		}

		/// <summary>
		/// Static scratch lists that each call reuses and clears, so the returned list changes on
		/// the next call.
		/// </summary>
		static List<Vector2> edgesPerpendiculars = new List<Vector2>();
		static List<float> depths = new List<float>();
		static List<Vector2> collisionResults = new List<Vector2>();
		static List<Polygon> foundPolygons = new List<Polygon>(100);

		private static bool intersect(Polygon A, Polygon B, Vector2 perpendicular, Vector2 offset, List<float> depths)
		{
			// get the projections onto the perpendcular vector
			float Astart; float Aend;
			A.getProjection(perpendicular, out Astart, out Aend);

			float Bstart; float Bend;
			B.getProjection(perpendicular, out Bstart, out Bend);

			// offset A's projection if necessary
			float o = Vector2.Dot(offset, perpendicular);
			// Moves A's interval into B's frame, because the points of each polygon are local to
			// its own Position.
			Astart += o;
			Aend += o;

			// make sure both A and B intercept on this path
			float d1 = Astart - Bend;
			float d2 = Bstart - Aend;

			if (d1 > 0 || d2 > 0)
				return false;

			// record the depth penetration
			depths.Add((d1 > d2) ? d1 : d2);

			return true;
		}

		public static Vector2 collision(Polygon A, Polygon B)
		{
			if (!A.enabled || !B.enabled)
				return Vector2.Zero;



			Vector2 offset = A.Position - B.Position;

			//go through all perpendiculars of all points for both A and B
			edgesPerpendiculars.Clear();
			depths.Clear();


			for (int i = 0; i < A.numPoints; i++)
			{
				Vector2 p = A.getEdgeDirection(i);
				// (-y, x) is the edge direction turned by 90 degrees, which gives that edge's
				// separating axis.
				p = new Vector2(-p.Y, p.X);
				edgesPerpendiculars.Add(p);
				// One axis without overlap proves separation, so the loop exits early with a zero
				// vector.
				if (!intersect(A, B, p, offset, depths))
					return new Vector2(0, 0);
			}
			for (int i = 0; i < B.numPoints; i++)
			{
				Vector2 p = B.getEdgeDirection(i);
				p = new Vector2(-p.Y, p.X);
				edgesPerpendiculars.Add(p);
				if (!intersect(A, B, p, offset, depths))
					return new Vector2(0, 0);
			}


			Vector2 retVal;
			float checkDepth = 0;
			retVal = new Vector2(0, 0);
			// depths[i] lines up with edgesPerpendiculars[i] because a depth is added exactly when
			// each axis passes. Dividing by the axis length turns the depth into world units, and
			// the largest (least negative) value marks the axis of smallest overlap.
			for (int i = 0; i < edgesPerpendiculars.Count; i++)
			{
				Vector2 temp = new Vector2(edgesPerpendiculars[i].X, edgesPerpendiculars[i].Y);
				temp.Normalize();
				float tempLength = edgesPerpendiculars[i].Length();
				float depth = depths[i] / tempLength;

				if (depth > checkDepth || i == 0)
				{
					checkDepth = depth;
					retVal = temp;
				}
			}
			// The axis is flipped to point from B toward A. Since checkDepth is zero or negative,
			// the result points from A toward B, with a length equal to the overlap.
			if (Vector2.Dot(retVal, offset) < 0)
				retVal = -retVal;
			return retVal * checkDepth;
		}

		public static List<Vector2> polygonListsCollision(List<Polygon> listA, List<Polygon> listB)
		{
			collisionResults.Clear();

			// Only listA's bounds are refreshed here, while listB uses whatever its last
			// computeBoundingRect or Position set stored.
			foreach (Polygon poly in listA)
				poly.computeBoundingRect();

			foreach (Polygon polyA in listA)
			{
				if (polyA.enabled)
				{
					Vector2 ApMin = polyA.Position + polyA.min;
					Vector2 ApMax = polyA.Position + polyA.max;
					foreach (Polygon polyB in listB)
					{
						if (polyB.enabled)
						{
							Vector2 check;
							if (ApMax.X < polyB.absMinX || polyB.absMaxX < ApMin.X || polyB.absMaxY < ApMin.Y || ApMax.Y < polyB.absMinY)
								check = Vector2.Zero;
							else
								check = Polygon.collision(polyA, polyB);
							// A zero result, whether from a failed box test, a separating axis or
							// an exact touch, is not added to the list.
							if (check != new Vector2(0, 0))
								collisionResults.Add(check);
						}
					}
				}
			}
			return collisionResults;
		}

		public static float orderTest(Vector2 a, Vector2 b, Vector2 c)
		{
			// This is the cross product of (b - a) and (c - b): with a = (0,0), b = (1,0) and c =
			// (1,1) it gives 1, so the sign tells which way the path turns at b, and zero means
			// the points are collinear.
			return (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
		}

	}
}
