using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataAccess.Entities;
using DeviceDriverLib;

namespace DeviceHighDriverLib.Helpers
{
    public static class DeviceModelManager
    {
        private static PluginLoader devices;

        // The drivers in the "Drivers" folder beside the program.
        public static PluginLoader Devices
        {
            get
            {
                return devices ?? (devices = new PluginLoader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers")));
            }
        }

        // The loaded device model of that name, or null.
        public static IRotorDeviceModel Find(string name)
        {
            return Devices.Instances.OfType<IRotorDeviceModel>().FirstOrDefault(o => o.Name == name);
        }
    }

    // Loads the assemblies of a folder tree and creates the plug-ins they hold.
    public class PluginLoader
    {
        private readonly List<object> instances = new List<object>();

        public PluginLoader(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; private set; }

        // Every plug-in created so far.
        public IEnumerable<object> Instances
        {
            get { return instances; }
        }

        // One new instance of each public concrete type with a parameterless constructor that
        // implements T, from every assembly in the folder tree; an empty list when there is none.
        // An assembly whose name is already loaded (e.g. a library the plug-in was shipped with) is
        // taken from the program, so that both share one IRotorDeviceModel type; each assembly is
        // searched once.
        public IEnumerable<T> GetAllTypes<T>()
        {
            var result = new List<T>();
            if (!Directory.Exists(Folder))
                return result;
            var searched = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in Directory.GetFiles(Folder, "*.dll", SearchOption.AllDirectories).OrderBy(o => o, StringComparer.Ordinal))
            {
                AssemblyName name;
                try
                {
                    name = AssemblyName.GetAssemblyName(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (!searched.Add(name.Name))
                    continue;
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(o => o.GetName().Name == name.Name)
                    ?? Assembly.LoadFrom(file);
                foreach (Type type in LoadableTypes(assembly))
                {
                    if (type.IsClass && !type.IsAbstract && type.IsPublic && typeof(T).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var plugin = (T)Activator.CreateInstance(type);
                        instances.Add(plugin);
                        result.Add(plugin);
                    }
                }
            }
            return result;
        }

        // A type that cannot be loaded here (e.g. a view on a runtime without WPF) is left out.
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(o => o != null);
            }
        }
    }

    // What the program asks of a DeviceModel row that its loaded driver answers.
    public static class DeviceModelExtensions
    {
        // The channel name the driver shows for a designation; the designation itself when the
        // model is not loaded or has no such channel.
        public static string GetChannelNameByDesignation(this DeviceModel model, string designation)
        {
            IRotorDeviceModel driver = DeviceModelManager.Find(model.Name);
            DeviceChannel channel = driver == null ? null : driver.Channels.FirstOrDefault(o => o.Designation == designation);
            return channel == null ? designation : channel.Name;
        }

        // Null when the model is not loaded or has no settings editor.
        public static ICalculationSettings CreateSettingsViewModel(this DeviceModel model)
        {
            IRotorDeviceModel driver = DeviceModelManager.Find(model.Name);
            return driver == null ? null : driver.CreateSettingsViewModel();
        }
    }
}
