namespace Funkbruecke.App.ViewModels;

/// <summary>UI-Zeile fuer bounded ADIF-Spiegel oder ALE-Link-Evidenz.</summary>
/// <param name="Zeit">Minutengenaue Evidenzzeit.</param>
/// <param name="Verbindung">Menschlich lesbarer Name der Verbindung.</param>
/// <param name="Modus">ADIF-QSO-Modus oder Link-Ereignis.</param>
/// <param name="Status">UI-Readiness-Label.</param>
/// <param name="Detail">Kurzer NULL-freier Hinweis.</param>
public sealed record Fb2FeldnachweisZeile(
    string Zeit,
    string Verbindung,
    string Modus,
    string Status,
    string Detail);
