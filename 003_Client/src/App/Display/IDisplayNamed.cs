/*
 * Declares a contract with a single method that returns a string for display.
 */
namespace App.Display {
    internal interface IDisplayNamed {
        string GetDisplayName();
    }
}
