/*
 * Turns 3D model assets into WPF elements, either as a live Viewport3D or, inside a static scope,
 * as a cached bitmap snapshot. Scenes come from Model3DSceneCache by asset path, or are built from
 * GLB bytes by TryBuild. Create chooses between a message, a blocking wait, and a later swap on
 * the dispatcher once loading ends, and Fill then adds the viewer and an optional hotspot overlay
 * on top. Snapshots sit in a process-wide dictionary that evicts the oldest key first. The camera,
 * transform and light helpers convert the core math arrays into Media3D types, and SetLiveRotation
 * later updates a built viewport and its hotspot layer in place.
 */
using System.IO;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NortaRo.Core.Models3D;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

public static class Model3DVisuals
{
    /// <summary>
    /// Runs the stored action on each Dispose call; StaticScope uses it to put the per-thread flag
    /// back.
    /// </summary>
    private sealed class Scope : IDisposable
    {
        private Action _end;

        public Scope(Action end)
        {
            _end = end;
        }

        public void Dispose()
        {
            _end();
        }
    }

    /// <summary>
    /// Keyed by SnapshotKey and shared by every thread, including the Model3DWorker renders started
    /// by CachedSnapshotAsync.
    /// </summary>
    private static readonly ConcurrentDictionary<string, BitmapSource> s_snapshots = new ConcurrentDictionary<string, BitmapSource>(StringComparer.Ordinal);

    /// <summary>
    /// Holds keys in insertion order so Trim drops the oldest first; a key is enqueued only when
    /// its TryAdd succeeded, so each cached key appears here once.
    /// </summary>
    private static readonly ConcurrentQueue<string> s_snapOrder = new ConcurrentQueue<string>();

    private const int MaxSnapshots = 96;

    /// <summary>
    /// When true, Create renders still bitmaps instead of live viewports; being per-thread, a scope
    /// opened on one thread leaves other threads unaffected.
    /// </summary>
    [ThreadStatic]
    private static bool t_static;

    /// <summary>
    /// Frozen so the one brush can be shared by every placeholder and read from any thread.
    /// </summary>
    private static readonly Brush s_emptyFill = Frozen(new SolidColorBrush(Color.FromArgb(28, 99, 102, 241)));

    public const int ProxyMaxPixels = 512;

    public const string LoadingText = "Loading 3D model…";

    public const double HotspotSize = 32.0;

    /// <summary>
    /// Counts actual snapshot renders, not cache hits; it is incremented with Interlocked and read
    /// through SnapshotsDrawn.
    /// </summary>
    internal static int s_drawn;

    /// <summary>
    /// Saving the previous value lets scopes nest: outer sets true (saved false), inner sets true
    /// (saved true), inner Dispose leaves true, outer Dispose restores false.
    /// </summary>
    public static IDisposable StaticScope()
    {
        bool previous = t_static;
        t_static = true;
        return new Scope(delegate
        {
            t_static = previous;
        });
    }

    /// <summary>
    /// Blocking form: the cached task is handed to Model3DSceneCache.Wait; null when the cache
    /// gives no task for the path.
    /// </summary>
    public static Model3DScene? LoadScene(string path)
    {
        Task<Model3DScene>? task = Model3DSceneCache.Get(path);
        if (task == null)
        {
            return null;
        }
        return Model3DSceneCache.Wait(task);
    }

    /// <summary>
    /// Never waits: a pending, faulted or cancelled load all give null, so callers can poll without
    /// stalling the UI thread.
    /// </summary>
    public static Model3DScene? PeekScene(string path)
    {
        Task<Model3DScene>? task = Model3DSceneCache.Get(path);
        if (task == null || !task.IsCompletedSuccessfully)
        {
            return null;
        }
        return task.Result;
    }

    public static Task<Model3DScene?> LoadSceneAsync(string path)
    {
        // Always returns a task; with no cache entry it is an already-completed task holding null.
        return Model3DSceneCache.Get(path) ?? Task.FromResult<Model3DScene>(null);
    }

    public static Model3DScene? BuildScene(byte[] glb, bool withProxy = true)
    {
        return TryBuild(() => glb, withProxy);
    }

