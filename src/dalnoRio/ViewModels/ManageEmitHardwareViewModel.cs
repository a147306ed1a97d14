/*
 * Empty view model: holds no state and exposes no properties or actions.
 */
using Caliburn.Micro;

namespace dalnoRio.ViewModels
{
    public class ManageEmitHardwareViewModel : PropertyChangedBase
    {
    }
}
