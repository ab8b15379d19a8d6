using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <param name="Layout">How many pictures on one slide.</param>
/// <param name="ShowTitle">A title at the top of each slide with two or four pictures.</param>
/// <param name="Captions">Each picture's description, below it.</param>
public sealed record PhotoAlbumOptions(PhotoAlbumLayout Layout = PhotoAlbumLayout.OnePicture, bool ShowTitle = false, bool Captions = false, string Title = "Photo Album", bool BlackBackground = false)
{
    /// <summary>How many pictures go on one slide.</summary>
    public int PerSlide => Layout switch { PhotoAlbumLayout.TwoPictures => 2, PhotoAlbumLayout.FourPictures => 4, _ => 1 };
}

/// <param name="Caption">The picture's description.</param>
public sealed record PhotoAlbumPicture(Asset Asset, string Caption);

/// <summary>
/// The photo album template: one slide per one, two or four pictures, each fitted to its cell without
/// distortion (the renderers' <see cref="ImageStretch.Uniform"/> does that), with an optional title and
/// captions under the pictures.
/// </summary>
public static class PhotoAlbum
{
    /// <summary>The margin and the gap between cells (pixels).</summary>
    public const double Margin = 40, Gap = 24;

    /// <summary>The title's band at the top — present only when the options ask for a title.</summary>
    public const double TitleHeight = 64;

    /// <summary>The caption's band under each picture.</summary>
    public const double CaptionHeight = 32;

    /// <summary>
    /// Where one slide's pictures go, in layout pixels — the whole slide for one picture, two or four cells for
    /// the rest, with the title's band reserved when there is one.
    /// </summary>
    public static IReadOnlyList<AlbumRect> Cells(PhotoAlbumOptions o, double slideWidth, double slideHeight)
    {
        // One picture takes the whole slide with no margin, and no title band is reserved even if
        // ShowTitle is set.
        if (o.Layout == PhotoAlbumLayout.OnePicture) return new[] { new AlbumRect(0, 0, slideWidth, slideHeight) };
        // The title band adds 12 px of space below it. With a title the cells start at 40 + 64 +
        // 12 = 116.
        var top = Margin + (o.ShowTitle ? TitleHeight + 12 : 0);
        // For example, on a 960×540 slide with a title, the area is 880 × (540 − 116 − 40) = 384.
        // Two cells are then (880 − 24) / 2 = 428 wide, and the second starts at 40 + 452 = 492.
        var width = slideWidth - 2 * Margin;
        var height = slideHeight - top - Margin;
        return o.Layout switch
        {
            PhotoAlbumLayout.TwoPictures => new[]
            {
                new AlbumRect(Margin, top, (width - Gap) / 2, height),
                new AlbumRect(Margin + (width + Gap) / 2, top, (width - Gap) / 2, height),
            },
            PhotoAlbumLayout.FourPictures => new[]
            {
                new AlbumRect(Margin, top, (width - Gap) / 2, (height - Gap) / 2),
                new AlbumRect(Margin + (width + Gap) / 2, top, (width - Gap) / 2, (height - Gap) / 2),
                new AlbumRect(Margin, top + (height + Gap) / 2, (width - Gap) / 2, (height - Gap) / 2),
                new AlbumRect(Margin + (width + Gap) / 2, top + (height + Gap) / 2, (width - Gap) / 2, (height - Gap) / 2),
            },
            _ => new[] { new AlbumRect(Margin, top, width, height) },
        };
    }

    /// <summary>The largest rectangle of the picture's own proportions that fits the cell — the whole picture, no crop, centred in the cell.</summary>
    public static AlbumRect Fit(AlbumRect area, int pixelWidth, int pixelHeight)
    {
        // When the picture or cell has no size, the cell is returned unchanged rather than
        // dividing by zero.
        if (pixelWidth <= 0 || pixelHeight <= 0 || area.Width <= 0 || area.Height <= 0) return area;
        // The smaller ratio wins so the whole picture fits. For a 1600×900 picture in a 428×384
        // cell, scale = min(0.2675, 0.4267) = 0.2675, giving 428×241, centred (384 − 241) / 2 =
        // 71.5 px down.
        var scale = Math.Min(area.Width / pixelWidth, area.Height / pixelHeight);
        var w = Math.Round(pixelWidth * scale); var h = Math.Round(pixelHeight * scale);
        return new(Math.Round(area.X + (area.Width - w) / 2), Math.Round(area.Y + (area.Height - h) / 2), w, h);
    }

