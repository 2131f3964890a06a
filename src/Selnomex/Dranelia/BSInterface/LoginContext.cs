namespace Selnomex.Dranelia.BSInterface
{
    /// <summary>
    /// The login a connector call runs under.
    /// </summary>
    public class LoginContext
    {
    }
}
