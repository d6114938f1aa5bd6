namespace GARVATRO.Database.Common
{
    /// <summary>
    /// Type of a course. The course classes name the types ct*, the course manager *_COURSE;
    /// where both name the same type they are aliases of one value. -1 is no type.
    /// </summary>
    public enum CourseType
    {
        ctNone = 0,
        ctFitness = 1,
        FITNESS_COURSE = ctFitness,
        ctAnimation = 2,
        ANIMATION_COURSE = ctAnimation,
        ctRunning = 3,
        SPEED_COURSE = ctRunning,
        ctPulse = 4,
        POWER_INTERVALL_COURSE = ctPulse,
        ctSport = 5,
        POWER_STEP_COURSE = ctSport,
        ctWalking = 6,
        WALKING_COURSE = ctWalking,
        ctHRC = 7,
        ctBike = 8,
        ctErgometer = 9,
        ctRel = 10,
        // running video courses are filed and named as animations
        ctEnd = 11,
        RUNNING_VIDEO_COURSE = ctEnd,
        ctHeightProfile = 12,
        ctHeightProfile2 = 13,
        ctOnline = 14,
        ctUnknown = 15,
        ctPowerDistance = 16,
        POWER_DISTANCE_COURSE = ctPowerDistance,
        ctSpeedDistance = 17,
        SPEED_DISTANCE_COURSE = ctSpeedDistance,
        BRAKELEVEL_COURSE = 18
    }

    /// <summary>
    /// What an interval course sets on the device besides the pulse.
    /// </summary>
    public enum PulseType
    {
        TYPE_WATT = 0,
        TYPE_SPEED = 1,
        TYPE_BRAKELEVEL = 2,
        TYPE_ERROR = 3
    }
}
