using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Maschinell prüfbares MVP-Abnahmeprotokoll für entbundelte Funkbrücke-2-Feldtests.
/// </summary>
/// <param name="SchemaVersion">Protokollschema-Version.</param>
/// <param name="ErstelltAm">Erstellungszeitpunkt des Protokolls.</param>
/// <param name="SoftwareVersion">Software-Version des Erzeugers.</param>
/// <param name="ProtokollId">Stabile Protokoll-ID.</param>
/// <param name="Status">Maschinelle Gesamtbewertung.</param>
/// <param name="Ampel">Operative Ampelfarbe.</param>
/// <param name="AbnahmeBereit">True, wenn keine blockierenden Blocker offen sind.</param>
/// <param name="QsoProtokollPflichtErfuellt">True, wenn die QSO-Protokoll-Pflichtbasis erfüllt ist.</param>
/// <param name="ProduktiverFb2TxGesperrt">True, wenn produktiver FB2-TX gesperrt ist.</param>
/// <param name="AutomatikGesperrt">True, wenn Automatik gesperrt ist.</param>
/// <param name="EigeneStation">Eigene Station.</param>
/// <param name="Gegenstation">Gegenstation.</param>
/// <param name="Stationspaar">Stationspaar.</param>
/// <param name="FrequenzHz">Arbeitsfrequenz in Hz.</param>
/// <param name="FrequenzText">Menschlich lesbare Frequenz.</param>
/// <param name="Betriebsprofil">Betriebsprofil.</param>
/// <param name="Modus">Übertragungsmodus.</param>
/// <param name="Profil">Profilbeschreibung.</param>
/// <param name="ModusName">Modusname.</param>
/// <param name="Auftragskennung">Auftragskennung.</param>
/// <param name="Sequenznummer">Sequenznummer.</param>
/// <param name="QsoProtokollId">QSO-Protokoll-ID.</param>
/// <param name="QsoProtokollJsonPfad">Pfad zum Quell-JSON.</param>
/// <param name="QsoProtokollHtmlPfad">Pfad zum gemeinsamen HTML.</param>
/// <param name="QsoProtokollPruefsumme">Prüfsumme des letzten QSO-Protokolls.</param>
/// <param name="Kurzfassung">Kurzfassung.</param>
/// <param name="NaechsteAktion">Nächste Aktion.</param>
/// <param name="ProtokollPruefsumme">Prüfsumme dieses Abnahmeprotokolls.</param>
/// <param name="Punkte">Protokollpunkte.</param>
public sealed record Fb2MvpFeldtestAbnahmeProtokoll(
    int SchemaVersion,
    DateTimeOffset ErstelltAm,
    string SoftwareVersion,
    string ProtokollId,
    string Status,
    string Ampel,
    bool AbnahmeBereit,
    bool QsoProtokollPflichtErfuellt,
    bool ProduktiverFb2TxGesperrt,
    bool AutomatikGesperrt,
    string EigeneStation,
    string Gegenstation,
    string Stationspaar,
    long FrequenzHz,
    string FrequenzText,
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus Modus,
    string Profil,
    string ModusName,
    string Auftragskennung,
    ushort Sequenznummer,
    string QsoProtokollId,
    string QsoProtokollJsonPfad,
    string QsoProtokollHtmlPfad,
    ushort QsoProtokollPruefsumme,
    string Kurzfassung,
    string NaechsteAktion,
    ushort ProtokollPruefsumme,
    IReadOnlyList<Fb2MvpFeldtestAbnahmeProtokollPunkt> Punkte);

/// <summary>
/// Punkt eines MVP-Abnahmeprotokolls.
/// </summary>
/// <param name="Nummer">Bewertungsnummer.</param>
/// <param name="Bereich">Bewertungsbereich.</param>
/// <param name="Status">Status.</param>
/// <param name="Bewertung">Bewertungstext.</param>
/// <param name="NaechsteAktion">Nächste Aktion.</param>
/// <param name="Blockierend">True, wenn der Punkt blockiert.</param>
public sealed record Fb2MvpFeldtestAbnahmeProtokollPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Bewertung,
    string NaechsteAktion,
    bool Blockierend);
