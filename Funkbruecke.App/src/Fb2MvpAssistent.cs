using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Eine lesbare MVP-Assistentenzeile mit Nummer, Schritt, Status, Ergebnis und
/// nächster Aktion.
/// </summary>
public sealed record Fb2MvpAssistentSchrittZeile(
    string Nummer,
    string Schritt,
    string Status,
    string Ergebnis,
    string NaechsteAktion);

/// <summary>
/// Eine Protokoll-Zeile aus dem internen MVP-QSO-Recorder. Die Anzeige zeigt
/// Zeitpunkt, Protokoll-ID, Stationspaar und Bewertung; die Pfade zu JSON und
/// HTML-Bericht stehen als Nebeninformation bereit.
/// </summary>
public sealed record Fb2MvpQsoProtokollZeile(
    string ErstelltAm,
    string ProtokollId,
    string Stationspaar,
    string Funkdaten,
    string Bewertung,
    string JsonPfad,
    string HtmlPfad)
{
    /// <summary>
    /// Zeile aus einem Übersichtseintrag des QSO-Protokollspeichers: Ortszeit, Funkdaten aus
    /// Frequenz, Modus und Sequenz, Bewertung aus Status und beiden Ampeln.
    /// </summary>
    public Fb2MvpQsoProtokollZeile(Funkbruecke.Infrastructure.Speicher.Fb2MvpQsoProtokollUebersichtEintrag eintrag)
        : this(
            eintrag.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
            eintrag.ProtokollId,
            eintrag.Stationspaar,
            $"{eintrag.FrequenzText} · {eintrag.ModusName} · Sequenz {eintrag.Sequenznummer}",
            $"{eintrag.Status} · Rundlauf {eintrag.RundlaufAmpel} · Timeout {eintrag.TimeoutAmpel}",
            eintrag.JsonPfad,
            eintrag.HtmlPfad)
    {
    }

    /// <summary>
    /// Only time, protocol ID, station pair and rating go into the display text; Funkdaten and both
    /// report paths are left out, so list boxes that fall back to ToString show a short line and
    /// the paths must be read from the properties.
    /// </summary>
    public override string ToString() =>
        $"{ErstelltAm} · {ProtokollId} · {Stationspaar} · {Bewertung}";
}

/// <summary>
/// Eine getrennte Feldtest- und Abnahme-Zeile. Die Anzeige zeigt Zeitpunkt,
/// Protokoll-ID, Stationspaar und Bewertung; Funkdaten sowie die Pfade zu JSON
/// und HTML-Bericht stehen als Nebeninformation bereit.
/// </summary>
public sealed record Fb2MvpFeldtestAbnahmeProtokollZeile(
    string ErstelltAm,
    string ProtokollId,
    string Stationspaar,
    string Funkdaten,
    string Bewertung,
    string JsonPfad,
    string HtmlPfad)
{
    /// <summary>
    /// Zeile aus einem Übersichtseintrag des Abnahme-Protokollspeichers, gebaut wie die QSO-Zeile;
    /// die Bewertung nennt Status und Ampel.
    /// </summary>
    public Fb2MvpFeldtestAbnahmeProtokollZeile(Funkbruecke.Infrastructure.Speicher.Fb2MvpFeldtestAbnahmeProtokollUebersichtEintrag eintrag)
        : this(
            eintrag.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
            eintrag.ProtokollId,
            eintrag.Stationspaar,
            $"{eintrag.FrequenzText} · {eintrag.ModusName} · Sequenz {eintrag.Sequenznummer}",
            $"{eintrag.Status} · Ampel {eintrag.Ampel}",
            eintrag.JsonPfad,
            eintrag.HtmlPfad)
    {
    }

    /// <summary>
    /// Uses the same field order and separator as the QSO row, so both log kinds read as one
    /// uniform summary line when shown side by side; a change to the format here should be made in
    /// both records.
    /// </summary>
    public override string ToString() =>
        $"{ErstelltAm} · {ProtokollId} · {Stationspaar} · {Bewertung}";
}

/// <summary>
/// Eine Zeile der Funknähe-Checkliste im MVP mit Nummer, Prüfung, Status und
/// Nachweis.
/// </summary>
public sealed record Fb2MvpFunknaeheChecklistenZeile(
    string Nummer,
    string Pruefung,
    string Status,
    string Nachweis);

/// <summary>
/// Protokoll-Zeile aus dem Trockenlauf. Die Anzeige bleibt nutzwertig:
/// Zeitpunkt, Dateiname, Größe und vollständiger Pfad.
/// </summary>
public sealed record Fb2MvpTrockenlaufProtokollZeile(
    string Zeitpunkt,
    string Dateiname,
    string Groesse,
    string Pfad);

/// <summary>
/// Eine kurze, gut lesbare Zeile mit einem Prüfpunkt für den MVP-Audio-Loopback.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpAudioLoopbackPunktZeile(
    string Pruefpunkt);
