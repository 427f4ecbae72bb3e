namespace Plugin.App.Services
{
    using Sdk.Interfaces;
    using JetBrains.Annotations;

    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        [UsedImplicitly]
        public const int PluginLicense = 21016318;

        public const string Version = "0.1.1.12";

        public int PluginLicenseModuleId => PluginLicense;

        public string IikoUserPin => "IIKO_USER_PIN";

        public string ReleaseVersion => Version;

        public string SentryDsn => "https://SENTRY_PUBLIC_KEY@sentry.example/SENTRY_PROJECT_ID";

        public string ElkUrl => "https://logs.example";

        public string ProjectName => "iiko-braleria-brinetix-testing-platform-v7";

        public string ReleaseType =>
#if DEBUG
            "dev"
#else
            "release"
#endif
            ;
    }
}
