/*
 * Empty configuration model with no settings, used as the plugin's configuration type.
 */
namespace Plugin.App.Models {
    using JetBrains.Annotations;

    [UsedImplicitly]
    public class PluginConfig {
        //---------------------------------------------------------------------------
    }
}