    /// <summary>
    /// Bytes arrive through a delegate so that failures while reading them fall inside the try and
    /// give null. Only the listed exception types are caught. A proxy decimated to 40000 triangles
    /// is built only above 60000 triangles: a 150000-triangle scene gets one, a 60000-triangle
    /// scene does not.
    /// </summary>
    internal static Model3DScene? TryBuild(Func<byte[]> bytes, bool withProxy = true)
    {
        try
        {
            ModelData scene = GlbReader.Read(bytes());
            ModelBounds info = scene.ComputeBounds();
            var result = new Model3DScene(Model3DBuilder.Build(scene), new ModelInfo(info, scene.TriangleCount, scene.Materials.Count, scene.Materials.Count((ModelMaterialData m) => m.BaseColorImage != null), scene.Clips), ModelViewMath.SamplePoints(scene, 50000), withProxy && scene.TriangleCount > 60000 ? Model3DBuilder.Build(ModelDecimator.Decimate(scene, 40000)) : null);
            return result;
        }
        catch (Exception ex) when (ex is ModelImportException || ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException || ex is InvalidOperationException || ex is ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// Blocks like LoadScene; the path can be null when the object has no resolvable asset.
    /// </summary>
    public static Model3DScene? SceneOf(Model3DObject m, RenderContext ctx)
    {
        return LoadScene(PathOf(m, ctx));
    }

    /// <summary>
    /// Null when the object has no asset id, the project has no such asset, or the context has no
    /// AssetPath delegate.
    /// </summary>
    private static string? PathOf(Model3DObject m, RenderContext ctx)
    {
        Asset asset = ((m.AssetId != null) ? ctx.Project.FindAsset(m.AssetId) : null);
        if (asset != null)
        {
            return ctx.AssetPath?.Invoke(asset);
        }
        return null;
    }

    /// <summary>
    /// The object being manipulated; Fill draws it from the lighter proxy when one exists.
    /// </summary>
    public static Model3DObject? Interacting { get; set; }

    public static FrameworkElement Create(Model3DObject m, Brush? fill, double w, double h, RenderContext ctx)
    {
        Grid grid = new Grid
        {
            Background = fill
        };
        grid.ClipToBounds = true;
        grid.SnapsToDevicePixels = true;
        Grid root = grid;
        // fileBytes decides below whether the UI thread may wait for the load.
        Task<Model3DScene?> task = Model3DSceneCache.Get(PathOf(m, ctx), out long fileBytes);
        Dispatcher uiDispatcher = System.Windows.Application.Current?.Dispatcher;
        bool onUi = uiDispatcher != null && uiDispatcher.CheckAccess();
        w = Math.Max(1.0, w);
        h = Math.Max(1.0, h);
        // Waits off the UI thread always, and on it only for files up to 1 MiB: a 500 KB file is
        // waited for, while a 5 MB file shows the loading text instead.
        if (task != null && !task.IsCompleted && (!onUi || fileBytes <= 1048576))
        {
            Model3DSceneCache.Wait(task);
        }
        // An object without an asset id is labelled plainly; one with an id whose load failed or
        // gave null reports the file as missing.
        if (task == null || (task.IsCompleted && (!task.IsCompletedSuccessfully || task.Result == null)))
        {
            ShowMessage(root, fill, (m.AssetId == null) ? "3D model" : "3D model file missing");
            return root;
        }
        if (!task.IsCompleted)
        {
            ShowMessage(root, fill, LoadingText);
            // The flag is read now because the continuation runs later on the dispatcher, where
            // the thread's flag may differ.
            bool still = t_static;
            task.ContinueWith(delegate(Task<Model3DScene> t)
            {
                // The continuation runs on the thread pool, so the grid is only touched through
                // its own dispatcher.
                root.Dispatcher.BeginInvoke(new Action(delegate
                {
                    // A faulted or cancelled task is handled the same way as a null result.
                    Model3DScene? result = t.IsCompletedSuccessfully ? t.Result : null;
                    if (result == null)
                    {
                        ((TextBlock)root.Children[0]).Text = "3D model file missing";
                    }
                    else
                    {
                        root.Children.Clear();
                        // Restores the caller's fill, since ShowMessage may have put the
                        // placeholder brush in its place.
                        root.Background = fill;
                        Fill(root, m, result, w, h, ctx, still, onUi);
                    }
                }));
            }, TaskScheduler.Default);
        }
        else
        {
            Fill(root, m, task.Result, w, h, ctx, t_static, onUi);
        }
        return root;
    }

    private static void ShowMessage(Grid grid, Brush? fill, string text)
    {
        grid.Background = fill ?? s_emptyFill;
        grid.Children.Add(new TextBlock
        {
            Text = text,
            Foreground = Brushes.DimGray,
            FontSize = 12.0,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });
    }

    /// <summary>
    /// For stills each side is capped at 1024 and rounded up: w 1500.4, h 300.2 gives a 1024x301
    /// bitmap, which Stretch.Uniform scales to fit the grid.
    /// </summary>
    private static void Fill(Grid grid, Model3DObject m, Model3DScene scene, double w, double h, RenderContext ctx, bool still, bool onUi)
    {
        if (still)
        {
            int pw = (int)Math.Ceiling(Math.Min(1024.0, w));
            int ph = (int)Math.Ceiling(Math.Min(1024.0, h));
            Image image = new Image
            {
                Stretch = Stretch.Uniform
            };
            // On the UI thread a heavy scene with no cached bitmap is rendered on the worker, so
            // the image is added empty and its source set later; every other case renders or reads
            // the cache synchronously.
            if (onUi && scene.Info.Triangles > 60000 && PeekSnapshot(m.AssetId, scene, m.GetView(), m.Lighting, pw, ph) == null)
            {
                CachedSnapshotAsync(m.AssetId, scene, m.GetView(), m.Lighting, pw, ph).ContinueWith(delegate(Task<BitmapSource?> t)
                {
                    if (t.IsCompletedSuccessfully)
                    {
                        BitmapSource? bmp = t.Result;
                        if (bmp != null)
                        {
                            image.Dispatcher.BeginInvoke(() => image.Source = bmp);
                        }
                    }
                }, TaskScheduler.Default);
            }
            else
            {
                image.Source = CachedSnapshot(m.AssetId, scene, m.GetView(), m.Lighting, pw, ph);
            }
            // Off the UI thread an image whose snapshot failed is left out, so nothing but an
            // optional overlay is added.
            if (image.Source != null || onUi)
            {
                grid.Children.Add(image);
            }
        }
        else
        {
            // A record copy whose Model is the proxy and whose Proxy is cleared; the full scene is
            // used when the object is not being dragged or has no proxy.
            Model3DScene scene2 = ((m != Interacting || scene.Proxy == null) ? scene : (scene with
            {
                Model = scene.Proxy,
                Proxy = null
            }));
            FrameworkElement child = Renderer.CreateLive(scene2, m.GetView(), m.Lighting, w, h);
            if (scene.Info.Triangles > 60000)
            {
                // A heavy live view is cached as a bitmap at twice its scale, so it is not
                // re-rendered for each redraw.
                child.CacheMode = new BitmapCache(2.0)
                {
                    SnapsToDevicePixels = true
                };
            }
            grid.Children.Add(child);
        }
        // Added last so the markers sit above the model.
        if (m.Hotspots.Count > 0)
        {
            grid.Children.Add(new HotspotLayer(m, scene.Info.Bounds, ctx.Theme));
        }
    }

    /// <summary>
    /// Gives null for a size under one pixel, when the third tuple element is false, or when the
    /// projected point lies beyond ±1.02 on either axis. Otherwise x maps from −1..1 to 0..width
    /// and y is flipped: for width 200, height 100, (0.5, 0.5) gives (150, 25).
    /// </summary>
    public static Point? HotspotPoint(Model3DHotspot h, double[] rotation, ModelView view, ModelBounds bounds, double width, double height)
    {
        if (width < 1.0 || height < 1.0)
        {
            return null;
        }
        ValueTuple<double, double, bool> hotspot = ModelViewMath.Hotspot(new Vec3(h.X, h.Y, h.Z), new Vec3(h.NX, h.NY, h.NZ), rotation, view, bounds, width / height);
        bool item = hotspot.Item3;
        if (!item || Math.Abs(hotspot.Item1) > 1.02 || Math.Abs(hotspot.Item2) > 1.02)
        {
            return null;
        }
        return new Point((hotspot.Item1 * 0.5 + 0.5) * width, (0.5 - hotspot.Item2 * 0.5) * height);
    }

    /// <summary>
    /// Pixel to −1..1 coordinates with y flipped: width 200, x 50 gives −0.5; y 0 gives 1. Picking
    /// always tests the full model, never the proxy.
    /// </summary>
    public static ModelPick? Pick(Model3DScene scene, ModelView view, double width, double height, double x, double y)
    {
        if (width < 1.0 || height < 1.0)
        {
            return null;
        }
        return ModelPicking.Nearest(ModelPicking.Ray(view, scene.Info.Bounds, width / height, 2.0 * x / width - 1.0, 1.0 - 2.0 * y / height), Meshes(scene.Model));
    }

    /// <summary>
    /// Flattens groups depth-first; only GeometryModel3D nodes with a MeshGeometry3D yield
    /// anything, and meshes without triangle indices get the sequence 0..n−1.
    /// </summary>
    private static IEnumerable<(IReadOnlyList<Vec3> Positions, IReadOnlyList<int> Indices)> Meshes(Model3D model)
    {
        if (model is Model3DGroup gr)
        {
            foreach (Model3D child in gr.Children)
            {
                foreach (var m in Meshes(child))
                {
                    yield return m;
                }
            }
            yield break;
        }
        MeshGeometry3D geo = ((model is GeometryModel3D g) ? (g.Geometry as MeshGeometry3D) : null);
        if (geo == null)
        {
            yield break;
        }
        Point3DCollection pts = geo.Positions;
        Vec3[] v = new Vec3[pts.Count];
        for (int i = 0; i < pts.Count; i++)
        {
            v[i] = new Vec3(pts[i].X, pts[i].Y, pts[i].Z);
        }
        Int32Collection tri = geo.TriangleIndices;
        IReadOnlyList<int> idx = ((tri == null || tri.Count <= 0) ? Enumerable.ToArray(Enumerable.Range(0, pts.Count)) : Enumerable.ToArray(tri));
        yield return (v, idx);
    }

    /// <summary>
    /// Never null: with no layer in the tree the list is empty; each marker's Tag was set to its
    /// hotspot by HotspotLayer.
    /// </summary>
    public static IReadOnlyList<Model3DHotspot> VisibleHotspots(DependencyObject element)
    {
        HotspotLayer hotspotLayer = FindLayer(element);
        return ((hotspotLayer == null) ? null : Enumerable.ToList(Enumerable.Select(hotspotLayer.Visible, (FrameworkElement e) => (Model3DHotspot)e.Tag))) ?? new List<Model3DHotspot>();
    }

    /// <summary>
    /// Depth-first search returning the first layer found.
    /// </summary>
    private static HotspotLayer? FindLayer(DependencyObject root)
    {
        HotspotLayer hotspotLayer = root as HotspotLayer;
        if (hotspotLayer != null)
        {
            return hotspotLayer;
        }
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            HotspotLayer hotspotLayer2 = FindLayer(VisualTreeHelper.GetChild(root, i));
            if (hotspotLayer2 != null)
            {
                return hotspotLayer2;
            }
        }
        return null;
    }

    private static string SnapshotKey(string? assetKey, Model3DScene scene, ModelView view, ModelLighting lighting, int pw, int ph)
    {
        // The model's identity hash keeps different scene instances apart, and invariant
        // formatting keeps the key the same in every culture; view and lighting contribute their
        // string forms.
        return FormattableString.Invariant(System.Runtime.CompilerServices.FormattableStringFactory.Create("{0}|{1}|{2}|{3}|{4}x{5}", (object)assetKey, System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(scene.Model), view, lighting, pw, ph));
    }

    /// <summary>
    /// When two threads render the same key at once, both bitmaps are returned but only the first
    /// to TryAdd is cached and queued. A null render is never cached, so it is tried again on the
    /// next call.
    /// </summary>
    public static BitmapSource? CachedSnapshot(string? assetKey, Model3DScene scene, ModelView view, ModelLighting lighting, int pw, int ph)
    {
        string text = SnapshotKey(assetKey, scene, view, lighting, pw, ph);
        if (s_snapshots.TryGetValue(text, out BitmapSource? value))
        {
            return value;
        }
        BitmapSource? bitmapSource = Renderer.Snapshot(scene.ForStill(pw, ph), view, lighting, pw, ph);
        if (bitmapSource == null)
        {
            return null;
        }
        Interlocked.Increment(ref s_drawn);
        if (s_snapshots.TryAdd(text, bitmapSource))
        {
            s_snapOrder.Enqueue(text);
        }
        // Runs after every insert, so the cache grows at most a little past 96 under concurrent
        // adds.
        Trim(s_snapshots, s_snapOrder, MaxSnapshots);
        return bitmapSource;
    }

    public static BitmapSource? PeekSnapshot(string? assetKey, Model3DScene scene, ModelView view, ModelLighting lighting, int pw, int ph)
    {
        if (!s_snapshots.TryGetValue(SnapshotKey(assetKey, scene, view, lighting, pw, ph), out BitmapSource? value))
        {
            return null;
        }
        return value;
    }

    /// <summary>
    /// A cache hit returns at once; otherwise the render runs on Model3DWorker and, on success,
    /// Model3DStillSource.Instance.Raise is posted at Background priority on the UI dispatcher
    /// captured here.
    /// </summary>
    public static Task<BitmapSource?> CachedSnapshotAsync(string? assetKey, Model3DScene scene, ModelView view, ModelLighting lighting, int pw, int ph)
    {
        BitmapSource? bitmapSource = PeekSnapshot(assetKey, scene, view, lighting, pw, ph);
        if (bitmapSource != null)
        {
            return Task.FromResult<BitmapSource?>(bitmapSource);
        }
        Dispatcher ui = System.Windows.Application.Current?.Dispatcher;
        return Model3DWorker.Run(delegate
        {
            BitmapSource bitmapSource2 = CachedSnapshot(assetKey, scene, view, lighting, pw, ph);
            if (bitmapSource2 != null && ui != null)
            {
                ui.BeginInvoke(DispatcherPriority.Background, new Action(Model3DStillSource.Instance.Raise));
            }
            return bitmapSource2;
        });
    }

    public static int ScenesBuilt => Model3DSceneCache.Builds;

    /// <summary>
    /// Volatile read pairs with the Interlocked increments in CachedSnapshot.
    /// </summary>
    public static int SnapshotsDrawn => Volatile.Read(in s_drawn);

    /// <summary>
    /// Replaceable; Fill and CachedSnapshot both draw through it.
    /// </summary>
    public static IModel3DRenderer Renderer { get; set; } = new WpfModel3DRenderer();

    public static byte[] EncodePng(BitmapSource bmp)
    {
        PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
        pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bmp));
        using MemoryStream memoryStream = new MemoryStream();
        pngBitmapEncoder.Save(memoryStream);
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Drops the oldest keys until the count is at most max or the queue is empty.
    /// </summary>
    private static void Trim<T>(ConcurrentDictionary<string, T> map, ConcurrentQueue<string> order, int max)
    {
        while (map.Count > max && order.TryDequeue(out var result))
        {
            map.TryRemove(result, out var _);
        }
    }

