namespace Funkbruecke.Core.Kern;

/// <summary>
/// Unveränderlicher Zustand des direkten QSO-Ablaufs.
/// </summary>
public sealed record Fb2DirektQsoZustand(
    Fb2DirektQsoPhase Phase,
    ushort? Sequenznummer,
    string EigeneStation,
    string? Gegenstation,
    Fb2UebertragungsModus? Modus,
    ushort? NutzdatenPruefsumme,
    DateTimeOffset? GesendetAm,
    DateTimeOffset? LetzterRxAm,
    string? ErwarteteAntwort,
    string? LetzteRxKlasse,
    bool Abgeschlossen,
    bool WiederholungNoetig,
    string Kurzstatus,
    string Detail);
