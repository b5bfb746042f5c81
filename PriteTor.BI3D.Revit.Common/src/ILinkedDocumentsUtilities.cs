/*
 * Declares helpers that list a root document's linked documents, with transforms back to the root
 * and the link instance ids passed through, and that resolve a LinkedElementIdPath to an element.
 */
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Common.Models;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Common
{
    public interface ILinkedDocumentsUtilities
    {
        IList<LinkedDocumentInformation> GetLinkedDocuments(Document rootDocument, Transform baseTransform, bool includeThis, List<ElementId> passedLinkInstanceId);
        Element GetElement(Document rootDocument, LinkedElementIdPath path);
    }
}
