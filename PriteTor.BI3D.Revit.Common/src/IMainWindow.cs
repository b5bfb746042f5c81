/*
 * Declares a minimal window contract: show it, close it, and ask whether it is visible.
 */
namespace PriteTor.BI3D.Revit.Common
{
    public interface IMainWindow
    {
        void Show();
        void Close();
        bool IsVisible { get; }
    }
}
