/*
 * Writes the data of exported Revit elements, and of the element types they use, to a JSON file
 * next to the export target. Export resolves each element path through the linked-document helper
 * and records the element's type once per type id. It passes each element and each type to
 * StoreElementInCollection, which flattens parameters and public properties into a key-to-value
 * row. Rows are built in two passes that share dictionaries, which are cleared between the passes.
 * The result is then written out together with the root document's project information.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Common;
using PriteTor.BI3D.Revit.Common.Models;
using Newtonsoft.Json;

namespace PriteTor.BI3D.Revit.DataExporter.JsonTable
{
    public class JsonTableDataExporter : IDataExporter
    {
        /// <summary>
        /// Fixed column keys of every row. Parameter values go under "Parameter." + name and
        /// reflected properties under "Property." + name.
        /// </summary>
        private const string ID_KEY = "Id";
        private const string ELEMENT_ID_KEY = "ElementId";
        private const string CATEGORY_NAME_KEY = "CategoryName";
        private const string TYPE_ID_NAME_KEY = "TypeId";
        private const string ELEMENT_DOCUMENT_NAME_KEY = "DocumentName";
        private const string PARAMETER_PREFIX = "Parameter.";
        private const string PARAMETER_BUILTIN_PREFIX = "BuiltIn.";
        private const string PROPERTY_PREFIX = "Property.";
        private const string FILE_SUFFIX = "_data";

        private readonly ILinkedDocumentsUtilities linkedDocumentsUtilities;
        private readonly IElementIdProvider elementIdProvider;

        public string Name => ".json single elements array";
        public string Description => "Export data to a .json file representing a single table with all parameters of all exported elements as columns. The .json file will be placed next to the .3dbi file and will be named [FILENAME]_data.json.";
        public string Extension => "json";
        /// <summary>
        /// No options are defined here, so the list starts empty.
        /// </summary>
        public List<IOptionDefinition> Options { get; } = new List<IOptionDefinition>();

        public JsonTableDataExporter(ILinkedDocumentsUtilities linkedDocumentsUtilities, IElementIdProvider elementIdProvider)
        {
            this.linkedDocumentsUtilities = linkedDocumentsUtilities;
            this.elementIdProvider = elementIdProvider;
        }

        /// <summary>
        /// Elements without a category are skipped, along with their types. Each remaining element
        /// becomes one row in Objects, and each distinct type it uses becomes one row in Types.
        /// </summary>
        public void Export(Document rootDocument, List<LinkedElementIdPath> exportedElementIdPaths, string path)
        {
            var result = new JsonTableDataExporterResult();
            // Replaces the extension and appends the suffix, so "out/model.3dbi" becomes
            // "out/model_data.json" in the same folder.
            path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + FILE_SUFFIX + "." + Extension);

            // Rows are keyed by the provider's id, so a path that yields an id already seen adds
            // to that existing row instead of creating a new one.
            var objectDictionaryByObjectId = new Dictionary<string, Dictionary<string, object>>();
            // Collects every key written during the current pass. It is used afterwards to pad the
            // first row.
            var encounteredPropertyNames = new HashSet<string>(){ID_KEY, CATEGORY_NAME_KEY};

            // Keyed by the type's provider id, so a type shared by many elements is stored only
            // once.
            var typesToSerialize = new Dictionary<string, ElementType>();

            foreach (var exportedElementIdPath in exportedElementIdPaths)
            {
                var element = linkedDocumentsUtilities.GetElement(rootDocument, exportedElementIdPath);
                var id = elementIdProvider.GetElementId(exportedElementIdPath);
                if (element.Category == null) continue;

                var typeId = element.GetTypeId();
                // Copies the element's path and replaces its last id with the type id, so the type
                // is looked up in the same linked document. For example, [link 5, element 10] with
                // type 20 becomes [link 5, type 20].
                var typePath = new LinkedElementIdPath(exportedElementIdPath.ElementIds);
                var typeIndex = typePath.ElementIds.Count;
                typePath.ElementIds.RemoveAt(typeIndex - 1);
                typePath.ElementIds.Add(typeId);
                var type = linkedDocumentsUtilities.GetElement(rootDocument, typePath) as ElementType;
                var typeElementId = elementIdProvider.GetElementId(typePath);
                // Paths that do not resolve to an ElementType, such as elements with no type, are
                // not added.
                if (!typesToSerialize.ContainsKey(typeElementId) && type != null)
                {
                    typesToSerialize.Add(typeElementId, type);
                }

                StoreElementInCollection(element, id, objectDictionaryByObjectId, encounteredPropertyNames);
            }

            var entries = objectDictionaryByObjectId.Values.ToList();
            // Adds every key seen in the pass to the first row, with null where that element lacks
            // it, so the first row lists all columns.
            if (entries.Count > 0)
            {
                var first = entries[0];
                foreach (var key in encounteredPropertyNames)
                {
                    if (!first.ContainsKey(key))
                    {
                        first.Add(key, null);
                    }
                }
            }

            result.Objects.AddRange(entries);
            // Clears both collections so the types pass gathers its own rows and column keys,
            // separate from the element rows.
            objectDictionaryByObjectId.Clear();
            encounteredPropertyNames.Clear();
            foreach (var typeToSerialize in typesToSerialize)
            {
                StoreElementInCollection(typeToSerialize.Value, typeToSerialize.Key, objectDictionaryByObjectId, encounteredPropertyNames);      
            }

            entries = objectDictionaryByObjectId.Values.ToList();
            if (entries.Count > 0)
            {
                var first = entries[0];
                foreach (var key in encounteredPropertyNames)
                {
                    if (!first.ContainsKey(key))
                    {
                        first.Add(key, null);
                    }
                }
            }

            result.Types.AddRange(entries);

            // If the document has no ProjectInformation, every field except Path is null.
            result.DocumentInfo = new JsonTableDataExporterDocumentInfo
            {
                Path = rootDocument.PathName,
                Address = rootDocument.ProjectInformation?.Address,
                Author = rootDocument.ProjectInformation?.Author,
                BuildingName = rootDocument.ProjectInformation?.BuildingName,
                ClientName = rootDocument.ProjectInformation?.ClientName,
                IssueDate = rootDocument.ProjectInformation?.IssueDate,
                Name = rootDocument.ProjectInformation?.Name,
                Number = rootDocument.ProjectInformation?.Number,
                OrganizationDescription = rootDocument.ProjectInformation?.OrganizationDescription,
                OrganizationName = rootDocument.ProjectInformation?.OrganizationName,
                Status = rootDocument.ProjectInformation?.Status
            };

            // File.CreateText overwrites any existing file. The default serializer settings write
            // the JSON without indentation.
            using (var streamWriter = File.CreateText(path))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(streamWriter, result);
            }
        }

        /// <summary>
        /// Creates the row for id if it is missing, then adds one key per parameter and per
        /// readable non-indexed public property, and records each key in encounteredPropertyNames.
        /// </summary>
        private void StoreElementInCollection(Element element, string id, Dictionary<string, Dictionary<string, object>> objectDictionaryByObjectId, HashSet<string> encounteredPropertyNames)
        {
            var document = element.Document;
            // Uses the element's own document, so elements from linked files carry the link's file
            // name rather than the root document's name.
            var documentName = Path.GetFileNameWithoutExtension(document.PathName);
            if (!objectDictionaryByObjectId.ContainsKey(id))
            {
                objectDictionaryByObjectId.Add(id, new Dictionary<string, object>
                {
                    {ELEMENT_DOCUMENT_NAME_KEY, documentName},
                    {ID_KEY, id},
                    {ELEMENT_ID_KEY, element.Id.IntegerValue},
                    {CATEGORY_NAME_KEY, element.Category?.Name},
                    {TYPE_ID_NAME_KEY, element.GetTypeId()?.IntegerValue.ToString()  }
                });
            }

            var entry = objectDictionaryByObjectId[id];
            foreach (Parameter p in element.Parameters)
            {
                object value = null;
                object convertedValue = null;
                string unitTypeString = null;
                switch (p.StorageType)
                {
                    case StorageType.Double:
                        value = p.AsDouble();
                        // Only when the unit type is valid does the value also get converted to
                        // the document's display units for that unit type. The raw value stays in
                        // internal units.
                        var unitType = p.Definition.UnitType;
                        if (UnitUtils.IsValidUnitType(unitType))
                        {
                            var format = document.GetUnits().GetFormatOptions(unitType).DisplayUnits;
                            unitTypeString = format.ToString();
                            convertedValue = UnitUtils.ConvertFromInternalUnits(p.AsDouble(), format);
                        }

                        break;
                    case StorageType.Integer:
                        value = p.AsInteger();
                        break;
                    case StorageType.String:
                        value = p.AsString();
                        break;
                    case StorageType.ElementId:
                        var elementId = p.AsElementId();
                        // ElementId parameters store the referenced element's name, or an empty
                        // string when the id does not resolve in this document.
                        var e = document.GetElement(elementId);
                        value = e != null ? e.Name : "";
                        break;
                    case StorageType.None:
                        break;
                }

                // Parameters sharing a name get numbered keys. Two named "Length" become
                // "Parameter.Length" and "Parameter.Length.2", and a third becomes
                // "Parameter.Length.3".
                var count = 2;

                var key = PARAMETER_PREFIX + p.Definition.Name;

                while (entry.ContainsKey(key))
                {
                    key = $"{PARAMETER_PREFIX}{p.Definition.Name}.{count}";
                    count++;
                }

                entry.Add(key, value);
                if (!encounteredPropertyNames.Contains(key)) encounteredPropertyNames.Add(key);

                // The converted value gets an extra key ending in the display-unit name, for
                // example "Parameter.Length." followed by the unit name. It is added only once per
                // key.
                if (convertedValue != null)
                {
                    key = key + "." + unitTypeString;
                    if (!encounteredPropertyNames.Contains(key)) encounteredPropertyNames.Add(key);

                    if (!entry.ContainsKey(key))
                    {
                        entry.Add(key, convertedValue);
                    }
                }
            }

            // Reads public properties without index parameters through reflection, on the
            // element's runtime type.
            var propertyInfos = element.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0);
            foreach (var propertyInfo in propertyInfos)
            {
                var key = PROPERTY_PREFIX + propertyInfo.Name;
                // A property key already in the row keeps its first value, so a repeated id does
                // not overwrite properties.
                if (entry.ContainsKey(key)) continue;

                object value = null;
                // Properties whose getters throw are skipped and are not recorded as columns.
                try
                {
                    value = propertyInfo.GetValue(element);
                }
                catch
                {
                    continue;
                }
                
                if (!encounteredPropertyNames.Contains(key)) encounteredPropertyNames.Add(key);

                if (value == null)
                {
                    entry.Add(key, null);
                }
                else
                {
                    var type = value.GetType();
                    // Value types are stored as they are. ElementId and Element values become the
                    // integer id as a string. Any other object is stored as its ToString() text.
                    if (type.IsValueType)
                    {
                        entry.Add(key, value);
                    }
                    else
                    {
                        var valueAsElementId = value as ElementId;
                        if (null != valueAsElementId)
                        {
                            entry.Add(key, valueAsElementId.IntegerValue.ToString());
                        }
                        else
                        {
                            var valueAsElement = value as Element;
                            if (valueAsElement != null)
                            {
                                entry.Add(key, valueAsElement.Id.IntegerValue.ToString());
                            }
                            else entry.Add(key, value.ToString());
                        }
                    }
                }
            }
        }
    }
}
