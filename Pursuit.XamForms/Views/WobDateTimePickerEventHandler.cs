/*
 * Declares a parameterless void delegate type; handlers receive no picked value and must get it
 * elsewhere.
 */
namespace Pursuit.XamForms.Views
{
    using Xamarin.Forms;

    public delegate void WobDateTimePickerEventHandler();
}
