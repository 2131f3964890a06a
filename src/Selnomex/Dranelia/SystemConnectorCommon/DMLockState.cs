namespace Selnomex.Dranelia.SystemConnectorCommon
{
    /// <summary>
    /// Lock states of a document management object; 0 means not locked.
    /// </summary>
    public static class DMLockState
    {
        /// <summary>Locked by the user asking.</summary>
        public const int Locked = 1;

        /// <summary>Locked by another user.</summary>
        public const int Blocked = 2;
    }
}
