using System;
using System.Linq;
using CalvoMex.MVVM;
using CalvoMex.WELROVO.Interop;
using Sample = WELROVO.Models.Sample;

namespace WELROVO.Data
{
    /// <summary>
    /// One row of the confirmation list: a target's readings, its gap and flush, and the Sample
    /// that Accept stores. A, B and C place the target in the frame of its reference points:
    /// origin at point 6, A toward point 1, B toward point 4 and C normal to both.
    /// </summary>
    public class TargetListItem : BindableBase
    {
        private string _gap;
        private string _flush;
        private string _gapR;
        private string _flushR;

        public int Index { get; }
        public double A { get; }
        public double B { get; }
        public double C { get; }

        /// <summary>
        /// The widest distance between the target's points.
        /// </summary>
        public double StickerSize { get; }
        public Sample Sample { get; }

        public string Gap { get => _gap; set => SetValue(ref _gap, value); }
        public string Flush { get => _flush; set => SetValue(ref _flush, value); }
        public string GapR { get => _gapR; set => SetValue(ref _gapR, value); }
        public string FlushR { get => _flushR; set => SetValue(ref _flushR, value); }

        /// <summary>
        /// A null target, or one without points, was expected but not found and reads zero.
        /// </summary>
        public TargetListItem(int index, TargetInfo target)
        {
            Index = index;
            if (target != null && target.Targets.Any())
            {
                var origin = Vector(target.Reference[6].Location);
                var a = Unit(Minus(Vector(target.Reference[1].Location), origin));
                var c = Unit(Cross(a, Minus(Vector(target.Reference[4].Location), origin)));
                var b = Cross(c, a);
                var points = target.Targets.Select(t => Vector(t.Location)).ToList();
                var offset = Minus(Enumerable.Range(0, 3).Select(i => points.Average(p => p[i])).ToArray(), origin);
                A = Dot(offset, a);
                B = Dot(offset, b);
                C = Dot(offset, c);
                StickerSize = points.SelectMany(p => points.Select(q => Math.Sqrt(Dot(Minus(p, q), Minus(p, q))))).Max();
            }
            Sample = new Sample(null) { Index = index, A = A, B = B, C = C };
            Gap = Sample.Gap.ToString();
            Flush = Sample.Flush.ToString();
            GapR = FlushR = string.Empty;
        }

        private static double[] Vector(Point3<double> point) => new[] { point.X, point.Y, point.Z };
        private static double[] Minus(double[] u, double[] v) => new[] { u[0] - v[0], u[1] - v[1], u[2] - v[2] };
        private static double Dot(double[] u, double[] v) => u[0] * v[0] + u[1] * v[1] + u[2] * v[2];
        private static double[] Cross(double[] u, double[] v) => new[] { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] };

        private static double[] Unit(double[] u)
        {
            var length = Math.Sqrt(Dot(u, u));
            return new[] { u[0] / length, u[1] / length, u[2] / length };
        }
    }
}
