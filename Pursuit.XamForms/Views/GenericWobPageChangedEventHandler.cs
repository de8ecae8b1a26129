/*
 * Declares a parameterless void delegate type, so handlers learn only that a change happened, with
 * no details.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
    public delegate void GenericWobPageChangedEventHandler();
}
