/*
 * Turns a linked element path into one string id by joining its element ids with "-", so the path
 * 12 then 345 gives "12-345".
 */
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Core.Implementations
{
    internal class DefaultElementIdProvider : IElementIdProvider
    {
        private const string SEPARATOR = "-";

        public string GetElementId(LinkedElementIdPath elementIdPath)
        {
            return string.Join(SEPARATOR, elementIdPath.ElementIds);
        }
    }
}
