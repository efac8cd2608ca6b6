using System;
using CalvoMex.Legacy.Media;

namespace CalvoMex.WELROVO.Interop
{
    /// <summary>
    /// One point found in both images: its pixel in the master and the slave image, and its
    /// location in space.
    /// </summary>
    public class Sample
    {
        public Point2<double> Master { get; }
        public Point2<double> Slave { get; }
        public Point3<double> Location { get; }

        public Sample(Point2<double> master, Point2<double> slave, Point3<double> location)
        {
            Master = master;
            Slave = slave;
            Location = location;
        }
    }

    /// <summary>
    /// One measured target: the reference points that give its frame, and the points of the
    /// target itself.
    /// </summary>
    public class TargetInfo
    {
        public Sample[] Reference { get; }
        public Sample[] Targets { get; }

        public TargetInfo(Sample[] reference, Sample[] targets)
        {
            Reference = reference;
            Targets = targets;
        }
    }

    /// <summary>
    /// The targets that the measuring engine found in one frame pair.
    /// </summary>
    public class Measurement
    {
        public TargetInfo[] Targets { get; }

        public Measurement(TargetInfo[] targets)
        {
            Targets = targets;
        }
    }

    /// <summary>
    /// One frame of a camera with the time it was taken.
    /// </summary>
    public class IdsFrame
    {
        public IBitmapImage Image { get; }
        public DateTime Timestamp { get; }

        public IdsFrame(IBitmapImage image, DateTime timestamp)
        {
            Image = image;
            Timestamp = timestamp;
        }
    }
}
