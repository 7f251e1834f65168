/*
 * Turns the result records of the FB2 MVP field-test stages into display text held in the view
 * model's bound properties and collections, and manages the locally stored FB2 MVP artefacts. Each
 * Uebernehme method clears its point collection, adds one formatted line per point, then sets a
 * status summary and a single line taken from the record. Saving runs only for a ready artefact
 * receipt; afterwards the artefact overview is reloaded and the new JSON file is checked at once.
 * Every storage call goes through the shared _fb2MvpArtefaktSpeicher field. Two relay commands let
 * the user reload the overview and check the selected artefact.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpTestaudioVorbereitung(FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung vorbereitung)
    {
        // The collection is emptied first so points from an earlier result never stay next to the
        // new ones; the result always replaces the list and is never merged into it.
        FeldtestBetaFolgebelegFb2MvpTestaudioVorbereitungPunkte.Clear();

        foreach (var punkt in vorbereitung.Punkte)
        {
            // The "00" format pads the number to at least two digits: 3 becomes "03", 12 stays
            // "12", and 123 is shown in full.
            FeldtestBetaFolgebelegFb2MvpTestaudioVorbereitungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpTestaudioVorbereitungPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Freigabe: {punkt.Freigabe} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Each boolean becomes a fixed word. N0 prints the sample count with the current culture's
        // group separators and no decimals, and 0.0 rounds the duration to one decimal place.
        FeldtestBetaFolgebelegFb2MvpTestaudioVorbereitungStatus =
            $"{vorbereitung.Status}: {vorbereitung.Kurzfassung} Testaudio {(vorbereitung.TestaudioVorbereitet ? "vorbereitet" : "wartet")}. Wiedergabe {(vorbereitung.WiedergabeWeiterGesperrt ? "gesperrt" : "prüfen")}. PTT {(vorbereitung.PttGesperrt ? "gesperrt" : "prüfen")}. Samples {vorbereitung.SampleAnzahl:N0}, {vorbereitung.DauerSekunden:0.0} s. Produktiver FB2-TX weiter gesperrt {(vorbereitung.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {vorbereitung.NaechsteAktion}";
        // The single line is copied unchanged from the record.
        FeldtestBetaFolgebelegFb2MvpTestaudioVorbereitungZeile = vorbereitung.Testaudiozeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpAudioLoopback(FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback loopback)
    {
        // The same clear-then-refill step as for the test audio, here for the loopback points.
        FeldtestBetaFolgebelegFb2MvpAudioLoopbackPunkte.Clear();

        foreach (var punkt in loopback.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpAudioLoopbackPunkte.Add(new FeldtestBetaFolgebelegFb2MvpAudioLoopbackPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Freigabe: {punkt.Freigabe} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Two readiness flags are shown, the local audio tone and the loopback, each as "bereit"
        // or "wartet", plus the flag saying productive FB2 TX stays blocked.
        FeldtestBetaFolgebelegFb2MvpAudioLoopbackStatus =
            $"{loopback.Status}: {loopback.Kurzfassung} Audioton {(loopback.LokalerAudiotonBereit ? "bereit" : "wartet")}. Loopback {(loopback.LoopbackBereit ? "bereit" : "wartet")}. Produktiver FB2-TX weiter gesperrt {(loopback.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {loopback.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpAudioLoopbackZeile = loopback.Laborzeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpSamplepuffer(FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer samplepuffer)
    {
        FeldtestBetaFolgebelegFb2MvpSamplepufferPunkte.Clear();

        foreach (var punkt in samplepuffer.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpSamplepufferPunkte.Add(new FeldtestBetaFolgebelegFb2MvpSamplepufferPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Freigabe: {punkt.Freigabe} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // The sample buffer and the RX return diagnosis each show "bereit" or "wartet"; the line
        // itself comes from Pufferzeile.
        FeldtestBetaFolgebelegFb2MvpSamplepufferStatus =
            $"{samplepuffer.Status}: {samplepuffer.Kurzfassung} Samplepuffer {(samplepuffer.SamplepufferBereit ? "bereit" : "wartet")}. RX-Rücklauf {(samplepuffer.RxRuecklaufdiagnoseBereit ? "bereit" : "wartet")}. Produktiver FB2-TX weiter gesperrt {(samplepuffer.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {samplepuffer.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpSamplepufferZeile = samplepuffer.Pufferzeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpRxLaborereignis(FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis laborereignis)
    {
        FeldtestBetaFolgebelegFb2MvpRxLaborereignisPunkte.Clear();

        foreach (var punkt in laborereignis.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpRxLaborereignisPunkte.Add(new FeldtestBetaFolgebelegFb2MvpRxLaborereignisPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Freigabe: {punkt.Freigabe} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Besides readiness, the summary says whether the event can be found again and whether it
        // is in the report and export, each as "ja" or "nein".
        FeldtestBetaFolgebelegFb2MvpRxLaborereignisStatus =
            $"{laborereignis.Status}: {laborereignis.Kurzfassung} Ereignis {(laborereignis.EreignisBereit ? "bereit" : "wartet")}. Wiederauffindbar {(laborereignis.Wiederauffindbar ? "ja" : "nein")}. Bericht/Export {(laborereignis.InBerichtUndExport ? "ja" : "nein")}. Produktiver FB2-TX weiter gesperrt {(laborereignis.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {laborereignis.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpRxLaborereignisZeile = laborereignis.Ereigniszeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpArtefaktbeleg(FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg artefaktbeleg)
    {
        FeldtestBetaFolgebelegFb2MvpArtefaktbelegPunkte.Clear();

        foreach (var punkt in artefaktbeleg.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpArtefaktbelegPunkte.Add(new FeldtestBetaFolgebelegFb2MvpArtefaktbelegPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Freigabe: {punkt.Freigabe} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Metadata reads "vollständig" or "offen", while JSON and WAV read "geplant" or "wartet";
        // ArtefaktBereit is the same flag that gates saving below.
        FeldtestBetaFolgebelegFb2MvpArtefaktbelegStatus =
            $"{artefaktbeleg.Status}: {artefaktbeleg.Kurzfassung} Artefakt {(artefaktbeleg.ArtefaktBereit ? "bereit" : "wartet")}. JSON {(artefaktbeleg.JsonArtefaktGeplant ? "geplant" : "wartet")}. WAV {(artefaktbeleg.WavRuecklaufGeplant ? "geplant" : "wartet")}. Metadaten {(artefaktbeleg.MetadatenVollstaendig ? "vollständig" : "offen")}. Produktiver FB2-TX weiter gesperrt {(artefaktbeleg.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {artefaktbeleg.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpArtefaktbelegZeile = artefaktbeleg.Artefaktzeile;
    }

    /// <summary>
    /// Writes the artefact files only when the receipt is ready and reports the outcome in the two
    /// Speicher properties. On success it reloads the overview and then checks the new JSON file.
    /// </summary>
    private void SpeichereFeldtestBetaFolgebelegFb2MvpArtefaktWennMoeglich(FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg artefaktbeleg)
    {
        // When the receipt is not ready, only the status texts change. The method returns before
        // the store is called, so no file is written.
        if (!artefaktbeleg.ArtefaktBereit)
        {
            FeldtestBetaFolgebelegFb2MvpArtefaktSpeicherStatus = "Sperre: FB2-MVP-Artefaktspeicher wartet auf bereiten Artefaktbeleg. " + artefaktbeleg.NaechsteAktion;
            FeldtestBetaFolgebelegFb2MvpArtefaktSpeicherZeile = "FB2-MVP-Artefaktspeicher · Status Sperre · Kennung " + artefaktbeleg.Ereigniskennung + " · Keine Datei geschrieben · Keine PTT";
            return;
        }

        try
        {
            // The save time is the local time of the call, and the third argument is the fixed
            // value 48_000 rather than a value from the receipt. The result gives back the file
            // paths, counts and checksums shown below.
            var ergebnis = _fb2MvpArtefaktSpeicher.Speichere(artefaktbeleg, DateTimeOffset.Now, 48_000);
            FeldtestBetaFolgebelegFb2MvpArtefaktSpeicherStatus =
                $"OK: FB2-MVP-Artefakte lokal gespeichert. JSON {ergebnis.JsonPfad}, WAV {ergebnis.WavPfad}. Keine PTT, keine Wiedergabe, keine Mesh-Weiterleitung.";
            // X4 prints a checksum as uppercase hex padded to at least four digits: 1 becomes
            // "0001", 48879 becomes "BEEF", and larger values are not cut off. N2 gives the
            // duration two decimal places.
            FeldtestBetaFolgebelegFb2MvpArtefaktSpeicherZeile =
                $"FB2-MVP-Artefaktspeicher · Status OK · Kennung {ergebnis.Ereigniskennung} · Samples {ergebnis.SampleAnzahl:N0} · {ergebnis.AbtastrateHz:N0} Hz · Dauer {ergebnis.DauerSekunden:N2} s · JSON-CRC {ergebnis.JsonPruefsumme:X4} · WAV-CRC {ergebnis.WavSamplePruefsumme:X4} · Artefakt-CRC {ergebnis.ArtefaktPruefsumme:X4} · Metadaten-CRC {ergebnis.MetadatenPruefsumme:X4} · Keine PTT";
            // The overview is reloaded before the check so the new file is already in the list.
            // That lets the check select its row by path.
            AktualisiereFeldtestBetaFb2MvpArtefakte();
            // The check uses the path the store just returned, not the current selection, so the
            // newly written artefact is the one analysed.
            PruefeFeldtestBetaFb2MvpArtefakt(ergebnis.JsonPfad);
        }
        catch (Exception ex)
        {
            // This catch also receives exceptions raised by the reload or the check after a
            // successful write. In that case this text replaces the OK status set above.
            FeldtestBetaFolgebelegFb2MvpArtefaktSpeicherStatus = "Sperre: FB2-MVP-Artefakt konnte nicht gespeichert werden: " + ex.Message;
            FeldtestBetaFolgebelegFb2MvpArtefaktSpeicherZeile = "FB2-MVP-Artefaktspeicher · Status Sperre · Ordner " + _fb2MvpArtefaktSpeicher.Ordner + " · Keine PTT";
        }
    }

    /// <summary>
    /// CommunityToolkit generates a bindable command for this method, and it is also called
    /// directly after a save.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFeldtestBetaFb2MvpArtefakte()
    {
        try
        {
            // The selected path is kept before the list is rebuilt, because the new rows are new
            // objects and the old selection cannot be matched by reference.
            var bisherigeAuswahl = AusgewaehltesFeldtestBetaFb2MvpArtefakt?.JsonPfad;
            // The store is asked for its overview with the argument 20, and the rows are rebuilt
            // from whatever comes back.
            var eintraege = _fb2MvpArtefaktSpeicher.LadeUebersicht(20);
            FeldtestBetaFb2MvpArtefakte.Clear();

            foreach (var eintrag in eintraege)
            {
                FeldtestBetaFb2MvpArtefakte.Add(new FeldtestBetaFb2MvpArtefaktZeile(eintrag));
            }

            // The row whose JSON path matches the old one, ignoring case, is selected again. If
            // none matches, the first row is chosen, and with an empty list the selection becomes
            // null.
            AusgewaehltesFeldtestBetaFb2MvpArtefakt =
                FeldtestBetaFb2MvpArtefakte.FirstOrDefault(zeile => string.Equals(zeile.JsonPfad, bisherigeAuswahl, StringComparison.OrdinalIgnoreCase))
                ?? FeldtestBetaFb2MvpArtefakte.FirstOrDefault();

            // An empty list names the store folder in the status. Otherwise the count and the
            // selected event ID are shown, with "keine" when no row has an ID to show.
            FeldtestBetaFb2MvpArtefaktUebersichtStatus = FeldtestBetaFb2MvpArtefakte.Count == 0
                ? "FB2-MVP-Artefaktübersicht: noch keine Artefakte unter " + _fb2MvpArtefaktSpeicher.Ordner + "."
                : $"FB2-MVP-Artefaktübersicht: {FeldtestBetaFb2MvpArtefakte.Count} Artefakt(e) geladen; Auswahl {AusgewaehltesFeldtestBetaFb2MvpArtefakt?.Ereigniskennung ?? "keine"}.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Only I/O, access and invalid-operation errors are caught here; other exceptions go
            // to the caller. When the caller is
            // SpeichereFeldtestBetaFolgebelegFb2MvpArtefaktWennMoeglich, its general catch handles
            // them.
            FeldtestBetaFb2MvpArtefaktUebersichtStatus = "FB2-MVP-Artefaktübersicht nicht geladen: " + ex.Message;
        }
    }

    /// <summary>
    /// This is a generated command that checks the artefact chosen in the overview.
    /// </summary>
    [RelayCommand]
    private void PruefeAusgewaehltesFeldtestBetaFb2MvpArtefakt()
    {
        if (AusgewaehltesFeldtestBetaFb2MvpArtefakt is null)
        {
            // With nothing selected, old check lines are removed too, so they cannot be read as
            // results for the current state.
            FeldtestBetaFb2MvpArtefaktWiederanalyseStatus = "FB2-MVP-Artefaktprüfung nicht möglich: kein Artefakt ausgewählt.";
            FeldtestBetaFb2MvpArtefaktPruefzeilen.Clear();
            return;
        }

        // The check runs on the selected row's JSON path; that row is then selected again by path
        // inside the check.
        PruefeFeldtestBetaFb2MvpArtefakt(AusgewaehltesFeldtestBetaFb2MvpArtefakt.JsonPfad);
    }

    /// <summary>
    /// Re-analyses one stored artefact by its JSON path, fills the check lines and the status, and
    /// selects the matching overview row. No exception is caught here.
    /// </summary>
    private void PruefeFeldtestBetaFb2MvpArtefakt(string jsonPfad)
    {
        // The analysis is built before the old lines are cleared, so an exception from the store
        // leaves the previous check lines in place.
        var bilanz = _fb2MvpArtefaktSpeicher.ErzeugeWiederanalyseBilanz(jsonPfad);
        FeldtestBetaFb2MvpArtefaktPruefzeilen.Clear();
        foreach (var zeile in bilanz.Zeilen)
        {
            FeldtestBetaFb2MvpArtefaktPruefzeilen.Add(new FeldtestBetaFb2MvpArtefaktPruefzeile(zeile));
        }

        // The row with the same path, ignoring case, becomes the selection. If the path is not in
        // the list, the current selection is kept.
        AusgewaehltesFeldtestBetaFb2MvpArtefakt =
            FeldtestBetaFb2MvpArtefakte.FirstOrDefault(zeile => string.Equals(zeile.JsonPfad, jsonPfad, StringComparison.OrdinalIgnoreCase))
            ?? AusgewaehltesFeldtestBetaFb2MvpArtefakt;

        // The summary holds the number of check points, the number of deviations and the balance
        // checksum as four-digit uppercase hex.
        FeldtestBetaFb2MvpArtefaktWiederanalyseStatus =
            $"{bilanz.Status}: {bilanz.Kurzfassung} Prüfpunkte {bilanz.Pruefpunkte}, Abweichungen {bilanz.Abweichungen}, Bilanz-CRC {bilanz.BilanzPruefsumme:X4}. Nächster Schritt: {bilanz.NaechsteAktion}";
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpTestlaufFuehrung(FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung fuehrung)
    {
        FeldtestBetaFolgebelegFb2MvpTestlaufFuehrungPunkte.Clear();

        foreach (var punkt in fuehrung.Punkte)
        {
            // The points in this list use a different layout from the other lists: Handgriff and
            // Erwartung take the place of Bereich and Freigabe.
            FeldtestBetaFolgebelegFb2MvpTestlaufFuehrungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpTestlaufFuehrungPunktZeile($"{punkt.Nummer:00} {punkt.Handgriff} {punkt.Status}: Erwartung {punkt.Erwartung} Nachweis: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // A missing artefact reads "fehlt", and an operation that is not yet fully possible reads
        // "noch nicht vollständig" instead of "nein".
        FeldtestBetaFolgebelegFb2MvpTestlaufFuehrungStatus =
            $"{fuehrung.Status}: {fuehrung.Kurzfassung} Bedienbar {(fuehrung.TestlaufBedienbar ? "ja" : "noch nicht vollständig")}. Artefakt {(fuehrung.ArtefaktVorhanden ? "vorhanden" : "fehlt")}. Soll/Ist {(fuehrung.SollIstBilanzBereit ? "bereit" : "prüfen")}. Wiedergabe {(fuehrung.WiedergabeWeiterGesperrt ? "gesperrt" : "prüfen")}. PTT {(fuehrung.PttGesperrt ? "gesperrt" : "prüfen")}. Nächste Aktion: {fuehrung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpTestlaufFuehrungZeile = fuehrung.Fuehrungszeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplan(FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan plan)
    {
        FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanPunkte.Clear();

        foreach (var punkt in plan.Punkte)
        {
            // Each plan point shows its stage, its goal and its safety limit instead of proof and
            // release text.
            FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanPunkte.Add(new FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanPunktZeile($"{punkt.Nummer:00} {punkt.Stufe} {punkt.Status}: Ziel {punkt.Ziel} Grenze: {punkt.Sicherheitsgrenze} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // The next stage reads "vorbereitet" or "gesperrt" and is followed by its name from
        // NaechsteStufe.
        FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanStatus =
            $"{plan.Status}: {plan.Kurzfassung} Nächste Stufe {(plan.NaechsteStufeVorbereitet ? "vorbereitet" : "gesperrt")}: {plan.NaechsteStufe}. Wiedergabe {(plan.WiedergabeWeiterGesperrt ? "gesperrt" : "prüfen")}. PTT {(plan.PttWeiterGesperrt ? "gesperrt" : "prüfen")}. Produktiver FB2-TX weiter gesperrt {(plan.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {plan.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanZeile = plan.Planzeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpEinzeltestFreigabe(FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe freigabe)
    {
        FeldtestBetaFolgebelegFb2MvpEinzeltestFreigabePunkte.Clear();

        foreach (var punkt in freigabe.Punkte)
        {
            // Release points leave out the Freigabe part and show only proof and next action.
            FeldtestBetaFolgebelegFb2MvpEinzeltestFreigabePunkte.Add(new FeldtestBetaFolgebelegFb2MvpEinzeltestFreigabePunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // The release mask reads "bereit" or "gesperrt". Local audio output and PTT read
        // "gesperrt" while their flags are set, and "prüfen" otherwise.
        FeldtestBetaFolgebelegFb2MvpEinzeltestFreigabeStatus =
            $"{freigabe.Status}: {freigabe.Kurzfassung} Maske {(freigabe.FreigabemaskeBereit ? "bereit" : "gesperrt")}. Ausgabe {(freigabe.LokaleAudioausgabeWeiterGesperrt ? "gesperrt" : "prüfen")}. PTT {(freigabe.PttGesperrt ? "gesperrt" : "prüfen")}. Produktiver FB2-TX weiter gesperrt {(freigabe.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {freigabe.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpEinzeltestFreigabeZeile = freigabe.Freigabezeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung(FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung vorbereitung)
    {
        FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungPunkte.Clear();

        foreach (var punkt in vorbereitung.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // This summary reports whether the output job is prepared and whether the PCM buffer is
        // ready, together with the playback and PTT flags.
        FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungStatus =
            $"{vorbereitung.Status}: {vorbereitung.Kurzfassung} Auftrag {(vorbereitung.AusgabeauftragVorbereitet ? "vorbereitet" : "gesperrt")}. PCM {(vorbereitung.PcmPufferBereit ? "bereit" : "prüfen")}. Wiedergabe {(vorbereitung.WiedergabeWeiterGesperrt ? "gesperrt" : "prüfen")}. PTT {(vorbereitung.PttGesperrt ? "gesperrt" : "prüfen")}. Nächste Aktion: {vorbereitung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungZeile = vorbereitung.Ausgabezeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpLokaleAudioausgabe(FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe ausgabe)
    {
        FeldtestBetaFolgebelegFb2MvpLokaleAudioausgabePunkte.Clear();

        foreach (var punkt in ausgabe.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpLokaleAudioausgabePunkte.Add(new FeldtestBetaFolgebelegFb2MvpLokaleAudioausgabePunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // "Möglich" and "Ausgeführt" are separate flags, so output can be possible while its run
        // still reads "offen".
        FeldtestBetaFolgebelegFb2MvpLokaleAudioausgabeStatus =
            $"{ausgabe.Status}: {ausgabe.Kurzfassung} Möglich {(ausgabe.LokaleAudioausgabeMoeglich ? "ja" : "nein")}. Ausgeführt {(ausgabe.LokaleAudioausgabeAusgefuehrt ? "ja" : "offen")}. PTT {(ausgabe.PttGesperrt ? "gesperrt" : "prüfen")}. Produktiver FB2-TX weiter gesperrt {(ausgabe.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {ausgabe.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpLokaleAudioausgabeZeile = ausgabe.Ausgabezeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassung(FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung loopback)
    {
        FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungPunkte.Clear();

        foreach (var punkt in loopback.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Samples are shown as captured against expected, both with N0 grouping; for example 24000
        // of 48000 reads "24,000/48,000" in an English culture.
        FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungStatus =
            $"{loopback.Status}: {loopback.Kurzfassung} Loopback {(loopback.GeraeteLoopbackBereit ? "bereit" : "offen")}. Audioeingang {(loopback.AudioEingangAktiv ? "aktiv" : "aus")}. HF getrennt {(loopback.HfPfadGetrennt ? "ja" : "prüfen")}. Samples {loopback.ErfassteSamples:N0}/{loopback.ErwarteteSamples:N0}. Nächste Aktion: {loopback.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungZeile = loopback.Loopbackzeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpRxErkennungLoopback(FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback erkennung)
    {
        FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackPunkte.Clear();

        foreach (var punkt in erkennung.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackPunkte.Add(new FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Symbol hits are shown against the symbol window. The quality is rounded to one decimal
        // with the 0.0 format, so 87.46 reads "87.5 %".
        FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackStatus =
            $"{erkennung.Status}: {erkennung.Kurzfassung} Rahmen {(erkennung.Fb2RahmenErkannt ? "erkannt" : "offen")}. Treffer {erkennung.Symboltreffer:N0}/{erkennung.Symbolfenster:N0}. Qualität {erkennung.ErkennungsQualitaetProzent:0.0} %. Nur Diagnose {(erkennung.NurDiagnose ? "ja" : "prüfen")}. Nächste Aktion: {erkennung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackZeile = erkennung.Erkennungszeile;
    }

    private void UebernehmeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampel(FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel ampel)
    {
        FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelPunkte.Clear();

        foreach (var punkt in ampel.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelPunkte.Add(new FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelPunktZeile($"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Bedeutung: {punkt.Bedeutung} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // The nested condition ranks the flags: LokalLauffaehig gives "lauffähig" whatever the
        // restricted flag says, EingeschraenktLauffaehig gives "eingeschränkt" only when the first
        // is false, and "gesperrt" appears only when both are false.
        FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelStatus =
            $"{ampel.Status}: {ampel.Kurzfassung} Ampel {ampel.Ampelfarbe}. Lokal {(ampel.LokalLauffaehig ? "lauffähig" : ampel.EingeschraenktLauffaehig ? "eingeschränkt" : "gesperrt")}. Produktiver FB2-TX freigegeben {(ampel.ProduktiverFb2TxFreigegeben ? "ja" : "nein")}. Nächste Aktion: {ampel.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelZeile = ampel.Ampelzeile;
    }
}
