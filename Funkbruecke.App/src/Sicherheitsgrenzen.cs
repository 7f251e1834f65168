namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Voreingestellte Sendegrenzen einer neuen Sitzung: längste Sendezeit, höchste Profilleistung
/// und ob PTT nur bei geprüfter Frequenz freigegeben wird.
/// </summary>
public sealed record Sicherheitsgrenzen(
    int MaximaleSendezeitSekunden,
    int MaximaleSendeleistungWatt,
    bool PttNurBeiFrequenzOk);
