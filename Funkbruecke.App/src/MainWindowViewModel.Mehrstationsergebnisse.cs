/*
 * Handles multi-station field-test results in the main view model. Saved results are loaded at
 * start into a dictionary keyed by case number. A selected case's stored result, or blank values,
 * is copied into the edit fields. The mandatory-field and placeholder checks are re-run against
 * the test case found by that number, filling the check rows and status texts. After a save, the
 * next radio work point is followed by opening the case it names. The export commands write files
 * on a background task guarded by a busy flag, and failures are reported through status strings
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Clears both private take-over fields and disables take-over, so no stale text block or
    /// target field survives. The status argument becomes the visible reason; each early exit of
    /// the follow-up step uses it.
    /// </summary>
    private void SetzeLeereFunkarbeitspunktUebernahmehilfe(string status)
    {
        _funkarbeitspunktUebernahmeZielEingabefeld = "";
        _funkarbeitspunktUebernahmeTextbaustein = "";
        FeldtestBetaNaechsterFunkarbeitspunktKannUebernehmen = false;
        FeldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus = status;
        FeldtestBetaNaechsterFunkarbeitspunktUebernahmeText = "Noch kein Textbaustein vorbereitet.";
    }

    /// <summary>
    /// Four gates are checked in order: a computed work point exists, its start is released, it can
    /// open a multi-station case and carries a case number, and that case actually opens. The first
    /// gate that fails resets the take-over help with its own reason. Every path, successful or
    /// not, ends by refreshing the field-trial flow.
    /// </summary>
    private void FuehreFunkarbeitspunktNachSpeichernWeiter(int gespeicherterFallNummer, string gespeicherterFallAnzeige)
    {
        if (_letzterFeldtestBetaNaechsterFunkarbeitspunkt is not { } arbeitspunkt)
        {
            SetzeLeereFunkarbeitspunktUebernahmehilfe("Folgearbeitspunkt: noch kein neuer Funkarbeitspunkt berechnet.");
            AktualisiereFeldtestBetaFeldversuchsAblauf();
            return;
        }

        if (!arbeitspunkt.StartFreigegeben)
        {
            SetzeLeereFunkarbeitspunktUebernahmehilfe("Folgearbeitspunkt: Feldversuchs-Startfreigabe ist noch offen.");
            AktualisiereFeldtestBetaFeldversuchsAblauf();
            return;
        }

        if (!arbeitspunkt.KannMehrstationsfallOeffnen
            || arbeitspunkt.MehrstationsFallNummer is not { } fallNummer)
        {
            SetzeLeereFunkarbeitspunktUebernahmehilfe("Folgearbeitspunkt: " + arbeitspunkt.NaechsteAktion);
            AktualisiereFeldtestBetaFeldversuchsAblauf();
            return;
        }

        // Both the return value and a null case are checked, so a true result with no case still
        // counts as a failure.
        if (!OeffneMehrstationsFall(fallNummer, out var geoeffneterFall)
            || geoeffneterFall is null)
        {
            // The :00 format pads the number to two digits, so case 7 is shown as 07.
            SetzeLeereFunkarbeitspunktUebernahmehilfe($"Folgearbeitspunkt: Fall {fallNummer:00} konnte nicht automatisch geöffnet werden.");
            AktualisiereFeldtestBetaFeldversuchsAblauf();
            return;
        }

        // If the work point names the case just saved, the text says it stays selected. Otherwise
        // it names both cases, e.g. saved 03 and work point 5 give "Fall 03 gespeichert; Fall 5
        // ist jetzt ausgewählt". The saved case uses the caller's display string, not a number.
        var fallFolgeStatus = fallNummer == gespeicherterFallNummer
            ? "Folgearbeitspunkt: Fall " + geoeffneterFall.Nummer + " bleibt ausgewählt; das nächste offene Pflichtfeld ist markiert."
            : $"Folgearbeitspunkt: Fall {gespeicherterFallAnzeige} gespeichert; Fall {geoeffneterFall.Nummer} ist jetzt ausgewählt.";

        FeldtestMehrstationsErfassungsStatus = fallFolgeStatus + " " + arbeitspunkt.NaechsteAktion;
        FeldtestBetaNaechsterFunkarbeitspunktStatus = $"{arbeitspunkt.Status}: {arbeitspunkt.Kurzfassung} {fallFolgeStatus}";
        FeldtestBetaNaechsterFunkarbeitspunktDetail = $"{arbeitspunkt.Station} · {arbeitspunkt.Phase} · {arbeitspunkt.Quelle} · {arbeitspunkt.Pflichtnachweis} · direkte Erfassung Fall {geoeffneterFall.Nummer}";
        // The instruction reads FeldtestMehrstationsPflichtfeldZeilen as they stand at this point.
        // It is built before the take-over help and the flow refresh.
        FeldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung = ErzeugeFunkarbeitspunktOeffnungsanweisung(arbeitspunkt, geoeffneterFall);
        AktualisiereFunkarbeitspunktUebernahmehilfe(geoeffneterFall);
        AktualisiereFeldtestBetaFeldversuchsAblauf();
    }

    /// <summary>
    /// Finds the first check row whose status is not "OK", compared case-insensitively, and names
    /// that field with its input field from ErmittleZielEingabefeld. If every row is OK, it asks
    /// instead to check, confirm and take over. The work point's own instruction comes first, then
    /// the current observation and evidence hints.
    /// </summary>
    private string ErzeugeFunkarbeitspunktOeffnungsanweisung(
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt,
        FeldtestMehrstationsFallZeile fall)
    {
        var offenesPflichtfeld = FeldtestMehrstationsPflichtfeldZeilen
            .FirstOrDefault(feld => !feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var zielFokus = offenesPflichtfeld is null
            ? "Alle Pflichtfelder sind belegt; Ergebnis prüfen, Erfolg bestätigen und übernehmen."
            : $"Zuerst {offenesPflichtfeld.Name} im Feld {ErmittleZielEingabefeld(offenesPflichtfeld.Name)}: {offenesPflichtfeld.NaechsteAktion}";

        return $"{arbeitspunkt.Arbeitsanweisung} Aktueller Fokus Fall {fall.Nummer}: {zielFokus} Beobachtung: {FeldtestMehrstationsBeobachtungHinweis} Nachweis: {FeldtestMehrstationsNachweisHinweis}";
    }

    /// <summary>
    /// Only the case number and target input field are filled in; the mandatory field itself is not
    /// named in the text.
    /// </summary>
    private static string ErzeugeFunkarbeitspunktTextbaustein(FeldtestMehrstationsFallZeile fall, string zielEingabefeld)
    {
        return $"Funkarbeitspunkt Fall {fall.Nummer}: echten Wert für das offene Pflichtfeld im Feld {zielEingabefeld} eintragen; anschließend Pflichtfeldprüfung ansehen und Ergebnis übernehmen.";
    }

    /// <summary>
    /// Adds the trimmed block after the trimmed existing text with one space. It is skipped if the
    /// existing text already contains it, compared case-insensitively. For example, "ACK ok" plus "
    /// ack ok " stays "ACK ok". Empty or whitespace-only existing text yields just the trimmed
    /// block.
    /// </summary>
    private static string FuegeTextbausteinAn(string vorhandenerText, string textbaustein)
    {
        var normalerWert = textbaustein.Trim();
        if (string.IsNullOrWhiteSpace(vorhandenerText))
        {
            return normalerWert;
        }

        var aktuellerText = vorhandenerText.Trim();
        return aktuellerText.Contains(normalerWert, StringComparison.OrdinalIgnoreCase)
            ? aktuellerText
            : aktuellerText + " " + normalerWert;
    }

    /// <summary>
    /// Maps a field name to an input field by case-insensitive substring. Evidence keywords are
    /// tested first, so a name containing both "Nachweis" and "Abweichung" maps to "Nachweis". For
    /// example, "Archivnachweis" maps to "Nachweis", and a name with none of the keywords maps to
    /// "Beobachtung".
    /// </summary>
    private static string ErmittleZielEingabefeld(string pflichtfeld)
    {
        if (pflichtfeld.Contains("Archiv", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Nachweis", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Puffer", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Kompatibilitäts", StringComparison.OrdinalIgnoreCase))
        {
            return "Nachweis";
        }

        if (pflichtfeld.Contains("Abweichung", StringComparison.OrdinalIgnoreCase))
        {
            return "Abweichung";
        }

        return "Beobachtung";
    }

    /// <summary>
    /// Puts a rework marker into the deviation field of the rework's case. A null rework or a blank
    /// marker stops before anything is opened.
    /// </summary>
    private void UebernehmeNacharbeitsMarker(FeldtestBetaFunkspurNacharbeitZeile? nacharbeit, string marker)
    {
        if (nacharbeit is null || string.IsNullOrWhiteSpace(marker))
        {
            FeldtestBetaFunkspurNacharbeitStatus = "Kein Nacharbeitsmarker verfügbar.";
            return;
        }

        // Opening happens before the duplicate test, so the test and the append use the deviation
        // text as it is after opening.
        OeffneMehrstationsNacharbeit(nacharbeit);

        // The duplicate test is a case-insensitive substring match, so a marker already contained
        // in longer text is not added twice.
        if (FeldtestMehrstationsAbweichung.Contains(marker, StringComparison.OrdinalIgnoreCase))
        {
            FeldtestBetaFunkspurNacharbeitStatus = "Marker ist bereits eingetragen: " + marker;
            return;
        }

        // Empty or whitespace-only deviation text is replaced by the marker. Otherwise the marker
        // follows the trimmed text after one space.
        FeldtestMehrstationsAbweichung = string.IsNullOrWhiteSpace(FeldtestMehrstationsAbweichung)
            ? marker
            : FeldtestMehrstationsAbweichung.Trim() + " " + marker;

        FeldtestBetaFunkspurNacharbeitStatus = "Marker übernommen: " + marker + " Ergebnis anschließend prüfen und übernehmen.";
        // Re-runs the live check from the edited fields, so the appended marker shows up in the
        // check rows.
        AktualisiereMehrstationsPflichtfeldUebersicht(AusgewaehlterFeldtestMehrstationsFall);
    }

    private void LadeMehrstationsFeldtestErgebnisseBeimStart()
    {
        try
        {
            // Clearing first means a reload never mixes old and new results.
            _mehrstationsFeldtestErgebnisse.Clear();
            foreach (var ergebnis in _feldtestMehrstationsErgebnisSpeicher.LadeAlle())
            {
                // Assigning through the indexer lets a later result with the same case number
                // replace an earlier one instead of throwing.
                _mehrstationsFeldtestErgebnisse[ergebnis.FallNummer] = ergebnis;
            }

            FeldtestMehrstationsSpeicherStatus = _mehrstationsFeldtestErgebnisse.Count == 0
                ? "Mehrstations-Ergebnisse: noch keine gespeicherten Ergebnisse. Datei: " + _feldtestMehrstationsErgebnisSpeicher.DateiPfad
                : $"Mehrstations-Ergebnisse geladen: {_mehrstationsFeldtestErgebnisse.Count} Ergebnis(se). Datei: {_feldtestMehrstationsErgebnisSpeicher.DateiPfad}";
        }
        catch (Exception ex)
        {
            // On failure only the status changes. Results added before the exception stay in the
            // dictionary.
            FeldtestMehrstationsSpeicherStatus = "Mehrstations-Ergebnisse nicht geladen: " + ex.Message;
        }
    }

    /// <summary>
    /// Writes every result held in memory as one array, and the status reports the count and file
    /// path. If writing fails, the in-memory results remain unchanged.
    /// </summary>
    private void SpeichereMehrstationsFeldtestErgebnisseSicher(string meldung)
    {
        try
        {
            _feldtestMehrstationsErgebnisSpeicher.Speichere(_mehrstationsFeldtestErgebnisse.Values.ToArray());
            FeldtestMehrstationsSpeicherStatus = $"{meldung} {_mehrstationsFeldtestErgebnisse.Count} Ergebnis(se) unter {_feldtestMehrstationsErgebnisSpeicher.DateiPfad}.";
        }
        catch (Exception ex)
        {
            FeldtestMehrstationsSpeicherStatus = "Mehrstations-Ergebnisse nicht gespeichert: " + ex.Message;
        }
    }

    /// <summary>
    /// Refreshes the entry help first, then fills the fields. With no case, the fields are blanked
    /// and the check is cleared. A stored result for the case fills the fields and is checked
    /// directly. A case without a stored result gets blank fields, checked as they now are.
    /// </summary>
    private void UebernehmeMehrstationsErgebnisInFelder(FeldtestMehrstationsFallZeile? fall)
    {
        AktualisiereMehrstationsErfassungshilfe(fall);

        if (fall is null)
        {
            FeldtestMehrstationsBeobachtung = "";
            FeldtestMehrstationsNachweis = "";
            FeldtestMehrstationsAbweichung = "";
            FeldtestMehrstationsErfolgBestaetigt = false;
            AktualisiereMehrstationsPflichtfeldUebersicht(null);
            return;
        }

        if (_mehrstationsFeldtestErgebnisse.TryGetValue(fall.FallNummer, out var ergebnis))
        {
            FeldtestMehrstationsBeobachtung = ergebnis.Beobachtung;
            FeldtestMehrstationsNachweis = ergebnis.Nachweis;
            FeldtestMehrstationsAbweichung = ergebnis.Abweichung;
            FeldtestMehrstationsErfolgBestaetigt = ergebnis.ErfolgBestaetigt;
            // The check uses the stored result itself, without the trimming applied when a result
            // is built from the fields.
            AktualisiereMehrstationsPflichtfeldPruefung(fall, ergebnis);
            return;
        }

        FeldtestMehrstationsBeobachtung = "";
        FeldtestMehrstationsNachweis = "";
        FeldtestMehrstationsAbweichung = "";
        FeldtestMehrstationsErfolgBestaetigt = false;
        AktualisiereMehrstationsPflichtfeldUebersicht(fall);
    }

    /// <summary>
    /// With no case, or a case whose number matches no test case, generic hint texts are shown. The
    /// two differ only in the status line, which names the case in the second one. Only a found
    /// test case gets specific help.
    /// </summary>
    private void AktualisiereMehrstationsErfassungshilfe(FeldtestMehrstationsFallZeile? fall)
    {
        if (fall is null)
        {
            FeldtestMehrstationsErfassungsStatus = "Mehrstations-Erfassung bereit: Testfall wählen und echte Paketdaten eintragen.";
            FeldtestMehrstationsPflichtfelder = "Pflichtfelder: Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis.";
            FeldtestMehrstationsBeobachtungHinweis = "Beobachtung mit Paket-ID, ACK/NACK, Route/Hop, Gegenstation und Codec eintragen.";
            FeldtestMehrstationsNachweisHinweis = "Archiv, Paketmonitor, Route, Ausgangskorb oder Screenshot mit derselben Paket-ID nennen.";
            FeldtestMehrstationsAbweichungHinweis = "Nur Abweichungen, Sperren oder offene Punkte eintragen; sonst leer lassen.";
            FeldtestMehrstationsBeispiel = "Beispiel: Paket-ID 4711, ACK erhalten, Route A -> B, Codec FB1.";
            return;
        }

        var testfall = ErzeugeMehrstationsTestfall(fall);
        if (testfall is null)
        {
            FeldtestMehrstationsErfassungsStatus = "Mehrstations-Erfassung für Fall " + fall.Nummer + ": Pflichtfelder prüfen.";
            FeldtestMehrstationsPflichtfelder = "Pflichtfelder: Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis.";
            FeldtestMehrstationsBeobachtungHinweis = "Beobachtung mit Paket-ID, ACK/NACK, Route/Hop, Gegenstation und Codec eintragen.";
            FeldtestMehrstationsNachweisHinweis = "Archiv, Paketmonitor, Route, Ausgangskorb oder Screenshot mit derselben Paket-ID nennen.";
            FeldtestMehrstationsAbweichungHinweis = "Nur Abweichungen, Sperren oder offene Punkte eintragen; sonst leer lassen.";
            FeldtestMehrstationsBeispiel = "Beispiel: Paket-ID 4711, ACK erhalten, Route A -> B, Codec FB1.";
            return;
        }

        var hilfe = FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsErfassungshilfe(testfall);
        FeldtestMehrstationsErfassungsStatus = hilfe.Kurzstatus;
        FeldtestMehrstationsPflichtfelder = "Pflichtfelder: " + hilfe.Pflichtfelder;
        FeldtestMehrstationsBeobachtungHinweis = hilfe.BeobachtungHinweis;
        FeldtestMehrstationsNachweisHinweis = hilfe.NachweisHinweis;
        FeldtestMehrstationsAbweichungHinweis = hilfe.AbweichungHinweis;
        FeldtestMehrstationsBeispiel = "Beispiel: " + hilfe.BeispielBeobachtung + " Nachweis: " + hilfe.BeispielNachweis;
    }

    /// <summary>
    /// The rows are cleared before the test-case lookup, so an unknown case leaves an empty row
    /// list. Both checks use the same result. One row is added per field returned by the mandatory
    /// check, in its order.
    /// </summary>
    private void AktualisiereMehrstationsPflichtfeldPruefung(
        FeldtestMehrstationsFallZeile fall,
        FunkbrueckeMehrstationsFeldtestErgebnis ergebnis)
    {
        FeldtestMehrstationsPflichtfeldZeilen.Clear();
        var testfall = ErzeugeMehrstationsTestfall(fall);

        if (testfall is null)
        {
            FeldtestMehrstationsPflichtfeldPruefungStatus = "Pflichtfeldprüfung nicht möglich: Testfall nicht gefunden.";
            FeldtestMehrstationsPlatzhalterStatus = "Platzhalterprüfung nicht möglich: Testfall nicht gefunden.";
            // The flow refresh runs here too, so it sees the emptied rows.
            AktualisiereFeldtestBetaFeldversuchsAblauf();
            return;
        }

        var pruefung = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(testfall, ergebnis);
        var platzhalterPruefung = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPlatzhalter(ergebnis);
        foreach (var feld in pruefung.Felder)
        {
            FeldtestMehrstationsPflichtfeldZeilen.Add(new FeldtestMehrstationsPflichtfeldZeile(feld));
        }

        FeldtestMehrstationsPflichtfeldPruefungStatus = FormatiereMehrstationsPflichtfeldPruefung(pruefung);
        FeldtestMehrstationsPlatzhalterStatus = FormatiereMehrstationsPlatzhalterPruefung(platzhalterPruefung);
        AktualisiereFeldtestBetaFeldversuchsAblauf();
    }

    /// <summary>
    /// Checks the current, unsaved field values, giving live feedback while typing. With no case,
    /// it clears the rows and shows prompt texts.
    /// </summary>
    private void AktualisiereMehrstationsPflichtfeldUebersicht(FeldtestMehrstationsFallZeile? fall)
    {
        FeldtestMehrstationsPflichtfeldZeilen.Clear();

        if (fall is null)
        {
            FeldtestMehrstationsPflichtfeldPruefungStatus = "Pflichtfeldprüfung: Testfall wählen, dann werden offene Felder live angezeigt.";
            FeldtestMehrstationsPlatzhalterStatus = "Platzhalterprüfung: Testfall wählen, dann werden übernommene Vorlagen erkannt.";
            AktualisiereFeldtestBetaFeldversuchsAblauf();
            return;
        }

        AktualisiereMehrstationsPflichtfeldPruefung(fall, ErzeugeAktuellesMehrstationsErgebnis(fall));
    }

    private FunkbrueckeMehrstationsFeldtestErgebnis ErzeugeAktuellesMehrstationsErgebnis(FeldtestMehrstationsFallZeile fall)
    {
        // Fields are trimmed and null becomes "", so the check never sees surrounding whitespace
        // or null.
        return new FunkbrueckeMehrstationsFeldtestErgebnis(
            FallNummer: fall.FallNummer,
            Beobachtung: FeldtestMehrstationsBeobachtung?.Trim() ?? "",
            Nachweis: FeldtestMehrstationsNachweis?.Trim() ?? "",
            Abweichung: FeldtestMehrstationsAbweichung?.Trim() ?? "",
            ErfolgBestaetigt: FeldtestMehrstationsErfolgBestaetigt);
    }

    /// <summary>
    /// Rebuilds the full test-case list on every call and matches it by case number, returning null
    /// when none matches.
    /// </summary>
    private static FunkbrueckeMehrstationsFeldtestfall? ErzeugeMehrstationsTestfall(FeldtestMehrstationsFallZeile fall)
    {
        return FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle()
            .FirstOrDefault(eintrag => eintrag.Nummer == fall.FallNummer);
    }

    /// <summary>
    /// Lists every field whose status is not "OK", compared case-insensitively. For example,
    /// Paket-ID "ok" and Codec "fehlt" give "fehlend: Codec". With no open fields it reads "keine
    /// Pflichtfelder offen".
    /// </summary>
    private static string FormatiereMehrstationsPflichtfeldPruefung(FunkbrueckeMehrstationsPflichtfeldPruefung pruefung)
    {
        var fehlendeFelder = pruefung.Felder
            .Where(feld => !feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            .Select(feld => feld.Name)
            .ToArray();
        var fehltText = fehlendeFelder.Length == 0
            ? "keine Pflichtfelder offen"
            : "fehlend: " + string.Join(", ", fehlendeFelder);

        return $"{pruefung.Status}: {pruefung.Kurzfassung} {fehltText}. Nächster Schritt: {pruefung.NaechsteAktion}";
    }

    private static string FormatiereMehrstationsPlatzhalterPruefung(FunkbrueckeMehrstationsPlatzhalterPruefung pruefung)
    {
        return $"{pruefung.Status}: {pruefung.Kurzfassung} Nächster Schritt: {pruefung.NaechsteAktion}";
    }

    /// <summary>
    /// Rates all test cases against the saved results only; unsaved field values are not included.
    /// </summary>
    private IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> ErzeugeMehrstationsBewertungen()
    {
        var faelle = FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle();
        var ergebnisse = _mehrstationsFeldtestErgebnisse.Values.ToArray();
        return FunkbrueckeFeldtestKurzstart.BewerteMehrstationsTestfaelle(faelle, ergebnisse);
    }

    /// <summary>
    /// Null, empty or whitespace-only text becomes the replacement; any other text is trimmed.
    /// </summary>
    private static string BereinigeFeldtestText(string? text, string ersatz)
    {
        return string.IsNullOrWhiteSpace(text) ? ersatz : text.Trim();
    }

    /// <summary>
    /// Both refreshes share one try. If the overview throws, the report template is not refreshed,
    /// and the error appears in the field-team status.
    /// </summary>
    private void AktualisiereFeldtestBetaUndBericht()
    {
        try
        {
            AktualisiereFeldtestBetaUebersicht();
            AktualisiereFeldtestBerichtVorlage();
        }
        catch (Exception ex)
        {
            FeldtestBetaFeldteamStatus = "Feldteam-Checkliste nicht aktualisiert: " + ex.Message;
        }
    }

    [RelayCommand]
    private void AktualisiereFeldtestExportUebersicht()
    {
        // Returns early while the start reload runs, leaving only a hint in the status.
        if (_startNachladungLaeuft)
        {
            FeldtestExportStatus = "Feldtest-Exportübersicht wird aus Rücksicht auf den Schnellstart erst bei Bedarf berechnet.";
            return;
        }

        try
        {
            // The timestamp is set before the overview is built, so it is recorded even if
            // building fails.
            _letzteFeldtestExportNebenaktualisierung = DateTimeOffset.UtcNow;
            var uebersicht = ErzeugeFeldtestExportUebersicht();
            // The report template is only marked stale here instead of rebuilt. The Beta overview
            // is rebuilt, because its stale message sends the user to this refresh; it alone
            // computes the next radio work point and the radio track rework. The multi-station
            // test cases, loaded on demand, are listed here as well.
            UebernehmeFeldtestExportUebersicht(uebersicht, aktualisiereNebenbereiche: false);
            AktualisiereFeldtestBetaUebersicht();
            AktualisiereMehrstationsTestfaelle();
            MarkiereFeldtestBerichtVorlageVeraltet("Feldtest-Exportübersicht aktualisiert.");
        }
        catch (Exception ex)
        {
            FeldtestExportStatus = "Feldtest-Exportübersicht nicht aktualisiert: " + ex.Message;
        }
    }

    private void UebernehmeFeldtestExportUebersicht(FunkbrueckeFeldtestExportUebersicht uebersicht, bool aktualisiereNebenbereiche = true)
    {
        // The rows are replaced by the overview's sources in their given order.
        FeldtestExportQuellen.Clear();
        foreach (var quelle in uebersicht.Quellen)
        {
            FeldtestExportQuellen.Add(new FeldtestExportQuelleZeile(quelle));
        }

        FeldtestExportStatus = $"{uebersicht.Gesamtstatus}: {uebersicht.Kurzfassung} Nächster Schritt: {uebersicht.NaechsteAktion}";
        // With false, the Beta overview and report template are left alone; the caller rebuilds or
        // marks them stale itself.
        if (!aktualisiereNebenbereiche)
        {
            return;
        }

        AktualisiereFeldtestBetaUebersicht();
        AktualisiereFeldtestBerichtVorlage();
    }

    [RelayCommand]
    private async Task ExportiereFeldtestUebersicht()
    {
        // A second call while an export runs only reports it and returns. The flag is reset in
        // finally, so a failed export does not block later ones.
        if (_feldtestExportLaeuft)
        {
            FeldtestExportStatus = "Feldtest-Export läuft bereits im Hintergrund.";
            return;
        }

        _feldtestExportLaeuft = true;
        try
        {
            FeldtestExportStatus = "Feldtest-Exportübersicht wird vorbereitet.";
            var uebersicht = ErzeugeFeldtestExportUebersicht();
            // The overview is shown before the write starts. Related areas are not refreshed here.
            UebernehmeFeldtestExportUebersicht(uebersicht, aktualisiereNebenbereiche: false);
            FeldtestExportStatus = "Feldtest-Exportübersicht wird im Hintergrund geschrieben.";
            // The file write runs on a thread-pool task; the await resumes this method afterwards.
            var dateien = await Task.Run(() => _feldtestExportSpeicher.Exportiere(uebersicht));
            LetzterFeldtestExport = "CSV: " + dateien.CsvPfad + " · HTML: " + dateien.HtmlPfad;
            // Replaces the progress message with the overview status once both files are written.
            FeldtestExportStatus = $"{uebersicht.Gesamtstatus}: {uebersicht.Kurzfassung} Nächster Schritt: {uebersicht.NaechsteAktion}";
            FuegeDiagnoseHinzu("Feldtest-Export", "Export", $"Feldtest-Exportübersicht gespeichert: {Path.GetFileName(dateien.CsvPfad)} und {Path.GetFileName(dateien.HtmlPfad)}.");
        }
        catch (Exception ex)
        {
            LetzterFeldtestExport = "Feldtest-Export fehlgeschlagen: " + ex.Message;
            FeldtestExportStatus = "Feldtest-Export fehlgeschlagen: " + ex.Message;
            FuegeDiagnoseHinzu("Feldtest-Export", "Fehler", ex.Message);
        }
        finally
        {
            _feldtestExportLaeuft = false;
        }
    }

    [RelayCommand]
    private async Task ExportiereFeldtestStartmappe()
    {
        if (_feldtestStartmappeExportLaeuft)
        {
            FeldtestBetaStartmappeStatus = "Startmappen-Export läuft bereits im Hintergrund.";
            return;
        }

        _feldtestStartmappeExportLaeuft = true;
        try
        {
            // The document is built before the status uses its Status value.
            var dokument = ErzeugeFeldtestBetaStartmappenDokumentMitStartprotokoll();
            FeldtestBetaStartmappeStatus = dokument.Status + ": Startmappe wird im Hintergrund geschrieben.";
            var dateien = await Task.Run(() => _feldtestStartmappeSpeicher.Exportiere(dokument));
            LetzterFeldtestStartmappeExport = "MD: " + dateien.MarkdownPfad + " · HTML: " + dateien.HtmlPfad;
            // The Beta overview and the report template are marked stale only after a successful
            // write; a failure leaves them as they were.
            MarkiereFeldtestBetaUebersichtVeraltet("Startmappe exportiert.");
            FeldtestBetaStartmappeStatus = $"{dokument.Status}: {dokument.Kurzfassung} Export: {Path.GetFileName(dateien.MarkdownPfad)} und {Path.GetFileName(dateien.HtmlPfad)}. Nächster Schritt: {dokument.NaechsteAktion}";
            FuegeDiagnoseHinzu("v0.9.0-Startmappe", "Export", $"Startmappe gespeichert: {Path.GetFileName(dateien.MarkdownPfad)} und {Path.GetFileName(dateien.HtmlPfad)}.");
            MarkiereFeldtestBerichtVorlageVeraltet("Startmappe exportiert.");
        }
        catch (Exception ex)
        {
            LetzterFeldtestStartmappeExport = "Startmappe fehlgeschlagen: " + ex.Message;
            FeldtestBetaStartmappeStatus = "Startmappen-Export fehlgeschlagen: " + ex.Message;
            FuegeDiagnoseHinzu("v0.9.0-Startmappe", "Fehler", ex.Message);
        }
        finally
        {
            // Reset in finally, so a failed export does not block later start-folder exports.
            _feldtestStartmappeExportLaeuft = false;
        }
    }

    /// <summary>
    /// Builds the report template and applies it. Any exception is caught and reported in the
    /// report status instead.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFeldtestBerichtVorlage()
    {
        try
        {
            var bericht = ErzeugeFeldtestBerichtVorlage();
            UebernehmeFeldtestBerichtVorlage(bericht);
        }
        catch (Exception ex)
        {
            FeldtestBerichtStatus = "Feldtestbericht-Vorlage nicht aktualisiert: " + ex.Message;
        }
    }
}
