/*
 * Names the four page sections that a view can make active.
 */
namespace TouchDesigner.ViewModels
{
    public enum ActivePage
    {
        PageSettings,
        StaticObjects,
        Controls,
        ProjectPage,
    };
}
