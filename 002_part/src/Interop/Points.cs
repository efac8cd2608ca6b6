namespace CalvoMex.WELROVO.Interop
{
    /// <summary>
    /// A point in a camera image.
    /// </summary>
    public class Point2<T>
    {
        public T X { get; }
        public T Y { get; }

        public Point2(T x, T y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A point in space, in the coordinates of the stereo camera pair.
    /// </summary>
    public class Point3<T>
    {
        public T X { get; }
        public T Y { get; }
        public T Z { get; }

        public Point3(T x, T y, T z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
