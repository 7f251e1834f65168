namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein Abschnitt im FT-991A-Praxistestbericht mit Nachweis, Abbruchregel und naechster Aktion.
/// </summary>
/// <param name="Nummer">Testnummer im manuellen Testprotokoll.</param>
/// <param name="Name">Name des Testabschnitts.</param>
/// <param name="Nachweis">Welcher Nachweis im Bericht erwartet wird.</param>
/// <param name="Abbruchregel">Wann der Test abgebrochen oder nachgezogen werden muss.</param>
/// <param name="NaechsteAktion">Naechste konkrete Aktion fuer den Testlauf.</param>
public sealed record Ft991aPraxistestSchritt(
    string Nummer,
    string Name,
    string Nachweis,
    string Abbruchregel,
    string NaechsteAktion);

/// <summary>
/// Zusammenfassung des FT-991A-Praxistestberichts nach den sichtbaren Befundklammern.
/// </summary>
/// <param name="Gesamtstatus">Gesamtstatus des Berichts, normalerweise BESTANDEN oder NICHT BESTANDEN.</param>
/// <param name="Ok">Anzahl OK.</param>
/// <param name="Warnungen">Anzahl Warnungen.</param>
/// <param name="Sperren">Anzahl Sperren.</param>
/// <param name="Offen">Anzahl offene Pflichtfelder.</param>
/// <param name="Meldung">Lesbare Kurzmeldung zur Auswertung.</param>
public sealed record Ft991aPraxistestAuswertung(
    string Gesamtstatus,
    int Ok,
    int Warnungen,
    int Sperren,
    int Offen,
    string Meldung);

/// <summary>
/// Naechster Fokuspunkt im FT-991A-Praxistestlauf.
/// </summary>
/// <param name="Art">Wird der naechste Pflicht- oder optionale Nachweis bearbeitet?</param>
/// <param name="Nummer">Testnummer des Fokusabschnitts.</param>
/// <param name="Name">Name des Fokusabschnitts.</param>
/// <param name="Status">Aktueller Status, hier normalerweise OFFEN oder OPTIONAL.</param>
/// <param name="Nachweis">Welcher Nachweis fuer diesen Abschnitt erwartet wird.</param>
/// <param name="NaechsteAktion">Naechste konkrete Aktion.</param>
/// <param name="Abbruchregel">Wann der Test abgebrochen oder nachgezogen werden muss.</param>
public sealed record Ft991aPraxistestFokus(
    string Art,
    string Nummer,
    string Name,
    string Status,
    string Nachweis,
    string NaechsteAktion,
    string Abbruchregel);
