using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using CalvoMex.WELROVO.Interop;
using CalvoMex.Legacy;
using CalvoMex.Legacy.Media;

internal unsafe partial class Module1
{
    #region Images

    internal static BitmapImageContainer ConvertToBitmapImage(boost.gil.ru* image_view)
    {
        // Both overloads build the container with a PixelFormat(8) value.
        PixelFormat format = new PixelFormat(8);
        // The data pointer is the one ili returns for index 0 of the view.
        IntPtr data = new IntPtr((void*)ili(image_view, 0));
        return new BitmapImageContainer(data, format, ilh(image_view), ilj(ilf(image_view)), ilg(image_view));
    }

    internal static IBitmapImage ConvertToBitmapImage(Eigen.hc* image)
    {
        PixelFormat format = new PixelFormat(8);
        return new ManagedBitmapImageContainer(image, format, ims((Eigen.th*)image), imt((Eigen.th*)image), imt((Eigen.th*)image));
    }

    internal static IdsFrame ConvertToIdsFrameMaster(ez.ids.frame* frame)
    {
        // The frame carries its timestamp at byte offset 16 and its image view at offset 0, so the
        // same frame pointer is cast two ways.
        DateTime timestamp = ConvertToDateTime((std.chrono.nf*)((byte*)frame + 16));
        BitmapImageContainer image = ConvertToBitmapImage((boost.gil.ru*)frame);
        return new IdsFrame(image, timestamp);
    }

    internal static IdsFrame ConvertToIdsFrameSlave(ez.ids.frame* frame)
    {
        DateTime timestamp = ConvertToDateTime((std.chrono.nf*)((byte*)frame + 16));
        BitmapImageContainer image = ConvertToBitmapImage((boost.gil.ru*)frame);
        return new IdsFrame(image, timestamp);
    }

    #endregion

    #region Targets and calibration

    internal static TargetInfo[] ConvertToTargets(std.wb* result)
    {
        // A count above int.MaxValue turns negative in the unchecked cast below, and creating the
        // array then throws.
        uint targetCount = inq(result);
        TargetInfo[] targets = new TargetInfo[(int)targetCount];

        for (uint target = 0u; target < targetCount; target++)
        {
            // Each target item holds two groups of three parallel vectors. The first group sits at
            // offsets 0 (positions), 16 and 32 (pixels), and the second at 48, 64 and 80.
            byte* item = (byte*)inr(result, target);
            // Only the position vectors give the counts. The pixel vectors are read with the same
            // index, so each must have at least as many entries as its group's position vector.
            uint firstCount = inm((std.vv*)item);
            uint secondCount = inm((std.vv*)(item + 48));
            Sample[] firstSamples = new Sample[(int)firstCount];
            Sample[] secondSamples = new Sample[(int)secondCount];

            // For example, with firstCount 3, indices 0 to 2 each pair world position i with pixel
            // i from offsets 16 and 32, and the result fills firstSamples[0..2].
            for (uint index = 0u; index < firstCount; index++)
            {
                Eigen.afk* position = (Eigen.afk*)inn((std.vv*)item, index);
                // The three position components are copied into a managed Point3<double>.
                Point3<double> world = new Point3<double>(*inh(position), *ini(position), *inj(position));
                Eigen.aez* secondPixel = (Eigen.aez*)imz((std.tn*)(item + 32), index);
                // The pixel components are converted to double whatever their native type.
                Point2<double> secondPoint = new Point2<double>((double)(*inb(secondPixel)), (double)(*inc(secondPixel)));
                Eigen.aez* firstPixel = (Eigen.aez*)imz((std.tn*)(item + 16), index);
                Point2<double> firstPoint = new Point2<double>((double)(*inb(firstPixel)), (double)(*inc(firstPixel)));
                firstSamples[index] = new Sample(firstPoint, secondPoint, world);
            }

            // Works the same as the first loop, shifted by 48 bytes.
            for (uint index = 0u; index < secondCount; index++)
            {
                Eigen.afk* position = (Eigen.afk*)inn((std.vv*)(item + 48), index);
                Point3<double> world = new Point3<double>(*inh(position), *ini(position), *inj(position));
                Eigen.aez* secondPixel = (Eigen.aez*)imz((std.tn*)(item + 80), index);
                Point2<double> secondPoint = new Point2<double>((double)(*inb(secondPixel)), (double)(*inc(secondPixel)));
                Eigen.aez* firstPixel = (Eigen.aez*)imz((std.tn*)(item + 64), index);
                Point2<double> firstPoint = new Point2<double>((double)(*inb(firstPixel)), (double)(*inc(firstPixel)));
                secondSamples[index] = new Sample(firstPoint, secondPoint, world);
            }

            targets[target] = new TargetInfo(firstSamples, secondSamples);
        }

        return targets;
    }

