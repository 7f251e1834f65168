using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Verdichtet noch nicht bestätigte extern erfasste/prüfpflichtige Folgebelegpunkte
/// phasenabhängig, ohne eine Erfassung zu simulieren.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufErfassung(
    string Status,
    bool HatAktivenSchritt,
    int OffenePunkte,
    int WartendePunkte,
    int KritischePunkte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt> Erfassungspunkte);

/// <summary>
/// Verdichtet nicht bestätigte Rückwirkungen in fachliche Nacharbeitspunkte.
/// Der Versuchstext bleibt ausschließlich nachgelagert; Spezifikation und
/// Builderkontext gehören nicht in den Ein- oder Ausgabewert.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung(
    string Status,
    bool HatAktivenSchritt,
    int UebernehmbarePunkte,
    int WartendePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt> Rueckwirkungen);

/// <summary>
/// Fachlicher Korrekturort für einen erst nach dem Versuchslauf beobachteten Punkt.
/// Snapshots und spätere Checkpunkte werden nicht still aktualisiert.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt(
    int Nummer,
    string Phase,
    string Rueckwirkungsstatus,
    string NachversuchFeld,
    string UebernahmeRegel,
    string OffeneNacharbeit,
    string NaechsteAktion);
