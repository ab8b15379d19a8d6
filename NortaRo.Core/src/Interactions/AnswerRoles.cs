namespace NortaRo.Core.Interactions;

/// <summary>
/// The roles a fixed answer control can play in an interaction, and readable
/// names for them.
/// </summary>
public static class AnswerRoles
{
    /// <summary>
    /// The value strings are what the code matches against, so renaming a value changes which
    /// controls match that role.
    /// </summary>
    public const string Entry = "entry";           // answer field
    public const string Image = "image";           // hotspot picture
    public const string Area = "area";             // hotspot area
    public const string Statement = "statement";   // statement box
    public const string Scale = "scale";           // scale label
    public const string Cell = "cell";             // rating button
    public const string MatchPrompt = "matchPrompt";
    public const string MatchChoice = "matchChoice";
    public const string MatchTarget = "matchTarget";
    public const string MatchItem = "matchItem";
    public const string SeqNumber = "seqNumber";
    public const string SeqChoice = "seqChoice";
    public const string SeqSlot = "seqSlot";
    public const string SeqItem = "seqItem";
    public const string WbSentence = "wbSentence";
    public const string WbBlank = "wbBlank";
    public const string WbWord = "wbWord";
    /// <summary>
    /// Frame roles start with "ao" or "wb", but IsFrame lists them one by one, so a new frame role
    /// must be added there too.
    /// </summary>
    public const string Group = "aoGroup";          // answer group frame
    public const string Row = "aoRow";              // answer row frame
    public const string Head = "aoHead";            // scale row frame
    public const string Spacer = "aoSpacer";        // spacer
    public const string CellBox = "aoCellBox";      // rating cell
    public const string Pool = "aoPool";            // items to drag
    public const string Stage = "aoStage";          // hotspot picture area
    public const string WbLine = "wbLine";          // sentence row
    public const string WbPiece = "wbPiece";        // sentence text

    /// <summary>Whether the role is one of the frame roles.</summary>
    public static bool IsFrame(string? role) => role is Group or Stage or Row or Head or Pool or WbLine or Spacer or CellBox;

    /// <summary>A readable name for a control.</summary>
    public static string? Describe(string? role) => role switch
    {
        Entry => "Answer field",
        Image => "Hotspot picture",
        Area => "Hotspot area",
        Statement => "Statement",
        Scale => "Scale label",
        Cell => "Rating button",
        MatchPrompt => "Item to match",
        MatchChoice => "Match drop-down",
        MatchTarget => "Drop target",
        MatchItem => "Match to drag",
        SeqNumber => "Position number",
        SeqChoice => "Position drop-down",
        SeqSlot => "Position drop target",
        SeqItem => "Item to drag",
        WbSentence => "Sentence",
        WbBlank => "Blank",
        WbWord => "Word to drag",
        Group => "Answer group",
        Row => "Answer row",
        Head => "Scale row",
        Spacer => "Spacer",
        CellBox => "Rating cell",
        Pool => "Items to drag",
        Stage => "Hotspot picture area",
        WbLine => "Sentence row",
        WbPiece => "Sentence text",
        _ => role,
    };
}
