/*
 * Tests whether two squares overlap. Unrotated squares of equal size use a centre-distance check.
 * Any other pair gets four corners per square, edges derived from them and the normals of those
 * edges, and the separating axis theorem reports overlap only if both squares' projections overlap
 * on all four normals. Pair<float> holds both points and direction vectors, with First as x and
 * Second as y.
 */
using System.Collections.Generic;
using common_infra.Unity.lib;
using Unity.Mathematics;

namespace Utils.Geometry
{
    public class SquareUtils
    {
        public bool CheckSquareOverlap(Square square1, Square square2)
        {
            // The fast path applies only when both rotations are zero and the sides match; every
            // other case goes through the separating axis test.
            if (square1.RotationAlongXAxis != 0 || square2.RotationAlongXAxis != 0 ||
                square1.Side != square2.Side)
            {
                return CheckViaSeparatingAxisTheorem(square1, square2);
            }

            // Two equal axis-aligned squares overlap when their centres are at most one side apart
            // on both axes. Example: side 2 with centres (0,0) and (2,1) gives differences 2 and
            // 1, both within 2, so true; a difference exactly equal to the side counts as overlap.
            var centreXDiff = math.abs((square1.CentreX) - (square2.CentreX));
            var centreYDiff = math.abs((square1.CenterY) - (square2.CenterY));
            return centreXDiff <= square1.Side && centreYDiff <= square1.Side;
        }

        private bool CheckViaSeparatingAxisTheorem(Square square1, Square square2)
        {
            var square1Vertices = CalculateVerticesCoordinates(square1);
            var square2Vertices = CalculateVerticesCoordinates(square2);

            var square1Edges = ComputeAllEdgesFromVertices(square1Vertices);
            var square2Edges = ComputeAllEdgesFromVertices(square2Vertices);

            // (-y, x) is the edge turned by 90 degrees. Edges 0 and 1 are perpendicular and edges
            // 2 and 3 are parallel to them, so two normals per square give every axis needed. The
            // axes are not normalised, which does not matter because both squares are projected
            // onto the same vector.
            var perpendicularAxis = new List<Pair<float>>
            {
                new Pair<float>(-square1Edges[0].Second, square1Edges[0].First),
                new Pair<float>(-square1Edges[1].Second, square1Edges[1].First),
                new Pair<float>(-square2Edges[0].Second, square2Edges[0].First),
                new Pair<float>(-square2Edges[1].Second, square2Edges[1].First)
            };

            // One axis where the projections separate proves the squares do not overlap.
            foreach (var perpendicularAxes in perpendicularAxis)
            {
                if (CheckIntersectionForAxis(square1Vertices, perpendicularAxes, square2Vertices)) continue;
                
                return false;
            }

            return true;
        }

        private bool CheckIntersectionForAxis(List<Pair<float>> square1Vertices, Pair<float> axis,
            List<Pair<float>> square2Vertices)
        {
            var square1MinMaxProjection = CalculateMinMaxProjection(square1Vertices, axis);
            var square2MinMaxProjection = CalculateMinMaxProjection(square2Vertices, axis);

            var square1Min = square1MinMaxProjection[0];
            var square1Max = square1MinMaxProjection[1];
            var square2Min = square2MinMaxProjection[0];
            var square2Max = square2MinMaxProjection[1];

            // Intervals overlap when one interval's minimum lies in the half-open range [other
            // min, other max), so intervals that only touch count as separate on this axis.
            // Example: [0,2] and [1,3] give 1 inside [0,2), so true; [0,1] and [1,2] give false.
            return square1Min < square2Max && square1Min >= square2Min ||
                   square2Min < square1Max && square2Min >= square1Min;
        }

        private float[] CalculateMinMaxProjection(List<Pair<float>> squareVertices, Pair<float> axis)
        {
            // Starting from the extreme float values lets the first vertex set both bounds; the
            // result is [min, max] of each vertex's dot product with the axis.
            var minProj = float.MaxValue;
            var maxProj = float.MinValue;

            foreach (var vertex in squareVertices)
            {
                var currentProjection = vertex.First * axis.First + vertex.Second * axis.Second;
                if (currentProjection > maxProj)
                {
                    maxProj = currentProjection;
                }

                if (currentProjection < minProj)
                {
                    minProj = currentProjection;
                }
            }

            return new[] { minProj, maxProj };
        }

        private List<Pair<float>> ComputeAllEdgesFromVertices(List<Pair<float>> square1Vertices)
        {
            var edges = new List<Pair<float>>();

            for (var i = 0; i < square1Vertices.Count; i++)
            {
                // The modulo wraps the last vertex back to the first, so four vertices give four
                // edges, each running from one corner to the next.
                edges.Add(FindEdgeFromVertices(square1Vertices[i], square1Vertices[(i + 1) % square1Vertices.Count]));
            }

            return edges;
        }

        private Pair<float> FindEdgeFromVertices(Pair<float> vertex1, Pair<float> vertex2)
        {
            return new Pair<float>(vertex2.First - vertex1.First, vertex2.Second - vertex1.Second);
        }

        private List<Pair<float>> CalculateVerticesCoordinates(Square square)
        {
            // Cosine and sine of the square's angle, reused by both rotations below.
            var diagonalCoordinateTransformationCosine = math.cos(square.RotationAlongXAxis);
            var diagonalCoordinateTransformationSine = math.sin(square.RotationAlongXAxis);

            // The centre is first rotated by minus the angle, the corners are laid out
            // axis-aligned around it, and then they are rotated by plus the angle. The two
            // rotations cancel for the centre, so the result is the square turned about its own
            // centre. With angle 0, cos 1 and sin 0 leave the centre as it is, and each corner is
            // the centre plus or minus half the side.
            var centerX = square.CentreX * diagonalCoordinateTransformationCosine +
                          square.CenterY * diagonalCoordinateTransformationSine;
            var centerY = square.CenterY * diagonalCoordinateTransformationCosine -
                          square.CentreX * diagonalCoordinateTransformationSine;

            var side = square.Side / 2;

            var verticesCoordinates = new List<Pair<float>>();
            // Corners are added in order around the square, so consecutive entries share an edge.
            verticesCoordinates.Add(new Pair<float>(centerX - side, centerY - side));
            verticesCoordinates.Add(new Pair<float>(centerX + side, centerY - side));
            verticesCoordinates.Add(new Pair<float>(centerX + side, centerY + side));
            verticesCoordinates.Add(new Pair<float>(centerX - side, centerY + side));

            var rotatedVerticesCoordinates = new List<Pair<float>>();
            foreach (var vertexCoordinate in verticesCoordinates)
            {
                var vertexX = vertexCoordinate.First * diagonalCoordinateTransformationCosine -
                              vertexCoordinate.Second * diagonalCoordinateTransformationSine;
                var vertexY = vertexCoordinate.First * diagonalCoordinateTransformationSine +
                              vertexCoordinate.Second * diagonalCoordinateTransformationCosine;

                rotatedVerticesCoordinates.Add(new Pair<float>(vertexX, vertexY));
            }

            return rotatedVerticesCoordinates;
        }
    }
}
