namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Rechtswahrer Vergleichseintrag zwischen FB-2-Mitschrift und FB-3-Diagnose.
/// </summary>
/// <param name="Zeit">Quellenzeit der Zeile.</param>
/// <param name="Prioritaet">Reihenfolgemerkmal, z.B. FB-2 vor FB-3.</param>
/// <param name="Protokoll">Protokollkennung wie SERIAL oder UDP.</param>
/// <param name="Audio">Audio- oder Postenfilter.</param>
/// <param name="Auffaelligkeit">Auffälligkeit der Zeile.</param>
/// <param name="Status">Zustand der Zeile.</param>
/// <param name="Crc">Prüfsummenhinweis.</param>
/// <param name="NaechsteAktion">Nächste Prüfaktion.</param>
public sealed record Fb2RxWavWiederanalyseVergleichZeile(
    string Zeit,
    string Prioritaet,
    string Protokoll,
    string Audio,
    string Auffaelligkeit,
    string Status,
    string Crc,
    string NaechsteAktion);
