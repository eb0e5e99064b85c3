/*
 * Plain data holder for a square with a side length, a centre and a rotation angle; SquareUtils
 * passes the angle to math.cos and math.sin, so it is in radians.
 */
namespace Utils.Geometry
{
    public class Square
    {
        public float Side;
        public float CentreX;
        public float CenterY;
        public float RotationAlongXAxis;

        public Square(float side, float centerX, float centerY, float rotationAlongXAxis)
        {
            Side = side;
            CentreX = centerX;
            CenterY = centerY;
            RotationAlongXAxis = rotationAlongXAxis;
        }
    }
}
