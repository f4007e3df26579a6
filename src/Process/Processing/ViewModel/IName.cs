/*
 * Exposes a read-only string name for view-model items.
 */
namespace Rotor.Process.Processing.ViewModel
{
    public interface IName
    {
        string Name
        {
            get;
        }
    }
}
