namespace CaldaRex
{
    /// <summary>
    /// Typy měřicích jednotek MEg.
    /// </summary>
    public enum enmTypMeg
    {
        MEg201,
        MEg202,
        MEg40,
        MEg61,
        MEg70
    }
}
