/*
 * Immutable record that groups a form's status flags, field counts, text values and its list of
 * field entries.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The counts are stored as passed and are not computed from Felder.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen(
    string Status,
    bool ErfassungBereit,
    bool Vollstaendig,
    int AnzahlFelder,
    int OffeneFelder,
    int KritischeFelder,
    string ZielMehrstationsfall,
    string PaketId,
    string Kurzfassung,
    string ErsteEingabe,
    string ZielTextbaustein,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsfeld> Felder);
