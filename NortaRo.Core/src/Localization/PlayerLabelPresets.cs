/*
 * Supplies complete label translations for a few languages and relates them to the default label
 * set in PlayerLabels.Defaults. For maps a language tag to one of the presets in All. Overrides
 * reduces a preset to only the entries whose text differs from the default. Match works the other
 * way: it takes a label set's own differences from the defaults and compares them with each
 * preset's reduced set to name the preset they equal. The three builder methods run only from
 * All's initializer, and nothing here writes to their dictionaries after that. The order of All
 * decides which preset Match tries first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Localization;

/// <summary>
/// A ready-made translation of every player label, selected by default when a new course
/// starts in the matching language (PLAYER-45).
/// </summary>
public static class PlayerLabelPresets
{
    /// <summary>A template: a name shown to the author and the label text per key.</summary>
    /// <param name="Code">The two-letter language it applies to.</param>
    public sealed record Preset(string Code, string Name, IReadOnlyDictionary<string, string> Texts);

    /// <param name="code">A language such as <c>de-DE</c>; only the main tag is considered.</param>
    public static Preset? For(string? code)
    {
        // Null, empty and whitespace-only tags all return null here. This guard also keeps Split
        // below from being called on a null reference, which the nullable parameter would
        // otherwise allow.
        if (string.IsNullOrWhiteSpace(code))
        {
            return null;
        }
        // Only the text before the first hyphen or underscore is kept: "de-DE" and "de_AT" both
        // give "de", and a bare "fr" stays "fr". Surrounding spaces are not trimmed, so " de"
        // keeps its space and matches no preset. An input starting with a separator, such as
        // "-de", gives an empty first part, which no preset code equals.
        var main = code.Split('-', '_')[0];
        // The comparison ignores case, so "DE-at" still finds the German preset, while a tag with
        // no preset, such as "pt-BR", yields null. The codes in All are distinct, so at most one
        // preset can match and FirstOrDefault just returns it.
        return All.FirstOrDefault(p => string.Equals(p.Code, main, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The subset of <paramref name="preset"/> that actually differs from CLASSIC. Without a
    /// preset it yields an empty set.
    /// </summary>
    public static Dictionary<string, string> Overrides(Preset? preset)
    {
        // A fresh dictionary is built on every call, so the caller owns the result and may change
        // it without touching the preset or later results. The keys are ordinal, so lookups in the
        // result are case-sensitive, like those in the preset dictionaries.
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        // A null preset stands for the defaults themselves, which differ from nothing. Match
        // passes null on purpose to get this empty reference set.
        if (preset is null)
        {
            return result;
        }
        // The loop is driven by the default set, not by the preset. A preset key with no default
        // entry is never copied, and a default key the preset leaves out produces no override. The
        // result therefore never holds more entries than PlayerLabels.Defaults, and its keys use
        // the spelling found there.
        foreach (var (key, english) in PlayerLabels.Defaults)
        {
            // An entry counts only when the preset has the key, its text is non-empty, and the
            // text is not ordinally equal to the default text. For example, if the default for
            // "pause" were "Pause", the German "Pause" would be dropped, while "Weiter" for "next"
            // would be kept whenever the default differs. Because equality is ordinal, a
            // difference only in case or spacing still counts as an override.
            if (preset.Texts.TryGetValue(key, out var value) &&
                !string.IsNullOrEmpty(value) && value != english)
            {
                // The indexer is used rather than Add, so a repeated key in the default
                // enumeration would overwrite instead of throwing.
                result[key] = value;
            }
        }
        // The result is empty when the preset matches the defaults everywhere, as well as in the
        // null case above.
        return result;
    }

    /// <summary>
    /// The presets the author can choose between: every language the player knows apart from
    /// CLASSIC's own.
    /// </summary>
    public static IReadOnlyList<Preset> All { get; } =
    [
        new("de", "Deutsch", German()),
        new("es", "Español", Spanish()),
        new("fr", "Français", French()),
    ];

    /// <summary>
    /// The preset <paramref name="labels"/> matches exactly, or the empty code when it matches
    /// none (including the CLASSIC defaults and anything the author has customised).
    /// </summary>
    public static string Match(IReadOnlyDictionary<string, string> labels)
    {
        // Tests whether the real overrides in labels are exactly the given set. The first half
        // counts the entries in labels that are non-empty, have a default and differ from it,
        // which is the same filter Overrides applies. The second half checks that each expected
        // override is present in labels with an equal value. Equal counts plus containment make
        // the two sets identical. For a preset with n overrides: labels holding those n plus an
        // unknown key count n and match; reverting one key to its default counts n−1 and fails;
        // rewording one key counts n but fails containment.
        bool Matches(Dictionary<string, string> overridden) =>
            overridden.Count == labels.Count(kv =>
                !string.IsNullOrEmpty(kv.Value) && PlayerLabels.Defaults.TryGetValue(kv.Key, out var en) && en != kv.Value)
            && overridden.All(kv => labels.TryGetValue(kv.Key, out var value) && value == kv.Value);

        // This check runs before the presets. A label set with no overrides at all is then
        // reported as the empty code, even if some preset had reduced to an empty set, which would
        // otherwise match it. An empty labels dictionary also takes this path.
        if (Matches(Overrides(null)))
        {
            return string.Empty;
        }
        // Presets are tried in the order of All, and the first equal one wins. Overrides is
        // rebuilt for each candidate on every call, so the work grows with the number of presets
        // times the size of the default set. Customised labels, or any mix of two presets, match
        // nothing and fall through to the empty code, the same value returned for the defaults.
        return All.FirstOrDefault(p => Matches(Overrides(p)))?.Code ?? string.Empty;
    }

    /// <summary>
    /// Builds the German texts that the "de" entry of All keeps as its Texts for the life of the
    /// process. The keys are compared ordinally, so each must be spelled exactly as in
    /// PlayerLabels.Defaults for Overrides to pick it up. A key with no default counterpart is
    /// ignored by both Overrides and Match. Entries with numbered placeholders, such as "{0} von
    /// {1}" for seekPosition, keep them. Only inequality with the default is tested, though, so a
    /// text with a missing placeholder would still count as an override.
    /// </summary>
    private static Dictionary<string, string> German() => new(StringComparer.Ordinal)
    {
        ["menu"]               = "Kursmenü",
        ["skipToContent"]      = "Zum Inhalt springen",
        ["playbackSpeed"]      = "Wiedergabegeschwindigkeit",
        ["menuToggle"]         = "Menü ein- oder ausblenden",
        ["previous"]           = "Zurück",
        ["next"]               = "Weiter",
        ["play"]               = "Abspielen",
        ["pause"]              = "Pause",
        ["seek"]               = "Folienzeitleiste",
        ["close"]              = "Schließen",
        ["slideOf"]            = "Folie {0} von {1}: {2}",
        ["resumeTitle"]        = "Fortsetzen",
        ["resumeText"]         = "Möchten Sie dort weitermachen, wo Sie aufgehört haben?",
        ["resume"]             = "Fortsetzen",
        ["startOver"]          = "Neu beginnen",
        ["selectAnswer"]       = "Bitte wählen Sie zuerst eine Antwort.",
        ["typeAnswer"]         = "Bitte geben Sie zuerst eine Antwort ein.",
        ["submit"]             = "Absenden",
        ["tryAgain"]           = "Versuchen Sie es noch einmal.",
        ["progress"]           = "{0} / {1}",
        ["loadError"]          = "Dieser Kurs konnte nicht geladen werden.",
        ["lightbox"]           = "Dialog",
        ["timeUp"]             = "Die Zeit ist abgelaufen.",
        ["timeLeft"]           = "Restzeit",
        ["secondsLeft"]        = "Noch {0} Sekunden",
        ["timeLimitHint"]      = "Zeitlimit: {0}",
        ["timeWarn"]           = "Die Zeit ist fast um.",
        ["timeWarnLeft"]       = "Noch {0}. Brauchen Sie mehr Zeit?",
        ["timeExtend"]         = "Zeit verlängern",
        ["timeExtended"]       = "Zeit um {0} verlängert.",
        ["timeDismiss"]        = "Jetzt nicht",
        ["timeLimits"]         = "Zeitlimits",
        ["timeLimitsNormal"]   = "Wie vorgegeben",
        ["timeLimitsLonger"]   = "Zehnmal länger",
        ["timeLimitsOff"]      = "Aus",
        ["timeLimitsOffHint"]  = "Kein Zeitlimit",
        ["glossary"]           = "Glossar",
        ["glossarySearch"]     = "Glossar durchsuchen",
        ["glossaryEmpty"]      = "Keine passenden Begriffe.",
        ["glossaryMore"]       = "Weitere Informationen",
        ["resources"]          = "Ressourcen",
        ["resourceDownload"]   = "Herunterladen",
        ["resourceOpen"]       = "Öffnen",
        ["notes"]              = "Notizen",
        ["notesEmpty"]         = "Zu dieser Folie gibt es keine Notizen.",
        ["panels"]             = "Kursbereiche",
        ["sidebar"]            = "Seitenleiste",
        ["menuTab"]            = "Menü",
        ["language"]           = "Sprache",
        ["printResults"]       = "Ergebnisse drucken",
        ["search"]             = "Suche",
        ["searchBox"]          = "Kurs durchsuchen",
        ["searchEmpty"]        = "Keine passenden Folien.",
        ["searchNotes"]        = "Notizen",
        ["display"]            = "Anzeige",
        ["textSize"]           = "Textgröße",
        ["highContrast"]       = "Hoher Kontrast",
        ["textSpacing"]        = "Größerer Textabstand",
        ["stopAnimations"]     = "Animationen anhalten",
        ["displayZoomToFit"]   = "An Fenster anpassen",
        ["jumpCancelled"]      = "Sie können diese Folie noch nicht verlassen.",
        ["nextLater"]          = "Weiter ist verfügbar, sobald diese Folie zu Ende ist.",
        ["nextReady"]          = "Weiter ist jetzt verfügbar.",
        ["menuVisited"]        = "besucht",
        ["menuLocked"]         = "noch nicht verfügbar",
        ["menuCorrect"]        = "richtig beantwortet",
        ["menuIncorrect"]      = "falsch beantwortet",
        ["courseVolume"]       = "Kurslautstärke",
        ["courseMute"]         = "Stummschalten",
        ["replaySlide"]        = "Folie wiederholen",
        ["titleLinks"]         = "Kurslinks",
        ["opensNewTab"]        = "öffnet in einem neuen Tab",
        ["noAttemptsLeft"]     = "Keine Versuche mehr übrig.",
        ["courseEnded"]        = "Der Kurs ist beendet. Sie können dieses Fenster schließen.",
        ["noSlides"]           = "Dieser Kurs hat keine Folien.",
        ["captionsOn"]         = "Untertitel an",
        ["captionsOff"]        = "Untertitel aus",
        ["targetTaken"]        = "Dieses Ziel ist bereits belegt.",
        ["closedCaptions"]     = "Untertitel",
        ["captionSettings"]    = "Untertiteleinstellungen",
        ["audioDescription"]   = "Audiodeskription",
        ["transcript"]         = "Transkript",
        ["lookLeft"]           = "Nach links schauen",
        ["lookRight"]          = "Nach rechts schauen",
        ["lookUp"]             = "Nach oben schauen",
        ["lookDown"]           = "Nach unten schauen",
        ["zoomIn"]             = "Vergrößern",
        ["zoomOut"]            = "Verkleinern",
        ["timeRemaining"]      = "Verbleibende Zeit",
        ["timeElapsed"]        = "Verbrauchte Zeit",
        ["signInTitle"]        = "Anmelden",
        ["signInText"]         = "Geben Sie Ihren Namen und Ihre E-Mail-Adresse ein, damit Ihr Fortschritt gespeichert werden kann.",
        ["yourName"]           = "Name",
        ["yourEmail"]          = "E-Mail",
        ["startCourse"]        = "Starten",
        ["invalidEmail"]       = "Geben Sie eine gültige E-Mail-Adresse ein.",
        ["placeObjects"]       = "Objekte platzieren",
        ["viewControls"]       = "Ansichtssteuerung",
        ["rotateAutomatically"]= "Automatisch drehen",
        ["video360"]           = "360-Grad-Video",
        ["motionControl"]      = "Umsehen durch Bewegen des Geräts",
        ["resetView"]          = "Ansicht zurücksetzen",
        ["hotspotArea"]        = "Bereich {0}",
        ["playItem"]           = "{0} abspielen",
        ["rotateToLandscape"]  = "Drehen Sie Ihr Gerät ins Querformat, um fortzufahren.",
        ["rotateToPortrait"]   = "Drehen Sie Ihr Gerät ins Hochformat, um fortzufahren.",
        ["launchCourse"]       = "Kurs starten",
        ["launchText"]         = "Der Kurs öffnet sich in einem neuen Fenster.",
        ["launchOpened"]       = "Der Kurs ist in einem anderen Fenster geöffnet.",
        ["launchAgain"]        = "Kursfenster anzeigen",
        ["pageUnavailable"]    = "Diese Seite ist nicht verfügbar.",
        ["panoramaHint"]       = "Mit den Pfeiltasten umsehen, mit Pos1 die Ansicht zurücksetzen.",
        ["panoramaZoomHint"]   = "Mit den Pfeiltasten umsehen, mit Plus und Minus zoomen, mit Pos1 die Ansicht zurücksetzen.",
        ["seekPosition"]       = "{0} von {1}",
        ["colorScheme"]        = "Farbschema",
        ["schemeSystem"]       = "Geräteeinstellung",
        ["schemeLight"]        = "Hell",
        ["schemeDark"]         = "Dunkel",
        ["backgroundAudio"]    = "Hintergrundaudio",
        ["draggable"]          = "ziehbar",
        ["dragHint"]           = "Leertaste oder Eingabe nimmt das Objekt auf, die Pfeiltasten bewegen es zu den Zielen, Leertaste oder Eingabe legt es ab, Escape bricht ab.",
        ["dragPicked"]         = "Aufgenommen",
        ["dragOver"]           = "Über",
        ["dragDropped"]        = "Abgelegt auf",
        ["dragCancelled"]      = "Zurückgelegt",
        ["dragTapHint"]        = "Tippen Sie auf ein Ziel, um es dort abzulegen.",
        ["resultsTitle"]       = "Quizergebnisse",
        ["resultsLearner"]     = "Teilnehmer",
        ["resultsDate"]        = "Datum",
        ["resultsScore"]       = "Punktzahl",
        ["resultsPoints"]      = "{0} von {1} Punkten",
        ["resultsPassMark"]    = "Bestehensgrenze",
        ["resultsStatus"]      = "Ergebnis",
        ["resultsPassed"]      = "Bestanden",
        ["resultsFailed"]      = "Nicht bestanden",
        ["resultsQuestion"]    = "Frage",
        ["resultsAnswer"]      = "Ihre Antwort",
        ["resultsCorrectAnswer"] = "Richtige Antwort",
        ["resultsOutcome"]     = "Ergebnis",
        ["resultsCorrect"]     = "Richtig",
        ["resultsIncorrect"]   = "Falsch",
        ["resultsUnanswered"]  = "Nicht beantwortet",
        ["resultsInProgress"]  = "Noch nicht abgeschlossen",
        ["resultsSurvey"]      = "Beantwortet",
        ["reviewAttempts"]     = "Ihre Versuche",
        ["reviewTry"]          = "Versuch {0}",
        ["reviewQuizTry"]      = "Quizdurchgang {0}, Versuch {1}",
        ["reviewNoAnswer"]     = "(keine Antwort)",
        ["hint"]               = "Hinweis",
        ["certificateTitle"]   = "Teilnahmezertifikat",
        ["certificateIntro"]   = "Hiermit wird bestätigt, dass",
        ["certificateMessage"] = "erfolgreich abgeschlossen hat:",
        ["certificateNeedsPass"] = "Bestehen Sie das Quiz, um Ihr Zertifikat zu erhalten.",
    };

    /// <summary>
    /// Builds the Spanish texts behind the "es" entry of All, in the same shape as the German
    /// builder. The index initializer assigns through the setter, so a key written twice would keep
    /// its last text without any error. Any default key missing here simply yields no override for
    /// it. That narrows Match: this preset would then match only label sets that leave that key at
    /// its default.
    /// </summary>
    private static Dictionary<string, string> Spanish() => new(StringComparer.Ordinal)
    {
        ["menu"]                 = "Menú del curso",
        ["skipToContent"]        = "Ir al contenido",
        ["playbackSpeed"]        = "Velocidad de reproducción",
        ["menuToggle"]           = "Mostrar u ocultar el menú",
        ["previous"]             = "Anterior",
        ["next"]                 = "Siguiente",
        ["play"]                 = "Reproducir",
        ["pause"]                = "Pausa",
        ["seek"]                 = "Línea de tiempo de la diapositiva",
        ["close"]                = "Cerrar",
        ["slideOf"]              = "Diapositiva {0} de {1}: {2}",
        ["resumeTitle"]          = "Reanudar",
        ["resumeText"]           = "¿Quiere continuar donde lo dejó?",
        ["resume"]               = "Reanudar",
        ["startOver"]            = "Empezar de nuevo",
        ["selectAnswer"]         = "Seleccione primero una respuesta.",
        ["typeAnswer"]           = "Escriba primero una respuesta.",
        ["submit"]               = "Enviar",
        ["tryAgain"]             = "Inténtelo de nuevo.",
        ["progress"]             = "{0} / {1}",
        ["loadError"]            = "No se pudo cargar este curso.",
        ["lightbox"]             = "Cuadro de diálogo",
        ["timeUp"]               = "Se acabó el tiempo.",
        ["timeLeft"]             = "Tiempo restante",
        ["secondsLeft"]          = "Quedan {0} segundos",
        ["timeLimitHint"]        = "Límite de tiempo: {0}",
        ["timeWarn"]             = "Se acaba el tiempo.",
        ["timeWarnLeft"]         = "Quedan {0}. ¿Necesita más tiempo?",
        ["timeExtend"]           = "Ampliar el tiempo",
        ["timeExtended"]         = "Tiempo ampliado en {0}.",
        ["timeDismiss"]          = "Ahora no",
        ["timeLimits"]           = "Límites de tiempo",
        ["timeLimitsNormal"]     = "Como están",
        ["timeLimitsLonger"]     = "Diez veces más",
        ["timeLimitsOff"]        = "Desactivados",
        ["timeLimitsOffHint"]    = "Sin límite de tiempo",
        ["glossary"]             = "Glosario",
        ["glossarySearch"]       = "Buscar en el glosario",
        ["glossaryEmpty"]        = "No hay términos que coincidan.",
        ["glossaryMore"]         = "Más información",
        ["resources"]            = "Recursos",
        ["resourceDownload"]     = "Descargar",
        ["resourceOpen"]         = "Abrir",
        ["notes"]                = "Notas",
        ["notesEmpty"]           = "Esta diapositiva no tiene notas.",
        ["panels"]               = "Paneles del curso",
        ["sidebar"]              = "Barra lateral",
        ["menuTab"]              = "Menú",
        ["language"]             = "Idioma",
        ["printResults"]         = "Imprimir resultados",
        ["search"]               = "Buscar",
        ["searchBox"]            = "Buscar en el curso",
        ["searchEmpty"]          = "Ninguna diapositiva coincide.",
        ["searchNotes"]          = "Notas",
        ["display"]              = "Pantalla",
        ["textSize"]             = "Tamaño del texto",
        ["highContrast"]         = "Alto contraste",
        ["textSpacing"]          = "Texto más espaciado",
        ["stopAnimations"]       = "Detener animaciones",
        ["displayZoomToFit"]     = "Ajustar a la ventana",
        ["jumpCancelled"]        = "Todavía no puede salir de esta diapositiva.",
        ["nextLater"]            = "Siguiente estará disponible cuando termine esta diapositiva.",
        ["nextReady"]            = "Siguiente ya está disponible.",
        ["menuVisited"]          = "visitada",
        ["menuLocked"]           = "aún no disponible",
        ["menuCorrect"]          = "respuesta correcta",
        ["menuIncorrect"]        = "respuesta incorrecta",
        ["courseVolume"]         = "Volumen del curso",
        ["courseMute"]           = "Silenciar",
        ["replaySlide"]          = "Repetir diapositiva",
        ["titleLinks"]           = "Enlaces del curso",
        ["opensNewTab"]          = "se abre en una pestaña nueva",
        ["noAttemptsLeft"]       = "No le quedan intentos.",
        ["courseEnded"]          = "El curso ha terminado. Puede cerrar esta ventana.",
        ["noSlides"]             = "Este curso no tiene diapositivas.",
        ["captionsOn"]           = "Subtítulos activados",
        ["captionsOff"]          = "Subtítulos desactivados",
        ["targetTaken"]          = "Ese destino ya está ocupado.",
        ["closedCaptions"]       = "Subtítulos",
        ["captionSettings"]      = "Configuración de subtítulos",
        ["audioDescription"]     = "Audiodescripción",
        ["transcript"]           = "Transcripción",
        ["lookLeft"]             = "Mirar a la izquierda",
        ["lookRight"]            = "Mirar a la derecha",
        ["lookUp"]               = "Mirar arriba",
        ["lookDown"]             = "Mirar abajo",
        ["zoomIn"]               = "Acercar",
        ["zoomOut"]              = "Alejar",
        ["timeRemaining"]        = "Tiempo restante",
        ["timeElapsed"]          = "Tiempo empleado",
        ["signInTitle"]          = "Iniciar sesión",
        ["signInText"]           = "Escriba su nombre y su correo electrónico para que se pueda registrar su progreso.",
        ["yourName"]             = "Nombre",
        ["yourEmail"]            = "Correo electrónico",
        ["startCourse"]          = "Empezar",
        ["invalidEmail"]         = "Escriba una dirección de correo válida.",
        ["placeObjects"]         = "Coloque los objetos",
        ["viewControls"]         = "Controles de vista",
        ["rotateAutomatically"]  = "Girar automáticamente",
        ["video360"]             = "Vídeo de 360 grados",
        ["motionControl"]        = "Mirar alrededor moviendo el dispositivo",
        ["resetView"]            = "Restablecer vista",
        ["hotspotArea"]          = "Zona {0}",
        ["playItem"]             = "Reproducir {0}",
        ["rotateToLandscape"]    = "Gire el dispositivo a horizontal para continuar.",
        ["rotateToPortrait"]     = "Gire el dispositivo a vertical para continuar.",
        ["launchCourse"]         = "Iniciar el curso",
        ["launchText"]           = "El curso se abre en una ventana nueva.",
        ["launchOpened"]         = "El curso está abierto en otra ventana.",
        ["launchAgain"]          = "Mostrar la ventana del curso",
        ["pageUnavailable"]      = "Esta página no está disponible.",
        ["panoramaHint"]         = "Use las flechas para mirar alrededor e Inicio para restablecer la vista.",
        ["panoramaZoomHint"]     = "Use las flechas para mirar alrededor, más y menos para el zoom e Inicio para restablecer la vista.",
        ["seekPosition"]         = "{0} de {1}",
        ["colorScheme"]          = "Esquema de colores",
        ["schemeSystem"]         = "Según el dispositivo",
        ["schemeLight"]          = "Claro",
        ["schemeDark"]           = "Oscuro",
        ["backgroundAudio"]      = "Audio de fondo",
        ["draggable"]            = "arrastrable",
        ["dragHint"]             = "Espacio o Intro lo toma, las flechas lo llevan a cada destino, Espacio o Intro lo suelta y Escape cancela.",
        ["dragPicked"]           = "Tomado",
        ["dragOver"]             = "Sobre",
        ["dragDropped"]          = "Soltado en",
        ["dragCancelled"]        = "Devuelto",
        ["dragTapHint"]          = "Toque un destino para soltarlo allí.",
        ["resultsTitle"]         = "Resultados del cuestionario",
        ["resultsLearner"]       = "Alumno",
        ["resultsDate"]          = "Fecha",
        ["resultsScore"]         = "Puntuación",
        ["resultsPoints"]        = "{0} de {1} puntos",
        ["resultsPassMark"]      = "Puntuación para aprobar",
        ["resultsStatus"]        = "Resultado",
        ["resultsPassed"]        = "Aprobado",
        ["resultsFailed"]        = "No aprobado",
        ["resultsQuestion"]      = "Pregunta",
        ["resultsAnswer"]        = "Su respuesta",
        ["resultsCorrectAnswer"] = "Respuesta correcta",
        ["resultsOutcome"]       = "Resultado",
        ["resultsCorrect"]       = "Correcta",
        ["resultsIncorrect"]     = "Incorrecta",
        ["resultsUnanswered"]    = "Sin responder",
        ["resultsInProgress"]    = "Aún sin terminar",
        ["resultsSurvey"]        = "Respondida",
        ["reviewAttempts"]       = "Sus intentos",
        ["reviewTry"]            = "Intento {0}",
        ["reviewQuizTry"]        = "Cuestionario, intento {0}, prueba {1}",
        ["reviewNoAnswer"]       = "(sin respuesta)",
        ["hint"]                 = "Pista",
        ["certificateTitle"]     = "Certificado de finalización",
        ["certificateIntro"]     = "Se certifica que",
        ["certificateMessage"]   = "ha completado con éxito",
        ["certificateNeedsPass"] = "Apruebe el cuestionario para obtener su certificado.",
    };

    /// <summary>
    /// Builds the French texts behind the "fr" entry of All. Numbered placeholders let a
    /// translation reorder words around them: resultsPoints reads "{0} points sur {1}", with the
    /// placeholders in the same order but different words between them. An entry identical to its
    /// default, as a language-neutral one like progress might be, is dropped by Overrides and has
    /// no effect on Match.
    /// </summary>
    private static Dictionary<string, string> French() => new(StringComparer.Ordinal)
    {
        ["menu"]                 = "Menu du cours",
        ["skipToContent"]        = "Aller au contenu",
        ["playbackSpeed"]        = "Vitesse de lecture",
        ["menuToggle"]           = "Afficher ou masquer le menu",
        ["previous"]             = "Précédent",
        ["next"]                 = "Suivant",
        ["play"]                 = "Lecture",
        ["pause"]                = "Pause",
        ["seek"]                 = "Chronologie de la diapositive",
        ["close"]                = "Fermer",
        ["slideOf"]              = "Diapositive {0} sur {1} : {2}",
        ["resumeTitle"]          = "Reprendre",
        ["resumeText"]           = "Voulez-vous reprendre là où vous vous étiez arrêté ?",
        ["resume"]               = "Reprendre",
        ["startOver"]            = "Recommencer",
        ["selectAnswer"]         = "Choisissez d'abord une réponse.",
        ["typeAnswer"]           = "Saisissez d'abord une réponse.",
        ["submit"]               = "Valider",
        ["tryAgain"]             = "Essayez encore.",
        ["progress"]             = "{0} / {1}",
        ["loadError"]            = "Ce cours n'a pas pu être chargé.",
        ["lightbox"]             = "Boîte de dialogue",
        ["timeUp"]               = "Le temps est écoulé.",
        ["timeLeft"]             = "Temps restant",
        ["secondsLeft"]          = "Encore {0} secondes",
        ["timeLimitHint"]        = "Durée limite : {0}",
        ["timeWarn"]             = "Le temps est presque écoulé.",
        ["timeWarnLeft"]         = "Encore {0}. Avez-vous besoin de plus de temps ?",
        ["timeExtend"]           = "Prolonger le temps",
        ["timeExtended"]         = "Temps prolongé de {0}.",
        ["timeDismiss"]          = "Pas maintenant",
        ["timeLimits"]           = "Limites de temps",
        ["timeLimitsNormal"]     = "Telles quelles",
        ["timeLimitsLonger"]     = "Dix fois plus longues",
        ["timeLimitsOff"]        = "Désactivées",
        ["timeLimitsOffHint"]    = "Pas de limite de temps",
        ["glossary"]             = "Glossaire",
        ["glossarySearch"]       = "Rechercher dans le glossaire",
        ["glossaryEmpty"]        = "Aucun terme ne correspond.",
        ["glossaryMore"]         = "En savoir plus",
        ["resources"]            = "Ressources",
        ["resourceDownload"]     = "Télécharger",
        ["resourceOpen"]         = "Ouvrir",
        ["notes"]                = "Notes",
        ["notesEmpty"]           = "Cette diapositive n'a pas de notes.",
        ["panels"]               = "Panneaux du cours",
        ["sidebar"]              = "Barre latérale",
        ["menuTab"]              = "Menu",
        ["language"]             = "Langue",
        ["printResults"]         = "Imprimer les résultats",
        ["search"]               = "Rechercher",
        ["searchBox"]            = "Rechercher dans le cours",
        ["searchEmpty"]          = "Aucune diapositive ne correspond.",
        ["searchNotes"]          = "Notes",
        ["display"]              = "Affichage",
        ["textSize"]             = "Taille du texte",
        ["highContrast"]         = "Contraste élevé",
        ["textSpacing"]          = "Texte plus espacé",
        ["stopAnimations"]       = "Arrêter les animations",
        ["displayZoomToFit"]     = "Ajuster à la fenêtre",
        ["jumpCancelled"]        = "Vous ne pouvez pas encore quitter cette diapositive.",
        ["nextLater"]            = "Suivant sera disponible à la fin de cette diapositive.",
        ["nextReady"]            = "Suivant est maintenant disponible.",
        ["menuVisited"]          = "consultée",
        ["menuLocked"]           = "pas encore disponible",
        ["menuCorrect"]          = "bonne réponse",
        ["menuIncorrect"]        = "mauvaise réponse",
        ["courseVolume"]         = "Volume du cours",
        ["courseMute"]           = "Couper le son",
        ["replaySlide"]          = "Rejouer la diapositive",
        ["titleLinks"]           = "Liens du cours",
        ["opensNewTab"]          = "s'ouvre dans un nouvel onglet",
        ["noAttemptsLeft"]       = "Il ne vous reste aucune tentative.",
        ["courseEnded"]          = "Le cours est terminé. Vous pouvez fermer cette fenêtre.",
        ["noSlides"]             = "Ce cours n'a aucune diapositive.",
        ["captionsOn"]           = "Sous-titres activés",
        ["captionsOff"]          = "Sous-titres désactivés",
        ["targetTaken"]          = "Cette cible est déjà occupée.",
        ["closedCaptions"]       = "Sous-titres",
        ["captionSettings"]      = "Réglages des sous-titres",
        ["audioDescription"]     = "Audiodescription",
        ["transcript"]           = "Transcription",
        ["lookLeft"]             = "Regarder à gauche",
        ["lookRight"]            = "Regarder à droite",
        ["lookUp"]               = "Regarder en haut",
        ["lookDown"]             = "Regarder en bas",
        ["zoomIn"]               = "Zoom avant",
        ["zoomOut"]              = "Zoom arrière",
        ["timeRemaining"]        = "Temps restant",
        ["timeElapsed"]          = "Temps utilisé",
        ["signInTitle"]          = "Connexion",
        ["signInText"]           = "Saisissez votre nom et votre adresse e-mail pour que votre progression soit enregistrée.",
        ["yourName"]             = "Nom",
        ["yourEmail"]            = "E-mail",
        ["startCourse"]          = "Commencer",
        ["invalidEmail"]         = "Saisissez une adresse e-mail valide.",
        ["placeObjects"]         = "Placez les objets",
        ["viewControls"]         = "Commandes de vue",
        ["rotateAutomatically"]  = "Rotation automatique",
        ["video360"]             = "Vidéo à 360 degrés",
        ["motionControl"]        = "Regarder autour en bougeant l'appareil",
        ["resetView"]            = "Réinitialiser la vue",
        ["hotspotArea"]          = "Zone {0}",
        ["playItem"]             = "Lire {0}",
        ["rotateToLandscape"]    = "Tournez votre appareil en mode paysage pour continuer.",
        ["rotateToPortrait"]     = "Tournez votre appareil en mode portrait pour continuer.",
        ["launchCourse"]         = "Lancer le cours",
        ["launchText"]           = "Le cours s'ouvre dans une nouvelle fenêtre.",
        ["launchOpened"]         = "Le cours est ouvert dans une autre fenêtre.",
        ["launchAgain"]          = "Afficher la fenêtre du cours",
        ["pageUnavailable"]      = "Cette page n'est pas disponible.",
        ["panoramaHint"]         = "Utilisez les flèches pour regarder autour de vous et Origine pour réinitialiser la vue.",
        ["panoramaZoomHint"]     = "Utilisez les flèches pour regarder autour de vous, plus et moins pour zoomer et Origine pour réinitialiser la vue.",
        ["seekPosition"]         = "{0} sur {1}",
        ["colorScheme"]          = "Jeu de couleurs",
        ["schemeSystem"]         = "Réglage de l'appareil",
        ["schemeLight"]          = "Clair",
        ["schemeDark"]           = "Sombre",
        ["backgroundAudio"]      = "Musique de fond",
        ["draggable"]            = "déplaçable",
        ["dragHint"]             = "Espace ou Entrée le prend, les flèches le déplacent vers chaque cible, Espace ou Entrée le dépose, Échap annule.",
        ["dragPicked"]           = "Pris",
        ["dragOver"]             = "Au-dessus de",
        ["dragDropped"]          = "Déposé sur",
        ["dragCancelled"]        = "Remis en place",
        ["dragTapHint"]          = "Touchez une cible pour l'y déposer.",
        ["resultsTitle"]         = "Résultats du quiz",
        ["resultsLearner"]       = "Apprenant",
        ["resultsDate"]          = "Date",
        ["resultsScore"]         = "Score",
        ["resultsPoints"]        = "{0} points sur {1}",
        ["resultsPassMark"]      = "Score de réussite",
        ["resultsStatus"]        = "Résultat",
        ["resultsPassed"]        = "Réussi",
        ["resultsFailed"]        = "Non réussi",
        ["resultsQuestion"]      = "Question",
        ["resultsAnswer"]        = "Votre réponse",
        ["resultsCorrectAnswer"] = "Bonne réponse",
        ["resultsOutcome"]       = "Résultat",
        ["resultsCorrect"]       = "Correct",
        ["resultsIncorrect"]     = "Incorrect",
        ["resultsUnanswered"]    = "Sans réponse",
        ["resultsInProgress"]    = "Pas encore terminé",
        ["resultsSurvey"]        = "Répondu",
        ["reviewAttempts"]       = "Vos tentatives",
        ["reviewTry"]            = "Tentative {0}",
        ["reviewQuizTry"]        = "Quiz, tentative {0}, essai {1}",
        ["reviewNoAnswer"]       = "(aucune réponse)",
        ["hint"]                 = "Indice",
        ["certificateTitle"]     = "Certificat de réussite",
        ["certificateIntro"]     = "Nous certifions que",
        ["certificateMessage"]   = "a terminé avec succès",
        ["certificateNeedsPass"] = "Réussissez le quiz pour obtenir votre certificat.",
    };
}
