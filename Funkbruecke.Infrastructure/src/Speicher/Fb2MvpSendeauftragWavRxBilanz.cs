using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
///     Zusammenfassung der MVP-WAV-RX- und Sendeauftragsgegenprüfung.
/// </summary>
/// <param name="SchemaVersion">
///     Ausgabeschema der Prüfbilanz.
/// </param>
/// <param name="GeprueftAm">
///     Lokalzeit der Prüfung.
/// </param>
/// <param name="Erfolgreich">
///     Erfolgssignal der Gegenprüfung.
/// </param>
/// <param name="RahmenPasst">
///     Signal, ob der RX-Rahmen zum geprüften Sendeauftrag passt.
/// </param>
/// <param name="Ampel">
///     Grüne, gelbe oder rote Lesehilfe.
/// </param>
/// <param name="Kurzfassung">
///     Kurze deutsche Einordnung.
/// </param>
/// <param name="NaechsteAktion">
///     Empfohlene nächste Handlung.
/// </param>
/// <param name="JsonPfad">
///     Geprüfter Sendeauftrag.
/// </param>
/// <param name="WavPfad">
///     Geprüftes WAV.
/// </param>
/// <param name="BilanzPfad">
///     Zielpfad dieser Bilanz.
/// </param>
/// <param name="Auftragskennung">
///     Auftragskennung.
/// </param>
/// <param name="Modus">
///     Verwendeter Übertragungsmodus.
/// </param>
/// <param name="ModusName">
///     Deutscher Modusname.
/// </param>
/// <param name="Sequenznummer">
///     Sequenznummer.
/// </param>
/// <param name="SampleAnzahl">
///     Anzahl der Samples.
/// </param>
/// <param name="AbtastrateHz">
///     Abtastrate in Hz.
/// </param>
/// <param name="DauerSekunden">
///     WAV-Dauer in Sekunden.
/// </param>
/// <param name="SignalQualitaet">
///     Bestwert des RX-Lesers.
/// </param>
/// <param name="SymbolAnzahl">
///     Anzahl der dekodierten Symbole.
/// </param>
/// <param name="StartSample">
///     Suchbeginn im WAV.
/// </param>
/// <param name="RahmenPruefsumme">
///     RX-Rahmenprüfsumme.
/// </param>
/// <param name="WavSamplePruefsumme">
///     WAV-Sample-Prüfsumme.
/// </param>
/// <param name="RxMeldung">
///     Detailmeldung aus dem RX-Flow.
/// </param>
/// <param name="Abweichungen">
///     Anzahl roter/gelber Prüfzeilen.
/// </param>
/// <param name="Zeilen">
///     Einzelprüfungen.
/// </param>
public sealed record Fb2MvpSendeauftragWavRxBilanz(
    int SchemaVersion,
    DateTimeOffset GeprueftAm,
    bool        Erfolgreich,
    bool        RahmenPasst,
    string      Ampel,
    string      Kurzfassung,
    string      NaechsteAktion,
    string      JsonPfad,
    string      WavPfad,
    string      BilanzPfad,
    string      Auftragskennung,
    Fb2UebertragungsModus Modus,
    string      ModusName,
    ushort      Sequenznummer,
    int         SampleAnzahl,
    int         AbtastrateHz,
    double      DauerSekunden,
    double      SignalQualitaet,
    int         SymbolAnzahl,
    int         StartSample,
    ushort      RahmenPruefsumme,
    ushort      WavSamplePruefsumme,
    string      RxMeldung,
    int         Abweichungen,
    IReadOnlyList<Fb2MvpSendeauftragWavRxPruefzeile> Zeilen)
{
    /// <summary>
    ///     Ausgabeschema der Prüfbilanz.
    /// </summary>
    public int SchemaVersion { get; init; } = SchemaVersion;

    /// <summary>
    ///     Lokalzeit der Prüfung.
    /// </summary>
    public DateTimeOffset GeprueftAm { get; init; } = GeprueftAm;

    /// <summary>
    ///     Erfolgssignal der Gegenprüfung.
    /// </summary>
    public bool Erfolgreich { get; init; } = Erfolgreich;

    /// <summary>
    ///     Signal, ob der RX-Rahmen zum geprüften Sendeauftrag passt.
    /// </summary>
    public bool RahmenPasst { get; init; } = RahmenPasst;

    /// <summary>
    ///     Grüne, gelbe oder rote Lesehilfe.
    /// </summary>
    public string Ampel { get; init; } = Ampel;

    /// <summary>
    ///     Kurze deutsche Einordnung.
    /// </summary>
    public string Kurzfassung { get; init; } = Kurzfassung;

    /// <summary>
    ///     Empfohlene nächste Handlung.
    /// </summary>
    public string NaechsteAktion { get; init; } = NaechsteAktion;

    /// <summary>
    ///     Geprüfter Sendeauftrag.
    /// </summary>
    public string JsonPfad { get; init; } = JsonPfad;

    /// <summary>
    ///     Geprüftes WAV.
    /// </summary>
    public string WavPfad { get; init; } = WavPfad;

    /// <summary>
    ///     Zielpfad dieser Bilanz.
    /// </summary>
    public string BilanzPfad { get; init; } = BilanzPfad;

    /// <summary>
    ///     Auftragskennung.
    /// </summary>
    public string Auftragskennung { get; init; } = Auftragskennung;

    /// <summary>
    ///     Verwendeter Übertragungsmodus.
    /// </summary>
    public Fb2UebertragungsModus Modus { get; init; } = Modus;

    /// <summary>
    ///     Deutscher Modusname.
    /// </summary>
    public string ModusName { get; init; } = ModusName;

    /// <summary>
    ///     Sequenznummer.
    /// </summary>
    public ushort Sequenznummer { get; init; } = Sequenznummer;

    /// <summary>
    ///     Anzahl der Samples.
    /// </summary>
    public int SampleAnzahl { get; init; } = SampleAnzahl;

    /// <summary>
    ///     Abtastrate in Hz.
    /// </summary>
    public int AbtastrateHz { get; init; } = AbtastrateHz;

    /// <summary>
    ///     WAV-Dauer in Sekunden.
    /// </summary>
    public double DauerSekunden { get; init; } = DauerSekunden;

    /// <summary>
    ///     Bestwert des RX-Lesers.
    /// </summary>
    public double SignalQualitaet { get; init; } = SignalQualitaet;

    /// <summary>
    ///     Anzahl der dekodierten Symbole.
    /// </summary>
    public int SymbolAnzahl { get; init; } = SymbolAnzahl;

    /// <summary>
    ///     Suchbeginn im WAV.
    /// </summary>
    public int StartSample { get; init; } = StartSample;

    /// <summary>
    ///     RX-Rahmenprüfsumme.
    /// </summary>
    public ushort RahmenPruefsumme { get; init; } = RahmenPruefsumme;

    /// <summary>
    ///     WAV-Sample-Prüfsumme.
    /// </summary>
    public ushort WavSamplePruefsumme { get; init; } = WavSamplePruefsumme;

    /// <summary>
    ///     Detailmeldung aus dem RX-Flow.
    /// </summary>
    public string RxMeldung { get; init; } = RxMeldung;

    /// <summary>
    ///     Anzahl roter/gelber Prüfzeilen.
    /// </summary>
    public int Abweichungen { get; init; } = Abweichungen;

    /// <summary>
    ///     Einzelprüfungen.
    /// </summary>
    public IReadOnlyList<Fb2MvpSendeauftragWavRxPruefzeile> Zeilen { get; init; } = Zeilen;
}
