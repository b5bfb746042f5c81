/*
 * Declares a mapping from a linked element id path to a string element id.
 */
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Core
{
    interface IElementIdProvider
    {
        string GetElementId(LinkedElementIdPath elementIdPath);
    }
}
