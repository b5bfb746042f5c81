/*
 * Declares a provider whose GetMuid method takes no input and returns a string.
 */
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Core
{
    interface IMuidProvider
    {
        string GetMuid();
    }
}
