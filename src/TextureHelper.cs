/*
 * Copies sprite pixels, or a solid colour, straight into mip 0 of a texture through NativeArray
 * views of its raw pixel memory, then optionally uploads the result with Apply. Pixels are indexed
 * row by row as y*width+x, with y counted from the bottom, as Unity stores them. The buffers are
 * reinterpreted as Color32 or Color24, so the textures must store 4 or 3 bytes per pixel in that
 * order for the colours to come out right. Pixels that would land outside the target are skipped.
 * Passing applyTexture false lets several writes share one Apply.
 */
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine;

// ReSharper disable InconsistentNaming

namespace MELLAFEN
{
    public static class TextureHelper
    {
        /// <summary>
        /// Explicit offsets 0, 1 and 2 make a 3-byte element, so GetPixelData&lt;Color24&gt; steps
        /// through 24-bit RGB pixels one at a time.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Color24
        {
            [FieldOffset(0)] public byte r;
            [FieldOffset(1)] public byte g;
            [FieldOffset(2)] public byte b;
        }

        /// <summary>
        /// Row-major index: in a texture 64 wide, pixel (5,2) is element 2*64 + 5 = 133. The width
        /// comes from tex, so data must be that texture's mip 0.
        /// </summary>
        public static Color32 GetColor(ref NativeArray<Color32> data, Texture2D tex, int x, int y)
        {
            return data[y * tex.width + x];
        }

        public static Color24 GetColor(ref NativeArray<Color24> data, Texture2D tex, int x, int y)
        {
            return data[y * tex.width + x];
        }

        public static void SetColor(ref NativeArray<Color32> data, Texture2D tex, int x, int y, Color32 color)
        {
            data[y * tex.width + x] = color;
        }

        /// <summary>
        /// Copies the sprite's rect from its 24-bit source texture so that the rect's bottom-left
        /// lands at position. For example, a rect at (32,0), 16 by 16, placed at (100,50) moves
        /// source pixel (32+x, y) to target (100+x, 50+y). Only the target side is bounds-checked.
        /// </summary>
        public static void BakeSprite24To32(Texture2D targetTexture, Sprite sprite, CellPosition position, bool applyTexture = true)
        {
            var tex = sprite.texture;

            var region = sprite.rect;
            // Получаем доступ к байтам текстур
            NativeArray<Color32> target = targetTexture.GetPixelData<Color32>(0);
            NativeArray<Color24> source = tex.GetPixelData<Color24>(0);

            int targetWidth = targetTexture.width;
            int targetHeight = targetTexture.height;

            // Регион переноски: ширина/высота спрайта на целевой позиции

            for (int xOffset = 0; xOffset < region.width; xOffset++)
            {
                for (int yOffset = 0; yOffset < region.height; yOffset++)
                {
                    // Координаты внутри спрайта в исходной текстуре
                    int sourceX = xOffset + (int)region.x;
                    int sourceY = yOffset + (int)region.y;

                    // Координаты в целевой текстуре
                    int targetX = position.X + xOffset;
                    int targetY = position.Y + yOffset;

                    // Проверка границ целевой текстуры
                    if (targetX >= 0 && targetX < targetWidth && targetY >= 0 && targetY < targetHeight)
                    {
                        // Получаем цвет из исходной текстуры, если есть переносим
                        var c = GetColor(ref source, tex, sourceX, sourceY);
                        // The source has no alpha channel, so every copied pixel is written fully
                        // opaque.
                        Color32 c32 = new Color32(c.r, c.g, c.b, 255);
                        SetColor(ref target, targetTexture, targetX, targetY, c32);
                    }
                }
            }

            if (applyTexture)
                targetTexture.Apply();
        }

        /// <summary>
        /// Same copy as BakeSprite24To32, but from a 32-bit source, keeping the source alpha.
        /// </summary>
        public static void BakeSprite32To32(Texture2D targetTexture, Sprite sprite, CellPosition position, bool applyTexture = true)
        {
            var tex = sprite.texture;

            var region = sprite.rect;
            // Получаем доступ к байтам текстур
            NativeArray<Color32> target = targetTexture.GetPixelData<Color32>(0);
            NativeArray<Color32> source = tex.GetPixelData<Color32>(0);

            int targetWidth = targetTexture.width;
            int targetHeight = targetTexture.height;

            // Регион переноски: ширина/высота спрайта на целевой позиции

            for (int xOffset = 0; xOffset < region.width; xOffset++)
            {
                for (int yOffset = 0; yOffset < region.height; yOffset++)
                {
                    // Координаты внутри спрайта в исходной текстуре
                    int sourceX = xOffset + (int)region.x;
                    int sourceY = yOffset + (int)region.y;

                    // Координаты в целевой текстуре
                    int targetX = position.X + xOffset;
                    int targetY = position.Y + yOffset;

                    // Проверка границ целевой текстуры
                    if (targetX >= 0 && targetX < targetWidth && targetY >= 0 && targetY < targetHeight)
                    {
                        // Получаем цвет из исходной текстуры, если есть переносим
                        var c = GetColor(ref source, tex, sourceX, sourceY);
                        // Fully transparent pixels are skipped, so the target shows through. Any
                        // other pixel overwrites the target as is, with no blending.
                        if (c.a > 0)
                            SetColor(ref target, targetTexture, targetX, targetY, c);
                    }
                }
            }

            if (applyTexture)
                targetTexture.Apply();
        }

        /// <summary>
        /// Заполняет область на указанной текстуре цветом
        /// </summary>
        /// <param name="fillMode">как писать - вырубать альфу или писать всё</param>
        public static void FillWithColorTo32(FillMode fillMode, Texture2D targetTexture, Color32 color32, CellPosition position, int width,
            int height, bool applyTexture = true)
        {
            // Walks a width by height rect starting at position, clipped to the target. A zero or
            // negative width or height writes nothing.
            NativeArray<Color32> target = targetTexture.GetPixelData<Color32>(0);

            int targetWidth = targetTexture.width;
            int targetHeight = targetTexture.height;

            for (int xOffset = 0; xOffset < width; xOffset++)
            {
                for (int yOffset = 0; yOffset < height; yOffset++)
                {
                    // Координаты в целевой текстуре
                    int targetX = position.X + xOffset;
                    int targetY = position.Y + yOffset;

                    // Проверка границ целевой текстуры
                    if (targetX >= 0 && targetX < targetWidth && targetY >= 0 && targetY < targetHeight)
                    {
                        switch (fillMode)
                        {
                            case FillMode.Rewrite:
                                SetColor(ref target, targetTexture, targetX, targetY, color32);
                                break;
                            // Keeps the target's RGB and replaces only its alpha, so the RGB of
                            // color32 is ignored. Target (200,10,10,255) with color alpha 128
                            // becomes (200,10,10,128).
                            case FillMode.RewriteAlpha:
                                var srcColor = GetColor(ref target, targetTexture, targetX, targetY);
                                Color32 c = new Color32(srcColor.r, srcColor.g, srcColor.b, color32.a);
                                SetColor(ref target, targetTexture, targetX, targetY, c);
                                break;
                        }
                    }
                }
            }

            if (applyTexture)
                targetTexture.Apply();
        }


        /// <summary>
        /// Rewrite writes the whole colour. Only the two values here are handled by the switch, and
        /// any other value writes nothing.
        /// </summary>
        public enum FillMode
        {
            Rewrite,
            RewriteAlpha
        }
    }
}
