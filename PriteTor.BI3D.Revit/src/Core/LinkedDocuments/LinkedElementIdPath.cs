/*
 * Holds a chain of element ids through nested links and compares chains by value, so equal paths
 * built separately match as dictionary keys.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Core.LinkedDocuments
{
    internal class LinkedElementIdPath
    {
        public List<ElementId> ElementIds { get; private set; } = new List<ElementId>();

        /// <summary>
        /// Copies the given ids, so later changes to the caller's list do not reach the path.
        /// </summary>
        public LinkedElementIdPath(IList<ElementId> elementIds)
        {
            ElementIds.AddRange(elementIds);
        }

        public override bool Equals(object obj)
        {
            LinkedElementIdPath other = obj as LinkedElementIdPath;
            if (other == null) return false;
            if (ElementIds.Count != other.ElementIds.Count) return false;
            for (int i = 0; i < ElementIds.Count; i++)
            {
                if (ElementIds[i].Value != other.ElementIds[i].Value) return false;
            }
            return true;
        }

        /// <summary>
        /// XOR of the count and each id value ignores order, so 1, 2 and 2, 1 share a hash while
        /// Equals still tells them apart. The list must not change once the path is a key.
        /// </summary>
        public override int GetHashCode()
        {
            int code = ElementIds.Count.GetHashCode();
            foreach (var id in ElementIds)
            {
                code = code ^ id.Value.GetHashCode();
            }
            return code;
        }
    }
}
