/*
 * Immutable records whose fields are all strings, so any numbers or states must already be
 * formatted as text before a row is built; as sealed records they compare by value.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record HardwareTestSchritt(
    string Nummer,
    string Name,
    string Status,
    string Ergebnis,
    string Nachweis,
    string Abbruchregel,
    string NaechsteAktion);

public sealed record HardwareTestProtokollZeile(
    string Zeitpunkt,
    string Dateiname,
    string Groesse,
    string Pfad);

public sealed record HardwareTestErgebnis(
    string Status,
    string Ergebnis);

/// <summary>
/// These three records have identical fields but are distinct types, so a row of one cannot be
/// passed where another is expected.
/// </summary>
public sealed record BetriebsStartZeile(
    string Bereich,
    string Status,
    string Wert,
    string Empfehlung);

public sealed record RigPruefungAnzeigeZeile(
    string Bereich,
    string Status,
    string Wert,
    string Empfehlung);

public sealed record AudioKalibrierungAnzeigeZeile(
    string Bereich,
    string Status,
    string Wert,
    string Empfehlung);
