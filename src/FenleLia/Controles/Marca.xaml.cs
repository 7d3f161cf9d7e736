/*
 * Code-behind for a WinUI user control that adds no behaviour of its own beyond loading the markup
 * defined in its XAML file.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace FenleLia.Controles
{
    public sealed partial class Marca : Microsoft.UI.Xaml.Controls.UserControl
    {
        public Marca()
        {
            // This builds the element tree declared in the XAML, so named elements stay null until
            // it runs.
            this.InitializeComponent();
        }
    }
}
