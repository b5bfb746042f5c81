/*
 * Declares lookups on a Revit document: one context 3D view, a list of 3D views used as scenes,
 * and a name for each scene view.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Core
{
    interface IBI3DViewsProvider
    {
        Autodesk.Revit.DB.View3D GetContextView3D(Document document);
        List<Autodesk.Revit.DB.View3D> GetScenes(Document document);
        string GetSceneName(Autodesk.Revit.DB.View3D view3d);
    }
}
