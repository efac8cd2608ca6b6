// Stand-in for the CalvoMex licence checker. It finds no licence key, so it enables no feature;
// the continuous check keeps finding none.
using System.Collections.Generic;
using System.Threading;

namespace CalvoMex.DRM
{
    public class ProductChecker
    {
        private Timer _timer;

        public List<int> EnabledFeatures { get; } = new List<int>();

        public void CheckKeyAtStart()
        {
            lock (EnabledFeatures) EnabledFeatures.Clear();
        }

        public void StartContinuousCheck()
        {
            _timer = new Timer(_ => CheckKeyAtStart(), null, 60000, 60000);
        }
    }
}
