/*
 * Public enumerations naming envelope shapes, modulation kinds, event kinds and chirp direction;
 * FMChirpDeviationType lists Up and Down in the same order as IQModulator_FM_Chirp.DeviationType.
 */
namespace MireRia
{
    public enum PulseType
    {
        Trapezoidal,
        RaisedCosine,
        CustomProfile,
        CustomIQ
    }

    public enum ModulationType
    {
        None,
        AM,
        FM,
        Chirp,
        BPSK,
        QPSK,
        Barker,
        CustomBPSK
    }

    public enum EventType
    {
        None,
        PulseStart,
        SweepStep,
        CustomIQ
    }

    public enum FMChirpDeviationType
    {
        Up,
        Down
    }
}//End of namespace MireRia