    /// <summary>
    /// The third group of four entries (clip z) becomes the average of itself and the fourth (clip
    /// w), so z' = (z + w) / 2 and depth z/w in −1..1 maps to 0..1; −1 gives 0 and 1 stays 1. The
    /// result is transposed into Matrix3D, placing entries 0, 4, 8 and 12 in its first row.
    /// </summary>
    public static MatrixCamera CameraFor(ModelView view, double aspect)
    {
        ModelCamera modelCamera = ModelViewMath.Camera(view, aspect);
        double[] projection = modelCamera.Projection;
        double[] linear = new double[16]
        {
            projection[0], projection[1], projection[2], projection[3], projection[4], projection[5], projection[6], projection[7], (projection[8] + projection[12]) / 2.0, (projection[9] + projection[13]) / 2.0,
            (projection[10] + projection[14]) / 2.0, (projection[11] + projection[15]) / 2.0, projection[12], projection[13], projection[14], projection[15]
        };
        Matrix3D offAxis = new Matrix3D(linear[0], linear[4], linear[8], linear[12], linear[1], linear[5], linear[9], linear[13], linear[2], linear[6], linear[10], linear[14], linear[3], linear[7], linear[11], linear[15]);
        // Translates the scene by −Distance along z, putting the camera Distance units from the
        // origin.
        Matrix3D toEye = new Matrix3D(1.0, 0.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 0.0 - modelCamera.Distance, 1.0);
        return new MatrixCamera(toEye, offAxis);
    }

