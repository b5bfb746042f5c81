/*
 * Declares a provider that returns a license type as an integer.
 */
namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2
{
    interface ILicenseTypeProvider
    {
        int GetLicenseType();
    }
}
