/*
 * Immutable records for a field-trial start-run package, holding status, readiness flags, point
 * counts, texts and a read-only list of point entries, plus a separate checklist-entry shape.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufPaketPunkt(
    int Nummer,
    string Schritt,
    string Status,
    string Ziel,
    string Nachweis,
    string NaechsteAktion,
    bool Blockierend);

/// <summary>
/// The three counts are stored as passed and are not computed from Punkte here. Record equality
/// compares the Punkte list by reference, not by its items.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufPaket(
    string Status,
    bool FeldlaufDarfStarten,
    bool EchterTxRxHandgriffBereit,
    bool NachversuchGekoppelt,
    bool ExportAbgabebereit,
    int AnzahlPunkte,
    int WarnendePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Startansage,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufPaketPunkt> Punkte);

/// <summary>
/// Not referenced by the package record; Abhakbereit and Blockierend are independent flags.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufChecklistenpunkt(
    int Nummer,
    string Phase,
    string Status,
    string Bedienhandlung,
    string Pflichtnachweis,
    string Abbruchregel,
    string NaechsteAktion,
    bool Abhakbereit,
    bool Blockierend);
