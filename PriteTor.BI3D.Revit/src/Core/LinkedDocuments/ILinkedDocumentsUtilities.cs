/*
 * Declares helpers that list linked document information for a root document, given a base
 * transform, an include-root flag and link instance ids. They also resolve a linked element id
 * path to an Element.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace PriteTor.BI3D.Revit.Core.LinkedDocuments
{
    interface ILinkedDocumentsUtilities
    {
        IList<LinkedDocumentInformation> GetLinkedDocuments(
            Document rootDocument,
            Transform baseTransform,
            bool includeThis,
            List<ElementId> passedLinkInstanceId);

        Element GetElement(Document rootDocument, LinkedElementIdPath path);
    }
}
