using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using NortaRo.Core.Model;

namespace NortaRo.Publish.Targets;

/// <summary>
/// The AICC course structure files of a one-unit course: the course description (.crs), the assignable unit
/// table (.au), the descriptor table (.des) and the course structure table (.cst).
/// </summary>
internal sealed class AiccWriter : IMultiFileManifest
{
    private const string BaseName = "course";
    private const string UnitId = "A1";

    /// <summary>
    /// The single-file name and Write give only the course description; WriteAll gives all four
    /// files.
    /// </summary>
    public string FileName => BaseName + ".crs";

    public IReadOnlyList<string> FileNames { get; } =
        [BaseName + ".crs", BaseName + ".au", BaseName + ".des", BaseName + ".cst"];

    public string Write(PackageContext c) => Crs(c);

    /// <summary>
    /// Course_ID in the .crs and Developer_ID in the .des come from the same CourseIdentifier,
    /// which DescribeLms also sends as courseId. Without a quiz, Max_Score and Mastery_Score stay
    /// blank. Mastery_Score is the passing percent rounded half to even, so 72.5 gives 72.
    /// </summary>
    public IReadOnlyList<ManifestFile> WriteAll(PackageContext c) =>
    [
        new(BaseName + ".crs", Crs(c)),
        new(BaseName + ".au", Table(["System_ID", "Type", "Command_Line", "File_Name", "Max_Score", "Mastery_Score",
                "Max_Time_Allowed", "Time_Limit_Action", "System_Vendor", "Core_Vendor", "Web_Launch", "AU_Password"],
            [UnitId, "course", "", "index.html", c.HasQuiz ? "100" : "",
                c.HasQuiz ? Math.Round(c.Project.Quiz.PassingPercent).ToString(CultureInfo.InvariantCulture) : "",
                "", "", "NortaRo", "", "", ""])),
        new(BaseName + ".des", Table(["System_ID", "Developer_ID", "Title", "Description"],
            [UnitId, ScormManifest.CourseIdentifier(c.Project, c.Options), c.Title, Description(c)])),
        new(BaseName + ".cst", Table(["Block", "Member"], ["root", UnitId])),
    ];

    /// <summary>
    /// A blank description falls back to the title.
    /// </summary>
    private static string Description(PackageContext c) =>
        string.IsNullOrWhiteSpace(c.Project.Description) ? c.Title : c.Project.Description.Trim();

    private static string Crs(PackageContext c)
    {
        var sb = new StringBuilder();
        // Lines end in CRLF. Max_Fields_CST=2 and Total_AUs=1 match the two columns and the single
        // unit of the .cst table.
        sb.Append("[Course]\r\n")
            .Append("Course_Creator=NortaRo\r\n")
            .Append("Course_ID=").Append(ScormManifest.CourseIdentifier(c.Project, c.Options)).Append("\r\n")
            .Append("Course_System=NortaRo\r\n")
            .Append("Course_Title=").Append(OneLine(c.Title)).Append("\r\n")
            .Append("Level=1\r\n")
            .Append("Max_Fields_CST=2\r\n")
            .Append("Total_AUs=1\r\n")
            .Append("Total_Blocks=0\r\n")
            .Append("Version=4.0\r\n")
            .Append("[Course_Behavior]\r\n")
            .Append("Max_Normal=99\r\n")
            .Append("[Course_Description]\r\n")
            .Append(OneLine(Description(c))).Append("\r\n");
        return sb.ToString();
    }

    /// <summary>A header row and one data row, every field quoted, as the AICC tables are written.</summary>
    private static string Table(string[] header, string[] row) =>
        string.Join(",", header.Select(Quote)) + "\r\n" + string.Join(",", row.Select(Quote)) + "\r\n";

    /// <summary>
    /// Fields are quoted with no escape, so a double quote inside becomes an apostrophe and line
    /// breaks become spaces. Each table then stays one header row and one data row.
    /// </summary>
    private static string Quote(string s) => "\"" + OneLine(s).Replace("\"", "'") + "\"";

    private static string OneLine(string s) => s.Replace("\r", " ").Replace("\n", " ").Trim();
}

/// <summary>AICC package: the player talks to the LMS over HACP, at the address the launch gives it.</summary>
internal sealed class AiccTarget : IPackageTarget
{
    public PublishTarget Target => PublishTarget.Aicc;
    public string LmsType => "aicc";
    public IManifestWriter? Manifest { get; } = new AiccWriter();

    public void DescribeLms(JsonObject lms, Project project, PublishOptions options)
    {
        lms["courseId"] = ScormManifest.CourseIdentifier(project, options);
        // This is rounded to 4 places, but the .au file rounds to a whole number, so 66.66666
        // gives 66.6667 here and 67 in Mastery_Score.
        lms["masteryPercent"] = Math.Round(project.Quiz.PassingPercent, 4);
    }
}
