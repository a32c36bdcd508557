/*
 * Carries the five services that ServerApi builds on each Scanner access and that ScannerApi hands
 * to every scanner and to its own self-test check. They are set once in the constructor, and the
 * private setters keep them fixed afterwards.
 */
namespace Renvilia.TestFacade {
    using Enterprise.Configuration;
    using Enterprise.Common.Services;
    using Enterprise.ObjectStore;

    internal class ScannerApiArguments {

        /// <summary>
        /// The constructor does no validation; each value is stored exactly as passed, null
        /// included.
        /// </summary>
        public ScannerApiArguments(
                IConfigurationManager configurationManager,
                IObjectCreator objectCreator,
                IProvider serviceProvider,
                IObjectStore objectStore,
                IFeatureAvailability featureAvailability) {

            ConfigurationManager = configurationManager;
            ObjectCreator = objectCreator;
            ServiceProvider = serviceProvider;
            ObjectStore = objectStore;
            FeatureAvailability = featureAvailability;
        }

        public IConfigurationManager ConfigurationManager { get; private set; }

        public IObjectCreator ObjectCreator { get; private set; }

        public IProvider ServiceProvider { get; private set; }

        public IObjectStore ObjectStore { get; private set; }

        public IFeatureAvailability FeatureAvailability { get; private set; }
    }
}
