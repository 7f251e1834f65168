/*
 * Lets the user finish follow-up work ("Nachversuch") on multi-station field test cases. Commands
 * copy a prepared text snippet into the observation, proof or deviation field, carry a live return
 * draft into those fields and save it, and open and check off follow-up points. Other commands set
 * markers on rework rows. The commands share the selected case
 * (AusgewaehlterFeldtestMehrstationsFall), the pending snippet held in
 * _funkarbeitspunktUebernahmeZielEingabefeld and _funkarbeitspunktUebernahmeTextbaustein, and the
 * set of completed sources in _feldtestBetaLiveNachversuchErledigteQuellen. The live steps run as
 * a chain of Erzeuge/Uebernehme pairs: take-over, storage check, final reconciliation, then
 * follow-up order, each built from the one before. A follow-up point can only be checked off once
 * its case is the selected one, so opening must come before checking off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Appends the pending snippet to one of the three capture fields. It needs the readiness flag
    /// and a non-blank target and snippet, as set by SetzeFunkarbeitspunktUebernahmehilfe or
    /// AktualisiereFunkarbeitspunktUebernahmehilfe.
    /// </summary>
    [RelayCommand]
    private void UebernehmeFunkarbeitspunktTextbaustein()
    {
        if (!FeldtestBetaNaechsterFunkarbeitspunktKannUebernehmen ||
            string.IsNullOrWhiteSpace(_funkarbeitspunktUebernahmeZielEingabefeld) ||
            string.IsNullOrWhiteSpace(_funkarbeitspunktUebernahmeTextbaustein))
        {
            // On a failed precondition only the status changes and no field is touched.
            FeldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus = "Übernahmehilfe: kein vorbereiteter Textbaustein verfügbar.";
            return;
        }

        // Only "Nachweis" and "Abweichung" are matched exactly, so "Beobachtung" and any other or
        // unknown target all land in the observation field.
        switch (_funkarbeitspunktUebernahmeZielEingabefeld)
        {
            case "Nachweis":
                FeldtestMehrstationsNachweis = FuegeTextbausteinAn(FeldtestMehrstationsNachweis, _funkarbeitspunktUebernahmeTextbaustein);
                break;
            case "Abweichung":
                FeldtestMehrstationsAbweichung = FuegeTextbausteinAn(FeldtestMehrstationsAbweichung, _funkarbeitspunktUebernahmeTextbaustein);
                break;
            default:
                FeldtestMehrstationsBeobachtung = FuegeTextbausteinAn(FeldtestMehrstationsBeobachtung, _funkarbeitspunktUebernahmeTextbaustein);
                break;
        }

        FeldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus =
            $"Übernahmehilfe: Textbaustein in {_funkarbeitspunktUebernahmeZielEingabefeld} übernommen; echte Werte jetzt ersetzen und Ergebnis prüfen.";

        // The mandatory-field overview is refreshed only when a case is selected, so it reflects
        // the appended text.
        if (AusgewaehlterFeldtestMehrstationsFall is not null)
        {
            AktualisiereMehrstationsPflichtfeldUebersicht(AusgewaehlterFeldtestMehrstationsFall);
        }
    }

    /// <summary>
    /// Builds the live return, derives a take-over from it and publishes that take-over even when
    /// it is later rejected, so its status stays visible.
    /// </summary>
    [RelayCommand]
    private void UebernehmeLiveRueckfuehrungInMehrstationsfelder()
    {
        var liveRueckfuehrung = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung();
        var liveUebernahme = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(liveRueckfuehrung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(liveUebernahme);

        // The property patterns bind the result draft and case number only when they are non-null,
        // and all three conditions must hold before any field is written.
        if (!liveUebernahme.KannFelderBefuellen ||
            liveUebernahme.ErgebnisEntwurf is not { } liveErgebnis ||
            liveUebernahme.MehrstationsFallNummer is not { } liveFallNummer)
        {
            FeldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus =
                liveUebernahme.Status + ": Live-Rückführung nicht übernommen. " + liveUebernahme.NaechsteAktion;
            return;
        }

        // OeffneMehrstationsFall also makes the case the selected one; the extra null test covers
        // its nullable out parameter.
        if (!OeffneMehrstationsFall(liveFallNummer, out var fall) || fall is null)
        {
            FeldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus =
                $"Sperre: Ziel-Fall {liveFallNummer:00} konnte nicht geöffnet werden. Mehrstations-Testfälle aktualisieren.";
            return;
        }

        // The four fields are overwritten, not appended to, so any text already typed into them is
        // replaced by the draft.
        FeldtestMehrstationsBeobachtung = liveErgebnis.Beobachtung;
        FeldtestMehrstationsNachweis = liveErgebnis.Nachweis;
        FeldtestMehrstationsAbweichung = liveErgebnis.Abweichung;
        FeldtestMehrstationsErfolgBestaetigt = liveErgebnis.ErfolgBestaetigt;
        AktualisiereMehrstationsPflichtfeldUebersicht(fall);

        // The take-over is computed again from the same live return after the fields were filled.
        // The storage check, final reconciliation and follow-up order below are then derived from
        // the filled state, each taking the previous result as input, so their order matters.
        var aktualisierterLiveRuecklauf = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(liveRueckfuehrung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(aktualisierterLiveRuecklauf);
        var speicherpruefung = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(aktualisierterLiveRuecklauf);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(speicherpruefung);
        var abschlussabgleich = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(aktualisierterLiveRuecklauf, speicherpruefung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(abschlussabgleich);
        var nachversuchauftrag = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(abschlussabgleich);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(nachversuchauftrag);

        FeldtestMehrstationsErfassungsStatus =
            $"Live-Rückführung übernommen: Fall {fall.Nummer} {fall.Name} ist befüllt. Ergebnis jetzt über die Mehrstations-Erfassung speichern.";
        // Filling the fields does not persist anything; saving happens through
        // SpeichereLiveRueckfuehrungAusMehrstationsfeldern or the normal capture.
        FeldtestMehrstationsSpeicherStatus = "Live-Rückführung in Erfassungsfelder übernommen; noch nicht dauerhaft gespeichert.";
        FeldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus =
            aktualisierterLiveRuecklauf.Status +
            ": Live-Werte in Fall " + fall.Nummer +
            " übernommen. Pflichtfeldprüfung ansehen und Ergebnis speichern.";
        // After the export overview and the trial sequence are refreshed, the final take-over
        // status is written to the diagnostics.
        AktualisiereFeldtestExportUebersichtGedrosselt();
        AktualisiereFeldtestBetaFeldversuchsAblauf(); FuegeDiagnoseHinzu("Feldlauf-Live-Übernahme", "Übernahme", FeldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus);
    }

    /// <summary>
    /// Checks the current capture fields before saving. There is no take-over here, so null is
    /// passed as the reconciliation's first argument.
    /// </summary>
    [RelayCommand]
    private void SpeichereLiveRueckfuehrungAusMehrstationsfeldern()
    {
        var direktSpeicherpruefung = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung();
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(direktSpeicherpruefung);
        // Even when saving is refused, the reconciliation and follow-up order are rebuilt so the
        // check list shows why the result is blocked.
        if (!direktSpeicherpruefung.KannDirektSpeichern)
        {
            var direktAbschlussabgleich = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(null, direktSpeicherpruefung);
            UebernehmeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(direktAbschlussabgleich);
            UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(direktAbschlussabgleich));
            FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungStatus =
                direktSpeicherpruefung.Status + ": Live-Ergebnis nicht gespeichert. " + direktSpeicherpruefung.NaechsteAktion;
            return;
        }

        // Saves through the regular multi-station capture and then runs the storage check again,
        // because the stored state has now changed.
        UebernehmeMehrstationsFeldtestErgebnis();
        var speicherpruefung = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung();
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(speicherpruefung);
        var abschlussabgleich = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(null, speicherpruefung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(abschlussabgleich);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(abschlussabgleich));
        // Joins the new check status with the current save status text of the capture.
        FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungStatus =
            speicherpruefung.Status +
            ": Live-Ergebnis über Mehrstations-Erfassung gespeichert. " +
            FeldtestMehrstationsSpeicherStatus;
        FuegeDiagnoseHinzu("Feldlauf-Live-Speicherprüfung", "Speichern", FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungStatus);
    }


    /// <summary>
    /// Opens the case of a follow-up point when its number parses and the case exists. The snippet
    /// assistant is prepared even when opening fails, so a snippet can be armed for a case that is
    /// not selected.
    /// </summary>
    [RelayCommand]
    private void OeffneFeldlaufLiveNachversuchpunkt(FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile? punkt)
    {
        if (punkt is null)
        {
            FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus = "Nachversuchpunkt öffnen: kein Punkt ausgewählt.";
            return;
        }

        // FallNummer is text and is parsed with invariant culture, e.g. "03" becomes 3; "x" or an
        // empty string skips opening.
        if (int.TryParse(punkt.FallNummer, NumberStyles.Integer, CultureInfo.InvariantCulture, out var fallNummer) &&
            OeffneMehrstationsFall(fallNummer, out _))
        {
            FeldtestMehrstationsErfassungsStatus =
                $"Live-Nachversuch geöffnet: Fall {punkt.FallNummer}, Quelle {punkt.Quelle}, Ziel {punkt.Ziel}, Ziel-Feld {punkt.ZielEingabefeld}.";
        }

        BereiteFeldlaufLiveNachversuchUebernahmehilfeVor(punkt);

        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus =
            $"Nachversuchpunkt geöffnet: {punkt.Nummer} {punkt.Ziel}. Ziel-Feld {punkt.ZielEingabefeld}. Nächste Aktion: {punkt.NaechsteAktion}";
    }

    /// <summary>
    /// Checks off a point only when PruefeFeldlaufLiveNachversuchErledigung allows it. On refusal
    /// the reason is appended to the mandatory-field status and logged as a "Sperre" diagnostic.
    /// </summary>
    [RelayCommand]
    private void MarkiereFeldlaufLiveNachversuchpunktErledigt(FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile? punkt)
    {
        if (punkt is null)
        {
            FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus = "Nachversuchpunkt erledigen: kein Punkt ausgewählt.";
            return;
        }

        var (istErledigt, grund) = PruefeFeldlaufLiveNachversuchErledigung(punkt);
        if (!istErledigt)
        {
            FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus =
                $"Nachversuchpunkt nicht erledigt: {punkt.Nummer} {punkt.Ziel}. {grund}";
            FeldtestMehrstationsPflichtfeldPruefungStatus =
                FeldtestMehrstationsPflichtfeldPruefungStatus +
                " Live-Nachversuch-Erledigungsprüfung blockiert: " + grund;
            FuegeDiagnoseHinzu(
                "Feldlauf-Live-Nachversuch-Abhakliste",
                "Sperre",
                $"Nachversuchpunkt {punkt.Nummer} {punkt.Quelle} nicht abgehakt: {grund}");
            return;
        }

        // Records the point's source as done, then rebuilds the follow-up order so the check list
        // reflects the new mark.
        _feldtestBetaLiveNachversuchErledigteQuellen.Add(punkt.Quelle);
        var aktualisierterAuftrag = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag();
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(aktualisierterAuftrag);
        AktualisiereFeldtestExportUebersichtGedrosselt();
        FuegeDiagnoseHinzu(
            "Feldlauf-Live-Nachversuch-Abhakliste",
            "Erledigt",
            $"Nachversuchpunkt {punkt.Nummer} {punkt.Quelle} als erledigt markiert. {grund}");
    }

    /// <summary>
    /// Runs gates in a fixed order and returns at the first that fails: unparsable number, case not
    /// selected, unknown test case, placeholders, missing target features, open mandatory fields,
    /// an unsaved result, then the success flag. Most failures also refresh the mandatory-field
    /// check so the UI shows the same reason.
    /// </summary>
    private (bool IstErledigt, string Grund) PruefeFeldlaufLiveNachversuchErledigung(FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile punkt)
    {
        if (!int.TryParse(punkt.FallNummer, NumberStyles.Integer, CultureInfo.InvariantCulture, out var fallNummer))
        {
            return (false, "Ziel-Fall fehlt; Nachversuchpunkt zuerst öffnen.");
        }

        // The point's case must be the selected case, so the point has to be opened first;
        // checking another case's point fails here.
        var aktuellerFall = AusgewaehlterFeldtestMehrstationsFall;
        if (aktuellerFall is null || aktuellerFall.FallNummer != fallNummer)
        {
            return (false, $"Ziel-Fall {fallNummer:00} ist nicht geöffnet; erst Öffnen wählen und den Feldinhalt prüfen.");
        }

        var testfall = ErzeugeMehrstationsTestfall(aktuellerFall);
        if (testfall is null)
        {
            return (false, $"Ziel-Fall {fallNummer:00} ist nicht als Mehrstations-Testfall bekannt.");
        }


        var ergebnis = ErzeugeAktuellesMehrstationsErgebnis(aktuellerFall);
        // Placeholders are checked on the whole current result before any target-specific feature,
        // so a leftover placeholder in any field blocks every target.
        var platzhalterpruefung = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPlatzhalter(ergebnis);
        if (platzhalterpruefung.Blockiert)
        {
            AktualisiereMehrstationsPflichtfeldPruefung(aktuellerFall, ergebnis);
            return (false, $"{platzhalterpruefung.Kurzfassung} {platzhalterpruefung.NaechsteAktion}");
        }

        var pruefung = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(testfall, ergebnis);
        var zieltext = ErmittleFeldlaufLiveNachversuchZieltext(punkt);
        var fehlendeZielmerkmale = ErmittleFehlendeFeldlaufLiveNachversuchZielmerkmale(punkt, zieltext);
        if (fehlendeZielmerkmale.Length > 0)
        {
            AktualisiereMehrstationsPflichtfeldPruefung(aktuellerFall, ergebnis);
            return (false, $"Ziel-Feld {punkt.ZielEingabefeld} enthält noch keinen belastbaren Nachweis: {string.Join(", ", fehlendeZielmerkmale)}.");
        }

        // The "is … or …" pattern binds tighter than "&&". The whole mandatory-field check
        // therefore applies only to these four targets, while "Abweichung", "Live-Ergebnis
        // speichern" and "Testfall-Auswahl" skip it.
        if (punkt.ZielEingabefeld is "Beobachtung" or "Nachweis" or "Erfolg bestätigt" or "Live-Übernahme/Speicherprüfung" &&
            !pruefung.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            // Lists the names of every mandatory field whose status is not "OK" (case-insensitive)
            // for the reason text.
            var fehlendeFelder = pruefung.Felder
                .Where(feld => !feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .Select(feld => feld.Name)
                .ToArray();

            AktualisiereMehrstationsPflichtfeldPruefung(aktuellerFall, ergebnis);
            return (false, $"Pflichtfelder sind noch offen: {string.Join(", ", fehlendeFelder)}. {pruefung.NaechsteAktion}");
        }

        // Saving as a target needs the stored result to match the current fields exactly, as
        // compared by IstAktuellesMehrstationsergebnisGespeichert.
        if (punkt.ZielEingabefeld.Equals("Live-Ergebnis speichern", StringComparison.Ordinal) &&
            !IstAktuellesMehrstationsergebnisGespeichert(aktuellerFall, ergebnis))
        {
            AktualisiereMehrstationsPflichtfeldPruefung(aktuellerFall, ergebnis);
            return (false, "Aktueller Ziel-Fall ist noch nicht identisch gespeichert; zuerst Mehrstations-Ergebnis übernehmen.");
        }

        // For case selection the target text is the case number, so only the template phrases have
        // been checked so far. This gate returns before the final mandatory-field refresh.
        if (punkt.ZielEingabefeld.Equals("Testfall-Auswahl", StringComparison.Ordinal))
        {
            return (true, $"Ziel-Fall {fallNummer:00} ist geöffnet und kann erneut geprüft werden.");
        }

        if (punkt.ZielEingabefeld.Equals("Erfolg bestätigt", StringComparison.Ordinal) &&
            !FeldtestMehrstationsErfolgBestaetigt)
        {
            return (false, "Erfolgsmarkierung ist noch nicht gesetzt.");
        }

        AktualisiereMehrstationsPflichtfeldPruefung(aktuellerFall, ergebnis);
        return (true, "Erledigungsprüfung freigegeben: Ziel-Feld " + punkt.ZielEingabefeld + " ist platzhalterfrei, Pflichtmerkmale sind belegt.");
    }

    /// <summary>
    /// Maps a target to the text that is inspected. Single fields are trimmed and null becomes "".
    /// The success target yields its label text only when the flag is set. Combined and unknown
    /// targets join the three fields with spaces and no trimming, so three empty fields give "  ".
    /// </summary>
    private string ErmittleFeldlaufLiveNachversuchZieltext(FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile punkt)
    {
        return punkt.ZielEingabefeld switch
        {
            "Beobachtung" => FeldtestMehrstationsBeobachtung?.Trim() ?? "",
            "Nachweis" => FeldtestMehrstationsNachweis?.Trim() ?? "",
            "Abweichung" => FeldtestMehrstationsAbweichung?.Trim() ?? "",
            "Erfolg bestätigt" => FeldtestMehrstationsErfolgBestaetigt ? "Erfolg bestätigt" : "",
            "Live-Ergebnis speichern" or "Live-Übernahme/Speicherprüfung" =>
                $"{FeldtestMehrstationsBeobachtung} {FeldtestMehrstationsNachweis} {FeldtestMehrstationsAbweichung}",
            "Testfall-Auswahl" => AusgewaehlterFeldtestMehrstationsFall?.Nummer ?? "",
            _ => $"{FeldtestMehrstationsBeobachtung} {FeldtestMehrstationsNachweis} {FeldtestMehrstationsAbweichung}"
        };
    }

    /// <summary>
    /// Collects the missing evidence features for the target, in a fixed order, as short labels for
    /// the refusal reason.
    /// </summary>
    private string[] ErmittleFehlendeFeldlaufLiveNachversuchZielmerkmale(
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile punkt,
        string zielText)
    {
        var fehlend = new List<string>();

        // Only the three text targets count as empty; for the combined targets, blank text is
        // caught only by the other checks.
        if (punkt.ZielEingabefeld is "Beobachtung" or "Nachweis" or "Abweichung" &&
            string.IsNullOrWhiteSpace(zielText))
        {
            fehlend.Add("Ziel-Feld ist leer");
        }

        // The template phrases are checked for every target, so a field still holding e.g.
        // "Erwartung:" from a prepared snippet blocks check-off.
        if (EnthaeltFeldlaufLiveNachversuchVorlage(zielText))
        {
            fehlend.Add("vorbereiteter Textbaustein noch nicht ersetzt");
        }

        // An observation needs a packet ID, an ACK/NACK/Timeout word, a station callsign and a
        // codec word, plus route or hop when BenoetigtRouteOderHop says so. Keywords are
        // case-insensitive substrings, so "NACK" also satisfies "ACK".
        if (punkt.ZielEingabefeld.Equals("Beobachtung", StringComparison.Ordinal))
        {
            if (!NachversuchPaketkennungRegex.IsMatch(zielText))
            {
                fehlend.Add("Paket-ID");
            }

            if (!EnthaeltEines(zielText, "ACK", "NACK", "Timeout"))
            {
                fehlend.Add("ACK/NACK");
            }

            if (!NachversuchRufzeichenRegex.IsMatch(zielText))
            {
                fehlend.Add("Gegenstation");
            }

            if (!EnthaeltEines(zielText, "Codec", "FB1", "FB2", "4-FSK", "8-FSK", "MFSK", "OFDM"))
            {
                fehlend.Add("Codec");
            }

            // "->" counts as a route, e.g. "A -> B" is enough with no word "Route".
            if (BenoetigtRouteOderHop(punkt) &&
                !EnthaeltEines(zielText, "Route", "Hop", "->"))
            {
                fehlend.Add("Route/Hop");
            }
        }

        // A proof needs a packet ID and one of the archive-source words, e.g. "Screenshot" or
        // "Log".
        if (punkt.ZielEingabefeld.Equals("Nachweis", StringComparison.Ordinal))
        {
            if (!NachversuchPaketkennungRegex.IsMatch(zielText))
            {
                fehlend.Add("Paket-ID");
            }

            if (!EnthaeltEines(zielText, "Archiv", "Paketmonitor", "Screenshot", "Log", "Ausgangskorb", "Bericht"))
            {
                fehlend.Add("Archivnachweis");
            }
        }

        if (punkt.ZielEingabefeld.Equals("Erfolg bestätigt", StringComparison.Ordinal) &&
            !FeldtestMehrstationsErfolgBestaetigt)
        {
            fehlend.Add("Erfolgsmarkierung");
        }

        // Duplicates are removed case-insensitively, keeping the first spelling and the original
        // order.
        var eindeutig = new List<string>();
        foreach (var eintrag in fehlend.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            eindeutig.Add(eintrag);
        }

        return eindeutig.ToArray();
    }

    /// <summary>
    /// Counts as saved only when an entry exists for the case number and all three texts match
    /// ordinally (case and whitespace sensitive) with the same success flag. A single trailing
    /// space therefore makes the result count as unsaved.
    /// </summary>
    private bool IstAktuellesMehrstationsergebnisGespeichert(FeldtestMehrstationsFallZeile fall, FunkbrueckeMehrstationsFeldtestErgebnis ergebnis)
    {
        return _mehrstationsFeldtestErgebnisse.TryGetValue(fall.FallNummer, out var gespeichertesErgebnis) &&
               string.Equals(gespeichertesErgebnis.Beobachtung, ergebnis.Beobachtung, StringComparison.Ordinal) &&
               string.Equals(gespeichertesErgebnis.Nachweis, ergebnis.Nachweis, StringComparison.Ordinal) &&
               string.Equals(gespeichertesErgebnis.Abweichung, ergebnis.Abweichung, StringComparison.Ordinal) &&
               gespeichertesErgebnis.ErfolgBestaetigt == ergebnis.ErfolgBestaetigt;
    }

    /// <summary>
    /// Route or hop evidence is required when the point's proof target, reason or goal mentions
    /// "Route", "Hop" or "Mesh" in any letter case.
    /// </summary>
    private static bool BenoetigtRouteOderHop(FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile punkt)
    {
        return EnthaeltEines(punkt.Nachweisziel, "Route", "Hop", "Mesh") ||
               EnthaeltEines(punkt.Grund, "Route", "Hop", "Mesh") ||
               EnthaeltEines(punkt.Ziel, "Route", "Hop", "Mesh");
    }

    /// <summary>
    /// These phrases mark text from a prepared snippet that has not yet been replaced with real
    /// measurements.
    /// </summary>
    private static bool EnthaeltFeldlaufLiveNachversuchVorlage(string text)
    {
        return EnthaeltEines(
            text,
            "Live-Nachversuch",
            "Nachweis nachtragen",
            "Abweichung dokumentieren",
            "Erwartung:",
            "echte Werte jetzt ersetzen");
    }

    /// <summary>
    /// Blank or null text returns false before Contains is called, so no term ever matches empty
    /// input.
    /// </summary>
    private static bool EnthaeltEines(string text, params string[] suchbegriffe)
    {
        return !string.IsNullOrWhiteSpace(text) &&
               suchbegriffe.Any(suchbegriff => text.Contains(suchbegriff, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Clears all manual check marks and marks the overview outdated. The note is appended to the
    /// existing status rather than replacing it.
    /// </summary>
    [RelayCommand]
    private void PruefeFeldlaufLiveNachversuchauftragNeu()
    {
        _feldtestBetaLiveNachversuchErledigteQuellen.Clear();
        MarkiereFeldtestBetaUebersichtVeraltet("Live-Nachversuch: manuelle Haken wurden zurückgesetzt.");
        AktualisiereFeldtestExportUebersichtGedrosselt();
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus +=
            " Manuelle Haken wurden zurückgesetzt und der Live-Abschlussabgleich wurde neu berechnet.";
    }

    /// <summary>
    /// For the three text targets this sets a field hint and arms the snippet assistant with the
    /// point's prepared text. Any other target clears the assistant and explains that it is an
    /// action target with no text.
    /// </summary>
    private void BereiteFeldlaufLiveNachversuchUebernahmehilfeVor(FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile punkt)
    {
        switch (punkt.ZielEingabefeld)
        {
            case "Nachweis":
                FeldtestMehrstationsNachweisHinweis =
                    "Live-Nachversuch-Ziel: " + punkt.VorbereiteterText;
                SetzeFunkarbeitspunktUebernahmehilfe(punkt.ZielEingabefeld, punkt.VorbereiteterText);
                break;
            case "Abweichung":
                FeldtestMehrstationsAbweichungHinweis =
                    "Live-Nachversuch-Ziel: " + punkt.VorbereiteterText;
                SetzeFunkarbeitspunktUebernahmehilfe(punkt.ZielEingabefeld, punkt.VorbereiteterText);
                break;
            case "Beobachtung":
                FeldtestMehrstationsBeobachtungHinweis =
                    "Live-Nachversuch-Ziel: " + punkt.VorbereiteterText;
                SetzeFunkarbeitspunktUebernahmehilfe(punkt.ZielEingabefeld, punkt.VorbereiteterText);
                break;
            default:
                SetzeLeereFunkarbeitspunktUebernahmehilfe(
                    "Übernahmehilfe: " + punkt.ZielEingabefeld + " ist ein Bedienziel ohne Textübernahme. " + punkt.NaechsteAktion);
                break;
        }

        // The note is appended, so opening several points in a row makes the mandatory-field
        // status grow.
        FeldtestMehrstationsPflichtfeldPruefungStatus =
            FeldtestMehrstationsPflichtfeldPruefungStatus +
            $" Live-Nachversuch-Ziel: {punkt.ZielEingabefeld}, Quelle {punkt.Quelle}.";
    }


    /// <summary>
    /// These three commands differ only in which marker of the row they pass; a null row passes a
    /// null marker as well.
    /// </summary>
    [RelayCommand]
    private void MarkiereFunkspurNacharbeitInArbeit(FeldtestBetaFunkspurNacharbeitZeile? nacharbeit)
    {
        UebernehmeNacharbeitsMarker(nacharbeit, nacharbeit?.MarkerInArbeit);
    }

    [RelayCommand]
    private void MarkiereFunkspurNacharbeitErledigt(FeldtestBetaFunkspurNacharbeitZeile? nacharbeit)
    {
        UebernehmeNacharbeitsMarker(nacharbeit, nacharbeit?.MarkerErledigt);
    }

    [RelayCommand]
    private void AkzeptiereFunkspurNacharbeit(FeldtestBetaFunkspurNacharbeitZeile? nacharbeit)
    {
        UebernehmeNacharbeitsMarker(nacharbeit, nacharbeit?.MarkerAkzeptiert);
    }

    /// <summary>
    /// If the case cannot be found, only the rework status changes. Otherwise the capture status is
    /// set and the row's input hint is appended to the mandatory-field status.
    /// </summary>
    private void OeffneMehrstationsNacharbeit(FeldtestBetaFunkspurNacharbeitZeile nacharbeit)
    {
        if (!OeffneMehrstationsFall(nacharbeit.FallNummer, out var fall))
        {
            FeldtestBetaFunkspurNacharbeitStatus = "Nacharbeit konnte Fall " + nacharbeit.Nummer + " nicht öffnen.";
            return;
        }

        FeldtestMehrstationsErfassungsStatus =
            $"Nacharbeit geöffnet: Fall {nacharbeit.Nummer}, Pflichtfeld {nacharbeit.Pflichtfeld}. Ziel: {nacharbeit.ZielEingabefeld}.";
        FeldtestMehrstationsPflichtfeldPruefungStatus =
            FeldtestMehrstationsPflichtfeldPruefungStatus +
            " Nacharbeits-Hinweis: " + nacharbeit.Eingabehinweis;
        FeldtestBetaFunkspurNacharbeitStatus =
            $"Nacharbeit ausgewählt: Fall {nacharbeit.Nummer} {nacharbeit.Pflichtfeld}. {nacharbeit.Eingabehinweis}";
    }

    /// <summary>
    /// Looks up the case in the current list and, on a miss, rebuilds the list once and tries
    /// again. The selection changes only on a hit, so a miss leaves the previous case selected
    /// while the out value is null.
    /// </summary>
    private bool OeffneMehrstationsFall(int fallNummer, out FeldtestMehrstationsFallZeile? fall)
    {
        fall = FeldtestMehrstationsTestfaelle.FirstOrDefault(eintrag => eintrag.FallNummer == fallNummer);
        if (fall is null)
        {
            AktualisiereMehrstationsTestfaelle();
            fall = FeldtestMehrstationsTestfaelle.FirstOrDefault(eintrag => eintrag.FallNummer == fallNummer);
        }

        if (fall is null)
        {
            return false;
        }

        AusgewaehlterFeldtestMehrstationsFall = fall;
        return true;
    }

    /// <summary>
    /// Arms the assistant for the first mandatory-field row, in list order, whose status is not
    /// "OK". When all rows are "OK" it clears the assistant.
    /// </summary>
    private void AktualisiereFunkarbeitspunktUebernahmehilfe(FeldtestMehrstationsFallZeile fall)
    {
        var offenesPflichtfeld = FeldtestMehrstationsPflichtfeldZeilen
            .FirstOrDefault(feld => !feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));

        if (offenesPflichtfeld is null)
        {
            SetzeLeereFunkarbeitspunktUebernahmehilfe(
                "Übernahmehilfe: Fall " + fall.Nummer + " hat keine offenen Pflichtfelder.");
            return;
        }

        // The target field is derived from the row name, and the snippet is built for that target.
        _funkarbeitspunktUebernahmeZielEingabefeld = ErmittleZielEingabefeld(offenesPflichtfeld.Name);
        _funkarbeitspunktUebernahmeTextbaustein = ErzeugeFunkarbeitspunktTextbaustein(fall, _funkarbeitspunktUebernahmeZielEingabefeld);
        FeldtestBetaNaechsterFunkarbeitspunktKannUebernehmen = true;
        FeldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus =
            $"Übernahmehilfe: {offenesPflichtfeld.Name} für {_funkarbeitspunktUebernahmeZielEingabefeld} vorbereitet.";
        FeldtestBetaNaechsterFunkarbeitspunktUebernahmeText = _funkarbeitspunktUebernahmeTextbaustein;
    }

    /// <summary>
    /// Sets the pending target and snippet that UebernehmeFunkarbeitspunktTextbaustein reads, and
    /// enables its readiness flag.
    /// </summary>
    private void SetzeFunkarbeitspunktUebernahmehilfe(string zielEingabefeld, string textbaustein)
    {
        _funkarbeitspunktUebernahmeZielEingabefeld = zielEingabefeld;
        _funkarbeitspunktUebernahmeTextbaustein = textbaustein;
        FeldtestBetaNaechsterFunkarbeitspunktKannUebernehmen = true;
        FeldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus =
            "Übernahmehilfe: Live-Nachversuch für " + zielEingabefeld + " vorbereitet.";
        FeldtestBetaNaechsterFunkarbeitspunktUebernahmeText = textbaustein;
    }
}
