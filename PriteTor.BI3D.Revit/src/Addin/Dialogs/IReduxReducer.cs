/*
 * Declares a reducer that takes an action as a string-keyed dictionary and raises OnStateChanged
 * with a state dictionary.
 */
using System;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Addin.Dialogs
{
    interface IReduxReducer
    {
        event EventHandler<Dictionary<string, object>> OnStateChanged;

        void Reduce(Dictionary<string, object> action);

    }
}
