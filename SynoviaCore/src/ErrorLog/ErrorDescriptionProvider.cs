/*
 * Loads localized error descriptions from a WBF file embedded in the assembly and serves them by
 * error number. A reload runs on the task factory at construction and again on every language
 * change. Each reload clears the table, parses the resource for the current language and raises
 * ErrorDescriptionsUpdated. One lock guards the table for both reloads and lookups, so a lookup
 * never sees a half-filled table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Logging;
using Synovia.Core.Localization;
using Synovia.Core.Tasks;
using Synovia.Core.Wbf;

namespace Synovia.Core.ErrorLog
{
    public class ErrorDescriptionProvider : IErrorDescriptionProvider
    {
        private readonly IWbfParser wbfParser;
        private readonly ITranslationProvider translationProvider;
        private readonly ITaskFactory taskFactory;
        /// <summary>
        /// Keyed by the error number, which is the record identifier minus 0x200. A value may be
        /// null when a description lacked one of its records.
        /// </summary>
        private readonly Dictionary<int, ErrorDescription> errorDescriptions = new Dictionary<int, ErrorDescription>();
        private readonly object errorDescriptionsLock = new object();
        public event EventHandler<EventArgs> ErrorDescriptionsUpdated;

        private static readonly ILog Log = LogManager.GetLogger<ErrorDescriptionProvider>();

        /// <summary>
        /// Identifiers of the nested records that make up one description. All four must be present
        /// for a description to be built.
        /// </summary>
        private enum ErrorDescriptionRecordId
        {
            Number = 1025,
            Severity = 1026,
            Reason = 1027,
            Repair = 1028
        }

        public ErrorDescriptionProvider(IWbfParser wbfParser, ITaskFactory taskFactory, ITranslationProvider translationProvider)
        {
            this.wbfParser = wbfParser;
            this.translationProvider = translationProvider;
            this.taskFactory = taskFactory;
            translationProvider.LanguageChanged += OnLanguageChanged;
            // Lookups return null until this first load has finished.
            this.taskFactory.StartNew(() => this.UpdateErrorDescriptions());
        }

        private void UpdateErrorDescriptions()
        {
            // The lock spans reading the language and parsing, so the reload that runs last reads
            // the current language.
            lock (errorDescriptionsLock)
            {
                var assembly = typeof(ErrorDescriptionProvider).GetTypeInfo().Assembly;
                string language = "en";
                //Errormessages must be present in english
                try
                {
                    // Falls back to "en" when the language is null or empty, or when reading it
                    // throws.
                    language = string.IsNullOrEmpty(this.translationProvider?.CurrentLanguage.ToString())
                        ? "en"
                        : this.translationProvider?.CurrentLanguage.ToString();
                }
                catch (Exception)
                {
                }
                // The language code picks the resource, so "de" opens errordescriptions-de.wbf. If
                // no such resource exists, the old table is kept, because only parsing clears it.
                Stream stream = assembly?.GetManifestResourceStream($"Synovia.Core.ErrorDescriptions.errordescriptions-{language}.wbf");
                if (stream != null)
                {       
                    using (stream)
                    {
                        ParseErrorDescriptions(stream);
                    }
                    // Raised after every parse, including one that hit a WbfException and left the
                    // table empty.
                    this.ErrorDescriptionsUpdated?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Log.Warn("Could not open error descriptions file");
                }
            }
        }

        private void OnLanguageChanged(object sender, EventArgs args)
        {
            // Each language change starts a full reload. Concurrent reloads are serialised by the
            // lock in UpdateErrorDescriptions.
            this.taskFactory.StartNew(() => this.UpdateErrorDescriptions());
        }

        private void ParseErrorDescriptions(Stream errorDescriptionFile)
        {
            // The caller already holds this lock. Monitor locks are re-entrant, so taking it again
            // on the same thread does not block.
            lock (errorDescriptionsLock)
            {
                // Clearing first means a WbfException from the outer parse leaves an empty table
                // rather than the previous language's entries.
                errorDescriptions.Clear();
                IEnumerable<WbfRecord> records = Enumerable.Empty<WbfRecord>();
                try
                {
                    records = wbfParser.Parse(errorDescriptionFile);
                }
                catch (WbfException exception)
                {
                    Log.Warn($"Failed to parse error descriptions file: {exception.Message}");
                }
                var errorHeaders = new Dictionary<int, string>();
                foreach (WbfRecord record in records)
                {
                    // Identifiers up to 0x200 are headers stored under their own identifier.
                    // Identifiers from 0x201 to 0x300 are descriptions whose error number is the
                    // identifier minus 0x200, and higher ones are ignored. For example, record
                    // 0x205 gives error 5 and takes the header of record 5, which must come
                    // earlier in the stream.
                    int errorId = record.Identifier - 0x200;
                    if (errorId <= 0)
                    {
                        errorHeaders[errorId + 0x200] = record.AsString();
                    }
                    if (errorId > 0 && errorId <= 0x100)
                    {
                        try
                        {
                            // The data of each description record is itself a WBF stream holding
                            // the four records listed in ErrorDescriptionRecordId.
                            var descriptionRecords = wbfParser.Parse(new MemoryStream(record.Data)).ToList();
                            errorDescriptions[errorId] = CreateErrorDescription(errorHeaders[errorId], descriptionRecords);
                        }
                        catch (WbfException exception)
                        {
                            Log.Warn($"Failed to parse error description (error number {record.Identifier}): {exception.Message} | {exception.InnerException.Message}");
                        }
                    }
                }
            }
        }

        private ErrorDescription CreateErrorDescription(string header, IList<WbfRecord> records)
        {
            ErrorDescription description = null;

            // Each of the four identifiers must occur exactly once, since Single throws on
            // duplicates. Number and severity take only the first data byte, so both range from 0
            // to 255.
            if (Enum.GetValues(typeof(ErrorDescriptionRecordId)).Cast<int>().All(r => records.Any(x => x.Identifier == r)))
            {
                description = new ErrorDescription
                   (records.Single(r => r.Identifier == (int)ErrorDescriptionRecordId.Number).Data[0],
                    (ErrorSeverity)records.Single(r => r.Identifier == (int)ErrorDescriptionRecordId.Severity).Data[0],
                    header,
                    records.Single(r => r.Identifier == (int)ErrorDescriptionRecordId.Reason).AsString(),
                    records.Single(r => r.Identifier == (int)ErrorDescriptionRecordId.Repair).AsString());
            }
            return description;
        }

        public ErrorDescription GetErrorDescription(int errorId)
        {
            // Returns null for an unknown number, before the first load, or when the stored entry
            // itself is null.
            ErrorDescription errorDescription = null;
            lock (errorDescriptionsLock)
            {
                if (errorDescriptions.ContainsKey(errorId))
                {
                    errorDescription = errorDescriptions[errorId];
                }
            }
            return errorDescription;
        }
    }
}
