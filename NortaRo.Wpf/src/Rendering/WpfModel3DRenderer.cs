using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;
using NortaRo.Wpf.Export;

namespace NortaRo.Wpf.Rendering
{
    /// <summary>
    /// WPF implementation of the model-3D renderer contract: viewports are
    /// built by <see cref="Model3DVisuals"/> from the scene, viewed through a
    /// <see cref="ModelView"/> and lit by the supplied <see cref="ModelLighting"/>.
    /// </summary>
    public sealed class WpfModel3DRenderer : IModel3DRenderer
    {
        /// <summary>Live surface: the scene seen through the user's pose. The
        /// width/height only prime the viewport before the first layout; after
        /// that each resize re-derives the camera for the new aspect ratio.
        /// Lit exactly like <see cref="Snapshot"/>.</summary>
        public FrameworkElement CreateLive(Model3DScene scene, ModelView view,
            ModelLighting lighting, double width, double height)
        {
            // The viewport is built at the requested size so the first frame has a camera with the
            // right aspect before layout runs.
            var vp = Model3DVisuals.BuildViewport(scene, view, lighting, width, height);
            // Sizing follows layout from here on.
            vp.Width = double.NaN;
            vp.Height = double.NaN;
            vp.SizeChanged += (_, e) =>
            {
                // A zero height would divide to infinity or NaN, so such a resize leaves the
                // previous camera in place.
                if (e.NewSize.Height > 0)
                    vp.Camera = Model3DVisuals.CameraFor(view, e.NewSize.Width / e.NewSize.Height);
            };
            return vp;
        }

        public BitmapSource? Snapshot(Model3DScene scene, ModelView view,
            ModelLighting lighting, int pixelWidth, int pixelHeight)
        {
            // Zero or negative sizes cannot back a bitmap, so they yield no image instead of an
            // exception.
            if (pixelWidth < 1 || pixelHeight < 1) return null;
            // Every snapshot gets a fresh viewport. Canvases up to 700000 pixels
            // render at twice the size and are scaled down (2x supersampling).
            bool ss = pixelWidth * pixelHeight <= 700000;
            // For example 400x300 is 120000 pixels, so it renders at 800x600; 1000x800 is 800000
            // pixels and renders at its own size.
            int renderW = pixelWidth * (ss ? 2 : 1), renderH = pixelHeight * (ss ? 2 : 1);
            BitmapSource raster;
            try
            {
                var viewport = Model3DVisuals.BuildViewport(scene, view, lighting, renderW, renderH);
                // The viewport is never shown in a window, so it is measured and arranged by hand
                // before rendering.
                viewport.Measure(new Size(renderW, renderH));
                viewport.Arrange(new Rect(0, 0, renderW, renderH));
                viewport.UpdateLayout();
                var big = new RenderTargetBitmap(renderW, renderH, 96, 96, PixelFormats.Pbgra32);
                big.Render(viewport);
                big.Freeze();
                raster = big;
                if (ss)
                {
                    // Halving the doubled raster brings it back to the requested size, e.g.
                    // 800x600 to 400x300.
                    var tb = new TransformedBitmap(big, new ScaleTransform(1.0 / 2, 1.0 / 2));
                    tb.Freeze();
                    raster = tb;
                }
            }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException
                or OutOfMemoryException or System.Runtime.InteropServices.COMException)
            {
                return null;                               // render failure → no image
            }
            // A result whose size drifted from the request is dropped, so callers get an image of
            // exactly the asked size or none.
            if (raster.PixelWidth != pixelWidth || raster.PixelHeight != pixelHeight)
                return null;
            // Copying into a frozen writeable bitmap in Pbgra32 gives one pixel format whichever
            // raster path was taken.
            var wb = new WriteableBitmap(new FormatConvertedBitmap(raster, PixelFormats.Pbgra32, null, 0));
            wb.Freeze();
            return wb;
        }
    }

    /// <summary>Renders PNG snapshots of 3D model objects: a scene cache keyed
    /// by the glb hash, the snapshot from <see cref="Model3DVisuals.Renderer"/>,
    /// and an optional compose over the object's fill.</summary>
    public sealed class WpfModelSnapshotRenderer : IModelSnapshotRenderer
    {
        /// <summary>
        /// Scenes are shared across calls and threads; a null entry records a glb that failed to
        /// build, so it is not rebuilt.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Model3DScene?> s_byHash
            = new(StringComparer.Ordinal);
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            // Set only when nothing else registered a renderer first, so an earlier registration
            // wins.
            if (ModelSnapshots.Renderer == null)
                ModelSnapshots.Renderer = new WpfModelSnapshotRenderer();
        }

        public byte[]? RenderPng(Model3DObject model, byte[] glb, int width, int height)
        {
            // Rendering runs on an STA thread; view, lighting and fill are
            // captured on the caller's thread.
            var view = model.GetView(); var lighting = model.Lighting;
            string fill = model.Fill;
            // The call blocks the caller until the STA work finishes and returns its result.
            return StaRunner.RunAsync(() =>
            {
                // One scene per glb hash; the cache is cleared once it holds
                // more than 16 scenes.
                string hash = System.Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(glb));
                // Clearing all at once keeps the cache bounded without tracking use; the count
                // check and insert are not atomic, so it can briefly exceed 17.
                if (s_byHash.Count > 16) s_byHash.Clear();
                var scene = s_byHash.GetOrAdd(hash, _ =>
                {
                    return Model3DVisuals.BuildScene(glb, false);
                });
                if (scene == null) return null;
                var render = Model3DVisuals.Renderer.Snapshot(scene, view, lighting, width, height);
                if (render == null) return null;
                // The object's background fill is drawn beneath the snapshot.
                var brush = WpfColors.ToBrush(fill, new Theme());
                if (brush != null)
                {
                    var panel = new DrawingVisual();
                    using (var dc = panel.RenderOpen())
                    {
                        // The fill goes first so transparent pixels of the snapshot show it.
                        dc.DrawRectangle(brush, null, new Rect(0, 0, width, height));
                        dc.DrawImage(render, new Rect(0, 0, width, height));
                    }
                    var composedBmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                    composedBmp.Render(panel);
                    render = composedBmp;
                }
                return Model3DVisuals.EncodePng(render);
            }).GetAwaiter().GetResult();
        }
    }
}
