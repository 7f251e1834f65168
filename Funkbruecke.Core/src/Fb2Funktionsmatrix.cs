namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein Modusnachweis aus einem konkreten Live-, Mesh- oder Riff-Lauf.
/// Labornachweise bleiben absichtlich ausserhalb.
/// </summary>
public sealed record Fb2ModusProduktivNachweis(
    Fb2UebertragungsModus Modus,
    bool DirektQsoBestaetigt,
    bool MeshHopBestaetigt,
    bool FeldnachweisVorhanden,
    string Quelle = "");

/// <summary>
/// Eine menschenlesbare Funktionszeile. Sie verschiebt keine ASCII-QR- oder
/// Header-Grenze und aktiviert keine physischen Saender.
/// </summary>
public sealed record Fb2ModusFunktionszeile(
    Fb2UebertragungsModus Modus,
    string ModusName,
    int BandbreiteHz,
    int RohbitrateBitProSekunde,
    bool SchmalbandErlaubt,
    bool FmErlaubt,
    Fb2FunktionsStatus LaborAudio,
    Fb2FunktionsStatus DirektAutomatik,
    Fb2FunktionsStatus MeshAutomatik,
    string Bewertung,
    string NaechsteAktion);

/// <summary>
/// Overall capability matrix: one row per transmission mode plus counts of productive, ready and
/// lab-only modes. The counts are stored alongside the rows and are not recomputed here, so they
/// must be kept consistent with Zeilen.
/// </summary>
public sealed record Fb2Funktionsmatrix(
    IReadOnlyList<Fb2ModusFunktionszeile> Zeilen,
    int ProduktiveModi,
    int BereiteModi,
    int LaborModi,
    string Status,
    string NaechsteAktion);
