/*
 * Holds a Documentum permit enum whose numbers rise with access, so levels can be compared as
 * numbers, and a case-insensitive check for the checkout action.
 */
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
            none = 1,
            browse = 2,
            read = 3,
            relate = 4,
            version = 5,
            write = 6,
            delete = 7
        }

        public static bool IsActionCheckout(string docAction)
        {
            // Null gives false, and "CheckOut" gives true.
            return string.Equals(docAction, "checkout", StringComparison.OrdinalIgnoreCase);
        }
    }
}
