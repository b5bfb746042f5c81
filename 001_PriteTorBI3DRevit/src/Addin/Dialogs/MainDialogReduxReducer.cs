using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Addin.Auth;
using PriteTor.BI3D.Revit.Addin.ExternalEvents;
using PriteTor.BI3D.Revit.Addin.Storage;
using PriteTor.BI3D.Revit.Core;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Addin.Dialogs
{
    /// <summary>
    /// Property names are lower case, likely so that they match the JSON fields the web page reads.
    /// </summary>
    internal class MainDialogReduxStateOption
    {
        public string? id { get; set; }
        public string? label { get; set; }
        public string? description { get; set; }
        public string? type { get; set; }
        public object? value { get; set; }
        /// <summary>
        /// Starts as an empty list so option types other than select still carry a list.
        /// </summary>
        public List<MainDialogReduxStateSelectOptionValue>? options { get; set; } = new List<MainDialogReduxStateSelectOptionValue>();
    }

    internal class MainDialogReduxStateSelectOptionValue
    {
        public object? value { get; set; }
        public string? label { get; set; }
    }

    internal class MainDialogReduxStateOptionType
    {

        /// <summary>
        /// Maps an option value type to the type name the page uses; any unknown value gives the
        /// string "null", not a null reference.
        /// </summary>
        public static string ByOptionValueType(OptionValueType valueType)
        {
            switch (valueType)
            {
                case OptionValueType.BOOLEAN:   return "boolean";
                case OptionValueType.NUMBER:    return "number";
                case OptionValueType.STRING:    return "string";
                case OptionValueType.SELECT:    return "select";
                default:                        return "null";
            }
        }
    }
}
