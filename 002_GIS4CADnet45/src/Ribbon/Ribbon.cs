/*
 * Routes ribbon button clicks to the command line: Execute sends the button's CommandParameter
 * string to the active document, or shows a message when no document is open.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using System;
using System.Windows;
using System.Windows.Input;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;
namespace Ribbon
{
internal class RibbonCommand : ICommand
{
public bool CanExecute(object parameter)
{
return true;
}
public void Execute(object parameter)
{
RibbonButton ribbonButton = parameter as RibbonButton;
if (ribbonButton != null)
{
if (CoreApplication.DocumentManager.MdiActiveDocument == null)
{
MessageBox.Show(StringResources.StringResources.GetString(15818), StringResources.StringResources.GetString(15844));
}
else
{
// the string is queued to run when the command line is idle, and the last argument echoes it.
CoreApplication.DocumentManager.MdiActiveDocument.SendStringToExecute((string)ribbonButton.CommandParameter, true, false, true);
}
}
}
public event EventHandler CanExecuteChanged;
}
}
