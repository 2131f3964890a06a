/*
 * Declares SubjectDTO, a class with no members that holds no data.
 */
namespace Selnomex.Dranelia.BSInterface.DTOs
{
    public class SubjectDTO
    {
    }
}
