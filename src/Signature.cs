/*
 * Holds one stored signature record and builds a new frozen WPF bitmap from its raw image bytes on
 * each read of ImageSource, returning null when there are no bytes or decoding fails.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging; // BitmapImage
using System.Windows.Shapes; // Rectangle
using System.Collections.Generic; // List<T>
using System.Windows.Input; // MouseButtonEventArgs

namespace SignView
{
    // 서명 DB 데이터 컨테이너
    public class Signature
    {
        public int Id { get; set; }
        public string SignatureName { get; set; }
        public double DefaultWidth { get; set; } // 저장된 기본 너비
        public byte[] ImageData { get; set; } // 원본 바이트 데이터

        // ImageData에서 BitmapImage를 생성하여 UI 바인딩용으로 제공
        public BitmapImage ImageSource
        {
            get
            {
                if (ImageData == null || ImageData.Length == 0)
                    return null;

                try
                {
                    using (var ms = new MemoryStream(ImageData))
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad makes the bitmap read the whole stream during EndInit, so the
                        // image stays usable after the using block disposes the MemoryStream.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = ms;
                        bitmap.EndInit();
                        bitmap.Freeze(); // 스레드 안전으로 동결
                        return bitmap;
                    }
                }
                catch (Exception)
                {
                    // A decode error gives null, just like empty data, so callers only need to
                    // check for null.
                    return null;
                }
            }
        }
    }
}
