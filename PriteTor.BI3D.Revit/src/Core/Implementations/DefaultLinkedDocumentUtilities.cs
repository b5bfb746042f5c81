/*
 * Resolves elements and documents across nested Revit links. GetElement follows a path of link
 * instance ids down through the link documents to the final element. GetLinkedDocuments walks the
 * link tree and lists each reachable document with its transform and the chain of instance ids
 * that leads to it from the root, which is how such paths are built.
 */
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;
using System.Collections.Generic;
using System.Linq;

namespace PriteTor.BI3D.Revit.Core.Implementations
{
    internal class DefaultLinkedDocumentUtilities : ILinkedDocumentsUtilities
    {
        public Element GetElement(Document rootDocument, LinkedElementIdPath path)
        {
            Document currentDoc = rootDocument;
            // Every id before the last must name a RevitLinkInstance in the document reached so
            // far, and the last id is looked up in the document that chain ends in. For the path
            // 12, 34, instance 12 in the root leads to its link document, where element 34 is
            // fetched. An empty path returns null.
            Queue<ElementId> queue = new Queue<ElementId>(path.ElementIds);
            Element element = null;
            while (queue.Count > 0)
            {
                ElementId currentId = queue.Dequeue();
                if (queue.Count == 0)
                {
                    element = currentDoc.GetElement(currentId);
                }
                else
                {
                    RevitLinkInstance instance = currentDoc.GetElement(currentId) as RevitLinkInstance;
                    currentDoc = instance.GetLinkDocument();
                }
            }
            return element;
        }

        public IList<LinkedDocumentInformation> GetLinkedDocuments(Document rootDocument, Transform baseTransform, bool includeThis, List<ElementId> passedLinkInstanceIds)
        {
            List<LinkedDocumentInformation> list = new List<LinkedDocumentInformation>();
            if (includeThis)
            {
                list.Add(new LinkedDocumentInformation { Document = rootDocument, TransformToRoot = baseTransform, PassedLinkInstanceIds = passedLinkInstanceIds });
            }
            IEnumerable<RevitLinkInstance> linkInstances = new FilteredElementCollector(rootDocument).OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>();
            foreach (RevitLinkInstance instance in linkInstances)
            {
                if (!instance.IsValidObject)
                {
                    continue;
                }
                Document linkedDocument = instance.GetLinkDocument();
                // Unloaded links and invalid documents are skipped, together with every link
                // nested inside them.
                if (linkedDocument == null || !linkedDocument.IsValidObject)
                {
                    continue;
                }
                // Composes the parent's transform with this instance's. A base shift of -10 on X
                // and an instance offset of 5 on X give a child shift of -5 on X.
                Transform transformChild = baseTransform.Multiply(instance.GetTransform());
                List<ElementId> childLinkInstanceIds = new List<ElementId>();
                // A fresh list for each child keeps sibling links from sharing one id chain, so a
                // document reached through two instances appears twice, each time with its own
                // path and transform.
                childLinkInstanceIds.AddRange(passedLinkInstanceIds);
                childLinkInstanceIds.Add(instance.Id);
                IList<LinkedDocumentInformation> sublist = GetLinkedDocuments(linkedDocument, transformChild, true, childLinkInstanceIds);
                list.AddRange(sublist);
            }
            return list;
        }
    }
}