    internal static StereoCalibration ConvertToManaged(ez.welrovo.stereo_calibration* calibration)
    {
        // The master camera block spans offsets 0 to 304 and the slave block repeats that layout
        // from 312. The last two fields are a double at 624 and a matrix at 632.
        byte* data = (byte*)calibration;
        CameraCalibration master = new CameraCalibration(gvf((Eigen.wi*)data), gvf((Eigen.wk*)(data + 72)), gvf((Eigen.wi*)(data + 136)), gvf((Eigen.wj*)(data + 208)), *(double*)(data + 304));
        CameraCalibration slave = new CameraCalibration(gvf((Eigen.wi*)(data + 312)), gvf((Eigen.wk*)(data + 384)), gvf((Eigen.wi*)(data + 448)), gvf((Eigen.wj*)(data + 520)), *(double*)(data + 616));
        // The double read at offset 624 is passed last, after the matrix read from offset 632.
        return new StereoCalibration(master, slave, gvf((Eigen.wi*)(data + 632)), *(double*)(data + 624));
    }

    #endregion

    #region Functors

    internal static void InvokeOnNextFunctor3(on_next_functor_3* functor, std.hd* pair)
    {
        byte* data = (byte*)functor;
        // The functor holds a measurement handle at offset 0, a completed handle at 4 and a client
        // handle at 8. The delegates are read on the calling thread, and Execute runs later on the
        // thread pool, so the handles must stay allocated until they are read here.
        Task.Run(new Action(new OnNextFunctor3(GetClient((ais*)(data + 8)), GetMeasurementHandler((aiq*)data), GetCompletedHandler((air*)(data + 4)), pair).Execute));
    }

    internal static void InvokeOnNextFunctor4(on_next_functor_4* functor, std.hd* pair)
    {
        byte* data = (byte*)functor;
        Task.Run(new Action(new OnNextFunctor4(GetClient((ais*)(data + 8)), GetMeasurementHandler((aiq*)data), GetCompletedHandler((air*)(data + 4)), pair).Execute));
    }

    internal static void InvokeOnNextFunctor2(on_next_functor_2* functor, std.hd* pair)
    {
        byte* data = (byte*)functor;
        // In this functor the calibration data begins the functor itself, and its three handles
        // follow at offsets 712, 716 and 720.
        Task.Run(new Action(new OnNextFunctor(GetClient((ais*)(data + 720)), (ez.welrovo.stereo_calibration*)functor, GetMeasurementHandler((aiq*)(data + 712)), GetCompletedHandler((air*)(data + 716)), pair).Execute));
        // StopCapture runs on the calling thread right after the task is queued. It does not wait
        // for Execute, so it may run before or during it.
        AccessClient((ais*)(data + 720)).StopCapture();
    }

    internal static on_next_functor_master* InitializeOnNextFunctorMaster(on_next_functor_master* functor, Action<IdsFrame> on_next_delegate)
    {
        // The delegate is rooted through a GCHandle in the functor's first slot until
        // FreeFrameHandle is called.
        InitializeFrameHandle((ait*)functor, on_next_delegate);
        return functor;
    }

    internal static void InvokeOnNextFunctorMaster(on_next_functor_master* functor, ez.ids.frame* frame)
    {
        // Throws if the frame handle was never set or has already been freed, because
        // GCHandle.FromIntPtr rejects IntPtr.Zero.
        Action<IdsFrame> onNext = GetFrameHandler((ait*)functor);
        IdsFrame idsFrame = ConvertToIdsFrameMaster(frame);
        // The delegate runs synchronously on the native caller's thread, so an exception it throws
        // propagates into the native invoke path.
        onNext(idsFrame);
    }

