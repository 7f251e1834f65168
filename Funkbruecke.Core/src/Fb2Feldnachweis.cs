using System;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Dokumentiert einen bestätigten FB2-Funkstrecken-Test auf Papier.
/// Dieser Nachweis ersetzt keine Folgemessung: Eine Zeile ist ein
/// Erfahrungsbeleg für "es hat funktioniert", kein Datenbeleg für
/// Schrittweite, Layer, Kommandotauglichkeit oder Sicherheit.
/// </summary>
public sealed record Fb2Feldnachweis(
    string NachweisId,
    DateTimeOffset ErfasstAm,
    string EigeneStation,
    string Gegenstation,
    string Frequenz,
    string Betriebsart,
    string Modus,
    ushort Sequenznummer,
    ushort KopfPruefsumme,
    ushort NutzdatenPruefsumme,
    Fb2FeldnachweisErgebnis Ergebnis,
    bool EchteFunkstrecke,
    bool TestleitungBestaetigt,
    string Quelle,
    string Bemerkung);
