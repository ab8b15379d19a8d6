using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace NortaRo.Core.Templates;

// ---------------------------------------------------------------------------
// HeaderFooter settings value object
// ---------------------------------------------------------------------------

/// <summary>
/// Controls which slide placeholders the headers/footers step activates, sourced from
/// a profile's <c>HeaderFooter</c> block.
/// </summary>
public sealed record HeaderFooterSettings
{
    /// <summary><c>true</c> to activate the date placeholder; <c>false</c> to leave it inactive.</summary>
    public bool Date { get; init; }

    /// <summary>
    /// When <c>true</c>, <see cref="FixedDate"/> is used instead of an automatically updated date.
    /// </summary>
    public bool DateFixed { get; init; }

    /// <summary>
    /// The pinned date string for <see cref="Date"/> when <see cref="DateFixed"/> is
    /// <c>true</c>.
    /// </summary>
    public string FixedDate { get; init; }

    /// <summary><c>true</c> to activate the slide-number placeholder.</summary>
    public bool SlideNumber { get; init; }

    /// <summary><c>true</c> to activate the footer-text placeholder.</summary>
    public bool Footer { get; init; }

    /// <summary>The footer text to write when <see cref="Footer"/> is <c>true</c>.</summary>
    public string FooterText { get; init; }

    /// <summary>
    /// When <c>true</c>, the placeholders are suppressed on title slides.
    /// </summary>
    public bool HideOnTitleSlide { get; init; }

    /// <summary>
    /// Constructs a <see cref="HeaderFooterSettings"/> instance.
    /// </summary>
    public HeaderFooterSettings(
        bool Date             = false,
        bool DateFixed        = false,
        string FixedDate      = "",
        bool SlideNumber      = false,
        bool Footer           = false,
        string FooterText     = "",
        bool HideOnTitleSlide = false)
    {
        // Parameters share the property names, so "this." is required on the left; without it each
        // line would assign the parameter to itself and every property would stay at its default.
        // The string defaults are empty rather than null, so settings built with no arguments
        // carry no null text.
        this.Date             = Date;
        this.DateFixed        = DateFixed;
        // Stored even when DateFixed is false; it only takes effect once DateFixed is true.
        this.FixedDate        = FixedDate;
        this.SlideNumber      = SlideNumber;
        this.Footer           = Footer;
        this.FooterText       = FooterText;
        this.HideOnTitleSlide = HideOnTitleSlide;
    }

    /// <summary>
    /// Deconstructs the settings into their individual values.
    /// </summary>
    public void Deconstruct(
        out bool Date,
        out bool DateFixed,
        out string FixedDate,
        out bool SlideNumber,
        out bool Footer,
        out string FooterText,
        out bool HideOnTitleSlide)
    {
        // The out parameters follow the constructor's parameter order, so a deconstructed tuple
        // can be passed back positionally; reordering either list silently swaps same-typed
        // values, such as Date with DateFixed.
        Date             = this.Date;
        DateFixed        = this.DateFixed;
        // Can be null if an init accessor or a "with" expression assigned null.
        FixedDate        = this.FixedDate;
        SlideNumber      = this.SlideNumber;
        Footer           = this.Footer;
        FooterText       = this.FooterText;
        HideOnTitleSlide = this.HideOnTitleSlide;
    }
}
