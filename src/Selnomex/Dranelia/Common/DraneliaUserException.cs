using System;

namespace Selnomex.Dranelia.Common
{
    /// <summary>
    /// An error whose message is meant for the user; details are for the log.
    /// </summary>
    public class DraneliaUserException : Exception
    {
        public DraneliaUserException(DraneliaUserExceptionCode code, string message, string details)
            : base(message)
        {
            Code = code;
            Details = details;
        }

        public DraneliaUserExceptionCode Code { get; private set; }

        public string Details { get; private set; }
    }
}
