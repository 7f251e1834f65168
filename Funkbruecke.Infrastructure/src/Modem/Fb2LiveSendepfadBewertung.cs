namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
///     Ergebnis der Live-Sendepfad-Abnahme ohne aktive PTT/FSK-Aktion.
/// </summary>
public sealed record Fb2LiveSendepfadBewertung(
    bool IstBereit,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2LiveSendepfadPunkt> Punkte);

/// <summary>
///     Einzelner technischer Abnahmepunkt fuer Live-Sender-Audio-Pfad, CAT-PTT und FSK-Freigabe.
/// </summary>
public sealed record Fb2LiveSendepfadPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
