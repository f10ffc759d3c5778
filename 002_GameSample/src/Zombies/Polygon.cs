using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using IndieEngine;

namespace GameSample.Zombies
{
    /// <summary>
    /// Convex polygon in local coordinates around Position. Points are expected in angular order so
    /// that consecutive points form the edges.
    /// </summary>
    public class Polygon
    {
        private Vector2[] points;

        public Vector2[] Points
        {
            get { return points; }
            set { points = value; }
        }
        private Vector2 position = new Vector2(0, 0);

        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
                computeBoundingRect();
            }
        }


        /// <summary>
        /// Setting the count allocates a fresh zeroed array and discards the old points.
        /// </summary>
        public int numPoints
        {
            get { return points.Length; }
            set
            {
                points = new Vector2[value];
            }
        }

        public Vector2 getPoint(int point)
        {
            // Index numPoints wraps to point 0, so getEdgeDirection(numPoints - 1) closes the loop
            // from the last point back to the first.
            if (point < numPoints)
            {
                return points[point];
            }
            else if (point == points.Length)
            {
                return points[0];
            }
            else {
                throw new Exception("invalid point index:" + point);
            }
        }

        public void setPoint(int point, Vector2 value)
        {
            if (point < numPoints)
            {
                points[point] = value;
            }
            else {
                throw new Exception("invalid point index:" + point);
            }
        }

        public Vector2 getEdgeDirection(int edge)
        {
            // Edge i runs from point i to point i+1. The last edge uses the wrap-around in
            // getPoint.
            return getPoint(edge + 1) - getPoint(edge);
        }

        //for AABB collisions check
        private Vector2 max;

        public Vector2 Max
        {
            get { return max; }
            set { max = value; }
        }
        private Vector2 min;

        public Vector2 Min
        {
            get { return min; }
            set { min = value; }
        }




        public void readFromModelMesh(ModelMesh mesh)
        {
            // Reads the raw vertex buffer as floats, four bytes each. Each vertex is assumed to be
            // six floats, with X and Y in the first two.
            float[] meshVertices = new float[mesh.VertexBuffer.SizeInBytes / 4];
            mesh.VertexBuffer.GetData(meshVertices);
            // The index buffer is read as shorts, so 32-bit indices would be misread.
            Trace.Assert(mesh.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits);
            short[] meshIndices = new short[mesh.IndexBuffer.SizeInBytes / 2];
            mesh.IndexBuffer.GetData(meshIndices);


            //use dictionary to throw away doubled keys
            Dictionary<Vector2, object> readPoints = new Dictionary<Vector2, object>();
            // Only X and Y are kept, so vertices differing only in the other components collapse
            // into one point.
            for (int vertexIndex = 0; vertexIndex < meshVertices.Length / 6; vertexIndex++)
            {
                Vector2 point = new Vector2(meshVertices[vertexIndex * 6], meshVertices[vertexIndex * 6 + 1]);
                if (!readPoints.ContainsKey(point))
                    readPoints.Add(point, null);
            }
            List<Vector2> pointsList = new List<Vector2>(readPoints.Keys.ToArray()); //tranform to list
            //compute middle
            Vector2 min = pointsList[0];
            Vector2 max = pointsList[0];
            foreach (Vector2 vertex in pointsList)
            {
                if (vertex.X < min.X) min.X = vertex.X;
                if (vertex.Y < min.Y) min.Y = vertex.Y;

                if (vertex.X > max.X) max.X = vertex.X;
                if (vertex.Y > max.Y) max.Y = vertex.Y;
            }

            // This is the centre of the bounding box, not the average of the points. It is the
            // pivot for the angular sort.
            Vector2 middle = (min + max) / 2;

            //points not ordered, we have to sort them by angle around the middle
            pointsList.Sort(delegate(Vector2 a, Vector2 b)
            {
                if (CommonTools.angleFrom(a - middle) < CommonTools.angleFrom(b - middle))
                    return -1;
                else
                    return 1;
            });
            

            points = pointsList.ToArray();
            computeMiddleAndBoundingRect();
        }


        /// <summary>
        /// Needs at least one point. The cached absolute bounds depend on both points and position,
        /// so they must be recomputed whenever either changes.
        /// </summary>
        public void computeBoundingRect()
        {
            min = points[0];
            max = points[0];
            for (int i = 1; i < points.Length; i++)
            {
                if (points[i].X < min.X) min.X = points[i].X;
                if (points[i].Y < min.Y) min.Y = points[i].Y;

                if (points[i].X > max.X) max.X = points[i].X;
                if (points[i].Y > max.Y) max.Y = points[i].Y;
            }

            absMinX = min.X + position.X;
            absMaxX = max.X + position.X;
            absMinY = min.Y + position.Y;
            absMaxY = max.Y + position.Y;
        }

        private float absMinX, absMaxX, absMinY, absMaxY;

        /// <summary>
        /// Moves the bounding-box centre into Position and shifts points, min and max by the same
        /// amount, so local (0,0) is the middle.
        /// </summary>
        public void computeMiddleAndBoundingRect()
        {
            computeBoundingRect();
            Vector2 vect = (max + min) / 2;
            //compute middle position
            position = vect;
            //offset local coordinates so that middle = 0,0 in local coords
            min -= vect;
            max -= vect;
            for (int i = 0; i < points.Length; i++)
            {
                points[i] -= vect;
            }
        }


        public static bool fastCollision(Polygon A, Polygon B)
        {
            Vector2 MinA = A.position + A.min;
            Vector2 MaxA = A.position + A.max;
            Vector2 MinB = B.position + B.min;
            Vector2 MaxB = B.position + B.max;

            // Touching boxes, with equal edges, count as overlapping.
            if (MaxA.X < MinB.X ||
                MaxB.Y < MinA.Y ||
                MaxB.X < MinA.X ||
                MaxA.Y < MinB.Y)
                return false;

            return true;
        }


        private void getProjection(Vector2 perpendicular, out float start, out float end)
        {
            // Projects every point onto the axis without normalising it, so start and end are
            // scaled by the axis length.
            start = end = Vector2.Dot(getPoint(0), perpendicular);
            for (int i = 1; i < numPoints; i++)
            {
                float dot = Vector2.Dot(getPoint(i), perpendicular);
                if (dot < start) start = dot;
                else if (dot > end) end = dot;
            }
        }


        /// <summary>
        /// Intersection test in perpendicular's axis
        /// </summary>
        /// <param name="perpendicular">general perpendicular to edge line</param>
        /// <param name="depths">collects depths of penetration</param>
        /// <returns>intersected or not</returns>
        private static bool intersect(Polygon A, Polygon B, Vector2 perpendicular, Vector2 offset, List<float> depths)
        {
            //get A's projection to perpendicular
            float startValueA, endValueA;
            A.getProjection(perpendicular, out startValueA, out endValueA);
            //get B's projection to perpendicular
            float startValueB, endValueB;
            B.getProjection(perpendicular, out startValueB, out endValueB);
            //apply offset to projection of A
            float signedOffset = Vector2.Dot(offset, perpendicular);
            // Only A is shifted, because both polygons are in local coordinates and offset is
            // A.position - B.position.
            startValueA += signedOffset;
            endValueA += signedOffset;
            //test intersection
            float overlap1 = startValueA - endValueB;
            float overlap2 = startValueB - endValueA;
            // Both overlaps are zero or negative when the intervals intersect. Example: A [0,2], B
            // [1,5] gives overlap1 = -5 and overlap2 = -1.
            if (overlap1 > 0 || overlap2 > 0)
                return false; //no intersecting
            float depth = overlap1;
            // The overlap closer to zero is kept, -1 in the example, so depth is negative and
            // scaled by the axis length.
            if (overlap2 > overlap1) depth = overlap2;
            depths.Add(depth); //polygons are intersecting, store value of penetration in perpendicular's axis
            return true;
        }


        /// <summary>
        /// These lists are shared by all calls. Index i in depths belongs to index i in
        /// edgesPerpendiculars because both are filled in the same order.
        /// </summary>
        private static List<Vector2> edgesPerpendiculars = new List<Vector2>();
        private static List<float> depths = new List<float>();

        /// <summary>
        /// general method for convex collision test
        /// </summary>
        /// <param name="A">polygon A</param>
        /// <param name="B">polygon B</param>
        /// <returns>penetration vector, zero vector if collision is not detected</returns>
        public static Vector2 collision(Polygon A, Polygon B)
        {
            Vector2 offset = A.position - B.position;
            edgesPerpendiculars.Clear();
            depths.Clear();

            //search for collision in each perpendicular axis direction
            for (int i = 0; i < A.numPoints; i++)
            {
                Vector2 edge = A.getEdgeDirection(i);
                //perpendicular's direction is arbitrary: (-y, x) or (y, -x)
                var perpendicular = new Vector2(-edge.Y, edge.X);
                edgesPerpendiculars.Add(perpendicular);
                // The first separating axis ends the test, so depths are only complete when a
                // collision was found.
                if (!intersect(A, B, perpendicular, offset, depths)) return new Vector2(0f, 0f); //return zero vector if collision is not detected
            }
            for (int i = 0; i < B.numPoints; i++)
            {
                Vector2 edge = B.getEdgeDirection(i);
                //perpendicular's direction is arbitrary: (-y, x) or (y, -x)
                var perpendicular = new Vector2(-edge.Y, edge.X);
                edgesPerpendiculars.Add(perpendicular);
                if (!intersect(A, B, perpendicular, offset, depths)) return new Vector2(0f, 0f);
            }

            //if there is collision - find perpendicular, with minimum penetration
            Vector2 minAxisOfPenetration;
            float minPenetration = 0.0f;
            minAxisOfPenetration = new Vector2(0, 0);
            for (int i = 0; i < edgesPerpendiculars.Count; i++)
            {
                //normalize perpendiculars
                var perpendicular = new Vector2(edgesPerpendiculars[i].X, edgesPerpendiculars[i].Y);
                perpendicular.Normalize();
                var perLength = edgesPerpendiculars[i].Length();
                //compare depths of penetration
                float value = depths[i] / perLength;
                // i == 0 seeds the minimum with the first axis.
                if (value > minPenetration || i == 0)
                {
                    minPenetration = value;
                    //store minimum perpendicular
                    minAxisOfPenetration = perpendicular;
                }
            }
            
            //penetration vector, look into direction of BA, not AB
            if (Vector2.Dot(minAxisOfPenetration, offset) < 0)
            {
                minAxisOfPenetration = -minAxisOfPenetration;
            }

            //return penetration vector
            return minAxisOfPenetration * minPenetration;
        }






        /// <summary>
        /// This list is shared and reused: the returned list is cleared by the next call.
        /// </summary>
        static List<Vector2> collisionResults = new List<Vector2>();

        public static List<Vector2> polygonListsCollision(List<Polygon> listA, List<Polygon> listB)
        {
            collisionResults.Clear();

            //making bounding points for each polygon linear transformation model
            foreach (Polygon p in listA)
            {
                // Only listA's bounds are refreshed. listB relies on its cached absolute bounds
                // being current.
                p.computeBoundingRect();
            }
            Vector2 ab, ba;
            //compute collision or no collision for each pair
            foreach (Polygon a in listA)
            {
                ab = a.position + a.min;
                ba = a.position + a.max;

                foreach (Polygon b in listB)
                {
                    //if bounding rectangles intersect - compute collision
                    if (ba.X < b.absMinX ||
                    b.absMaxX < ab.X ||
                    b.absMaxY < ab.Y ||
                    ba.Y < b.absMinY)
                        continue;

                    Vector2 result = Vector2.Zero;
                    result = collision(a, b);

                    if (result != new Vector2(0f, 0f))
                    {
                        collisionResults.Add(result);
                    }
                }
            }
            return collisionResults;
        }

        static List<Polygon> foundPolygons = new List<Polygon>(100);

        /// <summary>
        /// computes test for a, b, c points using 2D cross product
        /// </summary>
        /// <param name="a">A</param>
        /// <param name="b">B</param>
        /// <param name="c">C</param>
        /// <returns>+val: in counterclockwise order, -val: in clockwise order, 0: on the same line</returns>
        public static float orderTest(Vector2 a, Vector2 b, Vector2 c)
        {
            // 2D cross product of (b - a) and (c - b).
            return (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
        }


        public static Vector2 movingPointCollision(List<Polygon> polygonList, Vector2 startPos, Vector2 endPos, out bool didCollide)
        {
            Vector2 dummy;
            return movingPointCollision(polygonList, startPos, endPos, out didCollide, out dummy);
        }

        public static Vector2 movingPointCollision(List<Polygon> polygonList, Vector2 startPos, Vector2 endPos, out bool didCollide, out Vector2 collisionNormal)
        {
            return movingPointCollision(polygonList, startPos, endPos, out didCollide, out collisionNormal, 0, polygonList.Count - 1);
        }

        /// <summary>
        /// Places the first shared character collider at the object's position. The Position setter
        /// refreshes its bounds before the sweep.
        /// </summary>
        public static Vector2 movingPointCollision(PhysicalObject gameObject, Vector2 startPos, Vector2 endPos, out bool didCollide, out Vector2 collisionNormal)
        {
            PhysicalObject.characterColliders[0].Position = gameObject.Position;
            return movingPointCollision(PhysicalObject.characterColliders, startPos, endPos, out didCollide, out collisionNormal, 0, PhysicalObject.characterColliders.Count - 1);
        }

        /// <summary>
        /// Sweeps a point from startPos to endPos through polygonList[firstPolygon..lastPolygon],
        /// both inclusive. It returns the nearest hit, or endPos if nothing is hit.
        /// </summary>
        public static Vector2 movingPointCollision(List<Polygon> polygonList, Vector2 startPos, Vector2 endPos, out bool didCollide, out Vector2 collisionNormal, int firstPolygon, int lastPolygon)
        {
            // default to no collision
            collisionNormal = Vector2.Zero;
            didCollide = false;

            // special case: no movement
            if (startPos == endPos)
                return startPos;

            // track the shortest known intersection along the movement-ray
            float tmin = float.PositiveInfinity;
            // This is kept relative to startPos and only converted back to world space at the
            // return.
            Vector2 furthestValidPosition = endPos - startPos;

            float moveMinX = Math.Min(startPos.X, endPos.X);
            float moveMinY = Math.Min(startPos.Y, endPos.Y);
            float moveMaxX = Math.Max(startPos.X, endPos.X);
            float moveMaxY = Math.Max(startPos.Y, endPos.Y);



            // find and test all possible polygons against the ray between startPos and endPos
            for (int i = firstPolygon; i <= lastPolygon; i++)
            {
                Polygon p = polygonList[i];

                // AABB test to see if this polygon should be included at all - means: if the bounding box of the Polygon is outside the rectangle spanned by start- and endPos,
                // then the ray cannot collide, so the polygon can be disregarded
                if (moveMinX > p.absMaxX || moveMaxX < p.absMinX || moveMinY > p.absMaxY || moveMaxY < p.absMinY)
                    continue;

                // test the ray against each edge of the polygon
                for (int j = 0, numPoints = p.numPoints; j < numPoints; j++)
                {
                    Vector2 polyPoint = p.points[j] + p.position;
                    // Points are local, so the polygon position is added to get world coordinates.
                    Vector2 nextPolyPoint = p.points[j == numPoints - 1 ? 0 : j + 1] + p.position; // last point of polygon will reconvert to the 0 point which is the start of the polygon


                    // test whether the edge's points lie on different sides of the ray
                    float side1 = (endPos.X - startPos.X) * (polyPoint.Y - endPos.Y) - (endPos.Y - startPos.Y) * (polyPoint.X - endPos.X);
                    float side2 = (endPos.X - startPos.X) * (nextPolyPoint.Y - endPos.Y) - (endPos.Y - startPos.Y) * (nextPolyPoint.X - endPos.X);
                    // test whether the ray's start and end lie on different sides of the edge
                    float side3 = (nextPolyPoint.X - polyPoint.X) * (startPos.Y - nextPolyPoint.Y) - (nextPolyPoint.Y - polyPoint.Y) * (startPos.X - nextPolyPoint.X);
                    float side4 = (nextPolyPoint.X - polyPoint.X) * (endPos.Y - nextPolyPoint.Y) - (nextPolyPoint.Y - polyPoint.Y) * (endPos.X - nextPolyPoint.X);

                    // The strict < 0 means an edge that only touches the ray at an end point, or
                    // is collinear with it, is not counted as a hit.
                    if (!(side1 * side2 < 0 && side3 * side4 < 0))
                    {
                        // the ray and the edge do not cross - can disregard
                        continue;
                    }
                    else
                    {
                        // compute the intersection point of the ray's line and the edge's line, relative to startPos

                        Vector2 rayVector = endPos - startPos;

                        Vector2 moveToStart = polyPoint - startPos;
                        Vector2 moveToEnd = nextPolyPoint - startPos;

                        // The ray line is c*x + d*y + g = 0 in startPos-relative coordinates. It
                        // passes through the origin, so g is 0.
                        float c = -rayVector.Y;
                        float d = rayVector.X;
                        float g = 0;

                        float a;
                        float b;
                        // A horizontal edge would divide by zero below, so its line is written as
                        // y + aOffset = 0 instead.
                        if (moveToStart.Y == moveToEnd.Y)
                        {
                            // special case, edge is horizontal
                            b = 1;
                            a = 0;
                        }
                        else
                        {
                            b = -(moveToStart.X - moveToEnd.X) / (moveToStart.Y - moveToEnd.Y);
                            a = 1;
                        }

                        // compute the edge line's offset
                        float aOffset = -a * moveToStart.X - b * moveToStart.Y;


                        // now solve both line equations using determinants
                        float den = c * b - a * d;
                        float intersectionX = (-g * b + aOffset * d) / den;
                        float intersectionY = (-c * aOffset + a * g) / den;
                        Vector2 rayIntersection = new Vector2(intersectionX, intersectionY);

                        // find the shortest intersection between line-ray intersections
                        if (rayIntersection.Length() < tmin)
                        {
                            tmin = rayIntersection.Length();
                            furthestValidPosition = rayIntersection;
                            collisionNormal = nextPolyPoint - polyPoint;
                            collisionNormal = collisionNormal.perpendicular().normalizedCopy();

                            // we want the normal that points against the movement
                            Vector2 positiveMoveVector = endPos - startPos + collisionNormal;
                            // Of the two normals, the one that shortens the movement vector when
                            // added points against the movement.
                            if (positiveMoveVector.LengthSquared() > (endPos - startPos - collisionNormal).LengthSquared())
                                collisionNormal = -collisionNormal;
                        }

                        // This is set for every crossing edge, not just the nearest one.
                        didCollide = true;
                        // continue testing to see if we get another intersection that is even closer!
                    }
                }
            }

            return furthestValidPosition + startPos;
        }
    }
}
