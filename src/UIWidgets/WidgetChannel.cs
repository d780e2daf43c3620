/*
 * Names the two channels a widget can target: an object or an overlay.
 */
namespace Pug.UIWidgets
{
    public enum WidgetChannel
    {
        Object,
        Overlay
    }
}
