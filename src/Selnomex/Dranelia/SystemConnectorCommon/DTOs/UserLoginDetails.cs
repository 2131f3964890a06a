/*
 * Declares UserLoginDetails, a class with no members that holds no data.
 */
namespace Selnomex.Dranelia.SystemConnectorCommon.DTOs
{
    public class UserLoginDetails
    {
    }
}
