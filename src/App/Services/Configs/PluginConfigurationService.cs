/*
 * Binds the generic configuration base class to the empty PluginConfig model by supplying two XML
 * file names and a fallback instance created with new PluginConfig(). The constructor passes its
 * integration service, cache and logger to the base class unchanged.
 */
namespace Plugin.App.Services.Configs {
    using Plugin.App.Models;
    using Plugin.Sdk.Services;
    using JetBrains.Annotations;
    using LazyCache;
    using Resto.Front.Api;
    using Serilog;

    [UsedImplicitly]
    public sealed class PluginConfigurationService : BaseConfigurationService<PluginConfig> {
        /// <summary>
        /// Both names are fixed literals, so changing either one changes which files the base class
        /// is given.
        /// </summary>
        protected override string BaseConfigFileName => "base.brinetix_testing_config.xml";

        protected override string ConfigFileName => "brinetix_testing_config.xml";

        //---------------------------------------------------------------------------

        public PluginConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
            : base(integrationService, appCache, logger) {
        }

        //---------------------------------------------------------------------------

        protected override PluginConfig GetDefaultConfig() => new PluginConfig();
    }
}
