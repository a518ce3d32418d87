using System.IO;
using System.Windows.Media.Imaging;
using System;

public static class ImageConverterHelper
{
    /// <summary>
    /// 바이트 배열을 BitmapImage로 변환합니다.
    /// </summary>
    /// <param name="byteArray">변환할 바이트 배열</param>
    /// <returns>변환된 BitmapImage</returns>
    public static BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
    {
        // Empty or missing input gives null instead of throwing, and so does a decode failure
        // below, so callers must check for null.
        if (byteArray == null || byteArray.Length == 0)
        {
            return null;
        }

        BitmapImage bitmapImage = new BitmapImage();
        try
        {
            using (MemoryStream ms = new MemoryStream(byteArray))
            {
                ms.Position = 0;
                bitmapImage.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the bitmap stays usable after
                // the using block disposes the MemoryStream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                bitmapImage.Freeze(); // UI 스레드에서 안전하게 사용하기 위해 Freeze
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"이미지 변환 오류: {ex.Message}");
            return null;
        }

        return bitmapImage;
    }
    /// <summary>
    /// BitmapSource를 PNG 형식의 바이트 배열로 변환합니다.
    /// </summary>
    /// <param name="imageSource">변환할 BitmapSource 객체</param>
    /// <returns>PNG 형식의 이미지 바이트 배열</returns>
    public static byte[] BitmapSourceToByteArray(BitmapSource imageSource)
    {
        // Null input and any encoding failure both yield null rather than an exception.
        if (imageSource == null) return null;

        try
        {
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(imageSource));

            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"BitmapSource 변환 오류: {ex.Message}");
            return null;
        }
    }
}
