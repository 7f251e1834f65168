using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Fasst alle gleichzeitig vorhandenen FB2-Empfangspunkte als getrennte Diagnoserückführung ohne Codegitter, Bilddaten, Zahlenfolge oder Raumbeschreibung zusammen.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback(
    string Status,
    bool RxErkennungBereit,
    bool Fb2RahmenErkannt,
    bool NurDiagnose,
    bool ProduktiverFb2TxWeiterGesperrt,
    string ErkennungsKennung,
    string LoopbackKennung,
    int Symbolfenster,
    int Symboltreffer,
    int Symbolabweichungen,
    double ErkennungsQualitaetProzent,
    ushort ErkennungsPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Erkennungszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopbackpunkt> Punkte);
