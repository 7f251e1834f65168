namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt die Lage eines einfachen QSO-Ablaufs: beteiligte Stationen, Eingabe- und
/// Zielprüfung, Auftrags- und Empfangszustand sowie Sendepfad, PTT, Audioeingang und Kanal.
/// </summary>
public sealed record Fb2EinfachQsoAblaufLage(
    string EigeneStation,
    string Zielstation,
    bool TextVorhanden,
    bool ZielGueltig,
    bool Fb2SendebereiterAuftragVorhanden,
    bool Fb2OffenerAuftragVorhanden,
    bool Fb2EmpfangenerPaketrahmenVorhanden,
    bool Fb2EmpfangenerPaketrahmenAnEigeneStation,
    bool Fb2AntwortAuftragVorhanden,
    bool SendepfadLaeuft,
    bool PttAktiv,
    bool AudioEingangAktiv,
    bool KanalBereit,
    Fb2DirektQsoZustand QsoZustand,
    string? Gegenstation = null,
    ushort? Sequenznummer = null);

/// <summary>
/// Eine sichtbare Zeile im vereinfachten QSO-Ablaufbildschirm.
/// </summary>
public sealed record Fb2EinfachQsoAblaufSchritt(
    string Nummer,
    string Titel,
    string Status,
    string Hinweis);

/// <summary>
/// Kurzanzeige für Sende- oder Empfangsbereich eines vereinfachten QSO.
/// </summary>
public sealed record Fb2EinfachQsoPraxisanzeige(
    string Bereich,
    string Status,
    string Hinweis);
