/*
 * Renders text as a QR code image for WPF. The text is encoded at error-correction level Q and
 * drawn by QRCoder as a System.Drawing bitmap. Modules are black on a light colour taken from the
 * app's "Primary" brush. The bitmap is then re-encoded as PNG into a frozen BitmapImage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using QRCoder;
using Color = System.Drawing.Color;

namespace Plugin.App.Helpers;

public static class QrCodeHelper
{
    public static System.Windows.Media.Imaging.BitmapImage GenerateQrCode(string text)
    {
        using var qrGenerator = new QRCodeGenerator();
        using var qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
        using var qrCode = new QRCode(qrCodeData);
        // Each module is 20 pixels square and no quiet-zone border is drawn, so a 25-module code
        // becomes 500 by 500 pixels.
        using var qrImage = qrCode.GetGraphic(20, Color.Black, GetLightColorOrDefault(), false);

        return ConvertBitmapToBitmapImage(qrImage);
    }
    
    private static System.Windows.Media.Imaging.BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
    {
        using var memoryStream = new MemoryStream();
        bitmap.Save(memoryStream, ImageFormat.Png);
        // Rewinds after Save so the decoder reads the PNG from its start.
        memoryStream.Position = 0;

        var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memoryStream;
        // OnLoad decodes the whole stream during EndInit, which lets the MemoryStream be disposed
        // on return. Freeze makes the image usable from threads other than the one that created
        // it.
        bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();
        bitmapImage.Freeze();

        return bitmapImage;
    }
    
    private static Color GetLightColorOrDefault()
    {
        try
        {
            // Falls back to white when there is no application or the "Primary" resource is not a
            // solid brush. The catch covers any lookup that throws.
            if (Application.Current?.Resources["Primary"] is not System.Windows.Media.SolidColorBrush brush)
            {
                return Color.White;
            }

            var c = brush.Color;
            return Color.FromArgb(c.A, c.R, c.G, c.B);

        }
        catch (Exception)
        {
            return Color.White;
        }
    }
}