    public static Matrix3D ModelTransform(ModelView view, ModelBounds bounds)
    {
        return ModelTransform(ModelViewMath.RotationMatrix(view.RotationX, view.RotationY, view.RotationZ), bounds);
    }

    /// <summary>
    /// Same transposition as CameraFor, so BuildViewport and SetLiveRotation place the model the
    /// way the core math does.
    /// </summary>
    public static Matrix3D ModelTransform(double[] rotation, ModelBounds bounds)
    {
        double[] array = ModelViewMath.ModelMatrixFrom(rotation, bounds);
        return new Matrix3D(array[0], array[4], array[8], array[12], array[1], array[5], array[9], array[13], array[2], array[6], array[10], array[14], array[3], array[7], array[11], array[15]);
    }

    public static Model3DGroup LightsFor(ModelLighting lighting)
    {
        EditorLightSet editorLightSet = ModelShading.EditorLights(lighting);
        Model3DGroup model3DGroup = new Model3DGroup();
        model3DGroup.Children.Add(new AmbientLight(ToColor(editorLightSet.AmbientLight)));
        foreach (EditorLight light in editorLightSet.Lights)
        {
            // Each direction is negated before it is handed over as the DirectionalLight's
            // Direction.
            model3DGroup.Children.Add(new DirectionalLight(ToColor(light.Color), new Vector3D(0.0 - light.Direction.X, 0.0 - light.Direction.Y, 0.0 - light.Direction.Z)));
        }
        // Frozen so the group can be shared and read from other threads.
        model3DGroup.Freeze();
        return model3DGroup;
    }

