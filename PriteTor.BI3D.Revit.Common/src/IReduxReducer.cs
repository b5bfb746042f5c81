/*
 * Declares a reducer that takes dictionary actions and raises an event carrying a dictionary
 * state.
 */
using System;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Common
{
    public interface IReduxReducer
    {
        event EventHandler<Dictionary<string, object>> OnStateChanged;
        void Reduce(Dictionary<string, object> action);
    }
}
