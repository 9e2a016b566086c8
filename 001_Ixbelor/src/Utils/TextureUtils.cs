using System;
using UnityEngine;

namespace Ixbelor.Utils
{
    public static class TextureUtils
    {
        /// <summary>
        /// Fills every column with colorAt(u), u running 0..1 from the left to the right edge.
        /// </summary>
        public static void FillTextureHorizontal(this Texture2D texture, Func<float, Color> colorAt)
        {
            int width = texture.width;
            int height = texture.height;
            var pixels = new Color32[width * height];
            for (var x = 0; x < width; x++)
            {
                Color32 color = colorAt(width > 1 ? x / (width - 1f) : 0f);
                for (var y = 0; y < height; y++)
                    pixels[y * width + x] = color;
            }

            texture.SetPixels32(pixels);
            texture.Apply();
        }
    }
}
