/*
 * Shared enumerations: outcome codes for the analysis steps, the kind of session, a scroll
 * direction and which of the two cameras is meant.
 */
namespace WELROVO.Enums
{
    /// <summary>
    /// The answers of a measurement, an import, a calibration and a verification.
    /// </summary>
    public enum AnalyzeCode
    {
        /// <summary>
        /// A session stores one of these codes as its name string in VerificationResult, as the
        /// session tests show.
        /// </summary>
        Success,
        Error,
        ConnectionError,
        CameraError,
        NoDataFound,
        TargetProcessingError,
        NoSessionSelected,
        NoCycleSelected,
        CycleAlreadyTaken,
        InitialNotTaken,
        ImportSucces,
        CalibrationCreated,
        InvalidCalibration,
        NoCalibrationPatternFound,
        VerificationSucceeded,
        InvalidVerification,
        MissingVerificationTargets,
        NoVerificationFound
    }

    public enum SessionType
    {
        Measurement,
        TuneUp
    }

    public enum Scroll
    {
        Up,
        Down,
        ToTop
    }

    public enum WelrovoCamera
    {
        Master,
        Slave
    }
}
