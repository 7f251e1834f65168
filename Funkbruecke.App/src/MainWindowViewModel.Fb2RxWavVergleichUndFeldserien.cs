/*
 * Builds the FB2 RX WAV re-analysis views of the main window view model: it loads stored
 * comparison entries and saved test reports, filters them, and rebuilds the bound collections and
 * status texts. A refresh cascades: the comparison display updates the selection status and then
 * the report history, the history derives the RX decision, and the decision rebuilds the
 * field-series balances, the selected balance and its cause report. The report references and the
 * comparison entries are shared lists that several of these steps read. Helpers format field data
 * and audio check results, and store a round trip's recording as WAV when samples exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    private void LadeFb2RxWavWiederanalyseVergleichBeimStart()
    {
        // Clearing before AddRange means repeated loads replace the list instead of appending
        // duplicates.
        _fb2RxWavWiederanalyseVergleichEintraege.Clear();
        _fb2RxWavWiederanalyseVergleichEintraege.AddRange(_fb2RxWavWiederanalyseVergleichSpeicher.LadeAlle(12));
        AktualisiereFb2RxWavWiederanalyseVergleichAnzeige("beim Start geladen");
    }

    private void AktualisiereFb2RxWavWiederanalyseVergleichAnzeige(string speicherHinweis)
    {
        // The comparison summary is computed over all stored entries, so its count and CRC ignore
        // the filter; only the rows below use the filtered subset.
        var vergleich = Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugeVergleich(_fb2RxWavWiederanalyseVergleichEintraege);
        // A blank or whitespace filter counts as "Alle", and surrounding spaces are trimmed so the
        // text matches the codec's filter names.
        var filter = string.IsNullOrWhiteSpace(Fb2RxWavWiederanalyseVergleichFilter)
            ? "Alle"
            : Fb2RxWavWiederanalyseVergleichFilter.Trim();
        // The selected report's protocol id is passed along and is null when nothing is selected.
        var sichtbareEintraege = Fb2SchmalbandRxWavWiederanalyseEreignisCodec.FiltereVergleichEintraege(
            _fb2RxWavWiederanalyseVergleichEintraege,
            filter,
            AusgewaehlterFb2RxPruefbericht?.ProtokollId);
        Fb2RxWavWiederanalyseVergleich.Clear();
        foreach (var eintrag in sichtbareEintraege)
        {
            // The time is shown in local HH:mm:ss, the ids are shortened to 26 and 24 characters,
            // and the checksum is printed as four uppercase hex digits, so 0x1A3 becomes "01A3".
            Fb2RxWavWiederanalyseVergleich.Add(new Fb2RxWavWiederanalyseVergleichZeile(
                eintrag.ErstelltAm.ToLocalTime().ToString("HH:mm:ss"),
                eintrag.Prioritaet,
                KuerzeText(eintrag.ProtokollId, 26),
                KuerzeText(eintrag.AudioAufnahmeId, 24),
                eintrag.Auffaelligkeit,
                eintrag.Gesamtstatus,
                eintrag.BilanzPruefsumme.ToString("X4"),
                eintrag.NaechsteAktion));
        }

        // With 3 of 5 entries passing the filter "Alle", this reads "Filter Alle: 3/5 sichtbar".
        var sichtbareString = $"Filter {filter}: {sichtbareEintraege.Count}/{vergleich.Anzahl} sichtbar";
        // With no stored entries the status names only the storage file; filter, CRC and the
        // caller's hint appear only once there is history.
        Fb2RxWavWiederanalyseVergleichStatus = vergleich.Anzahl == 0
            ? $"FB2-RX-WAV-Vergleich: noch kein gespeicherter Verlauf vorhanden, Datei {Path.GetFileName(_fb2RxWavWiederanalyseVergleichSpeicher.DateiPfad)}."
            : $"FB2-RX-WAV-Vergleich: {vergleich.Gesamtstatus} {sichtbareString}, CRC {vergleich.VergleichPruefsumme:X4}, {speicherHinweis}, Datei {Path.GetFileName(_fb2RxWavWiederanalyseVergleichSpeicher.DateiPfad)}.";
        // The selection status and then the report history are refreshed here, so every comparison
        // reload also rebuilds the history, decision and balance views.
        AktualisiereFb2RxWavWiederanalyseAuswahlStatus(AusgewaehlterFb2RxPruefbericht);
        AktualisiereFb2RxWavPruefberichtHistorie();
    }

    private void AktualisiereFb2RxWavWiederanalyseAuswahlStatus(Fb2RxPruefberichtZeile? pruefbericht)
    {
        if (pruefbericht is null)
        {
            Fb2RxWavWiederanalyseVergleichAuswahlStatus = "FB2-RX-WAV-Auswahlvergleich: kein Prüfbericht ausgewählt.";
            return;
        }

        // The lookup goes by protocol id in the in-memory entries, so a report stays "noch nicht
        // im Vergleichsverlauf" until a matching entry has been loaded or added.
        var eintrag = FindeFb2RxWavWiederanalyseVergleichZuPruefbericht(pruefbericht);
        Fb2RxWavWiederanalyseVergleichAuswahlStatus = eintrag is null
            ? $"FB2-RX-WAV-Auswahlvergleich: {KuerzeText(pruefbericht.ProtokollId, 26)} noch nicht im Vergleichsverlauf."
            : $"FB2-RX-WAV-Auswahlvergleich: {eintrag.Prioritaet}, {eintrag.Auffaelligkeit}, Bilanz {eintrag.BilanzPruefsumme:X4}, {eintrag.Gesamtstatus}";
    }

    private Fb2SchmalbandRxWavWiederanalyseVergleichEintrag? FindeFb2RxWavWiederanalyseVergleichZuPruefbericht(Fb2RxPruefberichtZeile pruefbericht)
    {
        return Fb2SchmalbandRxWavWiederanalyseEreignisCodec.FindeVergleichEintragZuProtokoll(
            _fb2RxWavWiederanalyseVergleichEintraege,
            pruefbericht.ProtokollId);
    }

    private void AktualisiereFb2RxWavPruefberichtHistorie()
    {
        // Report references and comparison entries are joined in the codec, with 12 passed as the
        // last argument.
        var historie = Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugePruefberichtHistorie(
            _fb2RxWavPruefberichtReferenzen,
            _fb2RxWavWiederanalyseVergleichEintraege,
            12);
        Fb2RxWavPruefberichtHistorie.Clear();
        foreach (var eintrag in historie)
        {
            Fb2RxWavPruefberichtHistorie.Add(new Fb2RxWavPruefberichtHistorieZeile(
                eintrag.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm"),
                MarkiereFb2RxProtokoll(eintrag.ProtokollId, KuerzeText(eintrag.ProtokollId, 24)),
                eintrag.ProfilKurzname,
                KuerzeText(eintrag.AudioAufnahmeId, 22),
                KuerzeText($"Feldserie {FormatiereFb2RxFeldserienKennung(eintrag.FeldserienKennung)}", 80),
                KuerzeText(FormatiereFb2RxFelddaten(eintrag.Gegenstation, eintrag.Testort, eintrag.Frequenz, eintrag.Betriebsart), 120),
                eintrag.PruefberichtGueltig ? "CRC OK" : "CRC prüfen",
                eintrag.VergleichPrioritaet,
                eintrag.VergleichAuffaelligkeit,
                eintrag.HatWiederanalyse ? eintrag.BilanzPruefsumme?.ToString("X4") ?? "-" : "-",
                KuerzeText(eintrag.VergleichStatus, 120),
                KuerzeText(eintrag.NaechsteAktion, 120)));
        }

        // "offen" is the total minus those with re-analysis: 5 reports with 3 re-analysed give 2
        // open.
        var mitWiederanalyse = historie.Count(eintrag => eintrag.HatWiederanalyse);
        // Placeholder ids such as "ohne" or "-" do not count as a real field series.
        var mitEchterFeldserie = historie.Count(eintrag => IstEchteFb2RxFeldserienKennung(eintrag.FeldserienKennung));
        Fb2RxWavPruefberichtHistorieStatus = historie.Count == 0
            ? "FB2-RX-WAV-Historie: noch keine gespeicherten Prüfberichte im Verlauf."
            : $"FB2-RX-WAV-Historie: {historie.Count} Prüfbericht(e), {mitWiederanalyse} mit Wiederanalyse, {mitEchterFeldserie} mit echter Feldserie, {historie.Count - mitWiederanalyse} offen.";
        AktualisiereFb2RxWavRxEntscheidung(historie);
    }

    private void AktualisiereFb2RxWavRxEntscheidung(IReadOnlyList<Fb2SchmalbandRxWavPruefberichtHistorieEintrag> historie)
    {
        // The decision is kept in _letzteFb2RxWavRxEntscheidung, and the balances are rebuilt
        // before the decision rows.
        var entscheidung = Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugeRxEntscheidung(historie, 12);
        _letzteFb2RxWavRxEntscheidung = entscheidung;
        AktualisiereFb2RxWavRxFeldserienBilanzen(entscheidung);
        Fb2RxWavRxEntscheidungen.Clear();
        foreach (var eintrag in entscheidung.Eintraege)
        {
            Fb2RxWavRxEntscheidungen.Add(new Fb2RxWavRxEntscheidungZeile(
                eintrag.Stufe,
                MarkiereFb2RxProtokoll(eintrag.ProtokollId, KuerzeText(eintrag.ProtokollId, 24)),
                eintrag.ProfilKurzname,
                eintrag.Prioritaet,
                KuerzeText(eintrag.Kriterium, 80),
                eintrag.BilanzPruefsumme?.ToString("X4") ?? "-",
                KuerzeText($"Feldserie {eintrag.FeldserienKennung}", 110),
                KuerzeText(FormatiereFb2RxFelddaten(eintrag.Gegenstation, eintrag.Testort, eintrag.Frequenz, eintrag.Betriebsart), 130),
                KuerzeText($"Stabilität {eintrag.StabilitaetProzent}% - {eintrag.Stabilitaetsstufe}: {eintrag.StabilitaetsBegruendung}", 130),
                KuerzeText(eintrag.Empfehlung, 120),
                KuerzeText($"{eintrag.FeldtestUrsache}: {eintrag.FeldtestBeobachtung}", 130),
                KuerzeText($"{eintrag.FeldtestMassnahme} Ergebnis: {eintrag.FeldtestErgebnis}.", 130)));
        }

        // The status is set again after the decision rows are filled; its numbers come from the
        // decision and the visible balance list.
        AktualisiereFb2RxWavRxEntscheidungStatus(entscheidung);
    }

    private void AktualisiereFb2RxWavRxFeldserienBilanzen(Fb2SchmalbandRxWavRxEntscheidung entscheidung)
    {
        // The same blank-to-"Alle" rule as the comparison filter; a name not known to
        // PasstFb2RxWavRxFeldserienBilanzFilter lets every balance through.
        var filter = string.IsNullOrWhiteSpace(Fb2RxWavRxFeldserienBilanzFilter)
            ? "Alle"
            : Fb2RxWavRxFeldserienBilanzFilter.Trim();
        var sichtbareBilanzen = entscheidung.FeldserienBilanzen
            .Where(bilanz => PasstFb2RxWavRxFeldserienBilanzFilter(bilanz, filter))
            .ToArray();
        // The current selection is saved before Clear, since clearing the bound rows can drop the
        // selected item.
        var bisherigeAuswahl = AusgewaehlteFb2RxWavRxFeldserienBilanz;
        Fb2RxWavRxFeldserienBilanzen.Clear();
        foreach (var bilanz in sichtbareBilanzen)
        {
            // Each row carries both shortened texts for the grid and the full texts for affected
            // reports, decisions and causes, which the cause report reads.
            Fb2RxWavRxFeldserienBilanzen.Add(new Fb2RxWavRxFeldserienBilanzZeile(
                KuerzeText(bilanz.FeldserienKennung, 42),
                bilanz.IstEchteFeldserie ? "echt" : "abgeleitet",
                KuerzeText(FormatiereFb2RxFelddaten(bilanz.Gegenstationen, bilanz.Testorte, bilanz.Frequenzen, bilanz.Betriebsarten), 130),
                KuerzeText($"{bilanz.FelddatenStatus}: {bilanz.FelddatenWarnung}", 130),
                KuerzeText(bilanz.BetroffenePruefberichte, 130),
                KuerzeText(bilanz.BetroffeneEntscheidungen, 130),
                KuerzeText(bilanz.FelddatenUrsachen, 150),
                bilanz.BetroffenePruefberichte,
                bilanz.BetroffeneEntscheidungen,
                bilanz.FelddatenUrsachen,
                ErmittleErstesFb2RxBetroffenesProtokoll(bilanz.BetroffenePruefberichte),
                bilanz.Gesamt.ToString(),
                bilanz.Stabil.ToString(),
                bilanz.Brauchbar.ToString(),
                bilanz.Kritisch.ToString(),
                bilanz.Offen.ToString(),
                bilanz.Gesperrt.ToString(),
                $"{bilanz.HoechsteStabilitaetProzent}% / {bilanz.DurchschnittStabilitaetProzent}%",
                bilanz.Gesamtstatus,
                KuerzeText(bilanz.Empfehlung, 130),
                bilanz.BilanzPruefsumme.ToString("X4")));
        }

        // The old selection is restored only if a row with the same field series and CRC
        // (case-insensitive) is still visible; otherwise the first row is chosen, or null when the
        // filter hides all.
        AusgewaehlteFb2RxWavRxFeldserienBilanz =
            Fb2RxWavRxFeldserienBilanzen.FirstOrDefault(zeile =>
                bisherigeAuswahl is not null &&
                string.Equals(zeile.Feldserie, bisherigeAuswahl.Feldserie, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(zeile.Crc, bisherigeAuswahl.Crc, StringComparison.OrdinalIgnoreCase))
            ?? Fb2RxWavRxFeldserienBilanzen.FirstOrDefault();
        Fb2RxWavRxFeldserienSprungStatus = AusgewaehlteFb2RxWavRxFeldserienBilanz is null
            ? "FB2-RX-Feldserienhilfe: keine sichtbare Bilanz im aktuellen Filter."
            : $"FB2-RX-Feldserienhilfe: {AusgewaehlteFb2RxWavRxFeldserienBilanz.Feldserie} ist bereit zum Öffnen.";
        // The cause detail is rebuilt from the newly selected row so it never shows a balance that
        // is no longer listed.
        AktualisiereFb2RxWavRxFeldserienUrsachenDetail(AusgewaehlteFb2RxWavRxFeldserienBilanz);
        AktualisiereFb2RxWavRxEntscheidungStatus(entscheidung);
    }

    private void AktualisiereFb2RxWavRxEntscheidungStatus(Fb2SchmalbandRxWavRxEntscheidung entscheidung)
    {
        var filter = string.IsNullOrWhiteSpace(Fb2RxWavRxFeldserienBilanzFilter)
            ? "Alle"
            : Fb2RxWavRxFeldserienBilanzFilter.Trim();
        // Mixed field data is counted over all balances of the decision, not only the visible
        // ones.
        var gemischteFelddatenBilanzen = entscheidung.FeldserienBilanzen.Count(bilanz => bilanz.HatGemischteFelddaten);
        Fb2RxWavRxEntscheidungStatus = entscheidung.Anzahl == 0
            ? "FB2-RX-WAV-Entscheidung: noch keine Historie auswertbar."
            : $"FB2-RX-WAV-Entscheidung: {entscheidung.Gesamtstatus} Stabilitätsverlauf: {entscheidung.StabilitaetsVerlauf.Trend}, {entscheidung.StabilitaetsVerlauf.MehrfachStabileFeldserien}/{entscheidung.StabilitaetsVerlauf.Feldserien} Feldserie(n) mehrfach stabil, Filter {filter}: {Fb2RxWavRxFeldserienBilanzen.Count}/{entscheidung.FeldserienBilanzen.Count} Bilanz(en) sichtbar, {gemischteFelddatenBilanzen} mit gemischten Felddaten, Serie {entscheidung.StabilitaetsVerlauf.FuehrendeFeldserie}. CRC {entscheidung.EntscheidungsPruefsumme:X4}.";
    }

    /// <summary>
    /// Each named filter tests one property; "gemischt" means more than one distinct value was
    /// counted, and any other text, "Alle" included, matches.
    /// </summary>
    private static bool PasstFb2RxWavRxFeldserienBilanzFilter(Fb2SchmalbandRxWavRxFeldserienBilanz bilanz, string filter)
    {
        return filter switch
        {
            "Gemischte Felddaten" => bilanz.HatGemischteFelddaten,
            "Einheitliche Felddaten" => !bilanz.HatGemischteFelddaten,
            "Gegenstation gemischt" => bilanz.GegenstationenAnzahl > 1,
            "Testort gemischt" => bilanz.TestorteAnzahl > 1,
            "Frequenz gemischt" => bilanz.FrequenzenAnzahl > 1,
            "Betriebsart gemischt" => bilanz.BetriebsartenAnzahl > 1,
            "Echte Feldserie" => bilanz.IstEchteFeldserie,
            "Abgeleitete Feldserie" => !bilanz.IstEchteFeldserie,
            _ => true
        };
    }

    private string MarkiereFb2RxProtokoll(string? protokollId, string anzeigeText)
    {
        // The comparison ignores case, and two null ids also compare equal.
        return string.Equals(protokollId, _fb2RxWavMarkierteProtokollId, StringComparison.OrdinalIgnoreCase)
            ? $"Auswahl: {anzeigeText}"
            : anzeigeText;
    }

    private void AktualisiereFb2RxWavRxFeldserienUrsachenDetail(Fb2RxWavRxFeldserienBilanzZeile? feldserie)
    {
        Fb2RxWavRxFeldserienUrsachenDetail = feldserie is null
            ? "Keine Feldserien-Bilanz im aktuellen Filter ausgewählt."
            : ErzeugeFb2RxWavRxFeldserienUrsachenBericht(feldserie);
    }

    /// <summary>
    /// Builds a plain-text report from the row's full texts; the header uses the current local time
    /// with offset, so two calls never give identical text.
    /// </summary>
    private static string ErzeugeFb2RxWavRxFeldserienUrsachenBericht(Fb2RxWavRxFeldserienBilanzZeile feldserie)
    {
        var text = new StringBuilder();
        text.AppendLine("FunkBrücke FB2-RX-Feldserien-Ursachenbericht");
        text.AppendLine("================================================");
        // zzz prints the UTC offset, for example "+01:00".
        text.AppendLine($"Erstellt: {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz}");
        text.AppendLine($"Feldserie: {feldserie.Feldserie}");
        text.AppendLine($"Quelle: {feldserie.Quelle}");
        text.AppendLine($"Status: {feldserie.Status}");
        text.AppendLine($"CRC: {feldserie.Crc}");
        text.AppendLine();
        text.AppendLine("Felddaten");
        text.AppendLine(feldserie.Felddaten);
        text.AppendLine();
        text.AppendLine("Warnung");
        text.AppendLine(feldserie.FelddatenWarnung);
        text.AppendLine();
        text.AppendLine("Betroffene Prüfberichte");
        text.AppendLine(feldserie.BetroffenePruefberichteVollstaendig);
        text.AppendLine();
        text.AppendLine("Betroffene Entscheidungen");
        text.AppendLine(feldserie.BetroffeneEntscheidungenVollstaendig);
        text.AppendLine();
        text.AppendLine("Felddatenursachen");
        text.AppendLine(feldserie.FelddatenUrsachenVollstaendig);
        text.AppendLine();
        text.AppendLine("Bilanz");
        text.AppendLine($"Gesamt: {feldserie.Gesamt}");
        text.AppendLine($"Stabil: {feldserie.Stabil}");
        text.AppendLine($"Brauchbar: {feldserie.Brauchbar}");
        text.AppendLine($"Kritisch: {feldserie.Kritisch}");
        text.AppendLine($"Offen: {feldserie.Offen}");
        text.AppendLine($"Gesperrt: {feldserie.Gesperrt}");
        text.AppendLine($"Stabilität: {feldserie.Stabilitaet}");
        text.AppendLine($"Empfehlung: {feldserie.Empfehlung}");
        text.AppendLine();
        text.AppendLine("Grenze");
        // This notice is always appended, whatever the balance's status.
        text.AppendLine("Dieser Bericht ist reine FB2-Labor- und Feldtestauswertung. Er erteilt keine produktive FB2-Freigabe.");
        text.AppendLine();
        text.AppendLine("© 2026 Beispielautor, kontakt@beispiel.example");
        return text.ToString();
    }

    /// <summary>
    /// Extracts the first protocol id from the affected-reports text, or an empty string when there
    /// is none.
    /// </summary>
    private static string ErmittleErstesFb2RxBetroffenesProtokoll(string betroffenePruefberichte)
    {
        if (string.IsNullOrWhiteSpace(betroffenePruefberichte))
        {
            return string.Empty;
        }

        var felder = betroffenePruefberichte.Trim();
        // The prefix check ignores case, and the prefix is cut off before splitting.
        if (felder.StartsWith("Prüfberichte ", StringComparison.OrdinalIgnoreCase))
        {
            felder = felder["Prüfberichte ".Length..];
        }

        // Splitting on ';' drops empty fields and trims each one, so "Prüfberichte abc…; def"
        // gives first field "abc…".
        var erstesFeld = felder
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault();
        // A first field starting with "+" is not taken as a protocol id and yields an empty
        // string.
        if (string.IsNullOrWhiteSpace(erstesFeld) || erstesFeld.StartsWith("+", StringComparison.Ordinal))
        {
            return string.Empty;
        }

        // The ellipsis left by shortening is removed, turning "abc…" into "abc".
        return erstesFeld.Replace("…", string.Empty, StringComparison.Ordinal).Trim();
    }

    private void AktualisiereFb2RxPruefberichtListe(string? meldung = null)
    {
        try
        {
            // The 12 passed here goes to the report store's LadeUebersicht.
            var uebersicht = _fb2RxPruefberichtSpeicher.LadeUebersicht(12);
            var bisherigeAuswahl = AusgewaehlterFb2RxPruefbericht?.ProtokollId;

            // Both lists are cleared and filled from the same overview, so the grid rows and the
            // history references stay in the same order and count.
            Fb2RxPruefberichte.Clear();
            _fb2RxWavPruefberichtReferenzen.Clear();
            foreach (var eintrag in uebersicht)
            {
                Fb2RxPruefberichte.Add(ErzeugeFb2RxPruefberichtZeile(eintrag));
                _fb2RxWavPruefberichtReferenzen.Add(new Fb2SchmalbandRxWavPruefberichtReferenz(
                    eintrag.ErstelltAm,
                    eintrag.ProtokollId,
                    eintrag.ProfilKurzname,
                    eintrag.AudioAufnahmeId,
                    eintrag.Gesamtstatus,
                    eintrag.ProtokollPruefsumme,
                    eintrag.IstGueltig,
                    eintrag.FeldserienKennung,
                    eintrag.Gegenstation,
                    eintrag.Testort,
                    eintrag.Frequenz,
                    eintrag.Betriebsart));
            }

            // The previous selection is restored by exact, case-sensitive id equality, unlike the
            // case-insensitive matches elsewhere; otherwise the first report is selected.
            AusgewaehlterFb2RxPruefbericht = Fb2RxPruefberichte
                .FirstOrDefault(zeile => zeile.ProtokollId == bisherigeAuswahl)
                ?? Fb2RxPruefberichte.FirstOrDefault();
            // The history is rebuilt after the references are refilled, because it joins them with
            // the comparison entries.
            AktualisiereFb2RxWavPruefberichtHistorie();
            Fb2RxPruefberichtListeStatus = Fb2RxPruefberichte.Count == 0
                ? $"Noch keine gespeicherten FB2-RX-Prüfberichte in {_fb2RxPruefberichtSpeicher.Ordner}."
                : $"{meldung ?? "Gespeicherte FB2-RX-Prüfberichte geladen."} {Fb2RxPruefberichte.Count} Bericht(e) sichtbar, Ordner {_fb2RxPruefberichtSpeicher.Ordner}.";
        }
        catch (Exception ausnahme)
        {
            Fb2RxPruefberichtListeStatus = $"FB2-RX-Prüfberichte konnten nicht geladen werden: {ausnahme.Message}";
            FuegeDiagnoseHinzu("FB2-RX", "Fehler", Fb2RxPruefberichtListeStatus);
        }
    }

    private Fb2RxPruefberichtZeile ErzeugeFb2RxPruefberichtZeile(Funkbruecke.Infrastructure.Speicher.Fb2RxPruefberichtUebersicht uebersicht)
    {
        // Each row triggers a check of its WAV file through the audio store, so building the list
        // reads every referenced recording path.
        var audioPruefung = _fb2RxAudioAufnahmeSpeicher.Pruefe(uebersicht.AudioAufnahmePfad);
        return new Fb2RxPruefberichtZeile(
            uebersicht.ProtokollId,
            uebersicht.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm"),
            uebersicht.Gesamtstatus,
            uebersicht.ProfilKurzname,
            uebersicht.Sequenznummer.ToString(),
            $"{uebersicht.HauptStufe}/{uebersicht.HauptStatus}",
            uebersicht.FeldserienKennung,
            uebersicht.AudioAufnahmeId == "ohne" ? "ohne Audio" : KuerzeText(uebersicht.AudioAufnahmeId, 28),
            FormatiereFb2RxAudioPruefung(audioPruefung),
            uebersicht.ProtokollPruefsumme.ToString("X4"),
            uebersicht.JsonPfad,
            uebersicht.HtmlPfad,
            uebersicht.IstGueltig);
    }

    private static string FormatiereFb2RxAudioPruefung(Funkbruecke.Infrastructure.Speicher.Fb2RxAudioAufnahmePruefung pruefung)
    {
        // Only a recording that can be re-analysed gets the measured summary; N0 groups thousands
        // by the current culture, and other cases show the store's message.
        return pruefung.KannErneutAusgewertetWerden
            ? $"WAV OK · {pruefung.SampleAnzahl:N0} Samples · {pruefung.AbtastrateHz} Hz · {pruefung.DauerSekunden:0.000} s · Peak {pruefung.Spitzenwert:0.000} · RMS {pruefung.Effektivwert:0.000} · CRC {pruefung.SamplePruefsumme:X4}"
            : pruefung.Meldung;
    }

    private static string FormatiereFb2RxFeldserienKennung(string? feldserienKennung)
    {
        // Placeholder ids are shown as "-", real ones trimmed.
        return IstEchteFb2RxFeldserienKennung(feldserienKennung)
            ? feldserienKennung!.Trim()
            : "-";
    }

    private static string FormatiereFb2RxFelddaten(string? gegenstation, string? testort, string? frequenz, string? betriebsart)
    {
        // The display order is station, frequency, mode, place, unlike the parameter order; (null,
        // null, "145.500", "FM") gives "Gegenstation unbekannt · 145.500 · FM · nicht erfasst".
        return $"Gegenstation {NormalisiereFb2RxFeldanzeige(gegenstation, "unbekannt")} · {NormalisiereFb2RxFeldanzeige(frequenz, "unbekannt")} · {NormalisiereFb2RxFeldanzeige(betriebsart, "unbekannt")} · {NormalisiereFb2RxFeldanzeige(testort, "nicht erfasst")}";
    }

    private static string NormalisiereFb2RxFeldanzeige(string? wert, string ersatz)
    {
        return string.IsNullOrWhiteSpace(wert) ? ersatz : wert.Trim();
    }

    private static bool IstEchteFb2RxFeldserienKennung(string? feldserienKennung)
    {
        if (string.IsNullOrWhiteSpace(feldserienKennung))
        {
            return false;
        }

        // Trimming first makes " Ohne " match the placeholder "ohne"; the four placeholders are
        // compared ignoring case.
        var kennung = feldserienKennung.Trim();
        return !kennung.Equals("nicht gesetzt", StringComparison.OrdinalIgnoreCase) &&
               !kennung.Equals("unbekannt", StringComparison.OrdinalIgnoreCase) &&
               !kennung.Equals("ohne", StringComparison.OrdinalIgnoreCase) &&
               !kennung.Equals("-", StringComparison.OrdinalIgnoreCase);
    }

    private static string ErzeugeFb2AudioAufnahmeId(Fb2SchmalbandRundlaufStatus rundlaufStatus)
    {
        var aufzeichnung = rundlaufStatus.RxTestAuswertung.Aufzeichnung;
        // Sequence number 7 with checksum 0x2B gives "sbr-audio-seq7-crc002B".
        return $"sbr-audio-seq{rundlaufStatus.Sequenznummer}-crc{aufzeichnung.AufzeichnungPruefsumme:X4}";
    }

    private (string AudioAufnahmeId, string AudioAufnahmePfad, string Meldung) SpeichereFb2AudioAufnahmeWennMoeglich(
        Fb2SchmalbandRundlaufStatus rundlaufStatus)
    {
        var aufzeichnung = rundlaufStatus.RxTestAuswertung.Aufzeichnung;
        // With no samples nothing is written; the id and path are still generated so the report
        // can refer to the recording's metadata.
        if (aufzeichnung.Samples.Count == 0)
        {
            return (
                ErzeugeFb2AudioAufnahmeId(rundlaufStatus),
                ErzeugeFb2AudioAufnahmePfad(rundlaufStatus),
                "nur Metadaten, keine WAV-Samples");
        }

        // The store writes the WAV with the current time, and the returned id and path come from
        // the store, not from ErzeugeFb2AudioAufnahmeId.
        var gespeichert = _fb2RxAudioAufnahmeSpeicher.Speichere(aufzeichnung, rundlaufStatus.Sequenznummer, DateTimeOffset.Now);
        // The message carries only the file name, so status texts stay short.
        return (
            gespeichert.AudioAufnahmeId,
            gespeichert.WavPfad,
            $"WAV {Path.GetFileName(gespeichert.WavPfad)}");
    }
}
