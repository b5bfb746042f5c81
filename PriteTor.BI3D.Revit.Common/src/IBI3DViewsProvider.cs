/*
 * Declares lookups of 3D views in a Revit document: one context view, a list of scene views and a
 * name for each scene.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Common
{
    public interface IBI3DViewsProvider
    {
        View3D GetContextView3D(Document document);
        List<View3D> GetScenes(Document document);
        string GetSceneName(View3D view3d);
    }
}
