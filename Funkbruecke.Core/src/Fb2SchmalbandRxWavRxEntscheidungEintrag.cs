namespace Funkbruecke.Core.Kern;

/// <summary>
/// Einzeleintrag einer lokal exportierbaren RX-WAV -> rx-Entscheidungsbescheinigung.
/// </summary>
/// <param name="Stufe">Produkt- oder Blockierstufe aus der Schmalband-Gruppenempfehlung.</param>
/// <param name="Rang">Sortierrang der Gruppenempfehlung.</param>
/// <param name="ProtokollId">Stabile rx-Protokoll-ID des produktiv auswertbaren Profils.</param>
/// <param name="ProfilKurzname">Feldtest-Kurzname des Profils.</param>
/// <param name="FeldserienKennung">Dateiname einer vorhandenen RX-WAV je Profil.</param>
/// <param name="IstEchteFeldserie">True bei Feldserie, false bei Referenzwurf.</param>
/// <param name="Gegenstation">Bezeichnung der Gegenstation.</param>
/// <param name="Testort">Bezeichnung des Testortes.</param>
/// <param name="Frequenz">Gemeldete Frequenz.</param>
/// <param name="Betriebsart">Gemeldete Betriebsart.</param>
/// <param name="Prioritaet">Prioritaet im Gutachterjournal.</param>
/// <param name="Kriterium">Fachliches Sortierkriterium.</param>
/// <param name="Empfehlung">Dokumentierte B3-Empfehlung.</param>
/// <param name="FeldtestUrsache">Dokumentierte Ursache.</param>
/// <param name="FeldtestBeobachtung">Dokumentierter Funkbeleg.</param>
/// <param name="FeldtestMassnahme">Dokumentierter Feldtestschritt.</param>
/// <param name="FeldtestErgebnis">Dokumentiertes Ergebnis des Feldtestschritts.</param>
/// <param name="StabilitaetProzent">Zentrale Stabilitaet.</param>
/// <param name="Stabilitaetsstufe">Zentrale Stabilitaetsstufe.</param>
/// <param name="StabilitaetsBegruendung">Stabilitaetsbegruendung.</param>
/// <param name="ProduktiveFreigabe">Produktivfreigabe aus B3.</param>
/// <param name="BilanzPruefsumme">CRC-16 der B3-Entscheidungsbilanz, falls vorhanden.</param>
/// <param name="EintragPruefsumme">CRC-16 des Eintrags ohne diese Pruefsumme.</param>
public sealed record Fb2SchmalbandRxWavRxEntscheidungEintrag(
    string Stufe,
    int Rang,
    string ProtokollId,
    string ProfilKurzname,
    string FeldserienKennung,
    bool IstEchteFeldserie,
    string Gegenstation,
    string Testort,
    string Frequenz,
    string Betriebsart,
    string Prioritaet,
    string Kriterium,
    string Empfehlung,
    string FeldtestUrsache,
    string FeldtestBeobachtung,
    string FeldtestMassnahme,
    string FeldtestErgebnis,
    int StabilitaetProzent,
    string Stabilitaetsstufe,
    string StabilitaetsBegruendung,
    bool ProduktiveFreigabe,
    ushort? BilanzPruefsumme,
    ushort EintragPruefsumme);
