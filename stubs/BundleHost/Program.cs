// Stand-in for the bundle engine's host process: it starts the bootstrapper application the way
// the engine does, with StandInEngine in the engine's place. Its config file is the project's
// BootstrapperCore.config, which names the application's assembly.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BundleHost
{
    public static class Program
    {
        /// <summary>
        /// Usage: BundleHost.exe [/uninstall]. Exits with the code that the application quits with.
        /// </summary>
        public static int Main(string[] args)
        {
            StandInEngine engine = new StandInEngine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInState.xml"));
            IBootstrapperApplication application = CreateApplication(engine, args.Contains("/uninstall") ? LaunchAction.Uninstall : LaunchAction.Install);
            application.OnStartup();
            return engine.WaitForQuit();
        }

        /// <summary>
        /// Creates the application through the factory, as the engine does, with a command for the
        /// action. The command's fields are private, so it is filled as the engine hands it over:
        /// as a native structure whose first field is the action.
        /// </summary>
        public static IBootstrapperApplication CreateApplication(StandInEngine engine, LaunchAction action)
        {
            int size = Marshal.SizeOf(typeof(Command));
            IntPtr native = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(new byte[size], 0, native, size);
                Marshal.WriteInt32(native, (int)action);
                Command command = (Command)Marshal.PtrToStructure(native, typeof(Command));
                engine.Application = new BootstrapperApplicationFactory().Create(engine, ref command);
                return engine.Application;
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }
    }
}
