/*
 * Names the flag and status values carried in the device's DSP messages: launch flags, spin
 * validity, tracking status, club mode, shot direction and sensor status.
 */
using System;

namespace DeviceNet.Devices.GCQ
{
    //--------------------------------------------------------------------------------
    // Ball launch data
    //--------------------------------------------------------------------------------
    [Flags]
    public enum GCQDSPBallLaunchedLaunchFlags : uint
    {
        /// <summary>
        /// Marked [Flags], so it is tested as a bit; a launch-flags word of zero has no flags set.
        /// </summary>
        SpinEstimated = 0x00000001
    }

    //--------------------------------------------------------------------------------
    // Spin data
    //--------------------------------------------------------------------------------
    public enum GCQDSPSpinDataSpinFlags : uint
    {
        /// <summary>
        /// A plain enum rather than flags: the whole word is compared, with 1 meaning valid.
        /// </summary>
        SpinInvalid = 0x00000000,
        SpinValid = 0x00000001
    }

    //--------------------------------------------------------------------------------
    // Status data
    //--------------------------------------------------------------------------------
    public enum GCQDSPStatusType : byte
    {
        NoBallsView = 0,
        MultipleBallsView = 1,
        LockedBall = 2,
        TrackingBall = 3
    }

    public enum GCQDSPStatusClubMode : byte
    {
        BallOnly = 0,
        BallClub = 1
    }

    public enum GCQDSPStatusShotDirection : byte
    {
        RightHanded = 0,				// right hand players
        /// <summary>
        /// Takes the value 1 implicitly, following RightHanded.
        /// </summary>
        LeftHanded						        // left hand players
    }

    /// <summary>
    /// int-backed, whereas the DSP status enums above are single bytes.
    /// </summary>
    public enum GCQSensorStatusType : int
    {
        SensorUninitialized = 0,
        SensorOK = 1,
        SensorInitFailed = 2,
        SensorPowerFailed = 3
    }
}
