namespace Funkbruecke.Core.Kern;

/// <summary>Pläne für Open-RX, Sendeverbot, Fremdantwort, Grant ablaufen und ACK-Retry.</summary>
public sealed record Fb2TxRxZustandsmaschinenLage(
    ushort Sequenznummer,
    Fb2DirektAutomatikAblaufLage AblaufLage,
    Fb2DirektSendeautomatikLage SendeautomatikLage,
    bool FrequenzFrei,
    bool Fb2SignalVorTxErkannt,
    bool RahmenGesendet,
    bool RxNachTxWiederAktiv,
    Fb2TxRxAntwortereignis Antwortereignis,
    int BisherigeWiederholungen,
    int MaximaleWiederholungen,
    bool WiederholauftragBereitsBereit);

/// <summary>Ein Planungspunkt des Funkbrücken-Zustandsautomaten.</summary>
public sealed record Fb2TxRxZustandsmaschinenPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
