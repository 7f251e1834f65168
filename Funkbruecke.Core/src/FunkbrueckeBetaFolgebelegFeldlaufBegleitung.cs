/*
 * Three immutable records holding plain strings, integers and a flag, with no validation in their
 * constructors; FunkbrueckeBetaFolgebelegFeldlaufBegleitung holds a read-only list of
 * FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt entries.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt(
    int Nummer,
    string Phase,
    string Status,
    string Aufgabe,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// Record equality compares Pruefpunkte by list reference, not by contents, so two instances with
/// matching entries in separate lists are unequal. HatAktivenSchritt is not tied to AktiverSchritt
/// by any check.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufBegleitung(
    string Status,
    bool HatAktivenSchritt,
    string AktiverSchritt,
    string Kurzfassung,
    string StartPruefung,
    string Ergebnisuebernahme,
    string NachversuchAktualisierung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt> Pruefpunkte);

public sealed record FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt(
    int Nummer,
    string Phase,
    string Erfassungsstatus,
    string ErgebnisAuswahl,
    string NotizVorlage,
    string NachweisVorlage,
    string Auswirkung,
    string NaechsteAktion);
