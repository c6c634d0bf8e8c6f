/*
 * Registers the plug-in with AutoCAD through the assembly attributes, which name this start-up
 * class and the command class. On load it dispatches two commands whose names come from the string
 * resources, then adds the context menu; unloading removes that menu.
 */
using Autodesk.AutoCAD.Runtime;

[assembly: ExtensionApplication(typeof(Commands.PluginApplication))]
[assembly: CommandClass(typeof(Commands.PluginCommands))]

namespace Commands
{
    // The plug-in's start: AutoCAD creates it when it loads GIS4CAD.dll.
    public class PluginApplication : IExtensionApplication
    {
        public void Initialize()
        {
            RibbonExtension.RibbonBootstrap.DispatchCommand(StringResources.StringResources.GetString(13092));
            RibbonExtension.RibbonBootstrap.DispatchCommand(StringResources.StringResources.GetString(13106));
            AutoCadMenu.ContextMenuRegistrar.RegisterContextMenu();
        }

        public void Terminate()
        {
            AutoCadMenu.ContextMenuRegistrar.UnregisterContextMenu();
        }
    }
}
