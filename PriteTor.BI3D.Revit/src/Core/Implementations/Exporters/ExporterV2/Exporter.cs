/*
 * Exports a Revit 3D view to a zipped binary 3DBI file and returns the exported element paths
 * keyed by id. Option values pick an origin and decide which passes run: context-view geometry,
 * the active view's objects, and rooms, spaces or areas across linked documents. All passes
 * collect into one shared GeometryRetrieverResult. That result is then serialized into a memory
 * stream as big-endian counts and values, with a license string derived from the header and ids,
 * followed by optional camera scenes. The stream is written as the single entry of a new zip
 * archive on the caller's stream.
 */
using System;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2
{
    internal class Exporter : IExporter
    {
        /// <summary>
        /// Written first as its UTF-8 bytes.
        /// </summary>
        private const string FILE_HEADER = "3dbi";
        /// <summary>
        /// Written as four big-endian bytes right after the header: 00 00 00 02.
        /// </summary>
        private const uint FILE_VERSION = 0x000002;
        private const string ZIP_ENTRY_NAME = "v2.3dbi";
        /// <summary>
        /// Only the first Export overload takes this, and it maps each value to its option string.
        /// </summary>
        internal enum Origin
        {
            Default,
            ProjectBasePoint
        }
        private const string OPTION_ID_EXPORT_CONTEXT = "export_context";
        private const string OPTION_ID_INCLUDE_CONTEXT_ROOMS = "include_context_rooms";
        private const string OPTION_ID_INCLUDE_BUSINESS_ROOMS = "include_business_rooms";
        private const string OPTION_ID_INCLUDE_BUSINESS_SPACES = "include_business_spaces";
        private const string OPTION_ID_INCLUDE_BUSINESS_AREAS = "include_business_areas";
        private const string OPTION_ID_INCLUDE_SCENES = "include_scenes";
        private const string OPTION_ID_ORIGIN_PROVIDER = "origin_provider";
        private const string OPTION_SELECT_VALUE_ID_DEFAULT_ORIGIN = "default_origin";
        private const string OPTION_SELECT_VALUE_ID_PROJECT_BASEPOINT = "project_basepoint";
        private const string DESCRIPTION = "Export all objects visible in the active view to 3DBI.";
        /// <summary>
        /// Distance along a scene's view direction at which its target point is placed, in Revit
        /// internal units.
        /// </summary>
        private const double SCENES_TARGET_DISTANCE_FEET = 82d;

        private readonly IBI3DViewsProvider viewsProvider;
        private readonly IHasher hasher;
        private readonly ILicenseTypeProvider licenseTypeProvider;
        private readonly ILinkedDocumentsUtilities linkedDocumentsUtilities;
        private readonly IElementIdProvider elementIdProvider;

        /// <summary>
        /// Returns a new list on each call, so callers cannot add or remove options here, though
        /// the OptionDefinition objects themselves are shared.
        /// </summary>
        public List<IOptionDefinition> Options => new List<IOptionDefinition>(options);
        public string Description => DESCRIPTION;

        /// <summary>
        /// These ids are the keys Export reads from its option dictionary. A key missing there does
        /// not fall back to DefaultValue: Export treats a missing boolean as off and a missing
        /// origin as the default origin.
        /// </summary>
        private List<IOptionDefinition> options = new List<IOptionDefinition> {
            new OptionDefinition{
                Id = OPTION_ID_EXPORT_CONTEXT,
                OptionValueType = OptionValueType.BOOLEAN,
                Label = "Export Context",
                Description = "Export objects that are visible in the \"3DBI-Context\" view as Context Objects. Context Objects are static objects that are always visible.",
                DefaultValue=true
            },
            new OptionDefinition{
                Id = OPTION_ID_INCLUDE_BUSINESS_ROOMS,
                OptionValueType = OptionValueType.BOOLEAN,
                Label = "Include Rooms",
                Description = "Export rooms as Business Objects. All rooms in the active document will be exported and have their Element Id assigned as Object Identifier.",
                DefaultValue=false
            },
            new OptionDefinition{
                Id = OPTION_ID_INCLUDE_BUSINESS_SPACES,
                OptionValueType = OptionValueType.BOOLEAN,
                Label = "Include Spaces",
                Description = "Export spaces as Business Objects. All spaces in the active document will be exported and have their Element Id assigned as Object Identifier.",
                DefaultValue=false
            },
            new OptionDefinition{
                Id = OPTION_ID_INCLUDE_BUSINESS_AREAS,
                OptionValueType = OptionValueType.BOOLEAN,
                Label = "Include Areas",
                Description = "Export areas as Business Objects. All areas in the active document will be exported and have their Element Id assigned as Object Identifier.",
                DefaultValue=false
            },
            new OptionDefinition{
                Id = OPTION_ID_INCLUDE_CONTEXT_ROOMS,
                OptionValueType = OptionValueType.BOOLEAN,
                Label = "Include Rooms & Spaces as Context",
                Description = "Export rooms and spaces as Context Objects. Context Objects are static objects that are always visible.",
                DefaultValue=false
            },
            new OptionDefinition{
                Id = OPTION_ID_INCLUDE_SCENES,
                OptionValueType = OptionValueType.BOOLEAN,
                Label = "Export Scenes",
                Description = "Export camera positions of all perspective views with a \"3DBI_\" prefix in their name as 3dbi scenes.",
                DefaultValue=false
            },
            new OptionDefinition
            {
                Id = OPTION_ID_ORIGIN_PROVIDER,
                OptionValueType = OptionValueType.SELECT,
                Label = "Model Origin",
                Description = "Specify which origin (point 0, 0, 0) to use.",
                PossibleValues = new List<ISelectOptionDefinitionValue> {
                    new SelectOptionDefinitionValue{
                        Value = OPTION_SELECT_VALUE_ID_DEFAULT_ORIGIN,
                        Label="Default Origin"
                    },
                    new SelectOptionDefinitionValue{
                        Value = OPTION_SELECT_VALUE_ID_PROJECT_BASEPOINT,
                        Label="Project Basepoint"
                    }
                },
                DefaultValue = OPTION_SELECT_VALUE_ID_DEFAULT_ORIGIN
            }
        };

        public Exporter(IBI3DViewsProvider viewsProvider, IHasher hasher, ILicenseTypeProvider licenseTypeProvider, ILinkedDocumentsUtilities linkedDocumentsUtilities, IElementIdProvider elementIdProvider)
        {
            this.viewsProvider = viewsProvider;
            this.hasher = hasher;
            this.licenseTypeProvider = licenseTypeProvider;
            this.linkedDocumentsUtilities = linkedDocumentsUtilities;
            this.elementIdProvider = elementIdProvider;
        }

        /// <summary>
        /// Builds an option dictionary from typed arguments and delegates to the dictionary
        /// overload. The spaces and areas keys are never added, so this overload exports rooms
        /// alone as business objects, while the rooms-as-context flag also brings in spaces.
        /// </summary>
        public Dictionary<string, LinkedElementIdPath> Export(View3D objectsView, Origin origin, bool exportContext, bool exportRoomsAsContext, bool exportRoomsAsBusiness, bool exportScenes, Stream resultStream)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // Default and ProjectBasePoint map to their option values, and any other enum value
            // stores null.
            dictionary.Add(OPTION_ID_ORIGIN_PROVIDER, (origin == Origin.Default ? OPTION_SELECT_VALUE_ID_DEFAULT_ORIGIN : (origin == Origin.ProjectBasePoint ? OPTION_SELECT_VALUE_ID_PROJECT_BASEPOINT : null)));
            dictionary.Add(OPTION_ID_EXPORT_CONTEXT, exportContext);
            dictionary.Add(OPTION_ID_INCLUDE_CONTEXT_ROOMS, exportRoomsAsContext);
            dictionary.Add(OPTION_ID_INCLUDE_BUSINESS_ROOMS, exportRoomsAsBusiness);
            dictionary.Add(OPTION_ID_INCLUDE_SCENES, exportScenes);
            return Export(objectsView, dictionary, resultStream);
        }

        /// <summary>
        /// The origin transform is fixed first because every geometry pass and every scene position
        /// uses it. Geometry is then gathered into geoResult, and only afterwards is the binary
        /// written, since the counts and the license hash need the complete lists. The caller's
        /// stream is closed when this returns.
        /// </summary>
        public Dictionary<string, LinkedElementIdPath> Export(View3D objectsView, Dictionary<string, object> optionValues, Stream resultStream)
        {
            Document doc = objectsView.Document;
            var geoResult = new GeometryRetrieverResult();
            Transform baseTransform = Transform.Identity;
            if (optionValues.ContainsKey(OPTION_ID_ORIGIN_PROVIDER))
            {
                // Any value whose string form equals OPTION_SELECT_VALUE_ID_PROJECT_BASEPOINT
                // selects the base point, and every other value keeps the identity transform.
                string originProvider = optionValues[OPTION_ID_ORIGIN_PROVIDER].ToString();
                if (OPTION_SELECT_VALUE_ID_PROJECT_BASEPOINT == originProvider)
                {
                    // Moves everything so the project base point becomes 0,0,0: the translation is
                    // the negation of the minimum corner of its bounding box in the objects view.
                    // If no base point is found, or it has no bounding box in that view, the
                    // identity transform is kept.
                    Element projectBasePoint = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectBasePoint).FirstElement();
                    BoundingBoxXYZ projectBasePointBoundingBox = projectBasePoint?.get_BoundingBox(objectsView);
                    if (projectBasePointBoundingBox != null)
                    {
                        XYZ min = projectBasePointBoundingBox.Min;
                        baseTransform = Transform.CreateTranslation(min.Multiply(-1));
                    }
                }
            }
            if (optionValues.ContainsKey(OPTION_ID_EXPORT_CONTEXT))
            {
                // The cast unboxes, so a value that is not a bool throws InvalidCastException; the
                // same holds for every boolean option read below.
                bool exportContext = (bool)optionValues[OPTION_ID_EXPORT_CONTEXT];
                if (exportContext)
                {
                    // Without a view of that name, the context pass is skipped without any error.
                    View3D contextView = viewsProvider.GetContextView3D(doc);
                    if (contextView != null)
                    {
                        // false marks context geometry, true marks the objects exported from the
                        // active view.
                        GeometryRetriever geometryRetriever = new GeometryRetriever(doc, false, baseTransform, geoResult, elementIdProvider);
                        // CustomExporter feeds the context view's elements and geometry to
                        // geometryRetriever as its export context.
                        CustomExporter exporterBI3D = new CustomExporter(doc, geometryRetriever);
                        // Lets the export go on past elements that fail instead of aborting the
                        // whole pass.
                        exporterBI3D.ShouldStopOnError = false;
                        // export only the visible elements of the view
                        exporterBI3D.Export(new List<ElementId>() { contextView.Id });
                    }
                }
            }
            // This pass always runs, whatever the options, and writes into the same geoResult as
            // the context pass.
            GeometryRetriever objectsViewGeometryRetriever = new GeometryRetriever(doc, true, baseTransform, geoResult, elementIdProvider);
            CustomExporter objectsExporterBI3D = new CustomExporter(doc, objectsViewGeometryRetriever);
            objectsExporterBI3D.ShouldStopOnError = false;
            // export all visible elements of the current view
            objectsExporterBI3D.Export(new List<ElementId>() { objectsView.Id });
            ////////////////////////////// OBJECTS Roomes && Spaces
            if (optionValues.ContainsKey(OPTION_ID_INCLUDE_CONTEXT_ROOMS))
            {
                if ((bool)optionValues[OPTION_ID_INCLUDE_CONTEXT_ROOMS])
                {
                    var spaceRetriver = new SpatialElementGeometryRetriever();
                    // Covers the root document itself and then every loaded link at any depth,
                    // each with its transform to the root and the instance-id chain used to build
                    // its element ids.
                    IList<LinkedDocumentInformation> linkedDocuments = linkedDocumentsUtilities.GetLinkedDocuments(doc, baseTransform, true, new List<ElementId>());
                    foreach (var linkedDocument in linkedDocuments)
                    {
                        // The argument positions that the business pass fills with includeRooms,
                        // includeSpaces and includeAreas get true, true, false here, and the
                        // second argument is false instead of true.
                        spaceRetriver.Start(linkedDocument.Document, false, linkedDocument.TransformToRoot, geoResult, elementIdProvider, linkedDocument.PassedLinkInstanceIds, true, true, false);
                    }
                }
            }
            if (optionValues.ContainsKey(OPTION_ID_INCLUDE_BUSINESS_ROOMS) || optionValues.ContainsKey(OPTION_ID_INCLUDE_BUSINESS_SPACES) || optionValues.ContainsKey(OPTION_ID_INCLUDE_BUSINESS_AREAS))
            {
                // Each flag is false when its key is absent, so the block can be entered on a
                // single key, such as business rooms, and export only that kind.
                bool includeRooms = optionValues.ContainsKey(OPTION_ID_INCLUDE_BUSINESS_ROOMS) && (bool)optionValues[OPTION_ID_INCLUDE_BUSINESS_ROOMS];
                bool includeSpaces = optionValues.ContainsKey(OPTION_ID_INCLUDE_BUSINESS_SPACES) && (bool)optionValues[OPTION_ID_INCLUDE_BUSINESS_SPACES];
                bool includeAreas = optionValues.ContainsKey(OPTION_ID_INCLUDE_BUSINESS_AREAS) && (bool)optionValues[OPTION_ID_INCLUDE_BUSINESS_AREAS];
                if (includeRooms || includeSpaces || includeAreas)
                {
                    var spaceRetriver = new SpatialElementGeometryRetriever();
                    IList<LinkedDocumentInformation> linkedDocuments = linkedDocumentsUtilities.GetLinkedDocuments(doc, baseTransform, true, new List<ElementId>());
                    foreach (var linkedDocument in linkedDocuments)
                    {
                        spaceRetriver.Start(linkedDocument.Document, true, linkedDocument.TransformToRoot, geoResult, elementIdProvider, linkedDocument.PassedLinkInstanceIds, includeRooms, includeSpaces, includeAreas);
                    }
                }
            }
            // The file body is built in memory first because the license field is a hash over the
            // bytes written before it.
            using (var ms = new MemoryStream())
            {
                byte[] header = Encoding.UTF8.GetBytes(FILE_HEADER);
                ms.Write(header, 0, header.Length);
                // FILE_VERSION
                var version = BitConverter.GetBytes(FILE_VERSION);
                // BitConverter follows the machine's byte order, so on little-endian machines each
                // number's bytes are reversed; every numeric field in the file is therefore
                // big-endian.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(version);
                ms.Write(version, 0, version.Length);
                // Timestamp
                var timestamp = (uint)(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                // Export time in whole seconds since the Unix epoch, cast to 32 bits.
                var timestampBytes = BitConverter.GetBytes(timestamp);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(timestampBytes);
                ms.Write(timestampBytes, 0, timestampBytes.Length);
                // License Info
                int licenseType = licenseTypeProvider.GetLicenseType();
                // A negative license type is written as its two's-complement bit pattern through
                // the uint cast.
                byte[] licenseTypeBytes = BitConverter.GetBytes((uint)licenseType);
                if (BitConverter.IsLittleEndian) Array.Reverse(licenseTypeBytes);
                ms.Write(licenseTypeBytes, 0, licenseTypeBytes.Length);
                // id count
                var idCountBytes = BitConverter.GetBytes((uint)geoResult.Ids.Count);
                if (BitConverter.IsLittleEndian) Array.Reverse(idCountBytes);
                ms.Write(idCountBytes, 0, idCountBytes.Length);
                foreach (var id in geoResult.Ids)
                {
                    // Each id is written as a four-byte length of its UTF-8 bytes, followed by
                    // those bytes, so "12-345" gets the length 6.
                    byte[] idBytes = Encoding.UTF8.GetBytes(id);
                    var idLengthBytes = BitConverter.GetBytes((uint)idBytes.Length);
                    if (BitConverter.IsLittleEndian) Array.Reverse(idLengthBytes);
                    ms.Write(idLengthBytes, 0, idLengthBytes.Length);
                    ms.Write(idBytes, 0, idBytes.Length);
                }
                // The license input covers everything written so far: header, version, timestamp,
                // license type and ids. Those bytes are Base64-encoded and the UTF-8 text of that
                // is hashed with SHA-512. The 64-byte digest becomes 128 uppercase hex characters
                // without dashes, which hasher.Hash turns into the stored license string, so
                // changing any earlier field or its order changes the license.
                var ignoreAbleCheckString = Convert.ToBase64String(ms.ToArray());
                var sha512 = new SHA512Managed();
                var hashed = sha512.ComputeHash(Encoding.UTF8.GetBytes(ignoreAbleCheckString));
                var idsHash = BitConverter.ToString(hashed).Replace("-", "");
                string license = hasher.Hash(idsHash);

                byte[] licenseLengthBytes = BitConverter.GetBytes((uint)(license.Length));
                if (BitConverter.IsLittleEndian) Array.Reverse(licenseLengthBytes);
                ms.Write(licenseLengthBytes, 0, licenseLengthBytes.Length);
                byte[] licenseBytes = Encoding.UTF8.GetBytes(license);
                ms.Write(licenseBytes, 0, licenseBytes.Length);

                // colors  count
                var colorCountBytes = BitConverter.GetBytes((uint)geoResult.Colors.Count);
                if (BitConverter.IsLittleEndian) Array.Reverse(colorCountBytes);
                ms.Write(colorCountBytes, 0, colorCountBytes.Length);
                foreach (var color in geoResult.Colors)
                {
                    // Each color takes exactly four bytes in R, G, B, A order, with no per-color
                    // prefix.
                    var colorBytes = new byte[] { color.R, color.G, color.B, color.A };
                    ms.Write(colorBytes, 0, 4);
                }

                // vertex count
                var vertexListCountBytes = BitConverter.GetBytes((uint)geoResult.Positions.Count);
                if (BitConverter.IsLittleEndian) Array.Reverse(vertexListCountBytes);
                ms.Write(vertexListCountBytes, 0, vertexListCountBytes.Length);
                foreach (var position in geoResult.Positions)
                {
                    // Each position is three big-endian floats, X, Y and Z, so this block takes 4
                    // + 12 × count bytes.
                    var floats = new float[] { position.X, position.Y, position.Z };
                    foreach (var f in floats)
                    {
                        byte[] bytes = BitConverter.GetBytes(f);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(bytes);
                        ms.Write(bytes, 0, bytes.Length);
                    }
                }
                // indices count
                var indicesCountBytes = BitConverter.GetBytes((uint)geoResult.Indices.Count);
                // Indices, color indices and id indices follow as three separate blocks, each a
                // count and then its values with bytes reversed to big-endian; the width of each
                // value comes from the type that geoResult stores.
                if (BitConverter.IsLittleEndian) Array.Reverse(indicesCountBytes);
                ms.Write(indicesCountBytes, 0, indicesCountBytes.Length);
                foreach (var index in geoResult.Indices)
                {
                    var indexBytes = BitConverter.GetBytes(index);
                    if (BitConverter.IsLittleEndian) Array.Reverse(indexBytes);
                    ms.Write(indexBytes, 0, indexBytes.Length);
                }

                // color indices count
                var cIndicesCountBytes = BitConverter.GetBytes((uint)geoResult.ColorIndices.Count);
                if (BitConverter.IsLittleEndian) Array.Reverse(cIndicesCountBytes);
                ms.Write(cIndicesCountBytes, 0, cIndicesCountBytes.Length);
                foreach (var colorIndex in geoResult.ColorIndices)
                {
                    var indexBytes = BitConverter.GetBytes(colorIndex);
                    if (BitConverter.IsLittleEndian) Array.Reverse(indexBytes);
                    ms.Write(indexBytes, 0, indexBytes.Length);
                }

                // id indices count
                var idIndicesCountBytes = BitConverter.GetBytes((uint)geoResult.IdIndices.Count);
                if (BitConverter.IsLittleEndian) Array.Reverse(idIndicesCountBytes);
                ms.Write(idIndicesCountBytes, 0, idIndicesCountBytes.Length);
                foreach (var idIndex in geoResult.IdIndices)
                {
                    var indexBytes = BitConverter.GetBytes(idIndex);
                    if (BitConverter.IsLittleEndian) Array.Reverse(indexBytes);
                    ms.Write(indexBytes, 0, indexBytes.Length);
                }

                // scenes
                if (optionValues.ContainsKey(OPTION_ID_INCLUDE_SCENES) && (bool)optionValues[OPTION_ID_INCLUDE_SCENES])
                {
                    // scenes count
                    var scenes = viewsProvider.GetScenes(doc);
                    // Only the views GetScenes returns are written, meaning perspective views
                    // named with the scene prefix, and a missing scenes key counts as off.
                    var scenesCountBytes = BitConverter.GetBytes((uint)scenes.Count);
                    if (BitConverter.IsLittleEndian) Array.Reverse(scenesCountBytes);
                    ms.Write(scenesCountBytes, 0, scenesCountBytes.Length);
                    foreach (View3D scene in scenes)
                    {
                        var name = viewsProvider.GetSceneName(scene);
                        var nameBytes = Encoding.UTF8.GetBytes(name);
                        byte[] nameLengthBytes = BitConverter.GetBytes((uint)nameBytes.Length);
                        if (BitConverter.IsLittleEndian) Array.Reverse(nameLengthBytes);
                        ms.Write(nameLengthBytes, 0, nameLengthBytes.Length);
                        ms.Write(nameBytes, 0, nameBytes.Length);
                        // Each scene is its name, length-prefixed, then six floats: eye position
                        // followed by target position, both moved to the chosen origin like the
                        // geometry and converted by To3DBIPosition.
                        var orientation = scene.GetOrientation();
                        var source = XYZExtensions.To3DBIPosition(baseTransform.OfPoint(orientation.EyePosition));
                        // The target is a point 82 units ahead of the eye: an eye at (0, 0, 10)
                        // looking along (1, 0, 0) gives a target at (82, 0, 10) before the origin
                        // shift.
                        var target = XYZExtensions.To3DBIPosition(baseTransform.OfPoint(orientation.EyePosition + (orientation.ForwardDirection * SCENES_TARGET_DISTANCE_FEET)));
                        var floats = new float[] { source.X, source.Y, source.Z, target.X, target.Y, target.Z };
                        foreach (var f in floats)
                        {
                            byte[] bytes = BitConverter.GetBytes(f);
                            if (BitConverter.IsLittleEndian)
                                Array.Reverse(bytes);
                            ms.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                else
                {
                    // no scenes
                    var scenesCountBytes = BitConverter.GetBytes((uint)0);
                    // The count is still written, as zero, so a reader always finds a scenes field
                    // at the end.
                    if (BitConverter.IsLittleEndian) Array.Reverse(scenesCountBytes);
                    ms.Write(scenesCountBytes, 0, scenesCountBytes.Length);
                }
                // With leaveOpen set to false, disposing the archive also disposes resultStream,
                // so the caller cannot use that stream after Export returns.
                using (ZipArchive archive = new ZipArchive(resultStream, ZipArchiveMode.Create, false))
                {
                    var zipEntry = archive.CreateEntry(ZIP_ENTRY_NAME);
                    using (var zipEntryStream = zipEntry.Open())
                    {
                        // Rewinds the memory stream, which sits at its end after writing, so the
                        // whole body is copied into the entry.
                        ms.Position = 0;
                        ms.CopyTo(zipEntryStream);
                    }
                }
            }
            // Maps each exported id string to the link path it came from, as collected by the
            // geometry passes.
            return geoResult.ExportedElementIdPathById;

        }

    }
}
