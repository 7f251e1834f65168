using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// F2.0.8 — dokumentierte Praxis-Abnahme zweier echter Stationen.
/// Machine-Checkbarer Teil: Live-Sequenz, Signalpfad, QSO-Nachweis.
/// Manueller Teil (echte Funkstrecke, CQ, Lesbarkeit) bleibt Operatorsache.
/// </summary>
public sealed record Fb2DirektZweiStationenPraxisAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2DirektAutomatikAudioQsoErgebnis Lauf,
    Fb2LiveSendepfadBewertung LiveSendepfad,
    Fb2DirektEndeZuEndeBewertung EndeZuEnde,
    Fb2DirektMvpAbschlussBewertung MvpAbschluss,
    IReadOnlyList<Fb2DirektZweiStationenPraxisAbnahmePunkt> Punkte);

/// <summary>
/// One checkpoint of the two-station acceptance; Nummer and Bereich identify it, Status and
/// Nachweis record the result and its evidence, NaechsteAktion tells the operator what to do next
/// for this point.
/// </summary>
public sealed record Fb2DirektZweiStationenPraxisAbnahmePunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
