/*
 * Keeps two lists of text templates, macros and forms, as separate JSON arrays in a "vorlagen"
 * subfolder. Loading returns the built-in defaults when a file is missing, holds null or holds an
 * empty array, so saving an empty list shows the defaults again on the next load. Saving replaces
 * the whole array with the given list. The defaults are built anew on each call and are never
 * written to disk by loading.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Speichert benutzerdefinierte Textbausteine getrennt von Profilen und Protokollen.
/// Standardbausteine erscheinen automatisch, bis eine eigene Vorlagendatei angelegt wird.
/// </summary>
public sealed class VorlagenSpeicher
{
    /// <summary>
    /// Web defaults with camelCase names; the relaxed encoder keeps umlauts in the template texts
    /// readable in the file.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true
    };

    private readonly string _vorlagenOrdner;
    private readonly string _makroPfad;
    private readonly string _formularPfad;

    public VorlagenSpeicher(string basisOrdner)
    {
        _vorlagenOrdner = Path.Combine(basisOrdner, "vorlagen");
        _makroPfad = Path.Combine(_vorlagenOrdner, "makros.json");
        _formularPfad = Path.Combine(_vorlagenOrdner, "formular-vorlagen.json");
    }

    public string MakroPfad => _makroPfad;
    public string FormularPfad => _formularPfad;

    public IReadOnlyList<MakroVorlage> LadeMakros()
    {
        // The default list is built on every call, even when the file exists and its content is
        // returned instead.
        return LadeListe(_makroPfad, StandardMakros());
    }

    public void SpeichereMakros(IReadOnlyList<MakroVorlage> makros)
    {
        SpeichereListe(_makroPfad, makros);
    }

    public IReadOnlyList<FormularVorlage> LadeFormulare()
    {
        return LadeListe(_formularPfad, StandardFormulare());
    }

    public void SpeichereFormulare(IReadOnlyList<FormularVorlage> formulare)
    {
        SpeichereListe(_formularPfad, formulare);
    }

    public static IReadOnlyList<MakroVorlage> StandardMakros()
    {
        // Placeholders in braces stay as literal text here; nothing in this class replaces them.
        return
        [
            new MakroVorlage("CQ Netz", "Rundruf mit Stationskennung und Standort", "CQ CQ FunkBrücke de {rufzeichen}. Standort JO42, höre {leitstation} auf {frequenz}."),
            new MakroVorlage("ACK", "Bestätigung für letzte Meldung", "{rufzeichen} bestätigt Empfang. Bitte nächste Meldung senden."),
            new MakroVorlage("Status", "Akku, Standort, Operator und Betriebsbereitschaft", "STATUS {rufzeichen}: Standort JO42, Operator Lukas, Akku 82 %, FunkBrücke betriebsbereit."),
            new MakroVorlage("Not-Aus Text", "Sendeabbruch und Hinweis an Leitstation", "NOT-AUS {rufzeichen}: Sendung abgebrochen, Station prüft Ursache und meldet sich erneut.")
        ];
    }

    public static IReadOnlyList<FormularVorlage> StandardFormulare()
    {
        // Each form holds four fields whose keys are lowercase ASCII, with a separate display
        // label and a type of either "Text" or "Mehrzeilig".
        return
        [
            new FormularVorlage("Lagemeldung", "Notfunk", [
                new FormularFeld("prioritaet", "Priorität", "Text", true),
                new FormularFeld("ort", "Ort", "Text", true),
                new FormularFeld("lage", "Lage", "Mehrzeilig", true),
                new FormularFeld("bedarf", "Bedarf", "Mehrzeilig", false)
            ]),
            new FormularVorlage("Bedarfsmeldung", "Versorgung", [
                new FormularFeld("material", "Material", "Text", true),
                new FormularFeld("menge", "Menge", "Text", true),
                new FormularFeld("ziel", "Ziel", "Text", true),
                new FormularFeld("kontakt", "Kontakt", "Text", false)
            ]),
            new FormularVorlage("Wetterbeobachtung", "Lagebild", [
                new FormularFeld("wind", "Wind", "Text", false),
                new FormularFeld("niederschlag", "Niederschlag", "Text", false),
                new FormularFeld("sicht", "Sicht", "Text", false),
                new FormularFeld("temperatur", "Temperatur", "Text", false)
            ]),
            new FormularVorlage("ICS-213 ähnlich", "Nachricht", [
                new FormularFeld("absender", "Absender", "Text", true),
                new FormularFeld("empfaenger", "Empfänger", "Text", true),
                new FormularFeld("text", "Text", "Mehrzeilig", true),
                new FormularFeld("freigabe", "Freigabe", "Text", false)
            ])
        ];
    }

    /// <summary>
    /// Shared by macros and forms; T only has to be serializable by System.Text.Json.
    /// </summary>
    private static IReadOnlyList<T> LadeListe<T>(string pfad, IReadOnlyList<T> standard)
    {
        if (!File.Exists(pfad))
        {
            return standard;
        }

        var text = File.ReadAllText(pfad, Encoding.UTF8);
        // The file must hold a JSON array; an object or malformed text throws JsonException
        // instead of falling back.
        var werte = JsonSerializer.Deserialize<T[]>(text, JsonOptionen);
        // Example: a file containing [] gives Length 0, so the defaults come back instead of an
        // empty list.
        return werte is { Length: > 0 } ? werte : standard;
    }

    private static void SpeichereListe<T>(string pfad, IReadOnlyList<T> werte)
    {
        // The directory is created on first save, since loading alone never creates the vorlagen
        // folder.
        Directory.CreateDirectory(Path.GetDirectoryName(pfad) ?? ".");
        var json = JsonSerializer.Serialize(werte, JsonOptionen);
        File.WriteAllText(pfad, json, Encoding.UTF8);
    }
}
