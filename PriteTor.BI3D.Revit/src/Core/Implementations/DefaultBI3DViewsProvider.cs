/*
 * Finds the 3D views an export draws on: one context view matched by its exact name, and
 * perspective scene views marked by a name prefix, which GetSceneName strips again to give each
 * scene its display name.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace PriteTor.BI3D.Revit.Core.Implementations
{
    internal class DefaultBI3DViewsProvider : IBI3DViewsProvider
    {
        private const string CONTEXT_VIEW_NAME = "3DBI-Context";
        private const string VIEW_IS_SCENE_PREFIX = "3DBI_";

        /// <summary>
        /// Returns the first non-type 3D view named exactly CONTEXT_VIEW_NAME (case-sensitive), or
        /// null when the document has none.
        /// </summary>
        public View3D GetContextView3D(Document document)
        {
            var contextView = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Views)
                .OfClass(typeof(View3D))
                .Where(element => element.Name == CONTEXT_VIEW_NAME)
                .FirstOrDefault();
            return contextView as View3D;
        }

        public List<View3D> GetScenes(Document document)
        {
            var scenesViews = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_Views)
                .WhereElementIsNotElementType()
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .Where(v =>
                {
                    // Any exception while reading a view's perspective flag or name drops that
                    // view instead of failing the whole query.
                    try
                    {
                        return v.IsPerspective && v.Name.StartsWith(VIEW_IS_SCENE_PREFIX);
                    }
                    catch
                    {
                        return false;
                    }
                })
                .ToList();
            return scenesViews;
        }

        public string GetSceneName(View3D view)
        {
            // Strips the prefix only when it is present: "3DBI_Lobby" gives "Lobby", while a name
            // without the prefix is returned unchanged.
            return view.Name.StartsWith(VIEW_IS_SCENE_PREFIX) ? view.Name.Substring(VIEW_IS_SCENE_PREFIX.Length) : view.Name;
        }
    }
}
