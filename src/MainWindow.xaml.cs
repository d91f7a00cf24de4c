/*
 * Wires the window's buttons to the licence service and to ColorReplacer. Every handler goes
 * through Run, which shows a failure's message or clears it, and then shows the licence status.
 * Opening a file converts the chosen image to Bgra32 and keeps it in image. Exporting needs that
 * image: it parses both colours, asks for a save path, gets the service's authorisation, replaces
 * the colour in a copied pixel buffer and writes it as a PNG.
 */
using Microsoft.Win32;

using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WeltaVik.ColorReplace
{
    public partial class MainWindow : Window
    {
        private readonly ColorLicenseService license = new ColorLicenseService();
        private BitmapSource? image;

        public MainWindow()
        {
            InitializeComponent();
            DeviceIdBox.Text = license.DeviceId;
        }

        // Every failure is shown as its message, and the status is shown again after each job.
        private async Task Run(Func<Task> job)
        {
            try
            {
                await job();
                // Reached only when the job did not throw, so an earlier error message is cleared
                // once a job succeeds.
                MessageText.Text = "";
            }
            catch (Exception e)
            {
                MessageText.Text = e.Message;
            }
            // Runs after success and failure alike, so a refused activation or export still shows
            // the current status.
            StatusText.Text = license.Status;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e) => await Run(license.RefreshAsync);

        private async void OnActivate(object sender, RoutedEventArgs e) => await Run(() => license.ActivateAsync(KeyBox.Text));

        private async void OnOpen(object sender, RoutedEventArgs e) => await Run(() =>
        {
            var dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp" };
            // Converting to Bgra32 gives four bytes per pixel, which the stride in OnExport and
            // ColorReplacer.Replace both assume; OnLoad reads the whole file when it is opened.
            if (dialog.ShowDialog(this) == true)
                image = new FormatConvertedBitmap(BitmapFrame.Create(new Uri(dialog.FileName), BitmapCreateOptions.None, BitmapCacheOption.OnLoad), PixelFormats.Bgra32, null, 0);
            return Task.CompletedTask;
        });

        private async void OnExport(object sender, RoutedEventArgs e) => await Run(async () =>
        {
            // What the user gave is checked before the licence service is asked, so a mistake
            // spends no trial export.
            if (image == null) throw new InvalidOperationException("Open an image first.");
            int from = ColorReplacer.Parse(FromBox.Text), to = ColorReplacer.Parse(ToBox.Text);
            var dialog = new SaveFileDialog { Filter = "PNG image|*.png" };
            // A cancelled save dialog returns before the licence service is asked.
            if (dialog.ShowDialog(this) != true) return;
            // If the service refuses, the exception ends the job here, so no file is created.
            await license.AuthorizeExportAsync();
            // Rows are packed with no padding: a 100-pixel-wide image gives a stride of 400 bytes
            // and a buffer of 400 × height bytes.
            int stride = image.PixelWidth * 4;
            byte[] pixels = new byte[stride * image.PixelHeight];
            image.CopyPixels(pixels, stride, 0);
            ColorReplacer.Replace(pixels, from, to);
            var encoder = new PngBitmapEncoder();
            // The source DPI is kept.
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(image.PixelWidth, image.PixelHeight, image.DpiX, image.DpiY, PixelFormats.Bgra32, null, pixels, stride)));
            using FileStream file = File.Create(dialog.FileName);
            encoder.Save(file);
        });
    }
}
