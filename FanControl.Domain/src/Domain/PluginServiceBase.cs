/*
 * Installs plugins into a "Plugins" folder beside the executing assembly and loads plugin objects
 * from it. A .zip is extracted, or a .dll copied, into a subfolder named after the middle part of
 * a "FanControl.Name.dll" file name. Loading scans that folder tree for dlls whose names start
 * with "FanControl" and reuses or loads each assembly. It then picks the concrete types assignable
 * to the requested plugin type and builds each one through the widest constructor whose parameters
 * the derived class can supply via TryResolveDependency. Load failures are logged and skipped
 * rather than thrown.
 */
using FanControl.Models;
using FanControl.Plugins;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace FanControl.Domain
{
    public abstract class PluginServiceBase : IPluginService
    {
        private const string PluginDirectoryPath = "Plugins";

        /// <summary>
        /// Directory of the executing assembly; Path.Combine with a single argument returns it
        /// unchanged.
        /// </summary>
        private static readonly string ROOT = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

        private readonly ILogger _logger;
        private readonly bool _showUserErrors;

        /// <summary>
        /// Derived classes implement this to supply a value for one constructor parameter type;
        /// returning false makes CreateInstance give up on that constructor.
        /// </summary>
        protected abstract bool TryResolveDependency(Type parameterType, out object dependency);

        protected PluginServiceBase(ILogger logger, bool showUserErrors)
        {
            // Created up front so that installs and loads find the folder even on first run.
            var pluginDir = Path.Combine(ROOT, PluginDirectoryPath);
            if (!Directory.Exists(pluginDir))
                Directory.CreateDirectory(pluginDir);
            _logger = logger;
            _showUserErrors = showUserErrors;
        }

        /// <summary>
        /// The file is opened before the extension is checked, so a missing path throws even when
        /// the extension is unsupported. The switch is case-sensitive, so "Plugin.ZIP" falls to the
        /// default failure. On success the content is the plugin folder name.
        /// </summary>
        public IResult<string> InstallPlugin(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                var extension = Path.GetExtension(filePath);
                switch (extension)
                {
                    case ".zip":
                        return InstallZipPlugin(fs);

                    case ".dll":
                        return InstallDllPlugin(fs);

                    default:
                        return Result.Fail<string>(filePath, new Exception($"Unsupported file extension {extension}"));
                }
            }
        }

        private IResult<string> InstallZipPlugin(FileStream fs)
        {
            using (var archive = new ZipArchive(fs, ZipArchiveMode.Read))
            {
                // Matches entries whose name starts with "FanControl" and whose third
                // dot-separated part is "dll"; for example, "FanControl.Foo.dll" splits into
                // FanControl, Foo and dll. Only the first match decides the folder name.
                var firstPluginDllInside = archive.Entries.FirstOrDefault(x => x.Name.StartsWith("FanControl") && x.Name.Split('.').Skip(2).FirstOrDefault() == "dll");
                if (firstPluginDllInside == null)
                    return Result.Fail<string>(new Exception("Could not find plugin dll in zip archive."));
                var pluginNameResult = ValidatePluginFileName(firstPluginDllInside.Name);
                if (!pluginNameResult.IsSuccess)
                    return pluginNameResult;
                // CreateDirectory returns the folder if it already exists, so a reinstall extracts
                // over the previous files.
                var directory = Directory.CreateDirectory(Path.Combine(ROOT, PluginDirectoryPath, pluginNameResult.Content));
                return Result.Do(() =>
                {
                    // Existing files in the target are overwritten; an entry outside the folder or
                    // any other extraction error is turned into a failed result by Result.Do.
                    foreach (var entry in archive.Entries)
                    {
                        // GetFullPath resolves ".." segments before the check. Appending the
                        // separator stops a sibling such as "Plugins/Foo2" from passing as inside
                        // "Plugins/Foo".
                        var path = Path.GetFullPath(Path.Combine(directory.FullName, entry.FullName));
                        if (!path.StartsWith(directory.FullName + Path.DirectorySeparatorChar))
                            throw new IOException($"{entry.FullName} is outside the plugin folder.");
                        // Creates any nested folders the entry needs before extracting it.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        // Folder entries have an empty Name, and no file is written for them.
                        if (entry.Name.Length > 0)
                            entry.ExtractToFile(path, true);
                    }
                    return pluginNameResult.Content;
                });
            }
        }

        private IResult<string> InstallDllPlugin(FileStream fs)
        {
            // FileStream.Name holds the path the stream was opened with, so this is the original
            // file name.
            var fileName = Path.GetFileName(fs.Name);
            var pluginNameResult = ValidatePluginFileName(fileName);
            if (!pluginNameResult.IsSuccess)
                return pluginNameResult;
            var directory = Directory.CreateDirectory(Path.Combine(ROOT, PluginDirectoryPath, pluginNameResult.Content));
            return Result.Do(() =>
            {
                // File.Create replaces an existing dll of the same name. The source stream is
                // still at its start because it was just opened.
                using (var destination = File.Create(Path.Combine(directory.FullName, fileName)))
                    fs.CopyTo(destination);
                return pluginNameResult.Content;
            });
        }

        /// <summary>
        /// Accepts "LibreHardwareMonitorLib.dll" as its own folder name. Otherwise the name must
        /// have exactly three dot-separated parts, and the middle one is returned:
        /// "FanControl.Foo.dll" gives "Foo", while "FanControl.Foo.Bar.dll" fails. The first and
        /// last parts are not checked here.
        /// </summary>
        private static IResult<string> ValidatePluginFileName(string fileName)
        {
            var nameParts = fileName.Split('.');
            if (nameParts.Length == 2 && nameParts[0] == "LibreHardwareMonitorLib")
                return Result.Success(nameParts[0]);
            if (nameParts.Length != 3)
                return Result.Fail<string>(fileName, new Exception("Wrong plugin format, expected FanControl.PluginName.dll in the zip archive, got " + fileName));
            return Result.Success(nameParts[1]);
        }

        /// <summary>
        /// This is an iterator, so nothing is scanned until the result is enumerated, and each
        /// enumeration rescans the folder and creates new instances. Subfolders are searched, but
        /// any dll whose name does not start with "FanControl" is skipped.
        /// </summary>
        public IEnumerable<T> LoadPlugins<T>() where T : class, IPlugin
        {
            var directory = new DirectoryInfo(Path.Combine(ROOT, PluginDirectoryPath));
            if (!directory.Exists)
                yield break;
            var plugins = directory
                .GetFiles("*.dll", SearchOption.AllDirectories)
                .Where(f => f.Name.StartsWith("FanControl"));
            foreach (var plugin in plugins)
            {
                // A dll that fails to load or yields no instances is skipped, and the loop moves
                // on.
                if (LoadAssembly(plugin).IsSuccess(out var assembly) && LoadTypes<T>(assembly).IsSuccess(out var enumerable))
                    foreach (var type in enumerable)
                        yield return type;
            }
        }

        private IResult<Assembly> LoadAssembly(FileInfo dll)
        {
            try
            {
                // Reads the assembly identity from the file without loading it, so an assembly
                // already loaded under the same full name is returned instead of being loaded a
                // second time.
                var dllName = AssemblyName.GetAssemblyName(dll.FullName);
                var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(x => x.GetName().ToString() == dllName.ToString());
                if (loadedAssembly != null)
                    return Result.Success(loadedAssembly);
                return Result.Success(Assembly.LoadFrom(dll.FullName));
            }
            catch (FileLoadException ex)
            {
                _logger.Log($"Failed to load plugin {dll}. Make sure the plugin's dll is unblocked in its properties.", _showUserErrors);
                _logger.Log(ex, nameof(LoadAssembly));
            }
            catch (Exception ex)
            {
                _logger.Log($"Failed to load plugin {dll}.", _showUserErrors);
                _logger.Log(ex, nameof(LoadAssembly));
            }
            // Both catch paths fall through to a failed result with no content, which LoadPlugins
            // treats as a skip.
            return Result.Fail<Assembly>();
        }

        private IResult<IEnumerable<T>> LoadTypes<T>(Assembly assembly) where T : class
        {
            var type = typeof(T);
            Type[] allTypes;
            try
            {
                // If any type in the assembly cannot load, GetTypes throws and the whole assembly
                // is skipped.
                allTypes = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                _logger.Log(ex, nameof(LoadTypes));
                return Result.Fail<IEnumerable<T>>(null);
            }
            // Keeps the types assignable to T, excluding T itself and any interface.
            var types = allTypes
                .Where(type.IsAssignableFrom)
                .Where(t => t != type)
                .Where(t => !t.IsInterface);
            var instances = new List<T>();
            foreach (var typ in types)
            {
                try
                {
                    // A type that cannot be built is logged and left out, and the remaining types
                    // are still returned.
                    instances.Add(CreateInstance<T>(typ));
                }
                catch (Exception ex)
                {
                    _logger.Log(ex, nameof(LoadTypes));
                }
            }
            // An assembly with no usable type is reported as a failure.
            if (instances.Any())
                return Result.Success<IEnumerable<T>>(instances);
            return Result.Fail<IEnumerable<T>>(null);
        }

        private T CreateInstance<T>(Type instanceType) where T : class
        {
            Exception theEx = null;
            // GetConstructors returns the public instance constructors. Sorting by parameter count
            // tries the constructor with the most dependencies first.
            var possibleConstructors = instanceType.GetConstructors()
                .OrderByDescending(x => x.GetParameters().Length)
                .ToArray();

            foreach (var potentialConstructor in possibleConstructors)
            {
                var parameters = potentialConstructor.GetParameters();
                var dependencies = new object[parameters.Length];
                // An unresolved parameter or a throwing constructor moves on to the next
                // candidate.
                try
                {
                    for (var i = 0; i < dependencies.Length; i++)
                    {
                        var parameterType = parameters[i].ParameterType;
                        if (!TryResolveDependency(parameterType, out var dependency))
                            throw new InvalidOperationException("Unsupported plugin constructor dependency: " + parameterType.FullName);
                        dependencies[i] = dependency;
                    }
                    return (T)Activator.CreateInstance(instanceType, dependencies);
                }
                catch (Exception ex)
                {
                    theEx = ex;
                }
            }
            // Reached when every constructor has failed. The inner exception is the one from the
            // last candidate tried, or null if the type has no public constructor.
            throw new Exception($"Could not create instance of {instanceType.FullName}", theEx);
        }
    }
}
