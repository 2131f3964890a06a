namespace Selnomex.Dranelia.BSInterface
{
    /// <summary>
    /// Base of the session data that a connector keeps for an outside system.
    /// </summary>
    public abstract class AbstractExternalSessionData
    {
    }
}
