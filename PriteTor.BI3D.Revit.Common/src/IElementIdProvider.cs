/*
 * Declares how a linked element path is turned into one string identifier.
 */
using PriteTor.BI3D.Revit.Common.Models;

namespace PriteTor.BI3D.Revit.Common
{
    public interface IElementIdProvider
    {
        string GetElementId(LinkedElementIdPath elementIdPath);
    }
}
