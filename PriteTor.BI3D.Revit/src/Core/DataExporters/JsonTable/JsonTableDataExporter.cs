/*
 * Exports Revit element data as one JSON file placed next to a given path. For each exported
 * element path, it resolves the element, skips elements without a category, and writes the
 * element's parameters and reflected properties into a flat key/value row. It also records the
 * element's type and its material and paint-material usages. Type rows are built after all element
 * rows, using the same lookup dictionary and key set once they have been cleared. The first row of
 * each list is padded with null for every key seen in that list. The result and the root
 * document's project information are serialized with Newtonsoft.Json.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PriteTor.BI3D.Revit.Core.DataExporters.JsonTable;

internal class JsonTableDataExporter : IDataExporter
{
    private const string ID_KEY = "Id";
    private const string ELEMENT_ID_KEY = "ElementId";
    private const string CATEGORY_NAME_KEY = "CategoryName";
    private const string TYPE_ID_NAME_KEY = "TypeId";
    private const string ELEMENT_DOCUMENT_NAME_KEY = "DocumentName";
    /// <summary>
    /// Parameter keys are this prefix plus the definition name, with ".2", ".3" and so on appended
    /// when the same name occurs again in one row.
    /// </summary>
    private const string PARAMETER_PREFIX = "Parameter.";
    private const string PARAMETER_BUILTIN_PREFIX = "BuiltIn.";
    /// <summary>
    /// Public non-indexed properties of the element's runtime type are stored under this prefix
    /// plus the property name.
    /// </summary>
    private const string PROPERTY_PREFIX = "Property.";
    private const string FILE_SUFFIX = "_data";


    private readonly Core.LinkedDocuments.ILinkedDocumentsUtilities linkedDocumentsUtilities;
    /// <summary>
    /// Turns a linked element path into the string id that keys rows and fills the Id column, for
    /// elements and for their types.
    /// </summary>
    private readonly IElementIdProvider elementIdProvider;

    public string Name => ".json single elements array";

    public string Description => "Export data to a .json file representing a single table with all parameters of all exported elements as columns. The .json file will be placed next to the .3dbi file and will be named [FILENAME]_data.json.";
    public string Extension => "json";
    public List<IOptionDefinition> Options { get; } = new List<IOptionDefinition> { };
    public JsonTableDataExporter(Core.LinkedDocuments.ILinkedDocumentsUtilities linkedDocumentsUtilities, IElementIdProvider elementIdProvider)
    {
        this.linkedDocumentsUtilities = linkedDocumentsUtilities;
        this.elementIdProvider = elementIdProvider;
    }
    public void Export(Document rootDocument, List<Core.LinkedDocuments.LinkedElementIdPath> exportedElementIdPaths, string path)
    {
        var fileResult = new JsonTableDataExporterResult();

        // For example, "C:\out\model.3dbi" becomes "C:\out\model_data.json"; File.CreateText later
        // overwrites any existing file.
        path = Path.Combine(Path.GetDirectoryName(path), $"{Path.GetFileNameWithoutExtension(path)}{FILE_SUFFIX}.{Extension}");


        // Keyed by the provider id, so a repeated id adds entries to the existing row instead of
        // creating a second one.
        Dictionary<string, Dictionary<string, object>> objectDictionaryByObjectId = [];
        HashSet<string> objectPropertyNamesFound = [ID_KEY, CATEGORY_NAME_KEY]; // Pre-populated to keep property order
        // Material here resolves to this namespace's record type, which takes precedence over
        // Autodesk.Revit.DB.Material. It is keyed by document name plus material name.
        Dictionary<string, Material> materialsById = [];

        HashSet<string> materialPropertyNamesFound = [];
        Dictionary<string, ElementType> typesByObjectId = [];
        
        var areaUnits = rootDocument.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId();
        var areaUnitName = LabelUtils.GetLabelForUnit(areaUnits);
        // Converting 1 internal unit (square feet) gives the multiplier used for every usage row.
        // For square metres it is about 0.0929. The root document's units apply to linked elements
        // too.
        var areaUnitFactor = UnitUtils.ConvertFromInternalUnits(1, areaUnits);

        var volumeUnits = rootDocument.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId();
        var volumeUnitName = LabelUtils.GetLabelForUnit(volumeUnits);
        var volumeUnitFactor = UnitUtils.ConvertFromInternalUnits(1, volumeUnits);


        foreach (var elementIdPath in exportedElementIdPaths)
        {
            var e = linkedDocumentsUtilities.GetElement(rootDocument, elementIdPath);
            var objectId = elementIdProvider.GetElementId(elementIdPath);
            
            if (e.Category == null)
                // We skip object without category, because they are likely reference planes or similar and
                // by not exporting them, we can export a complete list of objects and types.
                continue;

            var typeId = e.GetTypeId();
            // Builds a path whose last id is the element's type id, so the type is looked up in
            // the same, possibly linked, document as the element.
            var lastStepTypeElementId = new Core.LinkedDocuments.LinkedElementIdPath(elementIdPath.ElementIds);
            lastStepTypeElementId.ElementIds.RemoveAt(lastStepTypeElementId.ElementIds.Count - 1);
            lastStepTypeElementId.ElementIds.Add(typeId);
            // The cast yields null when the type id does not resolve to an ElementType; such types
            // are not collected.
            var typeElement = linkedDocumentsUtilities.GetElement(rootDocument, lastStepTypeElementId) as ElementType;
            var typeObjectId = elementIdProvider.GetElementId(lastStepTypeElementId);

            if (!typesByObjectId.ContainsKey(typeObjectId) && typeElement is not null)
            {
                typesByObjectId.Add(typeObjectId, typeElement);
            }

            StoreElementInCollection(e, objectId, objectDictionaryByObjectId, objectPropertyNamesFound);

            // false returns the element's ordinary materials and true its paint materials; each
            // list is distilled with the matching flag.
            var materialIds = e.GetMaterialIds(false);
            var paintMaterialIds = e.GetMaterialIds(true);

            DistillElementMaterials(e, objectId, materialIds, false, materialsById, fileResult.ObjectMaterialUsages, areaUnitFactor, areaUnitName, volumeUnitFactor, volumeUnitName, materialPropertyNamesFound);
            DistillElementMaterials(e, objectId, paintMaterialIds, true, materialsById, fileResult.ObjectMaterialUsages, areaUnitFactor, areaUnitName, volumeUnitFactor, volumeUnitName, materialPropertyNamesFound);
        }

        // The rows stay referenced by the result after the lookup is cleared below; only the
        // lookup dictionary is emptied for reuse by the types.
        var objectDictionaries = objectDictionaryByObjectId.Values.ToList();

        if (objectDictionaries.Count > 0)
        {
            // HACK: We pre-add all property names to the first object, so they have deterministic top positions
            var firstObjectDic = objectDictionaries[0];
            foreach (var key in objectPropertyNamesFound)
            {
                if (!firstObjectDic.ContainsKey(key))
                {
                    firstObjectDic.Add(key, null);
                }
            }
        }

        fileResult.Objects.AddRange(objectDictionaries);

        objectDictionaryByObjectId.Clear();
        objectPropertyNamesFound.Clear();
        foreach (var typePair in typesByObjectId)
        {
            // Types are stored only after all elements are processed, so each distinct type
            // becomes one row however many elements share it.
            StoreElementInCollection(typePair.Value, typePair.Key, objectDictionaryByObjectId, objectPropertyNamesFound);
        }

        objectDictionaries = objectDictionaryByObjectId.Values.ToList();

        if (objectDictionaries.Count > 0)
        {
            // HACK: We pre-add all property names to the first type, so they have deterministic top positions
            var firstTypeDic = objectDictionaries[0];

            foreach (var key in objectPropertyNamesFound)
            {
                if (!firstTypeDic.ContainsKey(key))
                {
                    firstTypeDic.Add(key, null);
                }
            }
        }

        fileResult.Types.AddRange(objectDictionaries);



        // When ProjectInformation is null, every project field is written as null.
        fileResult.DocumentInfo = new JsonTableDataExporterDocumentInfo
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
            Status = rootDocument.ProjectInformation?.Status,
        };
        var materialsDictionaries = materialsById.Values.ToList();

        if (materialsDictionaries.Count > 0)
        {
            // HACK: We pre-add the all property names, so they have deterministic top positions
            var firstMaterialObj = materialsDictionaries[0];

            foreach (var key in materialPropertyNamesFound)
            {
                // Material properties are serialized through JsonExtensionData, so these null keys
                // appear as top-level fields after Name on the first material.
                if (!firstMaterialObj.Properties.ContainsKey(key))
                {
                    firstMaterialObj.Properties.Add(key, null);
                }
            }
        }

        fileResult.Materials.AddRange(materialsDictionaries);

        using (StreamWriter file = File.CreateText(path))
        {
            // Default settings write dictionaries as JSON objects and keep null values, so padded
            // keys reach the file.
            JsonSerializer serializer = new JsonSerializer
            {
            };
            serializer.Serialize(file, fileResult);
        }
    }

    /// <summary>
    /// Creates a row with the five fixed columns the first time an id is seen, then appends
    /// parameters and properties. This is shared by element and type rows.
    /// </summary>
    private void StoreElementInCollection(Element element, string id, Dictionary<string, Dictionary<string, object>> objectDictionaryByObjectId, HashSet<string> encounteredPropertyNames)
    {
        var document = element.Document;
        if (!objectDictionaryByObjectId.TryGetValue(id, out Dictionary<string, object> objectDictionary))
        {
            var documentName = GetDocumentName(document);

            objectDictionary = new Dictionary<string, object>
            {
                { ELEMENT_DOCUMENT_NAME_KEY, documentName },
                { ID_KEY, id },
                { ELEMENT_ID_KEY, element.Id.Value },
                { CATEGORY_NAME_KEY, element.Category?.Name },
                { TYPE_ID_NAME_KEY, element.GetTypeId()?.Value.ToString() },
            };
            objectDictionaryByObjectId.Add(id, objectDictionary);
        }

        AddElementParametersToObjectDictionary(element, objectDictionary, encounteredPropertyNames);
    }

    /// <summary>
    /// Writes each parameter under a unique Parameter.* key and each reflected property under a
    /// Property.* key. Every key written is recorded in the shared set, except for properties whose
    /// getter throws.
    /// </summary>
    private void AddElementParametersToObjectDictionary(Element element, Dictionary<string, object> objectDictionary, HashSet<string> encounteredPropertyNames)
    {
        var document = element.Document;

        foreach (Parameter p in element.Parameters)
        {
            object value = null;
            object addToUnitedValue = null;
            string addToUnitedName = null;

            // Use switch case on StorageType
            switch (p.StorageType)
            {
                case StorageType.Double:
                    // The raw value stays in Revit internal units; a converted copy is added below
                    // when a display unit exists.
                    value = p.AsDouble();

                    var dataType = p.Definition.GetDataType();

                    if (dataType.IsValidObject)
                    {
                        try
                        {
                            // GetFormatOptions accepts only measurable specs. For other specs the
                            // exception text goes to the console and only the raw value is kept.
                            var unit = document.GetUnits().GetFormatOptions(dataType).GetUnitTypeId();
                            addToUnitedName = LabelUtils.GetLabelForUnit(unit);
                            addToUnitedValue = UnitUtils.ConvertFromInternalUnits(p.AsDouble(), unit);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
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
                    var elementTypeElement = document.GetElement(elementId);
                    // ElementId parameters store the referenced element's name, or "" when the id
                    // does not resolve in the element's own document.
                    value = elementTypeElement != null ? elementTypeElement.Name : "";
                    break;
                case StorageType.None:
                    break;
            }
            // Example: three parameters named "Mark" get "Parameter.Mark", "Parameter.Mark.2" and
            // "Parameter.Mark.3".
            var counter = 2;
            var parameterKey = PARAMETER_PREFIX + p.Definition.Name;
            while (objectDictionary.ContainsKey(parameterKey))
            {
                parameterKey = $"{PARAMETER_PREFIX}{p.Definition.Name}.{counter}";
                counter++;
            }

            objectDictionary.Add(parameterKey, value);
            if (!encounteredPropertyNames.Contains(parameterKey))
                encounteredPropertyNames.Add(parameterKey);

            // This is non-null whenever the conversion succeeded, including a converted value of
            // 0.
            if (addToUnitedValue != null) // Add double value in another unit
            {
                // The converted copy is keyed by the final parameter key plus the unit label, such
                // as "Parameter.Length.<label>".
                parameterKey = $"{parameterKey}.{addToUnitedName}";

                if (!encounteredPropertyNames.Contains(parameterKey))
                    encounteredPropertyNames.Add(parameterKey);
                if (!objectDictionary.ContainsKey(parameterKey))
                {
                    objectDictionary.Add(parameterKey, addToUnitedValue);
                }
            }
        }

        // GetType() is the runtime type, so properties declared on subclasses such as a wall's are
        // included.
        var properties = element.GetType()
            .GetProperties()
            .Where(p => p.GetIndexParameters().Length == 0); // Only non-indexed properties are supported

        foreach (var property in properties)
        {

            string propertyKey = PROPERTY_PREFIX + property.Name;
            // This keeps a second pass over the same row from adding each property again.
            if (objectDictionary.ContainsKey(propertyKey)) continue;

            object value = null;
            try
            {
                value = property.GetValue(element);
            }
            catch
            {
                // A property whose getter throws is left out entirely and is not registered as a
                // column.
                continue; // Skip properties that fail to get
            }
            if (!encounteredPropertyNames.Contains(propertyKey))
                encounteredPropertyNames.Add(propertyKey);
            if (value == null)
            {
                objectDictionary.Add(propertyKey, null);
                continue;
            }

            Type propertyType = value.GetType();

            // Value types such as numbers, booleans and enums are stored as they are; enums
            // serialize as numbers by default.
            if (propertyType.IsValueType)
            {
                objectDictionary.Add(propertyKey, value);
            }
            else
            {
                // handle ElementId and Element types specially

                if (null != (value as ElementId))
                {
                    objectDictionary.Add(propertyKey, (value as ElementId).Value.ToString());
                }
                else if ((value as Element) is not null)
                {
                    objectDictionary.Add(propertyKey, (value as Element).Id.Value.ToString());
                }
                else
                    objectDictionary.Add(propertyKey, value.ToString());
            }
        }
    }

    /// <summary>
    /// Adds each resolvable material once to the shared material table and appends one usage row
    /// per material id for this element and paint flag. An element therefore gets separate rows for
    /// ordinary and paint use of the same material.
    /// </summary>
    private void DistillElementMaterials(
        Element element,
        string elementId,
        IEnumerable<ElementId> materialIds,
        bool usePaintMaterial,
        Dictionary<string, Material> encounteredMaterialsById,
        List<ObjectMaterialUsage> objectMaterialUsages,
        double areaUnitFactor,
        string areaUnitName,
        double volumeUnitFactor,
        string volumeUnitName,
        HashSet<string> encounteredMaterialPropertyNames
        )
    {
        foreach (var materialId in materialIds)
        {
            var material = element.Document.GetElement(materialId) as Autodesk.Revit.DB.Material;

            if (material is null || !material.IsValidObject)
                continue;

            var materialDocumentName = GetDocumentName(material.Document);
            // For example, "model.Concrete": materials with the same name in one document map to
            // one material entry.
            var materialObjectId = $"{materialDocumentName}.{material.Name}";

            if (!encounteredMaterialsById.ContainsKey(materialObjectId))
            {
                var materialObj = new Material
                {
                    Name = material.Name,
                    ElementId = materialId.ToString(),
                    DocumentName = materialDocumentName,
                    Id = materialObjectId,
                };

                AddElementParametersToObjectDictionary(material, materialObj.Properties, encounteredMaterialPropertyNames);

                encounteredMaterialsById.Add(materialObjectId, materialObj);
            }

            // The paint flag affects only the area; the volume query takes no flag.
            var area = element.GetMaterialArea(materialId, usePaintMaterial);
            var volume = element.GetMaterialVolume(materialId);

            var materialUsageObj = new ObjectMaterialUsage
            {
                MaterialId = materialObjectId,
                ObjectId = elementId,
                AreaSqft = area,
                AreaCalculated = area * areaUnitFactor,
                AreaCalculatedUnit = areaUnitName,
                VolumeCft = volume,
                VolumeCalculated = volume * volumeUnitFactor,
                VolumeCalculatedUnit = volumeUnitName,
            };

            objectMaterialUsages.Add(materialUsageObj);
        }
    }

    private string GetDocumentName(Document document)
    {
        // Takes the file name without extension, so "C:\p\model.rvt" gives "model". It is used in
        // element rows and material ids.
        return Path.GetFileNameWithoutExtension(document.PathName);
    }
}
