/*
 * Describes one document reached through links: the document, its transform into root coordinates,
 * and the chain of link instance ids leading to it, which is empty for the root.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Core.LinkedDocuments
{
    internal class LinkedDocumentInformation
    {
        public Document Document { get; set; }

        public Transform TransformToRoot { get; set; }

        public List<ElementId> PassedLinkInstanceIds { get; set; } = new List<ElementId>();
    }
}
