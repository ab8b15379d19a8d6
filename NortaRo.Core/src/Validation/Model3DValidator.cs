/*
 * Turns one slide object into zero or more validation issues, produced lazily as the caller
 * enumerates. A 3D model object gets its asset reference checked against the project, then its alt
 * text, and then stops. Any other object is only checked for 3D-only animation effects.
 */
using NortaRo.Core.Animation;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;

namespace NortaRo.Core.Validation;

/// <summary>
/// Checks on 3D models: a model missing from the project, and 3D animations on objects that
/// are not 3D models, where the effect would silently move them instead of tilting them.
/// </summary>
public static class Model3DValidator
{
    public static IEnumerable<ValidationIssue> Check(Project project, SlideObject o)
    {
        // Model objects get the asset and alt-text checks only; the stray-animation check below
        // never runs for them.
        if (o is Model3DObject model)
        {
            if (model.AssetId is null)
            {
                yield return new ValidationIssue(IssueSeverity.Warning,
                    $"3D model '{model.Name}' has no model file.", model.Id);
            }
            else
            {
                // A reference that does not resolve is an Error, which is stronger than the
                // Warning for having no reference at all.
                var asset = project.FindAsset(model.AssetId);
                if (asset is null)
                {
                    yield return new ValidationIssue(IssueSeverity.Error,
                        $"3D model '{model.Name}' references a missing model file.", model.Id);
                }
                else if (asset.Kind != AssetKind.Model)
                {
                    yield return new ValidationIssue(IssueSeverity.Warning,
                        $"3D model '{model.Name}' points at '{asset.OriginalName}', which is not a GLB model.",
                        model.Id);
                }
            }

            // Whitespace-only alt text counts as missing, and marking the model hidden from screen
            // readers waives the need.
            if (string.IsNullOrWhiteSpace(model.Accessibility.AltText)
                && !model.Accessibility.HiddenFromScreenReaders)
            {
                yield return new ValidationIssue(IssueSeverity.Warning,
                    $"3D model '{model.Name}' needs alt text (it is shown as a picture when 3D is not available).",
                    model.Id);
            }
            // Stopping here keeps a model's own 3D effects from being reported as stray.
            yield break;
        }

        // A 3D animation on anything else quietly does nothing useful.
        var timeline = o.Timeline;
        // At most one issue is yielded however many slots hold a model-only effect; entrance plus
        // two emphases still gives one.
        bool stray = Model3DEffects.IsModelOnly(timeline.Entrance.Effect)
                     || Model3DEffects.IsModelOnly(timeline.Exit.Effect)
                     || timeline.Emphasis.Any((EmphasisSpec e) => Model3DEffects.IsModelOnly(e.Kind));
        if (stray)
        {
            yield return new ValidationIssue(IssueSeverity.Info,
                $"'{o.Name}' has a 3D animation, but only 3D models turn in depth; it only moves flat.",
                o.Id);
        }
    }
}
