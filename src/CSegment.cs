/*
 * Wraps one WPF Image so MainWindow can swap the picture it shows by passing a file path.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;


namespace VC_820_Test_WPF
{
    class CSegment
    {
        private Image image;

        public CSegment(Image Instanz)
        {
            try
            {
                this.image = Instanz;
            }
            catch (Exception)
            {
            }
        }

        public void imageSource(String Datei)
        {
            // The path is appended as given, so files load from beside the program rather than
            // from embedded resources.
            Uri fileUri = new Uri("pack://siteoforigin:,,," + Datei);
            BitmapImage Quelle = new BitmapImage(fileUri);
            image.Source = Quelle;
        }

    }
}
