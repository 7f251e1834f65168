/*
 * Gathers the outcome of one automatic audio exchange between two stations, with a result for each
 * stage from station A's send through station B's reply to A's return-path check.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Fields run in exchange order; Erfolgreich, Status and Detail summarise the whole run, and
/// Schritte keeps the step texts.
/// </summary>
public sealed record Fb2DirektAutomatikAudioQsoErgebnis(
    bool Erfolgreich,
    string Status,
    string Detail,
    Fb2Rahmen PaketRahmen,
    Fb2DirektAutomatikAblaufStatus StationAAblaufVorTx,
    Fb2DirektSendeautomatikBewertung StationASendeautomatik,
    Fb2DirektSendeauftragBewertung StationAAuftrag,
    Fb2DirektAudioTransportErgebnis PaketTransport,
    Fb2DirektAutomatikAblaufStatus StationAAblaufNachTx,
    Fb2DirektRxBewertung StationBRx,
    Fb2DirektAutoOkRueckwegEntscheidung StationBAutoOk,
    Fb2DirektAutomatikAblaufStatus StationBAblaufVorAntwort,
    Fb2DirektSendeautomatikBewertung StationBSendeautomatik,
    Fb2DirektSendeauftragBewertung StationBAntwortAuftrag,
    Fb2LaborSendung RueckmeldeSendung,
    Fb2AudioSuchErgebnis RueckmeldeSuche,
    Fb2AudioEmpfangsErgebnis RueckmeldeEmpfang,
    Fb2MvpRueckmeldungInhalt RueckmeldeInhalt,
    Fb2DirektRxBewertung StationARueckweg,
    IReadOnlyList<string> Schritte);
