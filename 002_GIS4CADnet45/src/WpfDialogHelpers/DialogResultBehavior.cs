using System.Windows.Controls;
using System.Windows;
using GisClientUtilities;


using Autodesk.AutoCAD.DatabaseServices;
namespace WpfDialogHelpers
{
    class DialogResultBehavior
    {
        public static readonly DependencyProperty DialogResultProperty =
           DependencyProperty.RegisterAttached(StringResources.StringResources.GetString(12676), typeof(bool?), typeof(DialogResultBehavior), new PropertyMetadata(DialogResultChanged));

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var window = d as Window;
                if (window != null)
                {
                    window.DialogResult = e.NewValue as bool?;
                    window.Close();
                }
            }
            catch { }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool? GetDialogResult(DependencyObject dp)
        {
            return (bool?)dp.GetValue(DialogResultProperty);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetDialogResult(DependencyObject target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
