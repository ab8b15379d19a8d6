/*
 * Turns each part of a ModelData into a WPF GeometryModel3D and gathers them in one frozen
 * Model3DGroup. Build bakes each part's transform into its positions and normals. It then picks a
 * diffuse brush from a decoded base-color texture, from per-vertex colors or from a flat color,
 * and layers emissive and specular materials derived from the roughness, metallic and emissive
 * factors. Texture runs image bytes through PrepareTexture to apply the color factor and alpha
 * mode, and Palette turns vertex colors into a small lookup texture. Parts that need transparency
 * are appended after all the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using NortaRo.Core.Models3D;
using XPoint3D = System.Windows.Media.Media3D.Point3D;
using XVector3D = System.Windows.Media.Media3D.Vector3D;

namespace NortaRo.Wpf.Rendering
{
    /// <summary>
    /// Converts a portable <see cref="ModelData"/> into native WPF
    /// geometry using only core PBR material inputs.
    /// </summary>
    internal static class Model3DBuilder
    {
        public static Model3DGroup Build(ModelData data)
        {
            var root = new Model3DGroup();
            var translucent = new List<GeometryModel3D>();
            // Keyed by material index; also holds null for images that failed to decode.
            var textures = new Dictionary<int, ImageBrush?>();
            foreach (var part in data.Parts)
            {
                // Parts with no positions or fewer than three indices cannot form a triangle and
                // are dropped.
                if (part.Positions.Length == 0 || part.Indices.Length < 3) continue;
                // A material index outside the list falls back to a default ModelMaterialData.
                var mat = part.Material >= 0 && part.Material < data.Materials.Count
                    ? data.Materials[part.Material] : new ModelMaterialData();
                bool textured = mat.BaseColorImage is not null && part.Uvs is not null;
                // An untextured masked part has one alpha everywhere, so if that alpha is below
                // the cutoff the whole part would be clipped and it is skipped here. Textured
                // masked parts are clipped per texel in PrepareTexture instead.
                if (mat.AlphaMode == ModelAlphaMode.Mask && !textured && mat.BaseColor.W < mat.AlphaCutoff)
                    continue;

                var mesh = new MeshGeometry3D();
                var m = part.Transform;
                // Normals use the inverse-transpose of the transform so they stay perpendicular to
                // surfaces under non-uniform scale; the bool result of Invert is not checked.
                Matrix4x4.Invert(m, out var inv);
                var normalMatrix = Matrix4x4.Transpose(inv);
                var pts = new Point3DCollection(part.Positions.Length);
                foreach (var p in part.Positions)
                {
                    var v = Vector3.Transform(p, m);
                    pts.Add(new XPoint3D(v.X, v.Y, v.Z));
                }
                mesh.Positions = pts;
                if (part.Normals is { } normals)
                {
                    var xn = new Vector3DCollection(normals.Length);
                    foreach (var n in normals)
                    {
                        var v = Vector3.TransformNormal(n, normalMatrix);
                        xn.Add(new XVector3D(v.X, v.Y, v.Z));
                    }
                    mesh.Normals = xn;
                }
                var indices = new Int32Collection(part.Indices.Length);
                foreach (var i in part.Indices) indices.Add(i);
                mesh.TriangleIndices = indices;

                Brush diffuse;
                if (mat.BaseColorImage is not null && part.Uvs is not null)
                {
                    // Each material's image is decoded at most once per Build call; a cached null
                    // makes later parts fall back to a flat color without retrying.
                    if (!textures.TryGetValue(part.Material, out var brush))
                        textures[part.Material] = brush = Texture(mat.BaseColorImage, mat);
                    if (brush is not null)
                    {
                        var uv = new PointCollection(part.Uvs.Length);
                        foreach (var t in part.Uvs) uv.Add(new System.Windows.Point(t.X, t.Y));
                        mesh.TextureCoordinates = uv;
                        diffuse = brush;
                    }
                    else diffuse = Solid(mat.BaseColor, mat.Metallic, mat.AlphaMode);
                }
                else if (part.Colors is { Length: var n } colors && n == part.Positions.Length)
                {
                    (diffuse, var replaced_uv) = Palette(colors, mat.BaseColor);
                    // Vertex colors are used only when there is exactly one per position, and the
                    // palette UVs, one per vertex, become the texture coordinates.
                    mesh.TextureCoordinates = replaced_uv;
                }
                else
                    diffuse = Solid(mat.BaseColor, mat.Metallic, mat.AlphaMode);

                var material = new MaterialGroup();
                material.Children.Add(new DiffuseMaterial(diffuse));
                // Every part gets a constant gray emission of round(255 × 0.35) = 89 applied to
                // its own diffuse brush, which lights the surface even without scene lights.
                byte emissive = (byte)System.Math.Round(255.0 * 0.35);
                material.Children.Add(new EmissiveMaterial(diffuse) { Color = System.Windows.Media.Color.FromRgb(emissive, emissive, emissive) });
                // Specular is added only when gloss exceeds 0.05. Example: roughness 0.5 and
                // metallic 0 give gloss 0.5, specular gray round(40 + 140 × 0.5 × 0.6) = 82 and
                // power 8 + 72 × 0.25 = 26.
                float gloss = System.Math.Clamp(1f - mat.Roughness, 0f, 1f);
                if (gloss > 0.05)
                {
                    byte specular = (byte)System.Math.Round(40.0 + 140f * gloss * (0.6 + 0.4 * mat.Metallic));
                    material.Children.Add(new SpecularMaterial(new SolidColorBrush(System.Windows.Media.Color.FromRgb(specular, specular, specular)),
                        8f + 72f * gloss * gloss));
                }
                if (mat.Emissive != Vector3.Zero)
                {
                    // The linear emissive factor is converted to sRGB before becoming brush bytes,
                    // as base colors are.
                    var emissiveSrgb = ModelColor.ToSrgb(new Vector4(mat.Emissive, 1f));
                    material.Children.Add(new EmissiveMaterial(new SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(ToByte(emissiveSrgb.X), ToByte(emissiveSrgb.Y), ToByte(emissiveSrgb.Z)))));
                }
                var geo = new GeometryModel3D(mesh, material);
                // Double-sided materials reuse the same MaterialGroup on back faces; otherwise
                // back faces get no material.
                if (mat.DoubleSided) geo.BackMaterial = material;
                // Textured masked parts and blended or partly transparent parts go to the
                // translucent list. Untextured masked parts count as opaque, since those that
                // would vanish were skipped above.
                bool clip = mat.AlphaMode == ModelAlphaMode.Mask ? textured : mat.Blend || mat.BaseColor.W < 0.999f;
                if (clip) translucent.Add(geo); else root.Children.Add(geo);
            }
            // Translucent geometry is appended after all opaque geometry so WPF draws it later,
            // letting it blend over what lies behind it.
            foreach (var geo in translucent) root.Children.Add(geo);
            root.Freeze();
            return root;
        }

        /// <summary>
        /// Maps 0..1 to a byte with rounding; out-of-range values clamp, so 1.2 becomes 255 and
        /// −0.1 becomes 0.
        /// </summary>
        private static byte ToByte(float v) => (byte)System.Math.Clamp(System.Math.Round(v * 255f), 0, 255);

        /// <summary>
        /// Metallic darkens the sRGB color by up to 35%: metallic 1 multiplies each channel by
        /// 0.65. Masked materials get full alpha; other modes keep the factor's alpha.
        /// </summary>
        private static Brush Solid(Vector4 linear, float metallic, ModelAlphaMode mode)
        {
            var c = ModelColor.ToSrgb(linear);
            float attenuation = 1f - 0.35f * System.Math.Clamp(metallic, 0f, 1f);
            var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(mode == ModelAlphaMode.Mask ? (byte)255 : ToByte(c.W),
                ToByte(c.X * attenuation), ToByte(c.Y * attenuation), ToByte(c.Z * attenuation)));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Returns null when the bytes cannot be decoded, and the caller caches that null.
        /// </summary>
        private static ImageBrush? Texture(byte[] bytes, ModelMaterialData mat)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the bitmap no longer depends on
                // the stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes, writable: false);
                image.DecodePixelWidth = 0;       // full resolution
                image.EndInit();
                image.Freeze();
                BitmapSource source = image;
                // Images wider or taller than 2048 are scaled uniformly so the longest side
                // becomes 2048; for example, 4096×1024 scales by 0.5 to 2048×512.
                if (image.PixelWidth > 2048 || image.PixelHeight > 2048)
                {
                    double downscale = 2048.0 / System.Math.Max(image.PixelWidth, image.PixelHeight);
                    var resized = new TransformedBitmap(image, new ScaleTransform(downscale, downscale));
                    resized.Freeze();
                    source = resized;
                }
                source = PrepareTexture(source, mat.BaseColor, mat.AlphaMode, mat.AlphaCutoff);
                // An absolute 0..1 viewport with tiling maps UVs 0..1 onto one copy of the image
                // and repeats it for coordinates outside that range.
                var brush = new ImageBrush(source)
                {
                    ViewportUnits = BrushMappingMode.Absolute,
                    Viewport = new Rect(0, 0, 1, 1),
                    TileMode = TileMode.Tile,
                };
                brush.Freeze();
                return brush;
            }
            catch (Exception ex) when (ex is NotSupportedException or ArgumentException or IOException or InvalidOperationException or System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        /// <summary>Applies the base-color factor (converted to sRGB) and the
        /// alpha mode to a texture; returns the source untouched when neither
        /// would change it.</summary>
        internal static BitmapSource PrepareTexture(BitmapSource source, Vector4 factorLinear,
            ModelAlphaMode mode, float cutoff)
        {
            // Tinting is skipped only when every color channel of the factor exceeds 0.99.
            bool tintNeeded = factorLinear.X <= 0.99f || factorLinear.Y <= 0.99f || factorLinear.Z <= 0.99f;
            var format = source.Format;
            // Formats with an alpha channel, plus indexed formats whose palette may carry one.
            bool alphaPossible = format == PixelFormats.Bgra32 || format == PixelFormats.Pbgra32 ||
                format == PixelFormats.Rgba64 || format == PixelFormats.Prgba64 ||
                format == PixelFormats.Rgba128Float || format == PixelFormats.Prgba128Float ||
                format == PixelFormats.Indexed8 || format == PixelFormats.Indexed4 ||
                format == PixelFormats.Indexed2 || format == PixelFormats.Indexed1;
            float factorAlpha = System.Math.Clamp(factorLinear.W, 0f, 1f);
            // Opaque needs work only when the source could hold non-opaque alpha, Mask always
            // needs thresholding, and other modes need work only when the factor's alpha lowers
            // texel alpha. When neither this nor tinting applies, the source is returned as is
            // with its own alpha.
            bool alphaWorkToDo = mode switch
            {
                ModelAlphaMode.Opaque => alphaPossible,
                ModelAlphaMode.Mask => true,
                _ => factorAlpha < 0.999f,
            };
            if (!tintNeeded && !alphaWorkToDo) return source;

            // Converting to Bgra32 gives a fixed four-byte layout of blue, green, red and alpha.
            var bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int width = bgra.PixelWidth, height = bgra.PixelHeight;
            var data = new byte[width * height * 4];
            bgra.CopyPixels(data, width * 4, 0);
            var tint = ModelColor.ToSrgb(factorLinear);
            // The threshold sits just below cutoff × 255 so that a texel exactly at the cutoff
            // passes. Cutoff 0.5 gives 127.499, so alpha 128 becomes 255 and alpha 127 becomes 0.
            double cutoffByte = System.Math.Clamp(cutoff, 0f, 1f) * 255f - 0.001;
            for (int i = 0; i < data.Length; i += 4)
            {
                if (tintNeeded)
                {
                    // In BGRA order byte 0 is blue, so it takes the tint's Z, and byte 2 takes X.
                    data[i + 0] = (byte)System.Math.Round(data[i + 0] * tint.Z);
                    data[i + 1] = (byte)System.Math.Round(data[i + 1] * tint.Y);
                    data[i + 2] = (byte)System.Math.Round(data[i + 2] * tint.X);
                }
                // Texel alpha is scaled by the clamped linear factor alpha, not by the sRGB tint.
                float alpha = data[i + 3] * factorAlpha;
                data[i + 3] = mode switch
                {
                    ModelAlphaMode.Opaque => 255,
                    ModelAlphaMode.Mask => alpha >= cutoffByte ? (byte)255 : (byte)0,
                    _ => (byte)System.Math.Round(alpha),
                };
            }
            var tinted = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, data, width * 4);
            tinted.Freeze();
            return tinted;
        }

        /// <summary>Embedded per-vertex colors: palette of the distinct byte colors
        /// (scaled by the material factor) with each vertex mapped to its palette
        /// texel.</summary>
        private static (Brush Diffuse, PointCollection Uv) Palette(Vector4[] colors, Vector4 factor)
        {
            // Maps each quantized color key to its palette slot, numbered in order of first
            // appearance.
            var index = new Dictionary<int, int>();
            var perVertex = new int[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                var c = ModelColor.ToSrgb(colors[i] * factor);
                // Each channel is cut to 5 bits and packed into a 15-bit key with red in the top
                // bits, so nearby colors share one slot. Vertex alpha is dropped.
                int key = ToByte(c.X) >> 3 << 10 | ToByte(c.Y) >> 3 << 5 | ToByte(c.Z) >> 3;
                if (!index.TryGetValue(key, out _)) index[key] = index.Count;
                perVertex[i] = key;
            }
            // The palette is the smallest square that holds the distinct colors, capped at 4096
            // slots (64×64); for example, 5 colors give side 3.
            int side = System.Math.Max(1, (int)System.Math.Ceiling(System.Math.Sqrt(System.Math.Min(index.Count, 4096))));
            var pixels = new byte[side * side * 4];
            foreach (var (key, slot) in index)
            {
                // Slots past the cap get no texel, and their vertices are mapped to the last texel
                // below.
                if (slot >= side * side) continue;
                // Each 5-bit value is shifted back and ORed with 4 to land mid-bucket: red 200
                // becomes key bits 25 and texel value 204. Byte 0 is blue, taken from the low key
                // bits.
                pixels[slot * 4] = (byte)(((key & 31) << 3) | 4);
                pixels[slot * 4 + 1] = (byte)((((key >> 5) & 31) << 3) | 4);
                pixels[slot * 4 + 2] = (byte)((((key >> 10) & 31) << 3) | 4);
                pixels[slot * 4 + 3] = 255;
            }
            var palette = BitmapSource.Create(side, side, 96, 96, PixelFormats.Bgra32, null, pixels, side * 4);
            palette.Freeze();
            var uv = new PointCollection(colors.Length);
            foreach (var key in perVertex)
            {
                int slot = System.Math.Min(index[key], side * side - 1);
                // UVs point at texel centers: with side 3, slot 4 is column 1, row 1, giving (0.5,
                // 0.5).
                uv.Add(new System.Windows.Point((slot % side + 0.5) / side, (slot / side + 0.5) / side));
            }
            var brush = new ImageBrush(palette)
            {
                ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 1, 1),
            };
            // Nearest-neighbor sampling keeps each vertex color from blending with the neighboring
            // palette texels.
            RenderOptions.SetBitmapScalingMode(brush, BitmapScalingMode.NearestNeighbor);
            brush.Freeze();
            return (brush, uv);
        }
    }
}
