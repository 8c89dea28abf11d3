// Stand-in for Silverlight's System.Windows.Data.IValueConverter, which no machine here has; it
// lets the non-visual code compile and run under Mono. The Silverlight program uses the real one.
namespace System.Windows.Data
{
    using System.Globalization;

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