    internal static on_next_functor_slave* InitializeOnNextFunctorSlave(on_next_functor_slave* functor, Action<IdsFrame> on_next_delegate)
    {
        InitializeFrameHandle((ait*)functor, on_next_delegate);
        return functor;
    }

    internal static void InvokeOnNextFunctorSlave(on_next_functor_slave* functor, ez.ids.frame* frame)
    {
        Action<IdsFrame> onNext = GetFrameHandler((ait*)functor);
        IdsFrame idsFrame = ConvertToIdsFrameSlave(frame);
        onNext(idsFrame);
    }

    internal static on_error_functor* InitializeOnErrorFunctor(on_error_functor* functor, Action<Exception> on_error_delegate)
    {
        InitializeErrorHandle((aiu*)functor, on_error_delegate);
        return functor;
    }

    internal static void InvokeOnErrorFunctor(on_error_functor* functor, std.exception_ptr* ex)
    {
        Action<Exception> onError = GetErrorHandler((aiu*)functor);
        // The native exception_ptr is converted before the handler is called.
        onError(ConvertToException(ex));
    }

    internal static on_completed_functor* InitializeOnCompletedFunctor(on_completed_functor* functor, Action on_completed_delegate)
    {
        InitializeCompletedHandle((air*)functor, on_completed_delegate);
        return functor;
    }

    internal static void InvokeOnCompletedFunctor(on_completed_functor* functor)
    {
        Action onCompleted = GetCompletedHandler((air*)functor);
        // Runs synchronously on the calling thread.
        onCompleted();
    }

    #endregion

    #region Managed handles

    internal static aiq* InitializeMeasurementHandle(aiq* handle, Action<Measurement> target)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        // GCHandle.Alloc creates a normal handle that keeps the delegate alive and reachable from
        // native memory. Without a matching FreeMeasurementHandle it is never collected.
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void FreeMeasurementHandle(aiq* handle)
    {
        // Freeing the same slot twice throws, because the second call sees IntPtr.Zero.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecuritySafeCritical]
    internal static Action<Measurement> GetMeasurementHandler(aiq* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // The cast throws InvalidCastException if the slot holds a handle to some other type.
        return (Action<Measurement>)gcHandle.Target;
    }

    internal static air* InitializeCompletedHandle(air* handle, Action target)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        // Same pattern as the measurement handle: one Alloc per Initialize and one Free per Alloc.
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeCompletedHandle(air* handle)
    {
        // The slot is zeroed after Free so later reads fail rather than reuse a released handle.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecuritySafeCritical]
    internal static Action GetCompletedHandler(air* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (Action)gcHandle.Target;
    }

    internal static ais* InitializeClientHandle(ais* handle, Client target)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        // This handle keeps the Client reachable from the functor that receives it.
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeClientHandle(ais* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecuritySafeCritical]
    internal static Client GetClient(ais* handle)
    {
        // Does the same as AccessClient.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (Client)gcHandle.Target;
    }

    [SecuritySafeCritical]
    internal static Client AccessClient(ais* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (Client)gcHandle.Target;
    }

    internal static ait* InitializeFrameHandle(ait* handle, Action<IdsFrame> target)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        // Used by the master and slave frame functors.
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void FreeFrameHandle(ait* handle)
    {
        // Must run only after the last InvokeOnNextFunctorMaster or InvokeOnNextFunctorSlave on
        // this slot.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecuritySafeCritical]
    internal static Action<IdsFrame> GetFrameHandler(ait* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (Action<IdsFrame>)gcHandle.Target;
    }

    internal static aiu* InitializeErrorHandle(aiu* handle, Action<Exception> target)
    {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        // Used by InitializeOnErrorFunctor.
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeErrorHandle(aiu* handle)
    {
        // Zeroing the slot makes any later GetErrorHandler on it throw.
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        gcHandle.Free();
        *(IntPtr*)handle = IntPtr.Zero;
    }

    [SecuritySafeCritical]
    internal static Action<Exception> GetErrorHandler(aiu* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(*(IntPtr*)handle);
        // Returns the same delegate instance that was passed to InitializeErrorHandle.
        return (Action<Exception>)gcHandle.Target;
    }

    #endregion
}
