using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kapselt vor dem eigentlichen Mehrstationsfall die Uebernahme belegfaehiger Felder aus dem Live-Folgebelegfeldlauf.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme(
    string Status,
    bool UebernahmeBereit,
    bool KannFelderBefuellen,
    int AnzahlFelder,
    int Warnfelder,
    int BlockierendeFelder,
    int? MehrstationsFallNummer,
    string ZielMehrstationsfall,
    string PaketId,
    string Kurzfassung,
    string NaechsteAktion,
    FunkbrueckeMehrstationsFeldtestErgebnis ErgebnisEntwurf,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahmefeld> Felder);
