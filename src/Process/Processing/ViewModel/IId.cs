/*
 * Exposes a read-only long identifier for view-model items.
 */
namespace Rotor.Process.Processing.ViewModel
{
    public interface IId
    {
        long Id
        {
            get;
        }
    }
}
