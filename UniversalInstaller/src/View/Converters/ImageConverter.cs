/*
 * Turns a string binding value into a BitmapImage. It first reads the string as a file path and,
 * if that throws, reads it as an absolute URI. A null or non-string value gives an empty
 * BitmapImage, and so does a failure on both paths, so a bad value shows no image instead of
 * failing the binding.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace UniversalInstaller.View.Converters
{
    public sealed class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    if (value is string)
                    {
                        BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
                        using (System.IO.FileStream fileStream = System.IO.File.OpenRead(value.ToString()))
                        {
                            bi.BeginInit();
                            bi.StreamSource = fileStream;
                            // OnLoad makes EndInit read the whole stream now, so the image stays
                            // usable after the using block closes the file, and the file is not
                            // held open.
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.EndInit();
                        }
                        return bi;
                    }
                }
                return new BitmapImage();
            }
            catch
            {
                try
                {
                    // Reached when opening or decoding the file throws. UriKind.Absolute makes a
                    // relative string throw here too, so that string ends at the empty image.
                    Uri newUri = new Uri(((String)value), System.UriKind.Absolute);
                    BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage(newUri);
                    return bi;
                }
                catch
                {
                    return new BitmapImage();
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
