// Stand-in for the host that runs an assembly's installers (Windows Installer's custom action or
// installutil): InstallHost ASSEMBLY [name=value ...] runs Install on each [RunInstaller(true)] class
// with those parameters.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

static class Program
{
    static void Main(string[] args)
    {
        foreach (Type type in Assembly.LoadFrom(args[0]).GetTypes())
        {
            RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (run == null || !run.RunInstaller)
                continue;
            Installer installer = (Installer)Activator.CreateInstance(type);
            // Filled here rather than by InstallContext's parser, which lowercases values under Mono.
            installer.Context = new InstallContext();
            foreach (string arg in args.Skip(1))
                installer.Context.Parameters[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
            installer.Install(new Hashtable());
            Console.WriteLine("Installed " + type.FullName);
        }
    }
}
