namespace NortaRo.Core.Export.Pdf;

/// <summary>The paper a handout is printed on.</summary>
public enum PdfPaperSize { A4, Letter }
