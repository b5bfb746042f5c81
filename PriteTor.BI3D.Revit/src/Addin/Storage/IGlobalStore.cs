/*
 * Declares shared application storage with get and set pairs for a token, a key and the default
 * exporter option values, plus a temp-directory path getter.
 */
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Addin.Storage
{
    public interface IGlobalStore
    {
        string GetToken();
        void SetToken(string token);

        string GetKey();
        void SetKey(string key);

        string GetAppTempDirectoryPath();

        /// <summary>
        /// These values have the same shape as the optionValues argument of IExporter.Export:
        /// string keys mapped to arbitrary objects.
        /// </summary>
        Dictionary<string, object> GetDefaultExporterChosenOptionValues();
        void SetDefaultExporterChosenOptionValues(Dictionary<string, object> valuesDictionary);
    }
}
