namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Praxisoptionen für den FB2-Direktbetrieb mit Automatik: Audio-Ausgang/-Eingang,
/// Kanal-frei-Prüfung, FB-Horchfenster, Sendesicherheit, PTT-/CAT-Zustand und
/// RX-Wiederaufnahme nach TX.
/// </summary>
public sealed record Fb2DirektAutomatikPraxisoptionen(
    bool AudioAusgangVorhanden = true,
    bool AudioEingangAktiv = true,
    bool KanalFreiPruefungAktiv = true,
    bool FbHorchfensterAktiv = true,
    int FbHorchfensterRestSekunden = 0,
    bool SendesicherheitOk = true,
    string Sendesicherheitswarnung = "",
    bool PttAktiv = false,
    bool CatBeschaeftigt = false,
    bool RxNachTxWiederAktiv = true);
