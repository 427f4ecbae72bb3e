namespace Example {
    using System;
    using System.Reflection;
    using Plugin;
    using Resto.Front.Api;
    using Resto.Front.Api.Attributes;

    /// <summary>
    /// What the front does before it loads the plug-in: it asks the licence server for the module id
    /// that EntryPoint carries, and loads the plug-in only if the module is licensed.
    /// </summary>
    public static class Program {
        public static void Main() {
            var front = new FrontHost(AppContext.BaseDirectory);
            var moduleId = typeof(EntryPoint).GetCustomAttribute<PluginLicenseModuleIdAttribute>().ModuleId;
            if (!front.IsModuleLicensed(moduleId)) {
                Console.WriteLine($"Module {moduleId} is not licensed: the plug-in is not loaded.");
                return;
            }

            using (new EntryPoint())
                Console.WriteLine("The plug-in is loaded.");
        }
    }
}