    /// <summary>
    /// The album's slides, in picture order.
    /// </summary>
    public static IReadOnlyList<Slide> BuildSlides(IReadOnlyList<PhotoAlbumPicture> pictures, PhotoAlbumOptions o, double slideWidth, double slideHeight, int firstNumber = 1)
    {
        var slides = new List<Slide>();
        var cells = Cells(o, slideWidth, slideHeight);
        // Titles and captions apply only to the two- and four-picture layouts.
        var caption = o.Layout != PhotoAlbumLayout.OnePicture;
        // On black, text is set to white. Otherwise the foreground is left null.
        var onWhite = o.BlackBackground ? "#FFFFFF" : null;
        // The last slide may hold fewer pictures than PerSlide. An empty list yields no slides.
        for (var start = 0; start < pictures.Count; start += o.PerSlide)
        {
            var page = pictures.Skip(start).Take(o.PerSlide).ToList();
            // A one-picture slide is named after its picture's description; the others are numbered.
            var slide = Slide.CreateFixed(o.PerSlide == 1 && !string.IsNullOrWhiteSpace(page[0].Caption) ? page[0].Caption : $"Photo Album {firstNumber + slides.Count}");
            if (o.BlackBackground) slide.Background = "#000000";
            var objects = slide.BaseLayer.Objects;
            if (caption && o.ShowTitle)
            {
                var title = (TextBoxObject)ObjectKinds.Create("text", "Title");
                // slideWidth − 80 is the slide less the two margins.
                title.X = Margin; title.Y = Margin; title.Width = slideWidth - 80; title.Height = TitleHeight; title.AutoHeight = false;
                title.Text = RichText.FromPlain(o.Title, 36, bold: true, color: onWhite, align: TextAlign.Center, verticalAlign: VerticalTextAlign.Middle);
                objects.Add(title);
            }
            for (var i = 0; i < page.Count; i++)
            {
                // Safe to index because a page never holds more pictures than there are cells.
                var cell = cells[i];
                // The cell a picture is fitted in keeps the band under it for the caption — the picture stays
                // above it rather than the caption sitting on its bottom edge.
                var picture = caption && o.Captions ? cell with { Height = Math.Max(1, cell.Height - CaptionHeight) } : cell;
                var place = Fit(picture, page[i].Asset.PixelWidth, page[i].Asset.PixelHeight);
                var name = string.IsNullOrWhiteSpace(page[i].Caption) ? "Picture" : page[i].Caption;
                // Names are made unique against this slide's objects, so duplicate captions get
                // distinct names.
                var image = (ImageObject)ObjectKinds.Create("image", ObjectKinds.NextName(name, slide.AllObjects()));
                image.AssetId = page[i].Asset.Id; image.Stretch = ImageStretch.Uniform;
                image.X = place.X; image.Y = place.Y; image.Width = place.Width; image.Height = place.Height;
                image.Accessibility.AltText = page[i].Caption;
                objects.Add(image);
                if (caption && o.Captions)
                {
                    var text = (TextBoxObject)ObjectKinds.Create("text", ObjectKinds.NextName("Caption", slide.AllObjects()));
                    // The caption sits 4 px under the fitted picture rather than at the cell's
                    // bottom. Its height of 28 stays inside the 32 px band.
                    text.X = cell.X; text.Y = place.Y + place.Height + 4; text.Width = cell.Width; text.Height = 28;
                    text.AutoHeight = false;
                    text.Text = RichText.FromPlain(page[i].Caption, 16, color: onWhite, align: TextAlign.Center, verticalAlign: VerticalTextAlign.Top);
                    objects.Add(text);
                }
            }
            slides.Add(slide);
        }
        return slides;
    }
}

/// <summary>One place a picture goes, in layout pixels.</summary>
public readonly record struct AlbumRect(double X, double Y, double Width, double Height);
