namespace Funkbruecke.Core.Kern
{



    /// <summary>
    /// READ-ONLY-Bilanz über Fb2-Pruefberichte.
    ///
    /// Die Klasse fasst Stabilität, Qualität, Fehler, Testorte, Frequenzen,
    /// Feldserien und Entscheidungen aus vorhandenen Berichten zusammen.
    ///
    /// Sie verändert keine Fb2-Pruefartefakte und sendet nichts.
    /// </summary>
    public sealed record Fb2SchmalbandRxWavRxFeldserienBilanz(
        string FeldserienKennung,
        bool IstEchteFeldserie,
        string Gegenstationen,
        string Testorte,
        string Frequenzen,
        string Betriebsarten,
        int GegenstationenAnzahl,
        int TestorteAnzahl,
        int FrequenzenAnzahl,
        int BetriebsartenAnzahl,
        bool HatGemischteFelddaten,
        string FelddatenStatus,
        string FelddatenWarnung,
        string BetroffenePruefberichte,
        string BetroffeneEntscheidungen,
        string FelddatenUrsachen,
        int Gesamt,
        int Stabil,
        int Brauchbar,
        int Kritisch,
        int Offen,
        int Gesperrt,
        int HoechsteStabilitaetProzent,
        int DurchschnittStabilitaetProzent,
        string Gesamtstatus,
        string Empfehlung,
        ushort BilanzPruefsumme)
    {
        /// <summary>
        /// Declaring each property explicitly replaces the one the positional record would
        /// generate, so every positional parameter needs a matching initializer like this one. A
        /// missing initializer would leave the property at its default while the constructor still
        /// accepts the argument. The init accessor keeps the record read-only after construction
        /// and still allows with-expressions.
        /// </summary>
        public string FeldserienKennung { get; init; } = FeldserienKennung;

        /// <summary>
        /// True bedeutet:
        /// Die Kennung sieht wie eine echte Live-Feldserie aus und in den Berichten
        /// stehen eindeutige echte Testorte.
        ///
        /// False bedeutet:
        /// Werkstattdaten oder Kontrollkennungen gehören nicht in die Felddaten.
        /// </summary>
        public bool IstEchteFeldserie { get; init; } = IstEchteFeldserie;

        public string Gegenstationen { get; init; } = Gegenstationen;
        public string Testorte { get; init; } = Testorte;
        public string Frequenzen { get; init; } = Frequenzen;
        public string Betriebsarten { get; init; } = Betriebsarten;

        /// <summary>
        /// These counts are passed in separately from the text fields above. Nothing here checks
        /// that they match the number of entries in those strings, so callers must keep both
        /// consistent.
        /// </summary>
        public int GegenstationenAnzahl { get; init; } = GegenstationenAnzahl;
        public int TestorteAnzahl { get; init; } = TestorteAnzahl;
        public int FrequenzenAnzahl { get; init; } = FrequenzenAnzahl;
        public int BetriebsartenAnzahl { get; init; } = BetriebsartenAnzahl;

        /// <summary>
        /// True bedeutet:
        /// Mischung aus echter Feldserie und Werkstattdaten erkannt.
        ///
        /// Wichtig:
        /// Solche Daten dürfen strukturell gelesen, aber nicht als reine Felddatenbasis
        /// zur Freigabeentscheidung genutzt werden.
        /// </summary>
        public bool HatGemischteFelddaten { get; init; } = HatGemischteFelddaten;

        /// <summary>
        /// STUFE-21-FELDDATENTRENNUNG_KI_FUNKBRUECKE_TEIL_78
        ///
        /// Klassifiziert die Datenbasis für spätere Freigabeentscheidungen.
        ///
        /// Werte:
        /// - REINE_FELDSERIE
        /// - GEMISCHT
        /// - WERKSTATTDATEN
        /// - NICHT_BEWERTET
        /// </summary>
        public string FelddatenStatus { get; init; } = FelddatenStatus;

        /// <summary>
        /// Warnung zur Datenbasis.
        ///
        /// Bei GEMISCHT oder WERKSTATTDATEN sollen Werkstattdaten nicht zur
        /// Freigabeentscheidung verwendet werden.
        /// </summary>
        public string FelddatenWarnung { get; init; } = FelddatenWarnung;

        /// <summary>
        /// Nur Pruefberichte, die von dieser Freigabeentscheidung betroffen sind.
        ///
        /// Bei reiner Feldserie ist das der Bericht dieser reinen Feldserie.
        /// Bei GEMISCHT sind das die Feld-Pruefberichte.
        /// </summary>
        public string BetroffenePruefberichte { get; init; } = BetroffenePruefberichte;

        /// <summary>
        /// Nur Entscheidungen, die von dieser Freigabeentscheidung betroffen sind.
        /// </summary>
        public string BetroffeneEntscheidungen { get; init; } = BetroffeneEntscheidungen;

        /// <summary>
        /// Technische Ursachenzeile für die Datenbasis.
        /// </summary>
        public string FelddatenUrsachen { get; init; } = FelddatenUrsachen;

        /// <summary>
        /// The status counts are stored as given. The record does not enforce that Stabil,
        /// Brauchbar, Kritisch, Offen and Gesperrt add up to Gesamt, and it accepts negative
        /// values.
        /// </summary>
        public int Gesamt { get; init; } = Gesamt;
        public int Stabil { get; init; } = Stabil;
        public int Brauchbar { get; init; } = Brauchbar;
        public int Kritisch { get; init; } = Kritisch;
        public int Offen { get; init; } = Offen;
        public int Gesperrt { get; init; } = Gesperrt;

        /// <summary>
        /// Both percentages are plain ints with no range check. A value outside 0 to 100 is kept
        /// unchanged.
        /// </summary>
        public int HoechsteStabilitaetProzent { get; init; } = HoechsteStabilitaetProzent;
        public int DurchschnittStabilitaetProzent { get; init; } = DurchschnittStabilitaetProzent;

        public string Gesamtstatus { get; init; } = Gesamtstatus;
        public string Empfehlung { get; init; } = Empfehlung;

        /// <summary>
        /// The checksum is stored, not computed. A with-expression that changes other members
        /// copies the old value, so it can stop matching the data. Record equality compares it like
        /// any other member.
        /// </summary>
        public ushort BilanzPruefsumme { get; init; } = BilanzPruefsumme;
    }
}
