/*
 * Holds a linked document with its transform to the root, and an element id path whose equality
 * and hashing follow the ElementId integer values.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Common.Models
{
    public class LinkedDocumentInformation
    {
        public Document Document { get; set; } = null;
        public Transform TransformToRoot { get; set; } = null;
        public List<ElementId> PassedLinkInstanceIds { get; set; } = new List<ElementId>();
    }

    public class LinkedElementIdPath
    {
        public List<ElementId> ElementIds { get; private set; } = new List<ElementId>();

        /// <summary>
        /// Copies the given ids into this path's own list, so later changes to the caller's list
        /// leave the path unchanged.
        /// </summary>
        public LinkedElementIdPath(IList<ElementId> elementIds)
        {
            ElementIds.AddRange(elementIds);
        }

        public override bool Equals(object obj)
        {
            LinkedElementIdPath other = obj as LinkedElementIdPath;

            if (other == null)
                return false;

            if (ElementIds.Count != other.ElementIds.Count)
                return false;

            // Compares position by position, so the same ids in a different order are not equal.
            for (int i = 0; i < ElementIds.Count; i++)
            {
                int first = ElementIds[i].IntegerValue;
                int second = other.ElementIds[i].IntegerValue;

                if (first != second)
                    return false;
            }
            return true;

        }


        /// <summary>
        /// Starts from the count and XORs in each id's integer hash, which ignores order: ids 3 and
        /// 5 give 2^3^5 = 4 in either order, and Equals tells the two apart.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = ElementIds.Count.GetHashCode();
            foreach (var id in ElementIds)
            {
                hashCode ^= id.IntegerValue.GetHashCode();
            }
            return hashCode;
        }
    }
}
