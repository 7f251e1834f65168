using System.Collections.Generic;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Read-only-Zustand fuer die gefuehrte FB-2-MVP-Pruefung gespeicherter Feldtest-Abnahmeprotokolle.
/// </summary>
public sealed record Fb2MvpFeldtestAbnahmeProtokollPruefung(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    string ProtokollId,
    string QsoProtokollId,
    ushort ProtokollPruefsumme,
    ushort ErwarteteProtokollPruefsumme,
    ushort QsoProtokollPruefsumme,
    ushort ErwarteteQsoProtokollPruefsumme,
    IReadOnlyList<Fb2MvpFeldtestAbnahmeProtokollPruefpunkt> Punkte);
