/*
 * Turns the field-test reports built elsewhere in this view model into
 * FunkbrueckeFeldtestExportQuelle entries for export. Each method calls one matching
 * ErzeugeFeldtest… or Bewerte… builder, then passes five values in the same order: a fixed label,
 * a status, a short summary, a detail line and the next action. The report's item lists are
 * flattened into one line with " · " between items, and numbers are padded to two digits. Several
 * methods swap in a fixed sentence when their list is empty. The FB2 direct method differs: it
 * combines several assessments into its own OK/Sperre/Warnung status and next action.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using System.Linq;
using System.Text.Json;
using Avalonia.Layout;
using Funkbruecke.App.Views;

namespace Funkbruecke.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Builds the entry for the next radio work point, with station, phase, source and required
        /// proof chained in the detail line.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaNaechsterFunkarbeitspunktExportQuelle()
        {
            var arbeitspunkt = ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt();
            // The hint is added only when the multi-station case can be opened and its number is
            // set. For example, case 7 gives " · direkte Erfassung Fall 07". Otherwise the hint is
            // empty, and because it carries its own leading separator, the detail line gets no
            // stray " · ".
            var mehrstationshinweis = arbeitspunkt.KannMehrstationsfallOeffnen && arbeitspunkt.MehrstationsFallNummer.HasValue
                ? $" · direkte Erfassung Fall {arbeitspunkt.MehrstationsFallNummer.Value:00}"
                : "";
            return new FunkbrueckeFeldtestExportQuelle(
                "Nächster Funkarbeitspunkt",
                arbeitspunkt.Status,
                arbeitspunkt.Kurzfassung,
                $"{arbeitspunkt.Station} · {arbeitspunkt.Phase} · {arbeitspunkt.Quelle} · {arbeitspunkt.Pflichtnachweis}{mehrstationshinweis} · {arbeitspunkt.Arbeitsanweisung}",
                arbeitspunkt.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the field trial sequence. The pre-start run text appears in both
        /// the summary and the detail line.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchsAblaufExportQuelle()
        {
            var ablauf = ErzeugeFeldtestBetaFeldversuchsAblauf();
            // Each step reads "NN Bereich: Status, Bezug", so step 3 starts with "03". An empty
            // step list joins to an empty string, which leaves the detail line ending after the
            // pre-start text and a trailing separator.
            var schritte = string.Join(" · ", ablauf.Schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Bereich}: {schritt.Status}, {schritt.Bezug}"));
            // The release flag becomes a sentence, and the summary closes it with a period before
            // the pre-start part.
            var freigabe = ablauf.ErgebnisuebernahmeFreigegeben ? "Ergebnisübernahme freigegeben" : "Ergebnisübernahme noch nicht freigegeben";
            return new FunkbrueckeFeldtestExportQuelle(
                "Feldversuchs-Ablauf",
                ablauf.Status,
                $"{ablauf.Kurzfassung} {freigabe}. Vorstart: {ablauf.TechnikVorstartProbelauf}",
                $"Vorstart: {ablauf.TechnikVorstartProbelauf} · {schritte}",
                ablauf.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the start-candidate check. The summary is the short text followed
        /// by the decision, and the detail line holds only the check points.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaV090StartkandidatExportQuelle()
        {
            var startkandidat = ErzeugeFeldtestBetaV090Startkandidat();
            // Check points read "Bereich: Status, Befund" with no number. There is no fallback
            // text here, so an empty list leaves the detail line empty.
            var pruefpunkte = string.Join(" · ", startkandidat.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}, {punkt.Befund}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.0-Startkandidat",
                startkandidat.Status,
                $"{startkandidat.Kurzfassung} {startkandidat.Entscheidung}",
                pruefpunkte,
                startkandidat.NaechsteAktion);
        }

        /// <summary>
        /// Same layout as the start-candidate entry, fed from the practice-start report instead.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaPraxisstartExportQuelle()
        {
            var praxisstart = ErzeugeFeldtestBetaPraxisstart();
            var pruefpunkte = string.Join(" · ", praxisstart.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}, {punkt.Befund}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.1-Praxisstart",
                praxisstart.Status,
                $"{praxisstart.Kurzfassung} {praxisstart.Entscheidung}",
                pruefpunkte,
                praxisstart.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the practice-start protocol. The protocol line leads the detail
        /// line, and the check points follow.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaPraxisstartProtokollExportQuelle()
        {
            var protokoll = ErzeugeFeldtestBetaPraxisstartProtokoll();
            // Unlike the neighbouring methods, these check points show only area and status,
            // without a finding.
            var pruefpunkte = string.Join(" · ", protokoll.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.2-Praxisstart-Protokoll",
                protokoll.Status,
                protokoll.Kurzfassung,
                $"{protokoll.Protokollzeile} · Prüfpunkte: {pruefpunkte}",
                protokoll.NaechsteAktion);
        }

        /// <summary>
        /// Builds the FB2 direct practice status by running several assessments in sequence and
        /// merging them into one status and next action.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeFb2DirektPraxisstatusExportQuelle()
        {
            // The call target and send mode are read once here. The two-station experiment and the
            // auto-QSO check then reuse them, so both judge the same values.
            var bedienziel = ErmittleBedienzielRufzeichen();
            var sendemodus = ErmittleEinfachFb2Sendemodus();
            // The third argument is true when any queued send job is an FB2 job or the send text
            // box holds non-blank text. Either one counts as having something ready to send.
            var direktstatus = BewerteFb2DirektPraxisstart(
                bedienziel,
                ErmittlePruefbareFrequenz(),
                Sendewarteschlange.Any(IstFb2Sendeauftrag) || !string.IsNullOrWhiteSpace(SendeText));
            var zweiStationenFunkversuch = ErzeugeFb2ZweiStationenFunkversuch(bedienziel, sendemodus);
            // The two-station verdict takes the direct status as input, so it must be computed
            // after BewerteFb2DirektPraxisstart.
            var zweiStationenStatus = BewerteFb2ZweiStationenPraxisstart(zweiStationenFunkversuch, direktstatus);
            // The hardware path check receives only whether at least one FB2 direct field-test
            // event has been recorded, not the events themselves.
            var hardwarestatus = BewerteFt991aEchtenHardwarepfad(Fb2DirektFeldtestEreignisse.Count > 0);
            var autoQsoStandard = BewerteFb2DirektAutoQso(zweiStationenStatus, bedienziel, sendemodus);
            var nachbarFeldnachweis = ErzeugeFb2NachbarFeldnachweisKurztext(bedienziel);
            // "OK" requires all four conditions at once. Otherwise the result is "Sperre" if the
            // hardware, two-station or auto-QSO assessment lists any open point, and "Warnung" if
            // none do. The direct stage is not part of the Sperre test. If every assessment is
            // ready with no open points but the stage is not AutomatikBereit, the result is
            // "Warnung".
            var gesamtstatus = direktstatus.PraxisstartStufe == Fb2DirektPraxisstartStufe.AutomatikBereit
                && zweiStationenStatus.IstBereit
                && hardwarestatus.IstBereit
                && autoQsoStandard.IstLauffaehig
                ? "OK"
                : hardwarestatus.OffenePunkte.Count > 0 || zweiStationenStatus.OffenePunkte.Count > 0 || autoQsoStandard.OffenePunkte.Count > 0 ? "Sperre" : "Warnung";
            // The detail line chains the three assessment details, the neighbour field-proof text
            // and the current field-test protocol status.
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.258-FB2-Direkt-Praxisstatus",
                gesamtstatus,
                $"Praxisstart {direktstatus.Kurzstatus}; Hardware {hardwarestatus.Status}; Auto-QSO {autoQsoStandard.Status}.",
                $"{zweiStationenStatus.Detail} · {hardwarestatus.Detail} · {autoQsoStandard.Detail} · {nachbarFeldnachweis} · Feldtestprotokoll: {EinfachFb2FeldtestProtokollStatus}",
                gesamtstatus == "OK"
                    ? "Echten beaufsichtigten FB2-Direktversuch mit einem Warteschlangenauftrag durchführen und Protokoll sichern."
                    : $"{zweiStationenStatus.NaechsteAktion} {hardwarestatus.NaechsteAktion} {autoQsoStandard.NaechsteAktion}");
        }

        /// <summary>
        /// Builds the entry for preparing a real trial. The summary appends the trial instruction
        /// to the short text.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaEchterVersuchExportQuelle()
        {
            var vorbereitung = ErzeugeFeldtestBetaEchterVersuchVorbereitung();
            var pruefpunkte = string.Join(" · ", vorbereitung.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}, {punkt.Befund}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.3-Echter-Versuch",
                vorbereitung.Status,
                $"{vorbereitung.Kurzfassung} {vorbereitung.Versuchsanweisung}",
                $"{pruefpunkte} · Vor-TX: {vorbereitung.VorTxRegel} · Nach Versuch: {vorbereitung.NachversuchSicherung}",
                vorbereitung.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the post-trial evaluation. The summary appends the result, and the
        /// report line leads the detail line.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaNachversuchExportQuelle()
        {
            var auswertung = ErzeugeFeldtestBetaNachversuchAuswertung();
            var pruefpunkte = string.Join(" · ", auswertung.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}, {punkt.Befund}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.4-Nachversuch-Auswertung",
                auswertung.Status,
                $"{auswertung.Kurzfassung} {auswertung.Ergebnis}",
                $"{auswertung.Berichtzeile} · {pruefpunkte}",
                auswertung.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the trial run card. The summary adds the header line after the
        /// short text.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaVersuchslaufkarteExportQuelle()
        {
            var karte = ErzeugeFeldtestBetaVersuchslaufkarte();
            // Steps read "NN Phase: Status, Pflichtnotiz". There is no empty fallback, so a card
            // without steps exports an empty detail line.
            var schritte = string.Join(" · ", karte.Schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Phase}: {schritt.Status}, {schritt.Pflichtnotiz}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.5-Versuchslaufkarte",
                karte.Status,
                $"{karte.Kurzfassung} {karte.Kopfzeile}",
                schritte,
                karte.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the run card's follow-up documents.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaVersuchslaufkarteFolgebelegeExportQuelle()
        {
            var folgebelege = ErzeugeFeldtestBetaVersuchslaufkarteFolgebelege();
            // An empty document list yields the fixed text "Keine offenen Folgebelege.". Otherwise
            // each document shows its target as "Mehrstationsfall/Eingabefeld", followed by what
            // proof is missing.
            var belege = folgebelege.Belege.Count == 0
                ? "Keine offenen Folgebelege."
                : string.Join(" · ", folgebelege.Belege.Select(beleg => $"{beleg.Nummer:00} {beleg.Quelle}: {beleg.Status}, {beleg.Prioritaet}, Ziel {beleg.ZielMehrstationsfall}/{beleg.ZielEingabefeld}, {beleg.FehlenderBeleg}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.7-Versuchslaufkarte-Folgebelege",
                folgebelege.Status,
                folgebelege.Kurzfassung,
                belege,
                folgebelege.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the start order of follow-up documents, with a fixed sentence when
        /// no steps are open.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegStartreihenfolgeExportQuelle()
        {
            var startreihenfolge = ErzeugeFeldtestBetaFolgebelegStartreihenfolge();
            // Each step names its kind, priority, target, what must happen before the start, and
            // the required proof, in that order.
            var schritte = startreihenfolge.Schritte.Count == 0
                ? "Keine offenen Startschritte."
                : string.Join(" · ", startreihenfolge.Schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Art}: {schritt.Prioritaet}, Ziel {schritt.Ziel}, vor dem Start {schritt.VorDemStart}, Nachweis {schritt.Nachweis}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.8-Folgebeleg-Startreihenfolge",
                startreihenfolge.Status,
                startreihenfolge.Kurzfassung,
                schritte,
                startreihenfolge.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the execution plan. In its steps the status comes before the kind,
        /// unlike the start-order layout.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegDurchfuehrungsplanExportQuelle()
        {
            var plan = ErzeugeFeldtestBetaFolgebelegDurchfuehrungsplan();
            var schritte = plan.Schritte.Count == 0
                ? "Keine offenen Durchführungsschritte."
                : string.Join(" · ", plan.Schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Status} {schritt.Art}: Ziel {schritt.Ziel}, Abhakpunkt {schritt.Abhakpunkt}, Ergebnisziel {schritt.Ergebnisziel}, Nachversuch {schritt.NachversuchVorbereitung}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.9-Folgebeleg-Durchführungsplan",
                plan.Status,
                plan.Kurzfassung,
                schritte,
                plan.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for field-run supervision. An empty check-point list exports as a note
        /// that no supervision is needed.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufBegleitungExportQuelle()
        {
            var begleitung = ErzeugeFeldtestBetaFolgebelegFeldlaufBegleitung();
            // Each point carries its own next action, separate from the report-level next action
            // passed as the fifth value.
            var pruefpunkte = begleitung.Pruefpunkte.Count == 0
                ? "Keine aktive Feldlauf-Begleitung nötig."
                : string.Join(" · ", begleitung.Pruefpunkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Phase} {punkt.Status}: Aufgabe {punkt.Aufgabe}, Nachweis {punkt.Nachweis}, nächste Aktion {punkt.NaechsteAktion}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.10-Folgebeleg-Feldlauf-Begleitung",
                begleitung.Status,
                begleitung.Kurzfassung,
                pruefpunkte,
                begleitung.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for field-run capture, listing the chosen result plus the note and
        /// proof templates for each point.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufErfassungExportQuelle()
        {
            var erfassung = ErzeugeFeldtestBetaFolgebelegFeldlaufErfassung();
            var erfassungspunkte = erfassung.Erfassungspunkte.Count == 0
                ? "Keine Feldlauf-Erfassung nötig."
                : string.Join(" · ", erfassung.Erfassungspunkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Phase} {punkt.Erfassungsstatus}: Ergebnis {punkt.ErgebnisAuswahl}, Notiz {punkt.NotizVorlage}, Nachweis {punkt.NachweisVorlage}, Auswirkung {punkt.Auswirkung}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.11-Folgebeleg-Feldlauf-Erfassung",
                erfassung.Status,
                erfassung.Kurzfassung,
                erfassungspunkte,
                erfassung.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for how captured field-run results feed back into the post-trial
        /// record.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufNachversuchExportQuelle()
        {
            var aktualisierung = ErzeugeFeldtestBetaFolgebelegFeldlaufNachversuchAktualisierung();
            // Each feedback item names the post-trial field it affects, the takeover rule and any
            // open rework. An empty list gives a fixed sentence.
            var aktualisierungen = aktualisierung.Rueckwirkungen.Count == 0
                ? "Keine Nachversuch-Rückwirkung nötig."
                : string.Join(" · ", aktualisierung.Rueckwirkungen.Select(punkt => $"{punkt.Nummer:00} {punkt.Phase} {punkt.Rueckwirkungsstatus}: Nachversuch {punkt.NachversuchFeld}, Regel {punkt.UebernahmeRegel}, offene Nacharbeit {punkt.OffeneNacharbeit}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.12-Folgebeleg-Feldlauf-Nachversuch",
                aktualisierung.Status,
                aktualisierung.Kurzfassung,
                aktualisierungen,
                aktualisierung.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for return decisions on follow-up documents, with a fixed sentence when
        /// there are none.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegNachversuchRuecklaufExportQuelle()
        {
            var ruecklauf = ErzeugeFeldtestBetaFolgebelegNachversuchRuecklauf();
            var punkte = ruecklauf.Punkte.Count == 0
                ? "Keine Rücklaufentscheidung nötig."
                : string.Join(" · ", ruecklauf.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Phase} {punkt.Ruecklaufstatus}: Ziel {punkt.FolgebelegZiel}, Entscheidung {punkt.Entscheidung}, Regel {punkt.Belegregel}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.13-Folgebeleg-Nachversuch-Rücklauf",
                ruecklauf.Status,
                ruecklauf.Kurzfassung,
                punkte,
                ruecklauf.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for FB2 measurement preparation, one item per measurement point.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MessvorbereitungExportQuelle()
        {
            var messvorbereitung = ErzeugeFeldtestBetaFolgebelegFb2Messvorbereitung();
            // Signal width uses "N0" and airtime uses "0.0" under the current culture. For
            // example, 2500 Hz becomes "2,500" or "2.500" depending on culture, and 12.34 s
            // becomes "12.3".
            var punkte = messvorbereitung.Punkte.Count == 0
                ? "Keine FB2-Messvorbereitung nötig."
                : string.Join(" · ", messvorbereitung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Phase} {punkt.Ruecklaufstatus}: Messziel {punkt.Messziel}, Profil {punkt.Betriebsprofil}, Modus {punkt.EmpfohlenerModus}, Breite {punkt.SignalbreiteHz:N0} Hz, Airtime {punkt.GeschaetzteAirtimeSekunden:0.0} s, Sperre {punkt.Sicherheitssperre}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.14-Folgebeleg-FB2-Messvorbereitung",
                messvorbereitung.Status,
                messvorbereitung.Kurzfassung,
                punkte,
                messvorbereitung.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for FB2 measurement returns, showing the lab finding, the usable proof
        /// and the risk for each point.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MessruecklaufExportQuelle()
        {
            var messruecklauf = ErzeugeFeldtestBetaFolgebelegFb2Messruecklauf();
            var punkte = messruecklauf.Punkte.Count == 0
                ? "Keine FB2-Messrücklauf-Bewertung nötig."
                : string.Join(" · ", messruecklauf.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Phase} {punkt.Messstatus}: Befund {punkt.Laborbefund}, Nachweis {punkt.NutzbarerNachweis}, Risiko {punkt.Risiko}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.15-Folgebeleg-FB2-Messrücklauf",
                messruecklauf.Status,
                messruecklauf.Kurzfassung,
                punkte,
                messruecklauf.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the FB2 lab traffic light. The reasons are joined exactly as given,
        /// with no numbering, or replaced by a fixed sentence when there are none.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2LaborampelExportQuelle()
        {
            var laborampel = ErzeugeFeldtestBetaFolgebelegFb2Laborampel();
            var gruende = laborampel.Gruende.Count == 0
                ? "Keine FB2-Laborampel-Gründe vorhanden."
                : string.Join(" · ", laborampel.Gruende);
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.16-Folgebeleg-FB2-Laborampel",
                laborampel.Status,
                laborampel.Kurzfassung,
                gruende,
                laborampel.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the FB2 field-run start check, joining the check points directly in
        /// the same way.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2FeldlaufStartpruefungExportQuelle()
        {
            var startpruefung = ErzeugeFeldtestBetaFolgebelegFb2FeldlaufStartpruefung();
            var pruefpunkte = startpruefung.Pruefpunkte.Count == 0
                ? "Keine FB2-Feldlauf-Startprüfung nötig."
                : string.Join(" · ", startpruefung.Pruefpunkte);
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.17-Folgebeleg-FB2-Feldlauf-Startprüfung",
                startpruefung.Status,
                startpruefung.Kurzfassung,
                pruefpunkte,
                startpruefung.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry that couples the FB2 start check into the start protocol.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2StartprotokollKopplungExportQuelle()
        {
            var kopplung = ErzeugeFeldtestBetaFolgebelegFb2StartprotokollKopplung();
            // With no check points, only the protocol addition remains. Otherwise the addition
            // comes first and the points follow, so the addition always leads.
            var pruefpunkte = kopplung.Pruefpunkte.Count == 0
                ? kopplung.StartprotokollZusatz
                : $"{kopplung.StartprotokollZusatz} · {string.Join(" · ", kopplung.Pruefpunkte)}";
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.18-Folgebeleg-FB2-Startprotokoll-Ergänzung",
                kopplung.Status,
                kopplung.Kurzfassung,
                $"{kopplung.Vorlesezeile} · {pruefpunkte}",
                kopplung.NaechsteAktion);
        }

        /// <summary>
        /// Builds the entry for the FB2 MVP start decision. The decision line leads the detail,
        /// followed by each point's proof and release.
        /// </summary>
        private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpStartentscheidungExportQuelle()
        {
            var entscheidung = ErzeugeFeldtestBetaFolgebelegFb2MvpStartentscheidung();
            // There is no empty fallback here, so without points the detail line ends with the
            // decision line and a trailing separator.
            var punkte = string.Join(" · ", entscheidung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.73-Folgebeleg-FB2-MVP-Startentscheidung",
                entscheidung.Status,
                entscheidung.Kurzfassung,
                $"{entscheidung.Entscheidungszeile} · {punkte}",
                entscheidung.NaechsteAktion);
        }
    }
}
