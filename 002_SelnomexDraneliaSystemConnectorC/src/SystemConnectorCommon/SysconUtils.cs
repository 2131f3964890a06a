using System;

namespace Selnomex.Dranelia.SystemConnectorCommon
{
    public static class SysconUtils
    {
        /// <summary>
        /// Documentum object permit levels, lowest first.
        /// </summary>
        public enum DCTMObjectPerms
        {
            browse = 2,
            read = 3,
            version = 5
        }

        public static bool IsActionCheckout(string docAction)
        {
            return string.Equals(docAction, "checkout", StringComparison.OrdinalIgnoreCase);
        }
    }
}
