/*
 * Declares shared storage with paired getters and setters for a token, a key and the remembered
 * default exporter option values, plus a getter for a temporary directory path.
 */
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Common
{
    public interface IGlobalStore
    {
        string GetToken();
        void SetToken(string token);
        string GetKey();
        void SetKey(string key);
        string GetAppTempDirectoryPath();
        Dictionary<string, object> GetDefaultExporterChosenOptionValues();
        void SetDefaultExporterChosenOptionValues(Dictionary<string, object> valuesDictionary);
    }

}
