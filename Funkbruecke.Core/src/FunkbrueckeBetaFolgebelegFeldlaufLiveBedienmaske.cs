namespace Funkbruecke.Core.Kern;

/// <summary>
/// Lokale Live-Bedienmaske für geordnete Felderfassung ohne Funksendung.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske(
    string Status,
    bool SendetasteFreigegeben,
    bool LiveBedienungBereit,
    int AnzahlFelder,
    int OffeneFelder,
    int KritischeFelder,
    string ZielMehrstationsfall,
    string Zielstation,
    string PaketId,
    string Horchfenster,
    string Sendefreigabe,
    string AckNack,
    string Route,
    string AktuellerHandgriff,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveBedienfeld> Felder);

/// <summary>
/// Eingabefeld der lokalen Live-Bedienmaske.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveBedienfeld(
    int Nummer,
    string Feld,
    string Status,
    string Wert,
    string Bedienhinweis,
    string Nachweis);
