/*
 * Declares a parameterless void delegate type, so handlers must read any state they need from
 * elsewhere.
 */
namespace Pursuit.XamForms.Views
{
    public delegate void WobCanvasEditorChangedEventHandler();
}
