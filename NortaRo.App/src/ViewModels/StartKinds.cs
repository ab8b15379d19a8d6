namespace NortaRo.App.ViewModels;

/// <summary>The sections of the start screen.</summary>
public enum StartSection
{
    Home,
    New,
    Open,
}

/// <summary>Which files the start screen's list shows.</summary>
public enum RecentFilter
{
    Recent,
    Pinned,
}

/// <summary>What a start card creates.</summary>
public enum StartCardKind
{
    Blank,
    Responsive,
    Demo,
}

/// <summary>Which rows the translation table shows; <see cref="All"/> shows every row.</summary>
public enum TranslationFilter
{
    All,
    Missing,
    Outdated,
    NeedsReview,
}
