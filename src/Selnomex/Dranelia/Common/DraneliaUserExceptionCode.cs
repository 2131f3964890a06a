/*
 * Declares two user-facing error codes, numbered 0 and 1 in the order they are declared.
 */
namespace Selnomex.Dranelia.Common
{
    public enum DraneliaUserExceptionCode
    {
        DocPermissionError,
        UnknownUsefulToUserInformation
    }
}
