
/*
 * Four named options, starting with None, for a command parameter.
 */
namespace Rotor.Commands
{
    public enum ValidateCommandParameter
    {
        None,
        Authorize,
        AuthorizeAll,
        Reject
    }
}
