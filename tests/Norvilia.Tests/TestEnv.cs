using System;
using System.IO;
using System.Linq;
using Norvilia.Models;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norvilia.Tests
{
    /// <summary>
    /// A fresh HOME under a temporary folder (the config file lands beside it) and a container
    /// that shares every model as one instance, the way App registers them.
    /// </summary>
    public class TestEnv : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "norvilia-" + Guid.NewGuid().ToString("N"));
        public readonly IUnityContainer Container = new UnityContainer();
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");

        public TestEnv()
        {
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            foreach (var type in typeof(LoginModel).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.Namespace == "Norvilia.Models" && t.Name.EndsWith("Model")))
            {
                Container.RegisterSingleton(type);
            }
        }

        public T Get<T>() => Container.Resolve<T>();

        /// <summary>The config file, wherever the service put it below Root; null if none.</summary>
        public string ConfigPath => Directory.GetFiles(Root, "*.config", SearchOption.AllDirectories).SingleOrDefault();

        public virtual void Dispose()
        {
            // Pollers left running would read the next test's config, which HOME points at.
            Get<GroupSelectModel>().ClearTree();
            Environment.SetEnvironmentVariable("HOME", _home);
            Directory.Delete(Root, true);
        }
    }
}