    private static Color ToColor(System.Numerics.Vector3 c)
    {
        static byte B(double v)
        {
            // Channels scale from 0..1 and are clamped: 0.5 gives 127.5, which rounds to even 128;
            // 1.2 gives 255 and −0.1 gives 0.
            return (byte)Math.Clamp(Math.Round(v * 255.0), 0.0, 255.0);
        }
        return Color.FromRgb(B(c.X), B(c.Y), B(c.Z));
    }

    /// <summary>
    /// SetLiveRotation relies on this layout: Children[1] holds the model, and Tag holds the
    /// bounds. The height is floored at 1 for the aspect ratio so a zero height cannot divide by
    /// zero.
    /// </summary>
    public static Viewport3D BuildViewport(Model3DScene scene, ModelView view, ModelLighting lighting, double width, double height)
    {
        Viewport3D viewport3D = new Viewport3D
        {
            Width = width,
            Height = height
        };
        viewport3D.ClipToBounds = true;
        viewport3D.IsHitTestVisible = false;
        viewport3D.Camera = CameraFor(view, width / Math.Max(1.0, height));
        Viewport3D viewport3D2 = viewport3D;
        viewport3D2.Children.Add(new ModelVisual3D
        {
            Content = LightsFor(lighting)
        });
        viewport3D2.Children.Add(new ModelVisual3D
        {
            Content = scene.Model,
            Transform = new MatrixTransform3D(ModelTransform(view, scene.Info.Bounds))
        });
        viewport3D2.Tag = scene.Info.Bounds;
        return viewport3D2;
    }

