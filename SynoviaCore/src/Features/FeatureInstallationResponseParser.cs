/*
 * Checks and parses the licence server's responses. Each Validate method extracts the result text
 * with the inherited ParseResult and turns a ResponseParserException into a
 * FeatureInstallationException. It then compares the text with the success message expected for
 * upload, install, remove-all or listing. ParseInstalledFeatures validates the listing, walks the
 * JSON data.installed array and builds one InstalledFeature per named licence, filling its plain
 * and timed curves and functions. Function names map to byte ids through a fixed table, with an
 * "Unknown function N" form for ids outside it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Autofac;
using Common.Logging;
using Synovia.Core.Http;
using Synovia.Core.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Synovia.Core.ResponseParser;

namespace Synovia.Core.Features
{
    public class FeatureInstallationResponseParser : ResponseParser.ResponseParser, IFeatureInstallationResponseParser
    {
        private static readonly ILog Log = LogManager.GetLogger<FeatureInstallationResponseParser>();

        /// <summary>
        /// License server function name to function id mapping.
        /// </summary>
        private static readonly Dictionary<string, byte> FunctionIdMap = new Dictionary<string, byte>
        {
            { "Unknown", 0 },
            { "MMA", 1 },
            { "MatchLog", 2 },
            { "WiseFusion", 3 },
            { "WiseRoot", 4 },
            { "WiseThin", 5 },
            { "WisePenetration+", 6 },
            { "WisePulse", 7 },
            { "MatchPIN", 8 },
            { "WiseRoot-A", 9 },
            { "WiseThin-A", 10 },
            { "WisePenetration-A", 11 },
            { "WiseFusion-A", 12 },
            { "MatchCurve", 13 },
            { "TrialTime", 14 },
            { "Gouging", 15 },
            { "WiseSteel", 16 },
            { "WiseRoot+", 17 },
            { "CC", 18 },
            { "CV", 19 },
            { "WisePulseMig", 20 },
            { "WiseThin+", 21 },
            { "PowerKit400A", 22 },
            { "PowerKit500A", 23 },
            { "PowerKit600A", 24 },
            { "GasSensor", 25 },
            { "AirValve", 26 },
            { "SeamTracking", 27 },
            { "TouchSensing", 28 },
            { "ForcedVrd", 29 },
            { "DoubleProcess", 30 }
        };

        public void ValidateUploadResult(string response)
        {
            string result;
            try
            {
                result = ParseResult(response);
            }
            catch (ResponseParserException e)
            {
                throw new FeatureInstallationException("Failed to parse result from feature upload response", e);
            }

            // The comparison is ordinal, so any difference in case, spacing or wording counts as
            // failure, and the server's text is carried into the exception message.
            if (!String.Equals(result, "Licence upload success", StringComparison.Ordinal))
            {
                throw new FeatureInstallationException("Upload failed, server returned error: " + result);
            }
        }

        public void ValidateInstallResult(string response, string uploadId, Guid guid)
        {
            string result;
            try
            {
                result = ParseResult(response);
            }
            catch (ResponseParserException e)
            {
                throw new FeatureInstallationException(
                    "Failed to parse result from feature install response", e);
            }

            // Example: upload id "u1" and guid g must give "Installed licence feature package: u1,
            // using UUID {g}"; the doubled braces emit literal braces around the guid's default
            // hyphenated form.
            if (!String.Equals(
                result,
                String.Format("Installed licence feature package: {0}, using UUID {{{1}}}", uploadId, guid),
                StringComparison.Ordinal))
            {
                throw new FeatureInstallationException(
                    "Installation failed, server returned error: " + result);
            }
        }

        public void ValidateRemoveAllResult(string response)
        {
            string result;

            try
            {
                result = ParseResult(response);
            }
            catch (ResponseParserException e)
            {
                throw new FeatureInstallationException(
                    "Failed to parse result from remove all response", e);
            }

            // Only the "Removed " prefix is checked, so the rest of the message may vary.
            if (!result.StartsWith("Removed ", StringComparison.Ordinal))
            {
                throw new FeatureInstallationException(
                    "Installation failed, server returned error: " + result);
            }
        }

        /// <summary>
        /// Runs as the first step of ParseInstalledFeatures and rejects any result text that does
        /// not start with "Available licence packages:" before the JSON is walked.
        /// </summary>
        private void ValidateLicenseListingResponse(string response)
        { 
            string result;

            try
            {
                result = ParseResult(response);
            }
            catch (ResponseParserException e)
            {
                throw new FeatureInstallationException(
                    "Failed to parse result from license listing response", e);
            }

            if (!result.StartsWith("Available licence packages:", StringComparison.Ordinal))
            {
                throw new FeatureInstallationException(
                    "License listing failed, server returned error: " + result);
            }
        }

        public IEnumerable<IInstalledFeature> ParseInstalledFeatures(string response)
        {
            Log.Debug("Parsing installed features");

            ValidateLicenseListingResponse(response);

            var featureList = new List<InstalledFeature>();

            try
            {
                // The same response text is parsed twice, once by ParseResult during validation
                // and again here as a JObject.
                var json = JObject.Parse(response);

                // The null-conditional steps make a missing "data" object or "installed" array
                // yield an empty list rather than an error.
                var installedFeatures = json?.Value<JObject>("data")?.Value<JArray>("installed");

                if (installedFeatures != null)
                {
                    foreach (var installedFeature in installedFeatures)
                    {
                        // Each installed entry holds a "licences" array, and each licence in it
                        // becomes at most one feature.
                        var featureDescriptions = installedFeature.Value<JArray>("licences");
                        
                        foreach (var descriptionToken in featureDescriptions)
                        {
                            var id = descriptionToken.Value<uint>("licencePackageId");
                            var featureName = descriptionToken.Value<string>("name");
                            var featureDescription = string.Empty;

                            // A name with a newline is split: example "A\nB\nC" gives name "A" and
                            // description "B", and any further lines are dropped.
                            var parts = featureName.Split('\n');
                            if (parts.Length > 1)
                            {
                                featureName = parts[0];
                                featureDescription = parts[1];
                            }

                            // A licence whose name or first line is empty is skipped without
                            // error.
                            if (!string.IsNullOrEmpty(featureName))
                            {
                                Log.Debug("Found feature " + featureName + ", id: " + id);

                                var feature = new InstalledFeature(featureName, id, featureDescription);
                                // A missing curves or functions array arrives as null and the
                                // helpers ignore it, leaving that list empty.
                                ParseCurves(descriptionToken.Value<JArray>("curves"), feature.Curves);
                                ParseCurves(descriptionToken.Value<JArray>("curves_timed"), feature.TimeCurves);
                                ParseFunctions(descriptionToken.Value<JArray>("functions"), feature.Functions);
                                ParseFunctions(descriptionToken.Value<JArray>("functions_timed"), feature.TimeFunctions);
                                featureList.Add(feature);
                            }
                        }
                    }
                }
            }
            catch (JsonException e)
            {
                throw new FeatureInstallationException("Could not parse installed licenses: " + e.Message);
            }
            catch (InvalidOperationException e) // JArray bug when trying to parse something that's not an array
            {
                throw new FeatureInstallationException("Could not parse installed licenses: " + e.Message);
            }
            
            return featureList;
        }

        /// <summary>
        /// Each entry is read in its string form and mapped to an id, for example "MatchPIN" to 8
        /// and "Unknown function 200" to 200. An entry matching neither the table nor that pattern
        /// is logged and skipped rather than failing the listing.
        /// </summary>
        private static void ParseFunctions(JArray json, ICollection<Function> functions)
        {
            if (json != null)
            {
                foreach (var function in json)
                {
                    try
                    {
                        var name = function.ToString();
                        var id = GetFunctionId(name);
                        functions.Add(new Function(id, name));
                        Log.Debug($"Found function {name}, id: {id}");
                    }
                    catch (ArgumentException)
                    {
                        Log.Warn($"Could not parse function: {function}");
                    }
                }
            }
        }

        /// <summary>
        /// The licence server's name of a function id; an unmapped id gets the "Unknown function"
        /// name that GetFunctionId reads back.
        /// </summary>
        internal static string GetFunctionName(byte functionId)
        {
            // FirstOrDefault on the pair struct returns a default pair with a null Key when
            // nothing matches, which triggers the fallback. Example: 5 gives "WiseThin", and 99
            // gives "Unknown function 99".
            return FunctionIdMap.FirstOrDefault(x => x.Value == functionId).Key ?? "Unknown function " + functionId;
        }

        private static byte GetFunctionId(string functionName)
        {
            // Exact table lookup first, then the fallback that reads names built by
            // GetFunctionName.
            return FunctionIdMap.ContainsKey(functionName) ? FunctionIdMap[functionName] : ParseUnknownFunction(functionName);
        }

        private static byte ParseUnknownFunction(string functionName)
        {
            const string prefix = "Unknown function ";
            byte functionId;
            // byte.TryParse limits the id to 0–255, so "Unknown function 300" or trailing text
            // fails and throws an ArgumentException, which ParseFunctions catches.
            if (functionName.StartsWith(prefix) && byte.TryParse(functionName.Remove(0, prefix.Length), out functionId))
            {
                return functionId;
            }

            throw new ArgumentException("Could not parse unknown function id from \"" + functionName + "\"");
        }

        private static void ParseCurves(JArray json, ICollection<Curve> curves)
        {
            if (json != null)
            {
                foreach (var curve in json)
                {
                    var name = curve.Value<string>("name");
                    var idString = curve.Value<string>("id");

                    // A curve needs both a name and an id; an entry lacking either is skipped
                    // silently.
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(idString))
                    {
                        Log.Debug("Found curve " + name + ", id: " + idString);
                        uint id;

                        // The id is read as hexadecimal with no "0x" prefix, so "1A" becomes 26.
                        // An unparsable id throws an ArgumentException that propagates out of
                        // ParseInstalledFeatures, since its catches cover only Json and
                        // InvalidOperation exceptions.
                        if (uint.TryParse(idString, NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                            out id))
                        {
                            curves.Add(new Curve(id, name));
                        }
                        else
                        {
                            throw new ArgumentException("Could not parse curve id from \"" + idString + "\"");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The four lists start empty and are filled after construction through the mutable IList
        /// properties by ParseCurves and ParseFunctions.
        /// </summary>
        private class InstalledFeature : IInstalledFeature
        {
            public string FeatureName { get; }
            public string Description { get; }
            public uint FeatureId { get; }

            public IList<Curve> Curves { get; }
            public IList<Curve> TimeCurves { get; }
            public IList<Function> Functions { get; }
            public IList<Function> TimeFunctions { get; }

            public InstalledFeature(string featureName, uint featureId, string description)
            {
                FeatureName = featureName;
                FeatureId = featureId;
                Description = description;
                Curves = new List<Curve>();
                TimeCurves = new List<Curve>();
                Functions = new List<Function>();
                TimeFunctions = new List<Function>();
            }
        }

        class JsonLicenseInfo
        {
            public IEnumerable<string> curves { get; set; }
            public IEnumerable<string> curves_timed { get; set; }
            public IEnumerable<string> functions { get; set; }
            public IEnumerable<string> functions_timed { get; set; }
            public string name { get; set; }
            public string uuid { get; set; }
        }
    }
}
