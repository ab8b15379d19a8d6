using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>
/// Retour de l'assistant "Ajouter des questions" — l'ensemble d'entrées à comptage (chaque
/// <c>Count</c> > 0) avec son type, où les ajouter (<see cref="QuestionTarget"/>), la banque
/// et la disposition.
/// <para>
/// <c>Types</c> expose les types des entrées, dans l'ordre des entrées.
/// </para>
/// </summary>
/// <param name="Entries">Types sélectionnés avec leur compte (> 0 chacun).</param>
/// <param name="Target">Où insérer les questions.</param>
/// <param name="Bank">Banque où lire les modèles <c>{{N}}</c>.</param>
/// <param name="Mode">Fixed ou Responsive ; <c>Fixed</c> par défaut.</param>
public sealed record QuestionWizardResult(
    IReadOnlyList<QuestionTypeInfo> Entries,
    QuestionTarget Target,
    QuestionBank? Bank,
    SlideLayoutMode Mode = SlideLayoutMode.Fixed)
{
    /// <summary>
    /// Types builds a new list from Entries on every read, in entry order, so callers that index
    /// into it line up with Entries. Repeated reads allocate each time, and changes to the returned
    /// list never reach Entries. An empty Entries gives an empty list.
    /// </summary>
    public IReadOnlyList<QuestionType> Types =>
        Entries.Select(e => e.Type).ToList();
}