    /// <summary>
    /// Returns false unless a viewport with bounds in its Tag and at least two children is found.
    /// It swaps only the model transform rather than rebuilding, and re-places any hotspot layer
    /// with the same rotation, which the caller may pass precomputed.
    /// </summary>
    public static bool SetLiveRotation(DependencyObject element, ModelView view, double[]? rotation = null)
    {
        Viewport3D viewport3D = FindViewport(element);
        ModelBounds modelBounds;
        if (viewport3D == null || (object)(modelBounds = viewport3D.Tag as ModelBounds) == null || viewport3D.Children.Count < 2 || !(viewport3D.Children[1] is ModelVisual3D modelVisual3D))
        {
            return false;
        }
        double[] array = rotation ?? ModelViewMath.RotationMatrix(view.RotationX, view.RotationY, view.RotationZ);
        modelVisual3D.Transform = new MatrixTransform3D(ModelTransform(array, modelBounds));
        FindLayer(element)?.Place(array);
        return true;
    }

    private static Viewport3D? FindViewport(DependencyObject root)
    {
        Viewport3D viewport3D = root as Viewport3D;
        if (viewport3D != null)
        {
            return viewport3D;
        }
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            Viewport3D viewport3D2 = FindViewport(VisualTreeHelper.GetChild(root, i));
            if (viewport3D2 != null)
            {
                return viewport3D2;
            }
        }
        return null;
    }

    private static Brush Frozen(SolidColorBrush b)
    {
        b.Freeze();
        return b;
    }

    /// <summary>
    /// A non-hit-testable overlay of markers, each tagged with its hotspot. The view is fixed at
    /// construction and only the rotation changes later; positions depend on ActualWidth and
    /// ActualHeight, so markers are first placed when SizeChanged fires.
    /// </summary>
    internal sealed class HotspotLayer : Canvas
    {
        private readonly Model3DObject _model;

        private readonly ModelBounds _bounds;

        private readonly ModelView _view;

        private double[] _rotation;

        private readonly List<(Model3DHotspot, FrameworkElement)> _items = new List<(Model3DHotspot, FrameworkElement)>();

        public HotspotLayer(Model3DObject model, ModelBounds bounds, Theme theme)
        {
            _model = model;
            _bounds = bounds;
            _view = model.GetView();
            _rotation = ModelViewMath.RotationMatrix(_view.RotationX, _view.RotationY, _view.RotationZ);
            IsHitTestVisible = false;
            ClipToBounds = true;
            foreach (Model3DHotspot hotspot in model.Hotspots)
            {
                FrameworkElement frameworkElement = MarkerVisuals.CreateButton(hotspot, HotspotSize, HotspotSize, theme);
                frameworkElement.Tag = hotspot;
                Children.Add(frameworkElement);
                _items.Add((hotspot, frameworkElement));
            }
            SizeChanged += delegate
            {
                Place(_rotation);
            };
        }

        public void Place(double[]? rotation)
        {
            // Stored so a later resize re-places markers with the latest rotation.
            _rotation = rotation;
            foreach (var (model3DHotspot, frameworkElement) in _items)
            {
                Point? point = HotspotPoint(model3DHotspot, rotation, _view, _bounds, ActualWidth, ActualHeight);
                // Collapsed markers drop out of Visible and VisibleHotspots.
                frameworkElement.Visibility = ((!point.HasValue) ? Visibility.Collapsed : Visibility.Visible);
                if (point.HasValue)
                {
                    Point valueOrDefault = point.GetValueOrDefault();
                    // Shifted by half the marker's size so the marker is centred on the point.
                    Canvas.SetLeft(frameworkElement, valueOrDefault.X - HotspotSize / 2);
                    Canvas.SetTop(frameworkElement, valueOrDefault.Y - HotspotSize / 2);
                }
            }
        }

        public IEnumerable<FrameworkElement> Visible => _items.Where(((Model3DHotspot h, FrameworkElement el) i) => i.el.Visibility == Visibility.Visible).Select(((Model3DHotspot h, FrameworkElement el) i) => i.el);
    }
}
