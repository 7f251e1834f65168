namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Stellt eine Capture-WAV-Aufnahmezeile für FB2-MVP-Betaliste bereit.
/// </summary>
public sealed record Fb2MvpCaptureWavAufnahmeZeile(
    string Zeitpunkt,
    string Dateiname,
    string Dauer,
    string Samples,
    string Status,
    string Pfad);

/// <summary>
/// Stellt eine Diagnose-Zeile für FB2-MVP-Betaanzeige bereit.
/// </summary>
public sealed record Fb2MvpDiagnoseZeile(
    string Bereich,
    string Status,
    string Wert,
    string Empfehlung);
