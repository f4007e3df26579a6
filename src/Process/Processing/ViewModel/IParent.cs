/*
 * Adds a read-only long parent identifier alongside the inherited Id.
 */
namespace Rotor.Process.Processing.ViewModel
{
    public interface IParent : IId
    {
        long IdParent
        {
            get;
        }
    }
}
