/*
 * Declares a hasher that maps an input string to a hashed string.
 */
namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2
{
    interface IHasher
    {
        string Hash(string input);
    }
}
