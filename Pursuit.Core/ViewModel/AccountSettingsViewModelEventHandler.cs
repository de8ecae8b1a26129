/*
 * Signature for handlers that take no arguments and return nothing.
 */
namespace Pursuit.Core.ViewModel
{
    public delegate void AccountSettingsViewModelEventHandler();
}
