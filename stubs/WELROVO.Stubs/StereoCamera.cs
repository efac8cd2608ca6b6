// Stand-in for the stereo camera pair and its target-finding engine (IDS cameras driven by the
// native half of CalvoMex.WELROVO.Interop, which cannot be had here). It replays a recorded
// capture from a folder: master.png and slave.png are the two frames, and targets.txt beside them
// lists the targets of that pair, one point a line:
//     target                                   starts a new target
//     reference|point mx my sx sy x y z        a reference point or a point of the target: its
//                                              master and slave pixel and its location in space
// Lines starting with # are comments. No folder is a camera that is not connected; a frame that
// cannot be read throws; no targets file gives no targets. LED state and exposure are recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CalvoMex.Legacy.Media;

namespace CalvoMex.WELROVO.Interop
{
    public class StereoCamera
    {
        private readonly ConditionalWeakTable<IdsFrame, string> _targetFiles = new ConditionalWeakTable<IdsFrame, string>();

        public string Folder { get; }
        public bool LedOn { get; private set; }
        public int Exposure { get; private set; }
        public IdsFrame LatestMaster { get; private set; }

        public StereoCamera(string folder)
        {
            Folder = folder;
        }

        public bool IsConnected => !string.IsNullOrEmpty(Folder) && Directory.Exists(Folder);

        public void SetLed(bool on)
        {
            LedOn = on;
        }

        public void SetExposure(int exposure)
        {
            Exposure = exposure;
        }

        /// <summary>
        /// Takes one frame with each camera: the master frame first, then the slave frame.
        /// </summary>
        public IdsFrame[] CapturePair()
        {
            if (!IsConnected) throw new InvalidOperationException("The camera pair is not connected");
            var now = DateTime.Now;
            var pair = new[] { ReadFrame("master.png", now), ReadFrame("slave.png", now) };
            _targetFiles.Add(pair[0], Path.Combine(Folder, "targets.txt"));
            LatestMaster = pair[0];
            return pair;
        }

        /// <summary>
        /// Finds the targets of a pair that this camera took.
        /// </summary>
        public Measurement FindTargets(IdsFrame master, IdsFrame slave)
        {
            var targets = new List<(List<Sample> Reference, List<Sample> Points)>();
            if (_targetFiles.TryGetValue(master, out var file) && File.Exists(file))
            {
                foreach (var line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                {
                    var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (fields[0] == "target")
                    {
                        targets.Add((new List<Sample>(), new List<Sample>()));
                        continue;
                    }
                    var v = fields.Skip(1).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
                    var sample = new Sample(new Point2<double>(v[0], v[1]), new Point2<double>(v[2], v[3]), new Point3<double>(v[4], v[5], v[6]));
                    (fields[0] == "reference" ? targets.Last().Reference : targets.Last().Points).Add(sample);
                }
            }
            return new Measurement(targets.Select(t => new TargetInfo(t.Reference.ToArray(), t.Points.ToArray())).ToArray());
        }

        private IdsFrame ReadFrame(string name, DateTime timestamp)
        {
            using (var stream = File.OpenRead(Path.Combine(Folder, name)))
            {
                var frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                var gray = new FormatConvertedBitmap(frame, PixelFormats.Gray8, null, 0);
                var pixels = new byte[gray.PixelWidth * gray.PixelHeight];
                gray.CopyPixels(pixels, gray.PixelWidth, 0);
                return new IdsFrame(new GrayImage(pixels, gray.PixelWidth, gray.PixelHeight), timestamp);
            }
        }

        /// <summary>
        /// A frame's pixels, pinned for as long as the image lives.
        /// </summary>
        private class GrayImage : IBitmapImage
        {
            private GCHandle _handle;

            public GrayImage(byte[] pixels, int width, int height)
            {
                _handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                Width = width;
                Height = height;
            }

            ~GrayImage()
            {
                _handle.Free();
            }

            public IntPtr Data => _handle.AddrOfPinnedObject();
            public int Width { get; }
            public int Height { get; }
        }
    }
}
