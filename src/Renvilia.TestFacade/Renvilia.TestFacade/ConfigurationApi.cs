namespace Renvilia.TestFacade {
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Common.Configuration.SubsetsInformation;
    using Enterprise.Configuration;
    using Enterprise.Configuration.Transport;
    using Enterprise.Common;

    /// <summary>
    /// Reads and replaces configuration subsets as serialized XML. The subset type is resolved from
    /// the document's root, using the list of known subset descriptions built once per instance.
    /// </summary>
    public sealed class ConfigurationApi {

        private readonly ISettingsService _settingsTransport;

        // ReSharper disable once CollectionNeverUpdated.Local
        private readonly SubsetDescription[] _subsetDescriptions =
                new SubsetDescriptionProvider().ToArray();

        public ConfigurationApi(ISettingsService settingsTransport) {
            _settingsTransport = settingsTransport;
        }

        /// <summary>
        /// Try to find and parse configuration subset file. On success update configuration subset with new
        /// data.
        /// </summary>
        /// <param name="filePath">
        /// Configuration subset file to load new data from.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// One of the specified parameters is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// One of the specified parameters is empty.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// Specified configuration subset file not found.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Global server subset class information hierarchy is invalid.
        /// </exception>
        public void ChangeSubsetWithContentFromFile(string filePath) {
            // Only the file's existence is checked here. The whole text is then read and handled
            // by ChangeSubset.
            Guard.CheckTrue(File.Exists(filePath), "File " + filePath + " does not exist. Please specify an existing file name.");
            ChangeSubset(File.ReadAllText(filePath));
        }

        /// <summary>
        /// Try to find and parse raw subset content. On success update configuration subset with new
        /// data.
        /// </summary>
        /// <param name="subsetContent">
        /// Raw subset content to change configuration on.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// One of the specified parameters is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// One of the specified parameters is empty.
        /// </exception>
        /// <exception cref="FormatException">
        /// Specified content is not a valid XML document.
        /// </exception>
        public void ChangeSubset(string subsetContent) {
            Type subsetType = GetSubsetType(subsetContent);
            // Settings are written under the type's assembly-qualified name. GetSubset, by
            // contrast, passes its name through unchanged.
            _settingsTransport.SetSerializedSettings(subsetType.AssemblyQualifiedName, subsetContent);
        }

        /// <summary>
        /// Returns subset content by its type.
        /// </summary>
        /// <param name="subsetName">
        /// Subset name.
        /// </param>
        /// <exception cref="ArgumentException">
        /// <paramref name="subsetName"/> is null or empty.
        /// </exception>
        public string GetSubset(string subsetName) {
            // subsetName goes straight to the settings service with no lookup against the known
            // subset types.
            return _settingsTransport.GetSerializedSettings(subsetName);
        }

        private Type GetSubsetType(string subsetContent) {
            // The root must be <configuration> with exactly one child element. Single throws on
            // zero or several children, and also when the root has another name. Example: child
            // "AntispamGeneralSettings" gives "IAntispamGeneralSettings".
            string rootElementName = 
                "I" + XDocument.Parse(subsetContent).Elements("configuration").Elements().Single().Name.LocalName;
            return GetSubsetTypeByName(rootElementName);
        }

        private Type GetSubsetTypeByName(string subsetName) {
            // This is an ordinal, case-sensitive match on the short type name, without the
            // namespace.
            Type[] types = _subsetDescriptions.Select(subsetInfo => subsetInfo.Type).Where(
                    subsetType => String.Compare(subsetName, subsetType.Name, StringComparison.Ordinal) == 0).ToArray();

            // Zero matches means the name is unknown. Two matches means types share a short name
            // in different namespaces, and that case is rejected as well.
            Guard.CheckTrue(types.Length == 1, "Specified subset type name " + subsetName + " is unknown");

            return types.Single();
        }
    }
}
