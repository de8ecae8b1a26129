/*
 * Declares two delegate types: one passes the selected Pursuit.Core.AssortmentItem, and the other,
 * for container picker notifications, takes no arguments.
 */
using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
    delegate void ItemSelectedEventHandler(AssortmentItem item);

    public delegate void ContainerPickerEventHandler();
}
