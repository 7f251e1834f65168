/*
 * Two immutable result records hold the outcome of a direct audio transfer: one for a single
 * outgoing frame through sending, audio search, reception and receiver-side assessment, and one
 * for a full exchange.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

public sealed record Fb2DirektAudioTransportErgebnis(
    bool Erfolgreich,
    string Status,
    string Detail,
    Fb2Rahmen AusgangsRahmen,
    Fb2LaborSendung Sendung,
    Fb2AudioSuchErgebnis Suche,
    Fb2AudioEmpfangsErgebnis Empfang,
    Fb2DirektRxBewertung RxBewertung,
    Fb2DirektQsoZustand SenderQso);

/// <summary>
/// Nests the first record as PaketTransport and adds the same stages for the returning frame, plus
/// its decoded content and the sender's assessment.
/// </summary>
public sealed record Fb2DirektAudioQsoErgebnis(
    bool Erfolgreich,
    string Status,
    string Detail,
    Fb2DirektAudioTransportErgebnis PaketTransport,
    Fb2Rahmen RueckmeldeRahmen,
    Fb2LaborSendung RueckmeldeSendung,
    Fb2AudioSuchErgebnis RueckmeldeSuche,
    Fb2AudioEmpfangsErgebnis RueckmeldeEmpfang,
    Fb2MvpRueckmeldungInhalt RueckmeldeInhalt,
    Fb2DirektRxBewertung SenderRueckweg);
