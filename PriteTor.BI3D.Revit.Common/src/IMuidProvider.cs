/*
 * Declares one method, GetMuid, which returns a string.
 */
namespace PriteTor.BI3D.Revit.Common
{
    public interface IMuidProvider
    {
        string GetMuid();
    }
}
