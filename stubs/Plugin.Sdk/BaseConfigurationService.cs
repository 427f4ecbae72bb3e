// Stand-in for the plug-in SDK's configuration base class: reads the plug-in's XML settings from
// the front's configs directory.
namespace Plugin.Sdk.Services {
    using System.IO;
    using System.Xml.Serialization;
    using LazyCache;
    using Resto.Front.Api;
    using Serilog;

    public abstract class BaseConfigurationService<T> where T : class {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        //---------------------------------------------------------------------------

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger) {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        //---------------------------------------------------------------------------

        protected abstract string BaseConfigFileName { get; }

        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        //---------------------------------------------------------------------------

        /// <summary>
        /// The working file if it exists, else the base file, else the defaults; cached under
        /// ConfigFileName.
        /// </summary>
        public T Config => _appCache.GetOrAdd(ConfigFileName, Load);

        //---------------------------------------------------------------------------

        private T Load() {
            foreach (var fileName in new[] { ConfigFileName, BaseConfigFileName }) {
                var path = Path.Combine(_integrationService.GetConfigsDirectoryPath(), fileName);
                if (!File.Exists(path)) continue;
                _logger.Information("Настройки прочитаны из файла {Path}.", path);
                using (var stream = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }

            _logger.Information("Файлы настроек {ConfigFileName} и {BaseConfigFileName} не найдены, используются настройки по умолчанию.", ConfigFileName, BaseConfigFileName);
            return GetDefaultConfig();
        }
    }
}
