// Stand-in for the Xceed WPF toolkit's date-time picker: a text box holding the date and time
// as text, which is all VibrationManage reads and writes (Text, IsEnabled).
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class InputBase : TextBox
    {
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : Primitives.InputBase
    {
    }
}
