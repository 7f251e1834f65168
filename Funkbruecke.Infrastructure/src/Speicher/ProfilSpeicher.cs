/*
 * Manages profile JSON files under a "profile" subfolder: the active profile at a fixed file,
 * named copies beside it, and timestamped exports in an "exporte" subfolder. Named saves write the
 * named copy and then the active file, and import reuses that path so an imported export becomes
 * both. Listing reads every top-level JSON in the profile folder except the active file. File
 * names come from the profile name through BereinigeDateiname, so names differing only in case or
 * punctuation share one file and the later save replaces the earlier.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Verwaltet benannte Profile und Exporte im Unterordner profile.
/// Das aktive Profil wird zusätzlich als aktives-profil.json gespiegelt.
/// </summary>
public sealed class ProfilSpeicher
{
    /// <summary>
    /// Same serializer settings as the other stores, so profiles round-trip with camelCase names
    /// and unescaped umlauts.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true
    };

    private readonly string _profilOrdner;
    private readonly string _exportOrdner;
    private readonly string _dateiPfad;

    public ProfilSpeicher(string basisOrdner)
    {
        _profilOrdner = Path.Combine(basisOrdner, "profile");
        _exportOrdner = Path.Combine(_profilOrdner, "exporte");
        _dateiPfad = Path.Combine(_profilOrdner, "aktives-profil.json");
    }

    public string DateiPfad => _dateiPfad;
    public string ProfilOrdner => _profilOrdner;
    public string ExportOrdner => _exportOrdner;

    /// <summary>
    /// Only the active file is overwritten; any named copy keeps its old content.
    /// </summary>
    public void Speichere(FunkbrueckeProfil profil)
    {
        SchreibeProfil(_dateiPfad, profil);
    }

    /// <summary>
    /// Speichert das Profil zusätzlich als eigenes Profil.
    /// </summary>
    public string SpeichereBenannt(FunkbrueckeProfil profil)
    {
        // The named copy is written before the active file, and the returned path is the named
        // one, not the active one.
        var profilDateiPfad = ErzeugeProfilPfad(profil.ProfilName);
        SchreibeProfil(profilDateiPfad, profil);
        Speichere(profil);
        return profilDateiPfad;
    }

    public FunkbrueckeProfil? Lade()
    {
        // Null means no active profile has been saved yet; a file holding the JSON literal null
        // also returns null.
        if (!File.Exists(_dateiPfad))
        {
            return null;
        }

        var text = File.ReadAllText(_dateiPfad, Encoding.UTF8);
        return JsonSerializer.Deserialize<FunkbrueckeProfil>(text, JsonOptionen);
    }

    public IReadOnlyList<GespeichertesProfil> LadeProfile()
    {
        if (!Directory.Exists(_profilOrdner))
        {
            return [];
        }

        // The active file is skipped by comparing paths case-insensitively, and exports are never
        // listed because only the top folder is searched. Newest write time comes first, with ties
        // ordered by name.
        return Directory.EnumerateFiles(_profilOrdner, "*.json", SearchOption.TopDirectoryOnly)
            .Where(pfad => !pfad.Equals(_dateiPfad, StringComparison.OrdinalIgnoreCase))
            .Select(LadeGespeichertesProfil)
            .Where(profil => profil is not null)
            .Cast<GespeichertesProfil>()
            .OrderByDescending(profil => profil.GeaendertAm)
            .ThenBy(profil => profil.ProfilName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Exportiert als JSON-Datei mit Zeitstempel.
    /// Dadurch bleiben ältere Exporte erhalten.
    /// </summary>
    public string Exportiere(FunkbrueckeProfil profil)
    {
        Directory.CreateDirectory(_exportOrdner);
        // Local time with second resolution; two exports of the same profile within one second get
        // the same name and the second replaces the first.
        var zeitstempel = DateTimeOffset.Now.ToString("yyyyMMdd-HHmmss");
        var dateiname = $"{BereinigeDateiname(profil.ProfilName)}-{zeitstempel}.json";
        var exportPfad = Path.Combine(_exportOrdner, dateiname);
        SchreibeProfil(exportPfad, profil);
        return exportPfad;
    }

    /// <summary>
    /// Lädt die neueste Exportdatei und speichert sie als benanntes und aktives Profil.
    /// </summary>
    public ProfilImportErgebnis? ImportiereNeuesteExportdatei()
    {
        if (!Directory.Exists(_exportOrdner))
        {
            return null;
        }

        // The newest export is chosen by file write time, not by the timestamp in its name.
        var dateipfad = Directory.EnumerateFiles(_exportOrdner, "*.json", SearchOption.TopDirectoryOnly)
            .OrderByDescending(File.GetLastWriteTimeUtc)
            .FirstOrDefault();

        if (dateipfad is null)
        {
            return null;
        }

        // Malformed JSON throws here instead of returning null.
        var profil = LadeProfilAusDatei(dateipfad);
        if (profil is null)
        {
            return null;
        }

        var zielPfad = SpeichereBenannt(profil);
        return new ProfilImportErgebnis(profil, dateipfad, zielPfad);
    }

    private GespeichertesProfil? LadeGespeichertesProfil(string pfad)
    {
        var profil = LadeProfilAusDatei(pfad);
        return profil is null
            ? null
            : new GespeichertesProfil(profil.ProfilName, pfad, File.GetLastWriteTime(pfad), profil);
    }

    private FunkbrueckeProfil? LadeProfilAusDatei(string pfad)
    {
        var text = File.ReadAllText(pfad, Encoding.UTF8);
        return JsonSerializer.Deserialize<FunkbrueckeProfil>(text, JsonOptionen);
    }

    private string ErzeugeProfilPfad(string profilName)
    {
        var dateiname = BereinigeDateiname(profilName) + ".json";
        return Path.Combine(_profilOrdner, dateiname);
    }

    /// <summary>
    /// Example: "  Netz Nord/2 " is trimmed and lowered to "netz nord/2"; the space and slash each
    /// become one dash, giving "netz-nord-2". Runs of other characters collapse to a single dash,
    /// and letters such as umlauts are kept.
    /// </summary>
    private static string BereinigeDateiname(string profilName)
    {
        var basis = string.IsNullOrWhiteSpace(profilName)
            ? "profil"
            : profilName.Trim().ToLowerInvariant();

        var ergebnis = new StringBuilder();
        var bisherStrich = false;

        foreach (var zeichen in basis)
        {
            if (char.IsLetterOrDigit(zeichen))
            {
                ergebnis.Append(zeichen);
                bisherStrich = false;
            }
            else if (!bisherStrich)
            {
                ergebnis.Append('-');
                bisherStrich = true;
            }
        }

        // Leading and trailing dashes are removed; a name with no letters or digits falls back to
        // "profil".
        var text = ergebnis.ToString().Trim('-');
        if (string.IsNullOrWhiteSpace(text))
        {
            text = "profil";
        }

        // Cutting to 80 characters can leave a trailing dash, which is trimmed, so the result may
        // be shorter than 80.
        return text.Length <= 80 ? text : text[..80].Trim('-');
    }

    private static void SchreibeProfil(string pfad, FunkbrueckeProfil profil)
    {
        // The fallback "." is used only when the path has no directory part.
        Directory.CreateDirectory(Path.GetDirectoryName(pfad) ?? ".");
        var json = JsonSerializer.Serialize(profil, JsonOptionen);
        File.WriteAllText(pfad, json, Encoding.UTF8);
    }
}

/// <summary>
/// GeaendertAm is the file's write time, not a value from the profile content.
/// </summary>
public sealed record GespeichertesProfil(
    string ProfilName,
    string DateiPfad,
    DateTimeOffset GeaendertAm,
    FunkbrueckeProfil Profil);

/// <summary>
/// QuellePfad is the export file that was read; ZielPfad is the named profile file written from it.
/// </summary>
public sealed record ProfilImportErgebnis(
    FunkbrueckeProfil Profil,
    string QuellePfad,
    string ZielPfad);
